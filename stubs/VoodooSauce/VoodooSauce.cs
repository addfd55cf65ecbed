// Stand-in for the VoodooSauce ads and analytics SDK (not available here): ads "play" at once and everything asked is logged.
using System;
using UnityEngine;
using UnityEngine.Purchasing;
using Voodoo.Sauce.Internal.IAP;

public static class VoodooSauce
{
    // The A/B cohort the player is in: none, unless the environment variable VOODOO_COHORT names one
    // (e.g. VOODOO_COHORT="Speed Down").
    public static string GetPlayerCohort()
    {
        string cohort = Environment.GetEnvironmentVariable("VOODOO_COHORT");
        return string.IsNullOrEmpty(cohort) ? null : cohort;
    }

    public static void ShowCohortDebugMenu() => Log("cohort debug menu: " + (GetPlayerCohort() ?? "no cohort"));

    // GDPR applies, so the game offers its privacy settings.
    public static void RequestGdprApplicability(Action<bool> callback) => callback?.Invoke(true);
    public static void ShowGDPRSettings(Action onClose)
    {
        Log("GDPR settings shown");
        onClose?.Invoke();
    }

    // Premium removes the banner and interstitials; rewarded videos stay.
    public static void ShowBanner() => Log(IsPremium() ? "banner not shown (premium)" : "banner shown");
    public static void ShowCrossPromo() => Log("cross-promo shown");
    public static void HideCrossPromo() => Log("cross-promo hidden");

    public static bool IsInterstitialAvailable() => true;
    public static void ShowInterstitial(Action onComplete)
    {
        Log(IsPremium() ? "interstitial skipped (premium)" : "interstitial shown");
        onComplete?.Invoke();
    }

    public static bool IsRewardedVideoAvailable() => true;
    public static void ShowRewardedVideo(Action<bool> onComplete)
    {
        Log("rewarded video shown: completed");
        onComplete?.Invoke(true);
    }

    public static void OnGameStarted() => Log("game started");
    public static void OnGameFinished(bool levelComplete, float score) => Log("game finished: " + (levelComplete ? "complete" : "failed") + ", score " + score);

    public static bool IsPremium() => VoodooPremium.IsPremium();
    public static void EnablePremium() => VoodooPremium.EnablePremium();

    // Billing answers as a phone with no paid purchases and no store account: the store cannot be
    // opened, and restoring purchases restores nothing and reports a failure.
    static IPurchaseDelegate purchaseDelegate;
    public static void RegisterPurchaseDelegate(IPurchaseDelegate purchaseDelegate)
    {
        VoodooSauce.purchaseDelegate = purchaseDelegate;
        Log("store: purchasing unavailable");
        purchaseDelegate?.OnInitializeFailure(InitializationFailureReason.PurchasingUnavailable);
    }

    public static void RestorePurchases()
    {
        Log("restore purchases: nothing to restore");
        purchaseDelegate?.OnPurchaseFailure(null, PurchaseFailureReason.PurchasingUnavailable);
    }

    static void Log(string message) => Engine.Print("[VoodooSauce] " + message);
}
