/*
 * Holds developer test switches as a scene singleton that other managers read through Instance.
 * Outside test mode it sets Instance and then turns off its own GameObject, so readers see
 * isInTestMode as false. In test mode Awake replaces many inspector values with settings saved
 * through PersistenceHelper, so for those fields the saved setting wins. The remaining fields keep
 * their inspector values.
 */
using UnityEngine;

public class TestManager : MonoBehaviour
{
    /// <summary>
    /// AnalyticsManager and BGParticleManager read this to decide whether test overrides apply.
    /// </summary>
    public bool isInTestMode;
    
    [Space(10)]
    public bool loadSpecificLevel;
    public int specificLevel;
    public bool keepLoadingSpecificLevel;
    
    [Space(10)]
    public bool alwaysServe;
    public bool allServesAreMax;
    
    [Space(10)]
    public bool spawnOnlyBosses;
    
    [Space(10)]
    public bool ChangeCoins;
    public int coins;
    
    [Space(10)]
    public bool showLevelCompleteScreen;

    [Space(10)]
    public bool testChargePowerUps;
    
    [Space(10)]
    public bool testSpecialShots;
    public bool testEagleShots;
    public bool testDrillShots;
    public bool testRicochetShots;
    public bool testPowerShots;
    public bool testDragonShots;
    public bool testDancingDragonShots;
    public bool testEnergyShots;
    
    [Space(10)]
    public bool disableBGParticles;
    public bool overrideBGColor;
    public Color backgroundColor;

    [Space(10)]
    public bool accessToAllSkins;
    
    [Space(10)]
    public bool hideUIMessages;
    public bool hideMaxMessage;
    
    [Space(10)]
    public bool enableThumbTracking;
    public bool replacePlayer;
    public bool replaceEnemy;
    public bool replaceBall;
    public bool disableBallTrailParticles;
    public bool disableBallDeathParticles;
    
    [Space(10)]
    public Sprite defaultBallSprite, trackerSprite;

    [Space(10)]
    public bool godMode;
    public bool disableSlowMotion;
    public bool overrideBallSpeed;
    /// <summary>
    /// Starts at 1, but in test mode every Awake replaces it with the saved value.
    /// </summary>
    public float ballSpeedMultiplier = 1;
    
    [Space(10)]
    public bool testCheatDeath;
    
    [Space(10)]
    public bool resetAffectCoins;
    public bool resetAffectSkins;
    
    [Space(10)]
    public bool testRewardedAds;
    public ForcePremiumStatus forcePremiumStatus;
    public bool resetExtraLives;
    /// <summary>
    /// Set only in the inspector. In test mode each Awake then zeroes the saved interstitial count
    /// that AdManager increments.
    /// </summary>
    public bool resetFsShownCount;

    public static TestManager Instance;
    
    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else if (Instance != this)
        {
            Destroy(gameObject);
        }
        
        if (!isInTestMode)
        {
            // Instance was already set above, so callers can still reach this component and its
            // fields while it is inactive.
            gameObject.SetActive(false);
        }
        else
        {
            bool loadSpecificLevelOnStart = PersistenceHelper.GetBool(PersistenceKey.LoadSpecificLevel);
            // The saved level settings apply only when the saved flag is true, and both load flags
            // then become true.
            if (loadSpecificLevelOnStart)
            {
                loadSpecificLevel = loadSpecificLevelOnStart;
                keepLoadingSpecificLevel = loadSpecificLevelOnStart;
                specificLevel = PersistenceHelper.GetInt(PersistenceKey.SpecificLevel);
            }
            
            disableBGParticles = PersistenceHelper.GetBool(PersistenceKey.DisableBGParticles);
            overrideBGColor = PersistenceHelper.GetBool(PersistenceKey.OverrideBGColor);
            string backgroundColorString = PersistenceHelper.GetString(PersistenceKey.BackgroundColor);
            // Only a string that parses as an HTML colour, such as #FF8800 or red, replaces the
            // inspector colour; otherwise the inspector colour stays.
            if (ColorUtility.TryParseHtmlString(backgroundColorString, out Color color))
            {
                backgroundColor = color;
            }
            accessToAllSkins = PersistenceHelper.GetBool(PersistenceKey.AccessToAllSkins);
            hideUIMessages = PersistenceHelper.GetBool(PersistenceKey.HideUIMessages);
            hideMaxMessage = PersistenceHelper.GetBool(PersistenceKey.HideMaxMessage);
            enableThumbTracking = PersistenceHelper.GetBool(PersistenceKey.EnableThumbTracking);
            replacePlayer = PersistenceHelper.GetBool(PersistenceKey.ReplacePlayer);
            replaceEnemy = PersistenceHelper.GetBool(PersistenceKey.ReplaceEnemy);
            replaceBall = PersistenceHelper.GetBool(PersistenceKey.ReplaceBall);
            disableBallTrailParticles = PersistenceHelper.GetBool(PersistenceKey.DisableBallTrailParticles);
            disableBallDeathParticles = PersistenceHelper.GetBool(PersistenceKey.DisableBallDeathParticles);
            godMode = PersistenceHelper.GetBool(PersistenceKey.GodMode);
            disableSlowMotion = PersistenceHelper.GetBool(PersistenceKey.DisableSlowMotion);
            ballSpeedMultiplier = PersistenceHelper.GetFloat(PersistenceKey.BallSpeedMultiplier);
            overrideBallSpeed = PersistenceHelper.GetBool(PersistenceKey.OverrideBallSpeed);
            
            if (resetFsShownCount)
            {
                PersistenceHelper.SetInt(PersistenceKey.FSShownCount, 0);
            }
        }
    }

    public void UpdateBallTracker()
    {
        // The player may have no ball yet, so the tracker is only updated when one exists, with
        // replaceBall choosing its state.
        Ball ball = GameManager.Instance.player.ball;
        if (GameManager.Instance.player.ball != null)
        {
            ball.UpdateTrackerStatus(replaceBall);
        }
    }
}
