/*
 * Turns upgrade progress into gameplay numbers such as damage bonus, hand sizes and chances. Under
 * ABTestOptions.IncrementalUpgrades, most values come from IncUpgradeManager's per-type levels.
 * Otherwise they come from tiers derived from LevelManager's level number and the length of the
 * levels array. In tier mode, each pass through the levels array raises every upgrade type by one
 * tier, capped at MaxTier. Types whose index is below the position in the current pass are one
 * tier ahead.
 */
using UnityEngine;

public class UpgradeManager : MonoBehaviour {
    public LevelManager levelManager;
    public UpgradeList[] upgradeLists;
    public IncUpgradeManager incUpgradeManager;
    public readonly int MaxTier = 7;

    public int PowerBonus { get {
            if(ABTestOptions.IncrementalUpgrades) {
                int upgradeLevel = incUpgradeManager.UpgradeLevel(IncUpgradeType.Offense);
                if(upgradeLevel >= 20) {
                    return 12;
                } else if(upgradeLevel >= 14) {
                    return 9;
                } else if(upgradeLevel >= 8) {
                    return 6;
                } else if(upgradeLevel >= 2) {
                    return 3;
                } else {
                    // Only levels 0 and 1 reach this branch here, and both yield 0.
                    return ((upgradeLevel + 1) / 3) * 2;
                }
            }
            else {
                int strengthTier = GetCurrentUpgradeTier(UpgradeType.Strength);
                if(strengthTier < 3) {
                    return 0;
                }
                // The bonus starts at tier 3: tier 3 gives 2 and tier 7 gives 10.
                return (strengthTier - 2) * 2;
            }
        }
    }

    public bool HasBiggerHands {
        get {
            int strengthTier = GetCurrentUpgradeTier(UpgradeType.Strength);
            return strengthTier >= 2;
        }
    }

    public HandSize LeftHandSize { get {
            if(ABTestOptions.IncrementalUpgrades) {
                int upgradeLevel = incUpgradeManager.UpgradeLevel(IncUpgradeType.Offense);
                if(upgradeLevel >= 19) {
                    return HandSize.Gigantic;
                } else if(upgradeLevel >= 13) {
                    return HandSize.Large;
                } else if(upgradeLevel >= 7) {
                    return HandSize.Normal;
                } else if(upgradeLevel >= 1) {
                    // The left hand needs offense level 1, while the right hand below is at least
                    // Small.
                    return HandSize.Small;
                } else {
                    return HandSize.None;
                }
            }
            else {
                return HasBiggerHands ? HandSize.Large : HandSize.Normal;
            }
        }
    }

    public HandSize RightHandSize { get {
            if(ABTestOptions.IncrementalUpgrades) {
                int upgradeLevel = incUpgradeManager.UpgradeLevel(IncUpgradeType.Offense);
                if(upgradeLevel >= 16) {
                    return HandSize.Gigantic;
                } else if(upgradeLevel >= 10) {
                    return HandSize.Large;
                } else if(upgradeLevel >= 4) {
                    return HandSize.Normal;
                } else {
                    return HandSize.Small;
                }
            }
            else {
                return HasBiggerHands ? HandSize.Large : HandSize.Normal;
            }
        }
    }

    public int CounterBonus { get {
            if(ABTestOptions.IncrementalUpgrades) {
                int upgradeLevel = incUpgradeManager.UpgradeLevel(IncUpgradeType.Offense);
                // Every 3 offense levels add one, so level 0 gives 1 and level 6 gives 3. In tier
                // mode, tier 1 already gives 2.
                return (upgradeLevel / 3) + 1;
            }
            int counterTier = GetCurrentUpgradeTier(UpgradeType.Counter);
            return counterTier == 0 ? 0 : counterTier + 1;
        }
    }

    public float ChanceToCorrectAim { get {
            if(ABTestOptions.IncrementalUpgrades) {
                return 0;
            }
            else {
                return GetCurrentUpgradeTier(UpgradeType.Aim) * 0.05f;
            }
        }
    }

    public float ChanceToSlowTime {
        get {
            if(ABTestOptions.IncrementalUpgrades) {
                return 0;

            }
            else {
                return GetCurrentUpgradeTier(UpgradeType.SlowTime) * 0.05f;
            }
        }
    }

    public float ChanceToCheatDeath {
        get {
            if(ABTestOptions.IncrementalUpgrades) {
                int upgradeLevel = incUpgradeManager.UpgradeLevel(IncUpgradeType.Defense);
                // Cheat death rounds half the defense level down while dodge rounds it up, so
                // level 3 gives 0.05 here and 0.10 for dodge.
                int cheatDeathTier = upgradeLevel / 2;
                return cheatDeathTier * 0.05f;
            }
            else {
                return GetCurrentUpgradeTier(UpgradeType.CheatDeath) * 0.05f;
            }
        }
    }

