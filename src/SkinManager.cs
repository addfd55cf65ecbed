/*
 * Singleton that holds the selected skin, saves it and each skin's owned flag in PlayerPrefs, and
 * pushes changes to the ColorManager and then to registered listeners. Awake restores the saved
 * selection by matching its ID against the shop skins plus every achievement reward skin, so it
 * relies on GameManager.Instance and its achievement manager being ready.
 */
using System.Collections.Generic;
using UnityEngine;

public class SkinManager : MonoBehaviour {

	#region Singleton

	public static SkinManager Instance {get; private set;}

	private void Awake() {
		// A duplicate is destroyed but still runs the rest of Awake, as no return follows.
		if (Instance != null && Instance != this) {
			Destroy(gameObject);
		}
		else {
			Instance = this;
		}

		listeners = new List<ISkinChangeListener>();

		string currentSkinID = GetCurrenSkinID();
		foreach (Skin s in AllSkins) {
			if (s.ID == currentSkinID) {
				currentSkin = s;
				break;
			}
		}
	}
	#endregion

	public Skin currentSkin;
	public Skin[] skins;
	public ColorManager colorManager;

	public List<ISkinChangeListener> listeners;

	private static readonly string CurrentSkinIDKey = "CurrentSkinIDKey";
	private static readonly string SkinOwnedIDKeyPrefix = "SkinOwned_";

	public Skin[] AllSkins {
		get {
			List<Skin> allSkins = new List<Skin>();
			allSkins.AddRange(skins);
			Achievement[] achievements = GameManager.Instance.achievementManager.achievements;
			foreach (Achievement a in achievements) {
				allSkins.Add(a.rewardSkin);
			}
			return allSkins.ToArray();
		}
	}

	public void AddSkinChangeListener(ISkinChangeListener listener) {
		listeners.Add(listener);
		// A new listener gets the current skin at once rather than waiting for the next change.
		listener.UpdateSkin(currentSkin);
	}

	private void BroadcastSkinChange() {
		colorManager.UpdateSkin(currentSkin);
		foreach (ISkinChangeListener l in listeners) {
			l.UpdateSkin(currentSkin);
		}
	}

	public void UpdateSkin(Skin skin) {
		currentSkin = skin;
		SetCurrentSkinID(skin.ID);
		BroadcastSkinChange();
	}

	public bool HasEnoughCoinsToBuyASkin() {
		// Only shop skins are scanned; e.g. unowned prices 30 and 10 with 15 coins give a lowest
		// price of 10, so true, while all skins owned gives false.
		int lowestSkinPrice = int.MaxValue;
		bool allSkinsOwned = true;
		foreach (Skin s in skins) {
			if (!s.IsOwned) {
				allSkinsOwned = false;
				if (s.price < lowestSkinPrice) {
					lowestSkinPrice = s.price;
				}
			}
		}
		if (allSkinsOwned) {
			return false;
		}
		return lowestSkinPrice <= CoinManager.GetCoins();
	}

	private static string GetCurrenSkinID() {
		return PlayerPrefs.GetString(CurrentSkinIDKey);
	}

	private static void SetCurrentSkinID(string skinID) {
		PlayerPrefs.SetString(CurrentSkinIDKey, skinID);
		PlayerPrefs.Save();
	}

	public static bool GetSkinOwned(string ID) {
		// A missing key reads as 0, so skins start unowned.
		return PlayerPrefs.GetInt(SkinOwnedIDKeyPrefix + ID) != 0;
	}

	public static void SetSkinOwned(string ID, bool owned) {
		PlayerPrefs.SetInt(SkinOwnedIDKeyPrefix + ID, owned ? 1 : 0);
		PlayerPrefs.Save();
	}

	public void ResetProgress() {
		foreach (Skin s in skins) {
			SetSkinOwned(s.ID, false);
		}
		currentSkin = skins[0];
		SetCurrentSkinID(currentSkin.ID);
	}
}
