/*
 * Decides when full-screen interstitial ads are shown and keeps them at least timeBetweenAds
 * seconds apart, using one Time.time stamp. Game events call the public checks. The input-first
 * cohort is handled only by CheckForInterstialAfterInput, and every other cohort only by
 * CheckForInterstitial. Each ad goes through ShowFS, and the caller then moves the stamp.
 */
using System;
using UnityEngine;

public class AdManager : MonoBehaviour
{
    private float lastInterstitialTime;

    readonly float timeBetweenAds = 30;

    public static AdManager Instance;

    private void Start()
    {
        // Setting the stamp at start means no timed interstitial can appear in the scene's first
        // 30 seconds.
        lastInterstitialTime = Time.time;
    }

    public void CheckForInterstitialAfterEnemyDefeat()
    {
        CheckForInterstitial();
    }
    
    public void CheckForInterstialAfterGameOver()
    {
        CheckForInterstitial();
    }

    public void CheckForInterstialAfterInput(Action onComplete)
    {
        // Outside the input-first cohort the callback runs at once, so the caller carries on
        // without waiting.
        if (!ABTestOptions.InputBeforeAd)
        {
            onComplete();
            return;
        }

        bool fsAvailable = VoodooSauce.IsInterstitialAvailable();
        // The test is strictly greater, so 30.0 seconds after the last ad is still refused. The
        // stamp only moves when an ad is shown.
        if (Time.time - lastInterstitialTime > timeBetweenAds && fsAvailable)
        {
            ShowFS(onComplete);
            lastInterstitialTime = Time.time;
        }
        else
        {
            onComplete();
        }
    }

    public void CheckForInterstitialAfterLevelComplete()
    {
        CheckForInterstitial();
    }

    // Without the input-first cohort, an interstitial once the time between ads has passed.
    void CheckForInterstitial()
    {
        if (ABTestOptions.InputBeforeAd) return;
        if (Time.time - lastInterstitialTime > timeBetweenAds)
        {
            ShowFS();
            lastInterstitialTime = Time.time;
        }
    }

    /// <summary>
    /// Skips the time check but still resets the stamp, so timed ads then wait a full interval.
    /// </summary>
    public void ShowInterstitialForShield()
    {
        ShowFS();
        lastInterstitialTime = Time.time;
    }

    void ShowFS(Action onComplete = null)
    {
        if (ABTestOptions.FsForShieldAfter20)
        {
            // A saved running count of shown interstitials, kept only while the FsForShieldAfter20
            // option is on.
            int count = PersistenceHelper.GetInt(PersistenceKey.FSShownCount);
            PersistenceHelper.SetInt(PersistenceKey.FSShownCount, count + 1);
        }
        
        VoodooSauce.ShowInterstitial(onComplete);
    }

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
    }
}
