/*
 * The game's small enums. Where a caller casts or indexes by the number, the order is that
 * caller's: UpgradeType (the index of an upgrade list and of the level that unlocks it),
 * AchievementType and PersistenceKey (their names make up saved keys).
 */

public enum GameState { Ongoing, Complete, Paused }

public enum ActorType { Player, Enemy }

public enum HandSide { Left, Right }

public enum HandSize { None = -1, Small, Normal, Large, Gigantic }

public enum SpecialShotType
{
    PowerShot,
    EnergyShot,
    PerfectRicochetShot,
    DrillShot,
    DragonShot,
    EagleShot,
    DancingDragonShot
}

public enum SwipeDirection { Left, Right }

public enum SwipeResult { Right, Wrong, Neutral }

public enum EnemyState { Idle, Thinking, Dodging }

public enum EnemyColliderType { Circle, Square, Triangle }

public enum VerticalMovementMode { Stationary, Forward, Backward, Loop, Random }

public enum MookSizeTemplate { Small, Large }

public enum MookMovementTemplate { Backliner, Frontliner, Looper, Chaotic }

public enum ColorGroup { Red, Yellow, Green, Turquoise, Blue, Magenta }

public enum IncUpgradeType { Offense, Defense, Special }

public enum UpgradeType
{
    Strength,
    Counter,
    Aim,
    SlowTime,
    CheatDeath,
    Dodge,
    SpecialShot,
    Trick,
    ExtraCoin
}

public enum AchievementType { LevelCompletion, SpecialShot, MaxServe, ChargeUpCollection }

public enum SkinUnlockMethod { Free, Coin, Achievement }

public enum PersistenceKey
{
    // Achievement counters
    MaxServeCount,
    SpecialShotCount,
    SlowTimeCount,
    CorrectAimCount,
    TeleportCount,
    CheatDeathCount,
    ChargeUpCollectionCount,

    // Ads and purchases
    FSShownCount,
    ExtraLifeCount,

    // Admin menu
    LoadSpecificLevel,
    SpecificLevel,
    DisableBGParticles,
    OverrideBGColor,
    BackgroundColor,
    AccessToAllSkins,
    HideUIMessages,
    HideMaxMessage,
    EnableThumbTracking,
    ReplacePlayer,
    ReplaceEnemy,
    ReplaceBall,
    DisableBallTrailParticles,
    DisableBallDeathParticles,
    GodMode,
    DisableSlowMotion,
    OverrideBallSpeed,
    BallSpeedMultiplier
}

public enum ForcePremiumStatus { None, ForceEnable, ForceDisable }
