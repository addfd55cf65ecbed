/*
 * Tracks the current level number, saves the furthest level reached in PlayerPrefs, and decides
 * for each round whether the enemy is a boss or a mook. Level numbers cycle through the levels
 * array. Each full pass through the array moves on to the next boss class in that level's list.
 * When BossesWithMultipleHP is on, a level gains extra rounds so that its last rounds are all the
 * boss, one per hit point. The test manager can pin the starting level and stop advancement.
 */
using UnityEngine;

public class LevelManager : MonoBehaviour {
    public Level[] levels;
    public EnemyClass[] mookClasses;
    private MagicBag<EnemyClass> mookClassBag;
    public int levelNo;
    public TestManager testManager;


    private readonly string highestLevelreachedKey = "HIGHEST_LEVEL_REACHED_KEY";


    private void Awake() {
        // Resumes from the saved or test-pinned level, and builds the mook bag once from the
        // inspector classes.
        levelNo = GetHighestLevelReached();
        mookClassBag = new MagicBag<EnemyClass>(mookClasses);
    }


    public Level LevelForLevelNo(int levelNo) {
        // Maps 1-based level numbers onto the array by wrapping, so with 10 levels, level 12 uses
        // index 1.
        return levels[(levelNo - 1) % levels.Length];
    }

    public int LevelLength {
        get {
            if(ABTestOptions.BossesWithMultipleHP) {
                Level level = LevelForLevelNo(levelNo);
                // The pass count picks the boss: with 10 levels, level 12 is in pass 1, so it uses
                // bossClasses[1 % count]. Each boss hit point beyond the first adds a round, so a
                // base of 3 and a 3-HP boss give 5.
                EnemyClass bossClass = level.bossClasses[((levelNo - 1) / levels.Length)
                    % level.bossClasses.Length];
                return (bossClass.maxHitPoints - 1 + LengthForLevel(levelNo)); 
            }
            return LengthForLevel(levelNo);
        }
    }

    private int LengthForLevel(int level) {
        // Level lengths repeat every 9 levels, so levels 9 and 16 map to 0 and 7, which get the
        // longest lengths.
        int levelWithoutSpecial = level % 9;
        if(ABTestOptions.BossesWithMultipleHP) {
            if(levelWithoutSpecial == 0 || levelWithoutSpecial == 7) {
                return 4;
            } else if(levelWithoutSpecial == 4) {
                return 2;
            } else {
                return 3;
            }
        } else {
            if(levelWithoutSpecial == 0 || levelWithoutSpecial == 7) {
                return 7;
            } else if(levelWithoutSpecial == 1 || levelWithoutSpecial == 5) {
                return 3;
            } else if(levelWithoutSpecial == 4) {
                return 4;
            } else {
                return 5;
            }
        }
    }

    /// <summary>
    /// Gets the overall index of the round for the specific level.
    /// </summary>
    public int RoundIndexForLevel(int levelNo) {
        // Sums the lengths of levels 1 through levelNo inclusive, so without multi-HP bosses level
        // 2 gives 3 + 5 = 8.
        int roundCount = 0;
        for(int level = 1; level <= levelNo; level++) {
            if(ABTestOptions.BossesWithMultipleHP) {
                Level levelObject = LevelForLevelNo(level);
                EnemyClass bossClass = levelObject.bossClasses[((level - 1) / levels.Length)
                    % levelObject.bossClasses.Length];
                roundCount += (bossClass.maxHitPoints - 1 + LengthForLevel(level));
            } else {
                roundCount += LengthForLevel(level);
            }
        }
        return roundCount;
    }

    public EnemyClass GetEnemyClass(int levelNo, int round) {
        Level level = LevelForLevelNo(levelNo);
        EnemyClass bossClass = level.bossClasses[((levelNo - 1) / levels.Length)
            % level.bossClasses.Length];

        if (TestManager.Instance.spawnOnlyBosses) {
            return bossClass;
        }


        print("round: " + round + ", length:" + LevelLength);
        if(ABTestOptions.BossesWithMultipleHP) {
            // The last maxHitPoints rounds are bosses, so a length of 5 and 3 HP makes rounds 3, 4
            // and 5 boss rounds. Otherwise only the round equal to the length is a boss.
            if(round >= LevelLength - bossClass.maxHitPoints + 1) {
                return bossClass;
            }
        } else {
            if(round == LevelLength) {
                return bossClass;
            }
        }
        // Level 1 always uses its own mook class, while later levels draw from the shared bag.
        if(levelNo == 1) {
            return level.mookClass;
        } else {
            return mookClassBag.Pick();
        }
    }

    public void Restart() {
        levelNo = GetHighestLevelReached();
    }

    public void AdvanceToNextLevel() {
        // When a specific level is pinned and set to keep loading, the level number stays where it
        // is.
        if(testManager.loadSpecificLevel && testManager.keepLoadingSpecificLevel) {
            return;
        }
        levelNo++;
        UpdateHighestLevelReached();
        AnalyticsManager.LevelStart(levelNo);
    }

    public void Reset() {
        SetHighestLevelReached(1);
        levelNo = 1;
    }

    public void UpdateHighestLevelReached() {
        int highestLevelReached = GetHighestLevelReached();
        // Writes when the values are equal too, so the stored value never falls below the current
        // level.
        if (highestLevelReached <= levelNo) {
            SetHighestLevelReached(levelNo);
        }
    }

    public void SetHighestLevelReached(int level) {
        PlayerPrefs.SetInt(highestLevelreachedKey, level);
        PlayerPrefs.Save();
    }

    public int GetHighestLevelReached() {
        if(testManager.loadSpecificLevel) {
            return testManager.specificLevel;
        }
        int highestLevel = PlayerPrefs.GetInt(highestLevelreachedKey);
        // A missing key reads as 0, which is mapped to level 1.
        return highestLevel == 0 ? 1 : highestLevel;
    }

}
