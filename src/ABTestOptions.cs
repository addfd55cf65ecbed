/// <summary>
/// Turns the player's A/B cohort name into gameplay switches, and fetches the cohort again on every
/// property read instead of caching it. Names must match exactly, so any other or null cohort
/// yields false and a speed multiplier of 1. The "Speed Up &amp; Faster Power Up" cohort turns on
/// both FasterPowerUp and HigherSpeedCap and multiplies speed by 1.15, while "Speed Down"
/// multiplies it by 0.85. The remaining options are fixed constants.
/// </summary>
public static class ABTestOptions
{
    public static bool AlternateUpgrades
    {
        get
        {
            var cohort = VoodooSauce.GetPlayerCohort();
            return cohort == AlternateUpgradesCohort;
        }
    }

    public static bool FsForShieldAfter20 => false;


    public static bool ManualAim => true;


    public static bool FasterPowerUp
    {
        get
        {
            var cohort = VoodooSauce.GetPlayerCohort();
            return cohort == SpeedUpCohort || cohort == FasterPowerUpCohort;
        }
    }

    public static bool IncrementalUpgrades => true;

    public static bool HigherSpeedCap
    {
        get
        {
            var cohort = VoodooSauce.GetPlayerCohort();
            return cohort == SpeedUpCohort;
        }
    }

    public static float SpeedMultiplier
    {
        get
        {
            var cohort = VoodooSauce.GetPlayerCohort();
            return cohort == SpeedUpCohort ? 1.15f : cohort == SpeedDownCohort ? 0.85f : 1;
        }
    }

    public static bool StaticDifficulty => false;

    public static bool SofterDynamicDifficulty => true;

    public static bool InputBeforeAd => true;

    public static bool RequireExplicitInput => true;

    public static bool GoBackInsteadOfGameOver => false;

    public static bool BossesWithMultipleHP => false;

    static readonly string SpeedUpCohort = "Speed Up & Faster Power Up";
    static readonly string SpeedDownCohort = "Speed Down";
    static readonly string FasterPowerUpCohort = "Faster Power Up";
    static readonly string AlternateUpgradesCohort = "Alternate Upgrades";
}
