// Stand-in for the VoodooSauce SDK's purchase side (not available here): premium is a flag saved in PlayerPrefs.
using UnityEngine;
using UnityEngine.Purchasing;

namespace Voodoo.Sauce.Internal.IAP
{
    public interface IPurchaseDelegate
    {
        void OnInitializeSuccess();
        void OnInitializeFailure(InitializationFailureReason reason);
        void OnPurchaseComplete(string productId);
        void OnPurchaseFailure(string productId, PurchaseFailureReason reason);
    }

    public static class VoodooPremium
    {
        const string PrefsPremium = "VoodooSauce.Premium"; // the key PurchaseController writes too

        public static bool IsPremium() => PlayerPrefs.GetInt(PrefsPremium) == 1;

        public static void EnablePremium()
        {
            PlayerPrefs.SetInt(PrefsPremium, 1);
            PlayerPrefs.Save();
        }
    }
}
