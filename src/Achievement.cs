/*
 * Defines an achievement asset whose type picks both the progress check and the text it shows.
 * Progress is read from AchievementManager's static counters, or from the level manager for level
 * goals. Whether the completion has already been announced is kept in PlayerPrefs under a key
 * built from the type and target.
 */
using UnityEngine;

//
// Achievement
//
public class Achievement : ScriptableObject
{
	#region Public Interface
	
	public AchievementType type;                // The kind of achievement
	public int intTarget;                       // The base target for the achievement
	public Skin rewardSkin;                     // The reward skin given for achievement completion

		/// <summary>
		/// Unknown types fall through to the default, which shares the level-completion check. That
		/// check is strict: a target of 5 is earned only once the highest level reached is 6 or
		/// more. The counter types are earned on reaching the target exactly.
		/// </summary>
		public bool IsEarned {
		get {
			switch ( type ) {
				case ( AchievementType.LevelCompletion ):
				default:
					return GameManager.Instance.levelManager.GetHighestLevelReached () > intTarget;
				case ( AchievementType.SpecialShot ):
					return AchievementManager.SpecialShotCount >= intTarget;
				case ( AchievementType.MaxServe ):
					return AchievementManager.MaxServeCount >= intTarget;
				case ( AchievementType.ChargeUpCollection ):
					return AchievementManager.ChargeUpCollectionCount >= intTarget;
			}
		}
	}

	/// <summary>
	/// Counter-based types append the live count, so this text changes as progress is made and
	/// should be read fresh each time.
	/// </summary>
	public string Instruction {
		get {
			switch ( type ) {
				case ( AchievementType.LevelCompletion ):
				default:
					return "完成关卡：" + intTarget + "!";
				case ( AchievementType.SpecialShot ):
					return "获得 " + intTarget + " 个特殊的照片" +
					                            " (当前数量: " + AchievementManager.SpecialShotCount + ")";
				case ( AchievementType.MaxServe ):
					return "完成 " + intTarget + " 个完美发球!" +
					                            " (当前数量: " + AchievementManager.MaxServeCount + ")";
				case ( AchievementType.ChargeUpCollection ):
					return "收集 " + intTarget + " 收集充电!" +
					                            " (当前数量: " + AchievementManager.ChargeUpCollectionCount + ")";
			}
		}
	}

	public string SuccessMessage {
		get {
			switch ( type ) {
				case ( AchievementType.LevelCompletion ):
				default:
					return "解锁条件:完成关卡 " + intTarget + "!";
				case ( AchievementType.SpecialShot ):
					return "解锁条件:表演 " + intTarget + " 次特殊攻击!";
				case ( AchievementType.MaxServe ):
					return "解锁条件:表演 " + intTarget + " 完美发球!";
				case ( AchievementType.ChargeUpCollection ):
					return "解锁条件:收集 " + intTarget + " 金币!";
			}
		}
	}

	/// <summary>
	/// A key never written reads as 0, so an unreported achievement reads false; the setter writes
	/// to disk at once.
	/// </summary>
	public bool HasBeenReported {
		get {
			return PlayerPrefs.GetInt ( ReportPersistenceKey ) != 0;
		}
		set {
			PlayerPrefs.SetInt ( ReportPersistenceKey, value ? 1 : 0 );
			PlayerPrefs.Save ();
		}
	}

	#endregion
	
	#region Private Interface
	
	/// <summary>
	/// Achievements with the same type and target share this key and thus one reported flag;
	/// changing either field leaves the old flag behind.
	/// </summary>
	private string ReportPersistenceKey {
		get {
			return "achievement_" + type + "_" + intTarget;
		}
	}
	
	#endregion
}