    public float ChanceToDodge {
        get {
            if(ABTestOptions.IncrementalUpgrades) {
                int upgradeLevel = incUpgradeManager.UpgradeLevel(IncUpgradeType.Defense);
                int dodgeTier = (upgradeLevel + 1) / 2;
                return dodgeTier * 0.05f;
            }
            else {
                return GetCurrentUpgradeTier(UpgradeType.Dodge) * 0.05f;
            }
        }
    }

    public int SpecialShotPeriod {
        get {
            if(ABTestOptions.IncrementalUpgrades) {
                int upgradeLevel = incUpgradeManager.UpgradeLevel(IncUpgradeType.Special);
                // Adds one step per 4 special levels, starting at 1, so level 0 gives 11 and level
                // 8 gives 9. Tier mode stays at 11 below tier 4, and tier 7 gives 7.
                int specialTier = (upgradeLevel + 4) / 4;
                return 12 - specialTier;
            }
            else {
                int specialShotTier = GetCurrentUpgradeTier(UpgradeType.SpecialShot);
                if(specialShotTier < 4) {
                    return 11;
                }
                return 14 - specialShotTier;
            }
        }
    }


    public bool CanThrowSpecialShots { get {
            if(ABTestOptions.IncrementalUpgrades) {
                return incUpgradeManager.UpgradeLevel(IncUpgradeType.Special) > 0;
            }
            else {
                return GetCurrentUpgradeTier(UpgradeType.Strength) > 0;
            }
        }
    }


    public float ChanceToDropSuperShotChargeUp { get {
            if(ABTestOptions.IncrementalUpgrades) {
                int upgradeLevel = incUpgradeManager.UpgradeLevel(IncUpgradeType.Special);
                if(upgradeLevel >= 2) {
                    // Level 2 gives tier 1 and a chance of 0.10; level 6 gives tier 2 and 0.12.
                    int specialTier = (upgradeLevel + 2) / 4;
                    return 0.08f + specialTier * 0.02f;
                }
                else {
                    return 0;
                }
            }
            else {
                int trickTier = GetCurrentUpgradeTier(UpgradeType.Trick);
                if(trickTier == 0) {
                    return 0;
                }
                if(trickTier <= 3) {
                    return 0.08f;
                }
                // Tiers 1 to 3 share 0.08, and tier 5 gives 0.12.
                return (trickTier - 3) * 0.02f + 0.08f;
            }
        }
    }

    public float ExtraCoinMultiplier {
        get {
            if(ABTestOptions.IncrementalUpgrades) {
                // Integer division comes first, so a total of 13 levels gives 13/6 = 2 and a
                // multiplier of 1.4.
                return 1 + (incUpgradeManager.TotalUpgradeLevel/6) * 0.2f;
            }
            else {
                return 1 + GetCurrentUpgradeTier(UpgradeType.ExtraCoin) * 0.2f;
            }
        }
    }

    public Upgrade GetUpgradeForLevel(int levelNo) {
        // Upgrade lists line up with level positions in a pass, and tiers with passes. With 10
        // levels, level 25 gives upgradeLists[4].upgrades[2]. From pass 7 onward there is no
        // upgrade and null is returned.
        int level = levelNo - 1;
        int levelCount = levelManager.levels.Length;
        int tier = level / levelCount;
        if (tier >= MaxTier) {
            return null;
        }
        int upgradeIndex = level % levelCount;
        UpgradeList upgradeList = upgradeLists[upgradeIndex];
        return upgradeList.upgrades[tier];
    }

    public Upgrade GetNewestUpgrade() {
        if(ABTestOptions.IncrementalUpgrades) {
            return null;
        }
        return GetUpgradeForLevel(levelManager.levelNo);
    }

    public Upgrade GetCurrentUpgrade(UpgradeType upgradeType, int tier) {
        UpgradeList upgradeList = upgradeLists[(int)upgradeType];
        // Tier 0 and anything below clamp to the first entry, and tiers above 7 clamp to the last.
        int upgradeIndex = Mathf.Clamp(tier - 1, 0,
            MaxTier - 1);
        return upgradeList.upgrades[upgradeIndex];
    }

    public int GetCurrentUpgradeTier(UpgradeType upgradeType) {
        int level = levelManager.levelNo - 1;
        int levelCount = levelManager.levels.Length;
        int tier = level / levelCount;
        int modLevel = level % levelCount;
        int itemLevel = tier;
        int upgradeTypeIndex = (int)upgradeType;
        // With 10 levels, level 14 is pass 1 at position 3, so types 0 to 2 get tier 2 and the
        // rest get tier 1.
        if (upgradeTypeIndex < modLevel) {
            itemLevel += 1;
        }
        return Mathf.Min(itemLevel, MaxTier);
    }




}
