/*
 * Static entry points that report level progress to Unity Analytics and to VoodooSauce. Every
 * method returns at once when disabled is set, and InitializeGameAnalytics must run first for test
 * mode to suppress them.
 */
using UnityEngine;
using UnityEngine.Analytics;

public static class AnalyticsManager
{
    private static bool disabled;

    public static void LevelStart(int level)
    {
        if (disabled) return;
        
        Debug.Log("Level Start");
        
        // Events are named by level, so level 3 is sent as "Level 3".
        AnalyticsEvent.LevelStart("Level " + level);
        
        VoodooSauce.OnGameStarted();
    }

    public static void LevelComplete(int level)
    {
        if (disabled) return;
        
        Debug.Log("Level Complete: " + level);

        AnalyticsEvent.LevelComplete("Level " + level);
        
        // true marks a win; LevelFailed sends false for the same level.
        VoodooSauce.OnGameFinished(true, level);
    }

    public static void LevelFailed(int level)
    {
        if (disabled) return;
        
        Debug.Log("Level Failed: " + level);

        AnalyticsEvent.LevelFail("Level " + level);
        
        VoodooSauce.OnGameFinished(false, level);
    }

    public static void TutorialStarted()
    {
        if (disabled) return;
    }

    public static void TutorialCompleted()
    {
        if (disabled) return;
    }

    public static void CollectedRandomDropCoin()
    {
        if (disabled) return;
    }

    public static void CollectedCoinRain(int coins)
    {
        if (disabled) return;
    }

    public static void BoughtSkin(int coins, string skinID)
    {
        if (disabled) return;
    }

    public static void InitializeGameAnalytics()
    {
        // Reads TestManager.Instance, so a TestManager must already have run Awake. Once disabled
        // is set, it is never cleared.
        if (TestManager.Instance.isInTestMode)
        {
            disabled = true;
        }
    }
}
