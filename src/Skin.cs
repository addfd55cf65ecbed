/*
 * Describes one skin's identity, unlock rule, price and appearance. Ownership is worked out on
 * each read from test settings, the unlock method and a saved per-ID flag, and Buy spends coins
 * and saves that flag.
 */
using System;
using UnityEngine;

public class Skin : ScriptableObject {

	[Header("Info")]
	public string ID;
	public string SkinName;
	public SkinUnlockMethod unlockMethod;
	public int price;
	public Achievement achievement;

	[Header("Appearance")]
	public Sprite bodySprite;
	public Sprite faceSprite;
	public Sprite faceAccentSprite;
	public bool accentBehind;
	public Sprite handSprite;
	[Range(0, 1)]
	public float handForegroundBlend;
	[Range(0, 1)]
	public float handBackgroundBlend;
	public Color color = Color.white;

	public float idleAnimationPeriod = 1f;

	public bool IsSelected { 
		get { 
			return SkinManager.Instance.currentSkin == this; 
		} 
	}

	public bool IsOwned {
		get {
			TestManager testManager = TestManager.Instance;
			// Test mode with access to all skins overrides every unlock rule.
			if (testManager.isInTestMode && testManager.accessToAllSkins) {
				return true;
			}
			switch (unlockMethod) {
			case SkinUnlockMethod.Free:
				return true;
			case SkinUnlockMethod.Coin:
				// A Coin skin priced 0 counts as owned with no saved flag.
				return price == 0 || SkinManager.GetSkinOwned(ID);
			case SkinUnlockMethod.Achievement:
				return achievement.IsEarned;
			default:
				return true;
			}
		}
	}

	public void Buy() {
		if (!CanBeBought) {
			return;
		}
		CoinManager.SpendCoins(price);
		SkinManager.SetSkinOwned(ID, true);
		AnalyticsManager.BoughtSkin(price, ID);
	}

	public bool CanBeBought {
		get {
			return CoinManager.GetCoins() >= price;
		}
	}
}
