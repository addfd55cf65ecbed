using Voodoo.Sauce.Internal;
using Voodoo.Sauce.Internal.IAP;
using Voodoo.Sauce.Internal.Utils;
using UnityEngine;
using UnityEngine.Purchasing;

public class PurchaseController : MonoBehaviour, IPurchaseDelegate
{
    public delegate void Completion();

    public TestManager testManager;
    public DialogUI dialogUI;
    public LoadingUI loadingUI;

    private const string PrefsPremium = "VoodooSauce.Premium";

    private const string TAG = "PurchaseController";

    public int extraLifeCount;
    private Completion completionAction;

    private string _noAdsBundleId = "noAds";
    private string _revivePack10Id = "RevivePack10";

    private readonly string androidNoAdsBundleID = "no_ads";
    private readonly string androidRevivePack10BundleID = "revive_pack_10";

    private void Awake()
    {
        extraLifeCount = PersistenceHelper.GetInt(PersistenceKey.ExtraLifeCount);

        if(testManager.isInTestMode && testManager.resetExtraLives)
        {
            PersistenceHelper.SetInt(PersistenceKey.ExtraLifeCount, 0);
            extraLifeCount = 0;
        }

        _noAdsBundleId = androidNoAdsBundleID;
        _revivePack10Id = androidRevivePack10BundleID;
    }

    public void IncreaseExtraLifeCount(int additionalExtraLifeCount)
    {
        extraLifeCount += additionalExtraLifeCount;
        PersistenceHelper.SetInt(PersistenceKey.ExtraLifeCount, extraLifeCount);
    }

    public void DecreaseExtraLifeCount()
    {
        extraLifeCount -= 1;
        PersistenceHelper.SetInt(PersistenceKey.ExtraLifeCount, extraLifeCount);
    }

    private void Start()
    {
        if(testManager.isInTestMode)
        {
            if(testManager.forcePremiumStatus == ForcePremiumStatus.ForceEnable)
            {
                VoodooSauce.EnablePremium();
            }
            else if(testManager.forcePremiumStatus == ForcePremiumStatus.ForceDisable)
            {
                DisablePremiumForTesting();
            }
        }

        VoodooSauce.RegisterPurchaseDelegate(this);
    }

    public void PressNoAdsButton()
    {
        if(VoodooSauce.IsPremium())
        {
            dialogUI.ShowMessage("You already upgraded to premium!");
            return;
        }

        string message = "Premium will remove banner and fullscreen ads between games; You can still watch ads to revive between games.\n";

        dialogUI.ShowMessage(message, PurchaseNoAds, "BUY");
    }

    public void PressRestoreButton()
    {
        if (VoodooSauce.IsPremium())
        {
            dialogUI.ShowMessage("You already upgraded to premium!");
            return;
        }

        RestorePurchases();
    }

    public void PurchaseNoAds()
    {
        OnPurchaseComplete(_noAdsBundleId);
    }

    public void PurchaseRevivePack10(Completion completionAction)
    {
        this.completionAction = completionAction;
        OnPurchaseComplete(_revivePack10Id);
    }

    public void RestorePurchases()
    {
        VoodooLog.Log(TAG, "Restoring purchases...");
        VoodooSauce.RestorePurchases();

        loadingUI.Show();
    }

    // Delegate methods

    public void OnInitializeSuccess()
    {
        VoodooLog.Log(TAG, $"Store has been initialized, ready to purchase no-ads. Is Premium: {VoodooPremium.IsPremium()}");
    }

    public void OnInitializeFailure(InitializationFailureReason reason)
    {
        VoodooLog.Log(TAG, $"Error while initializing store: {reason}");
    }

    public void OnPurchaseComplete(string productId)
    {
        if (productId == _noAdsBundleId)
        {
            VoodooLog.Log(TAG, $"No ads purchased!");
            VoodooPremium.EnablePremium();

            dialogUI.ShowMessage("Upgraded to Premium!");
        }
        else if (productId == _revivePack10Id)
        {
            VoodooLog.Log(TAG, "Revive pack 10 purchased!");
            
            dialogUI.ShowMessage("Got 10 Extra Lives!");
            
            IncreaseExtraLifeCount(10);
            completionAction?.Invoke();
        }

        loadingUI.Hide();
    }

    public void OnPurchaseFailure(string productId, PurchaseFailureReason reason)
    {
        VoodooLog.LogW(TAG, $"Error while purchasing no-ads. Bundle id provided: {productId}, reason: {reason}");
        dialogUI.ShowMessage("Purchase could not be completed. (" + reason + ")");

       loadingUI.Hide();
    }

    private void DisablePremiumForTesting()
    {
        PlayerPrefs.SetInt(PrefsPremium, 0);
    }
}
