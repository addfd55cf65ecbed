/*
 * Keeps on-device usage counters for special moves and serves, and tracks which achievements are
 * earned but not yet reported. Each counter is a persisted int that is read and bumped through
 * PersistenceHelper, and Start turns each non-zero counter into a public "has used" flag. Newly
 * earned achievements are handed out once and then marked reported, and ResetProgress clears those
 * marks.
 */
using System.Collections.Generic;
using UnityEngine;

public class AchievementManager : MonoBehaviour
{
    public Achievement[] achievements;
    public bool hasMadeASpecialShot;
    public bool hasUsedDodge;
    public bool hasUsedCorrectAim;
    public bool hasUsedSlowTime;
    public bool hasUsedCheatDeath;
    public bool hasCollectedChargeUp;

    /// <summary>
    /// Reading this property has a side effect: every achievement it returns is marked reported. A
    /// second read therefore returns an empty array until ResetProgress runs.
    /// </summary>
    public Achievement[] AchievementsEarnedThisLevel
    {
        get
        {
            var earned = new List<Achievement>();
            foreach (var achievement in achievements)
            {
                if (achievement.IsEarned && !achievement.HasBeenReported)
                {
                    earned.Add(achievement);
                    achievement.HasBeenReported = true;
                }
            }

            return earned.ToArray();
        }
    }

    /// <summary>
    /// Uses the same test as AchievementsEarnedThisLevel but marks nothing, so it can be polled
    /// without using up the results.
    /// </summary>
    public bool UnreportedAchievementsExist
    {
        get
        {
            foreach (var achievement in achievements)
            {
                if (achievement.IsEarned && !achievement.HasBeenReported)
                    return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Only clears the reported marks; the persisted counters and the has-used flags stay as they
    /// are.
    /// </summary>
    public void ResetProgress()
    {
        foreach (var achievement in achievements)
        {
            achievement.HasBeenReported = false;
        }
    }

    public static void IncrementMaxServeCount()
    {
        const PersistenceKey key = PersistenceKey.MaxServeCount;
        // Read-then-write increment: a stored 4 becomes 5. Every Increment method below follows
        // the same pattern.
        var intValue = PersistenceHelper.GetInt(key);
        PersistenceHelper.SetInt(key, intValue + 1);
    }

    public static int MaxServeCount => PersistenceHelper.GetInt(PersistenceKey.MaxServeCount);

    public static void IncrementSpecialShotCount()
    {
        const PersistenceKey key = PersistenceKey.SpecialShotCount;
        var intValue = PersistenceHelper.GetInt(key);
        PersistenceHelper.SetInt(key, intValue + 1);
    }

    public static int SpecialShotCount => PersistenceHelper.GetInt(PersistenceKey.SpecialShotCount);

    public static void IncrementSlowTimeCount()
    {
        const PersistenceKey key = PersistenceKey.SlowTimeCount;
        var intValue = PersistenceHelper.GetInt(key);
        PersistenceHelper.SetInt(key, intValue + 1);
    }

    public static int SlowTimeCount => PersistenceHelper.GetInt(PersistenceKey.SlowTimeCount);

    public static void IncrementCorrectAimCount()
    {
        const PersistenceKey key = PersistenceKey.CorrectAimCount;
        var intValue = PersistenceHelper.GetInt(key);
        PersistenceHelper.SetInt(key, intValue + 1);
    }

    public static int CorrectAimCount => PersistenceHelper.GetInt(PersistenceKey.CorrectAimCount);

    public static void IncrementTeleportCount()
    {
        const PersistenceKey key = PersistenceKey.TeleportCount;
        var intValue = PersistenceHelper.GetInt(key);
        PersistenceHelper.SetInt(key, intValue + 1);
    }

    public static int TeleportCount => PersistenceHelper.GetInt(PersistenceKey.TeleportCount);

    public static void IncrementCheatDeathCount()
    {
        const PersistenceKey key = PersistenceKey.CheatDeathCount;
        var intValue = PersistenceHelper.GetInt(key);
        PersistenceHelper.SetInt(key, intValue + 1);
    }

    public static int CheatDeathCount => PersistenceHelper.GetInt(PersistenceKey.CheatDeathCount);

    public static void IncrementChargeUpCollectionCount()
    {
        // Unlike the other increments, this one also sets the live flag, so GameManager.Instance
        // and its achievementManager must exist when it is called.
        GameManager.Instance.achievementManager.hasCollectedChargeUp = true;
        const PersistenceKey key = PersistenceKey.ChargeUpCollectionCount;
        var intValue = PersistenceHelper.GetInt(key);
        PersistenceHelper.SetInt(key, intValue + 1);
    }

    public static int ChargeUpCollectionCount => PersistenceHelper.GetInt(PersistenceKey.ChargeUpCollectionCount);


    /// <summary>
    /// Flags are seeded from persisted counts, so a move used in an earlier session counts as
    /// already used, and a count of 0 leaves its flag false. Note that TeleportCount drives
    /// hasUsedDodge.
    /// </summary>
    void Start()
    {
        hasMadeASpecialShot = SpecialShotCount > 0;
        hasUsedDodge = TeleportCount > 0;
        hasUsedCorrectAim = CorrectAimCount > 0;
        hasUsedSlowTime = SlowTimeCount > 0;
        hasUsedCheatDeath = CheatDeathCount > 0;
        hasCollectedChargeUp = ChargeUpCollectionCount > 0;
    }
}
