/*
 * Drives the main in-game HUD and start screen: turn, win, lose, power-up, action, swipe and boss
 * messages, the special shot charge bar, level progress, coins, and the settings, sound and haptic
 * toggles. Most messages share one pattern: kill the previous DOTween sequence for that element,
 * snap its alpha to 0, then play fade in, hold and fade out, with times scaled by a duration
 * multiplier. Awake hides the top bar and start screen; Start seeds the message text pools, caches
 * the charge icon positions and registers for skin changes. Skin changes come back through
 * UpdateSkin, which recolours the tinted graphics and particles from ColorHelper.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class MainUI : MonoBehaviour, ISkinChangeListener
{
	[Header("Controllers")]
	public GameManager gameManager;
	public AudioManager audioManager;
	public PurchaseController purchaseController;

	[Header("UI Controllers")]
	public PauseUI pauseUI;
	public AdminUI adminUI;
	public DialogUI dialogUI;

	[Header("UI Elements")]
	public CanvasGroup topBarCanvasGroup;
	public CanvasGroup pauseButtonCanvasGroup;
	public Text messageText;
	public CanvasGroup messageTextCG;

	[Space(10)]
	public Graphic[] playerColoredGraphics;
	public Graphic[] enemyColoredGraphics;
	public Graphic[] alternateColoredGraphics;

	[Space(10)]
	public Text powerUpMessageText;
	public CanvasGroup powerUpMessageTextCG;

	[Space(10)]
	public CanvasGroup bossMessageCG;
	public CanvasGroup[] bossMessageElements;
	public Image bossIcon;
	public Text bossNameText;
	public Text bossTitleText;

	[Space(10)]
	public RectTransform crossPromoTransform;

	/// <summary>
	/// Actor whose colour the main message text last took, so UpdateSkin can recolour a message
	/// that is still on screen.
	/// </summary>
	ActorType lastMessageColorOwner;
	/// <summary>
	/// Message pools for mook wins, chosen by round in ShowMookWinMessage; filled once in
	/// InitWinMessages during Start.
	/// </summary>
	MagicBag<string> earlyRoundWinMessageBag;
	MagicBag<string> midRoundWinMessageBag;
	MagicBag<string> lateRoundWinMessageBag;
	MagicBag<string> aceWinMessageBag;
	MagicBag<string> perfectMessageBag;
	/// <summary>
	/// Coin rain texts are drawn with Take rather than Pick, unlike the bags above.
	/// </summary>
	MagicStack<string> coinRainMessageStack;
	/// <summary>
	/// Current fade sequence of the main message; ShowMessage and the continue methods kill it
	/// before starting a new one.
	/// </summary>
	Sequence messageAnimationSequence;

	[Space(10)]
	public CanvasGroup startScreenCanvasGroup;
	public Text startPromptText;

	[Space(10)]
	public Image upgradesButton;
	public Image upgradesProgressImage;
	public Text upgradesProgressText;
	public Image skinsButton;
	public Image skinsProgressImage;
	public Text skinsProgressText;
	public Image noAdsButton;
	public Image leaderboardButton;

	[Space(10)]
	public Image settingsButton;
	public Image restoreButton;
	public Image soundButton;
	public GameObject soundOnImage;
	public GameObject soundOffImage;
	public Image hapticButton;
	public GameObject hapticOnImage;
	public GameObject hapticOffImage;
	public GameObject shieldButton;
	public GameObject adminMenuButton;
	public GameObject extraLifeButton;
	public Text extraLifeCountText;

	[Space(10)]
	public CanvasGroup[] startScreenElements;
	public CanvasGroup[] settingsElements;
	public CanvasGroup[] nonSettingsElements;
	public CanvasGroup[] startScreenButtonElements;

	[Space(10)]
	public IncUpgradeUI incUpgradeUI;

	/// <summary>
	/// Set by ShowStartScreen and HideStartScreen; not serialized, so it always starts false.
	/// </summary>
	[NonSerialized] [Space(10)]
	public bool isShowingStartScreen;

	/// <summary>
	/// Tracks whether the settings buttons or the normal start buttons are popped in;
	/// PressSettingsButton flips it.
	/// </summary>
	bool isShowingSettingsElements;

	Sequence powerUpMessageAnimationSequence;

	[Space(10)]
	public CanvasGroup actionMessageCanvasGroup;
	public Text actionMessageText;
	public Image actionMessageIcon;

	public Sprite superCounterSprite;
	public Sprite dangerSenseSprite;
	public Sprite cheatDeathSprite;
	public Sprite reviveSprite;
	public Sprite dodgeSprite;
	public Sprite aimSprite;

	Sequence actionMessageAnimationSequence;

	[Space(10)]
	public CanvasGroup swipeMessageCanvasGroup;
	public Text swipeMessageText;
	public RectTransform swipeHandTransform;
	public Image swipeHandImage;
	public Image swipeHandTrail;
	public Text trickShotText;
	public Image trickShotImage;

	Sequence swipeMessageAnimationSequence;

	[Space(10)]
	public CanvasGroup swipeResultMessageCanvasGroup;
	public Text swipeResultMessageText;
	public Image swipeResultIcon;
	public Sprite swipeResultSuccessSprite;
	public Sprite swipeResultFailSprite;

	[Space(10)]
	public CanvasGroup specialShotChargeCanvasGroup;
	public Text specialShotChargeText;
	public Image specialShotChargeFillLeft;
	public Image specialShotChargeFillRight;
	public Image specialShotChargeIconLeft;
	public Image specialShotChargeBarBG;
	/// <summary>
	/// Resting positions captured in Start; UpdateSpecialShotCharge restores these after killing
	/// the looping shake, which leaves the icons offset.
	/// </summary>
	Vector2 specialShotChargeIconLeftPosition;
	public Image specialShotChargeIconRight;
	Vector2 specialShotChargeIconRightPosition;
	public ParticleSystem specialShotFullChargeParticles;
	public ParticleSystem specialShotChargeIncreaseParticles;
	/// <summary>
	/// Counts non-zero partial charge updates since the bar was last empty; it raises the pitch
	/// index and particle count of each charge-up effect.
	/// </summary>
	int chargeLevel;
	/// <summary>
	/// True once the bar has reached full, so repeated full updates play only sound instead of a
	/// second burst of particles.
	/// </summary>
	bool hasFullCharge;
	
	[Space(10)]
	public Text currentLevelText;
	public Text nextLevelText;
	public Image levelProgressFill;

	[Space(10)]
	public Text coinsText;
	public Image coinsImage;

	[Space(10)]
	public GameObject[] messageObjects;

	[Space(10)]
	public GameObject maxMessageObject;

	void Awake()
	{
		// Start hidden; ShowTopBar fades the bar in later over 0.25 s.
		CanvasHelper.Hide(topBarCanvasGroup);
		// Also fades the pause button in and sets isShowingStartScreen to false.
		HideStartScreen();
		specialShotChargeCanvasGroup.alpha = 0;
		levelProgressFill.fillAmount = 0;
	}

	void Start()
	{
		// With incremental upgrades on, the cross-promo is anchored to the bottom centre, 1160 up
		// on tall screens and 1240 otherwise.
		if(ABTestOptions.IncrementalUpgrades)
		{
			crossPromoTransform.anchorMin = new Vector2(0.5f, 0);
			crossPromoTransform.anchorMax = new Vector2(0.5f, 0);
			crossPromoTransform.pivot = new Vector2(0.5f, 0);
			crossPromoTransform.anchoredPosition = new Vector2(0f, UIHelper.TallScreen ? 1160 : 1240);
		}

		// Message groups start invisible so the first fade-in begins from 0.
		messageTextCG.alpha = 0;
		powerUpMessageTextCG.alpha = 0;
		bossMessageCG.alpha = 0;

		UpdateCoinsText();

		InitWinMessages();

		// After this, skin changes call UpdateSkin on this object.
		gameManager.skinManager.AddSkinChangeListener(this);

		// Must run before UpdateSpecialShotCharge, which resets the icons to these cached
		// positions.
		specialShotChargeIconLeftPosition = specialShotChargeIconLeft.rectTransform.anchoredPosition;
		specialShotChargeIconRightPosition = specialShotChargeIconRight.rectTransform.anchoredPosition;

		// The charge bar shows here only if special shots are already unlocked;
		// ShowSpecialShotChargeBar shows it later otherwise.
		if(gameManager.upgradeManager.CanThrowSpecialShots)
		{
			specialShotChargeCanvasGroup.alpha = 1;
		}

		TestManager testManager = TestManager.Instance;
		// Test mode shows the admin menu button and applies the test settings for hiding message
		// objects and the max message.
		if(testManager.isInTestMode)
		{
			adminMenuButton.gameObject.SetActive(true);
			UpdateMessageObjects(!testManager.hideUIMessages);
			UpdateMaxMessageObject(!testManager.hideMaxMessage);
		}
		else
		{
			adminMenuButton.gameObject.SetActive(false);
		}
	}

	public void PressPauseButton()
	{
		gameManager.PauseGame();
		pauseUI.Show();

		// Played after pausing and showing the pause UI, on the same call.
		audioManager.PlayButton(0);
	}

	public void ShowTopBar()
	{
		CanvasHelper.DoShow(topBarCanvasGroup, 0.25f);
	}

	public void PressAdminMenuButton()
	{
		adminUI.Show();
	}

	#region Message UI

	/// <summary>
	/// Player turns take the player colour and enemy turns the enemy colour through ShowMessage.
	/// </summary>
	public void ShowTurnMessage(ActorType actorType)
	{
		messageText.text = actorType == ActorType.Player ? "你的回合" : "对手回合";
		ShowMessage(actorType);
	}

	void InitWinMessages()
	{
		earlyRoundWinMessageBag = new MagicBag<string>(new string[] {"压碎的!", "破坏的!", "破碎的!", "粉碎的!", "断裂的!", "折断的!", "撞坏的!"});
		midRoundWinMessageBag = new MagicBag<string>(new string[] {"删除的!", "砸成碎片!", "毁坏的!", "拆毁的!", "硬破坏的!", "粉碎的!"});
		lateRoundWinMessageBag = new MagicBag<string>(new string[] {"运气好!", "职业的!", "无敌的!", "无与伦比的!", "战胜所有的!", "无所不能的!"});

		aceWinMessageBag = new MagicBag<string>(new string[] {"一流的!", "不给机会的!", "达不到的!", "终结!", "无法停止的!", "无法阻挡的"});
		perfectMessageBag = new MagicBag<string>(new string[] {"完美!", "非常完美!"});
		coinRainMessageStack = new MagicStack<string>(new string[] {"收集金币!", "很多钱!", "让我们变得富有!", "给我展示你的钱!"});
	}

	/// <summary>
	/// Rounds 1 and 2 use the early pool, round 3 the mid pool and round 4 or more the late pool;
	/// for example round 3 fails the first test and passes round &gt; 2.
	/// </summary>
	public void ShowMookWinMessage(int round)
	{
		string message;
		if(round > 3)
		{
			message = lateRoundWinMessageBag.Pick();
		}
		else if(round > 2)
		{
			message = midRoundWinMessageBag.Pick();
		}
		else
		{
			message = earlyRoundWinMessageBag.Pick();
		}

		ShowWinMessage(message);
	}

	public void ShowAceMessage()
	{
		ShowWinMessage(aceWinMessageBag.Pick());
	}

	/// <summary>
	/// Win messages are player coloured, play the positive sound and fade the text to the
	/// foreground colour.
	/// </summary>
	public void ShowWinMessage(string message, float durationMultiplier = 1)
	{
		messageText.text = message;
		ShowMessage(ActorType.Player, true, true, durationMultiplier);
	}

	public void ShowLoseMessage()
	{
		messageText.text = "游戏失败";
		ShowMessage(ActorType.Enemy, false);
	}

	public void ShowMoveLearnedMessage()
	{
		messageText.text = "不错!";
		ShowMessage(ActorType.Player, true, true);
	}

	public void ShowCatchMessage()
	{
		messageText.text = "现在接住球!";
		ShowMessage(ActorType.Player);
	}

	public void ShowTutorialCompleteMessage()
	{
		messageText.text = "教学完成!";
		ShowMessage(ActorType.Player, true, true);
	}

	public void ShowPerfectMessage()
	{
		ShowWinMessage(perfectMessageBag.Pick());
	}

	public void ShowCoinRainMessage()
	{
		// A multiplier of 2 doubles every step: 0.2 s fade in, 1.0 s hold and 1.0 s fade out, 2.2
		// s in all.
		ShowWinMessage(coinRainMessageStack.Take(), 2);
	}

	/// <summary>
	/// Shared by the turn, win, lose, catch and tutorial messages; the caller sets messageText.text
	/// first, this sets colour, animation and sound.
	/// </summary>
	void ShowMessage(ActorType actorType, bool positive = true, bool extraEffects = false, float durationMultiplier = 1)
	{
		// Set message colour
		lastMessageColorOwner = actorType;
		// Killing tweens on the text stops an earlier DOColor from fading the new colour back to
		// the foreground colour.
		messageText.DOKill();
		messageText.color = ColorManager.Instance.ColorForActorType(actorType);

		// Fade out existing animation
		if(messageAnimationSequence != null)
		{
			// Killing the sequence alone would leave the text at its current alpha; resetting to 0
			// makes every message fade in from invisible.
			messageAnimationSequence.Kill();
			messageTextCG.alpha = 0;
		}

		messageAnimationSequence = DOTween.Sequence();
		// With multiplier 1 this is 0.1 s in, 0.5 s hold and 0.5 s out, 1.1 s in all.
		messageAnimationSequence.Append(messageTextCG.DOFade(1, 0.1f * durationMultiplier));
		messageAnimationSequence.AppendInterval(0.5f * durationMultiplier);
		messageAnimationSequence.Append(messageTextCG.DOFade(0, 0.5f * durationMultiplier));

		if(extraEffects)
		{
			// The colour fade runs on its own tween, outside the sequence, and starts 0.3 s in,
			// scaled by the multiplier.
			messageText.DOColor(ColorHelper.ForegroundColor, 0.3f * durationMultiplier).SetDelay(0.3f * durationMultiplier);
		}

		// Argument 2 for positive messages and 0 for negative ones.
		audioManager.PlayButton(positive ? 2 : 0);
	}
		
	#endregion

	#region UI Sequences

	public void ShowStartScreen()
	{
		// The start screen always opens on the normal buttons, never on the settings buttons.
		isShowingSettingsElements = false;
		UpdateButtonProgress();

		// Pop starter button list back on
		CanvasHelper.DoPop(settingsElements, false, 0f, 0f, 0f);

		// The pause button fades out while the start screen fades in; HideStartScreen does the
		// reverse.
		CanvasHelper.DoShow(startScreenCanvasGroup, 0.25f);
		CanvasHelper.DoHide(pauseButtonCanvasGroup, 0.25f);

		// Display start screen elements as individuals
		CanvasHelper.DoPop(startScreenElements, true, 0.5f);

		// Show all incremental upgrades and coins
		if(ABTestOptions.IncrementalUpgrades)
		{
			incUpgradeUI.Show();
		}

		// Paired with the HideCrossPromo calls in HideStartScreen and PressShieldButton.
		VoodooSauce.ShowCrossPromo();

		// The extra life button appears only when at least one extra life is owned, showing the
		// count.
		if(purchaseController.extraLifeCount > 0)
		{
			extraLifeButton.SetActive(true);
			extraLifeCountText.text = purchaseController.extraLifeCount.ToString();
		}
		else
		{
			extraLifeButton.SetActive(false);
		}

		// The shield button needs the A/B flag, a shown count of 21 or more (strictly above 20),
		// and an interstitial ready at this moment; the check runs only when the start screen
		// opens.
		bool showAfter20 = ABTestOptions.FsForShieldAfter20 && PersistenceHelper.GetInt(PersistenceKey.FSShownCount) > 20;
		bool showWhenAvailable = showAfter20 && VoodooSauce.IsInterstitialAvailable();
		shieldButton.gameObject.SetActive(showWhenAvailable);

		isShowingStartScreen = true;
	}

	public void HideStartScreen()
	{
		CanvasHelper.DoHide(startScreenCanvasGroup, 0.25f);
		// Stops a pending fade-out of the pause button so the fade-in below is not overridden.
		pauseButtonCanvasGroup.DOKill();
		CanvasHelper.DoShow(pauseButtonCanvasGroup, 0.25f);

		if(ABTestOptions.IncrementalUpgrades)
		{
			incUpgradeUI.Hide();
		}

		VoodooSauce.HideCrossPromo();

		isShowingStartScreen = false;
	}

	/// <summary>
	/// Fills the progress bars of the skins and upgrades buttons from owned skins and current
	/// level.
	/// </summary>
	void UpdateButtonProgress()
	{
		Skin[] allSkins = gameManager.skinManager.AllSkins;
		int ownedSkins = 0;
		int totalSkins = allSkins.Length;

		foreach(Skin skin in allSkins)
		{
			if(skin.IsOwned)
			{
				ownedSkins++;
			}
		}

		skinsProgressText.text = ownedSkins + " / " + totalSkins;
		// Cast to float before dividing; integer division would give 0 for any partial count, e.g.
		// 3 / 8 skins gives 0.375 only as float.
		float skinsProgress = (float)ownedSkins / totalSkins;
		skinsProgressImage.fillAmount = skinsProgress;

		// Upgrade progress is taken as levels completed, capped at 63: level 10 shows 9 / 63
		// (about 0.14 fill), level 1 shows 0 / 63, level 80 shows 63 / 63.
		int maxLevel = 63;
		int upgradeCount = Mathf.Min(gameManager.LevelNo - 1, maxLevel);

		upgradesProgressText.text = upgradeCount + " / " + maxLevel;
		float upgradesProgress = (float)upgradeCount / maxLevel;
		upgradesProgressImage.fillAmount = upgradesProgress;
	}

	public void PressLeaderboardButton()
	{
		SocialController.ShowLeaderboardUI();
	}

	public void PressSettingsButton()
	{
		// Flipped first, so the branch below describes the state being entered.
		isShowingSettingsElements = !isShowingSettingsElements;

		if(isShowingSettingsElements)
		{
			// Icons are refreshed from the real sound and haptic state before they pop in, so they
			// match even if changed elsewhere.
			UpdateSoundButton(audioManager.soundOn);
			UpdateHapticButton(HapticFeedback.On);

			// Pop settings buttons in
			CanvasHelper.DoPop(settingsElements, true, 0.5f);
			// Pop everything else out
			CanvasHelper.DoPop(nonSettingsElements, false, 0.1f, 0.05f, 0f);
		}
		else
		{
			// Pop everything else in
			CanvasHelper.DoPop(nonSettingsElements, true, 0.5f);
			// Pop settings buttons out
			CanvasHelper.DoPop(settingsElements, false, 0.1f, 0.05f, 0f);
		}
	}

	public void PressSoundButton()
	{
		// The current state is read from which icon is active, not from audioManager, so
		// UpdateSoundButton must keep the icons in step with the setting.
		bool nowOn = !soundOnImage.activeSelf;
		audioManager.soundOn = nowOn;
		UpdateSoundButton(nowOn);
		if(nowOn)
		{
			// The click is played only when turning sound on, after the setting is stored.
			audioManager.PlayButton(1);
		}
	}

	public void PressHapticButton()
	{
		// Same scheme as PressSoundButton: icon state is the source of the toggle.
		bool nowOn = !hapticOnImage.activeSelf;
		HapticFeedback.On = nowOn;
		UpdateHapticButton(nowOn);
		if(nowOn)
		{
			// A haptic pulse confirms only the switch to on.
			HapticFeedback.Success();
		}
	}

	void UpdateSoundButton(bool on)
	{
		if(on)
		{
			soundOnImage.SetActive(true);
			soundOffImage.SetActive(false);
		}
		else
		{
			soundOnImage.SetActive(false);
			soundOffImage.SetActive(true);
		}
	}

	void UpdateHapticButton(bool on)
	{
		if(on)
		{
			hapticOnImage.SetActive(true);
			hapticOffImage.SetActive(false);
		}
		else
		{
			hapticOnImage.SetActive(false);
			hapticOffImage.SetActive(true);
		}
	}

	public void PressShieldButton()
	{
		AdManager.Instance.ShowInterstitialForShield();
		// Pops the start buttons out, hides the cross-promo and grants the shield in the same call
		// as the interstitial request.
		CanvasHelper.DoPop(startScreenButtonElements, false, 0.5f);
		VoodooSauce.HideCrossPromo();
		gameManager.player.GainShield();
	}

	#endregion

	#region Limit UI

	/// <summary>
	/// Unlike ShowMessage, this fades in over 0.1 s and then stays visible with no fade-out and no
	/// sound, until HideContinueMessage runs.
	/// </summary>
	public void ShowContinueMessage()
	{
		messageText.text = "点击开始...";
		messageText.DOKill();
		messageText.color = ColorManager.Instance.ColorForActorType(ActorType.Enemy);
		// Recorded so UpdateSkin recolours the prompt in the enemy colour while it is shown.
		lastMessageColorOwner = ActorType.Enemy;

		// Fade out existing animation
		if(messageAnimationSequence != null)
		{
			messageAnimationSequence.Kill();
			messageTextCG.alpha = 0;
		}

		messageAnimationSequence = DOTween.Sequence();
		messageAnimationSequence.Append(messageTextCG.DOFade(1, 0.1f));
	}

	/// <summary>
	/// Fades from whatever alpha the text has now to 0 over 0.3 s.
	/// </summary>
	public void HideContinueMessage()
	{
		if(messageAnimationSequence != null)
		{
			messageAnimationSequence.Kill();
		}

		messageAnimationSequence = DOTween.Sequence();
		messageAnimationSequence.Append(messageTextCG.DOFade(0, 0.3f));
	}

	public void PressExtraLifeButton()
	{
		// The current count is put into the dialog text; confirming calls BuyExtraLife.
		string message = String.Format("你拥有 {0} 额外生命.想要买10个吗?", purchaseController.extraLifeCount);
		dialogUI.ShowMessage(message, BuyExtraLife);
	}

	void BuyExtraLife()
	{
		// RevivePack10Purchased is passed as the completion callback for the purchase.
		purchaseController.PurchaseRevivePack10(RevivePack10Purchased);
	}

	void RevivePack10Purchased()
	{
		AudioManager.Instance.PlayRicherPositive(2);
		// Refreshes the start screen count after the purchase.
		extraLifeCountText.text = purchaseController.extraLifeCount.ToString();
	}

	#endregion

	#region Power Up UI

	/// <summary>
	/// Both lines get fixed texts; name and title are not used.
	/// </summary>
	public void ShowBossMessage(string name, string title)
	{
		bossNameText.text = "怪兽!!!";
		bossTitleText.text = "危险!!!";

		Color color = ColorManager.Instance.ColorForActorType(ActorType.Enemy);
		bossIcon.color = color;
		bossNameText.color = color;
		bossTitleText.color = color;

		// Fades in over 0.1 s, holds 1.8 s and fades out over 0.5 s, 2.4 s in all; the sequence is
		// not kept, so later calls do not kill it.
		Sequence animationSequence = DOTween.Sequence();
		animationSequence.Append(bossMessageCG.DOFade(1, 0.1f));
		animationSequence.AppendInterval(1.8f);
		animationSequence.Append(bossMessageCG.DOFade(0, 0.5f));

		CanvasHelper.DoPop(bossMessageElements, true, 0.5f);

		audioManager.PlayButton(0);
		// Invoke finds these methods by their name strings, so renaming PlayerButtonHigh or
		// PlayerButtonHigher stops the sounds with no compile error; with the call above they play
		// at 0, 0.1 and 0.2 s.
		Invoke("PlayerButtonHigh", 0.1f);
		Invoke("PlayerButtonHigher", 0.2f);
	}

	void PlayerButtonHigh()
	{
		audioManager.PlayButton(-1);
	}

	void PlayerButtonHigher()
	{
		audioManager.PlayButton(1);
	}

	public void ShowPlayerPowerUpMessage()
	{
		ShowPowerUpMessage(ActorType.Player);
	}

	public void ShowEnemyPowerUpMessage()
	{
		ShowPowerUpMessage(ActorType.Enemy);
	}

	void ShowPowerUpMessage(ActorType actorType)
	{
		// Player power-ups count as positive for the sound and the start side.
		bool positive = actorType == ActorType.Player;

		// Set message position & colour
		lastMessageColorOwner = actorType;

		// Player messages start at y -350 and drift to -270; enemy messages mirror this at 350 to
		// 270, both over 1.5 s.
		float msgYStart = 350;
		float msgYEnd = 270;

		if(positive)
		{
			powerUpMessageText.rectTransform.anchoredPosition = new Vector2(0, -msgYStart);
			powerUpMessageText.rectTransform.DOLocalMoveY(-msgYEnd, 1.5f);
		}
		else
		{
			powerUpMessageText.rectTransform.anchoredPosition = new Vector2(0, msgYStart);
			powerUpMessageText.rectTransform.DOLocalMoveY(msgYEnd, 1.5f);
		}

		powerUpMessageText.color = ColorManager.Instance.ColorForActorType(actorType);

		// Fade out existing animation
		if(powerUpMessageAnimationSequence != null)
		{
			// As in ShowMessage, the old sequence is killed and alpha reset so the new message
			// fades in from 0.
			powerUpMessageAnimationSequence.Kill();
			powerUpMessageTextCG.alpha = 0;
		}

		powerUpMessageAnimationSequence = DOTween.Sequence();

		// 0.1 s in, 0.9 s hold and 0.5 s out, 1.5 s in all, the same length as the drift.
		powerUpMessageAnimationSequence.Append(powerUpMessageTextCG.DOFade(1, 0.1f));
		powerUpMessageAnimationSequence.AppendInterval(0.9f);
		powerUpMessageAnimationSequence.Append(powerUpMessageTextCG.DOFade(0, 0.5f));

		// Colour fades to the foreground colour over 0.7 s after 0.3 s.
		powerUpMessageText.DOColor(ColorHelper.ForegroundColor, 0.7f).SetDelay(0.3f);

		audioManager.PlayButton(positive ? 2 : 0);
	}

	#endregion

	#region Power Up Messages

	/// <summary>
	/// Shared by the power-up action messages; callers set text and icon first, and the multiplier
	/// scales every timing, e.g. 0.2 gives 0.02 s in, 0.1 s hold and 0.1 s out.
	/// </summary>
	void ShowActionMessage(float durationMultiplier = 1, ActorType actorType = ActorType.Player)
	{
		Color color = ColorManager.Instance.ColorForActorType(actorType);

		// Set message colour
		actionMessageText.DOKill();
		actionMessageText.color = color;

		// Text and icon both have their colour tweens killed so an earlier fade cannot overwrite
		// the new colour.
		actionMessageIcon.DOKill();
		actionMessageIcon.color = color;

		// Fade out existing animation
		if(actionMessageAnimationSequence != null)
		{
			actionMessageAnimationSequence.Kill();
			actionMessageCanvasGroup.alpha = 0;
		}

		actionMessageAnimationSequence = DOTween.Sequence();
		actionMessageAnimationSequence.Append(actionMessageCanvasGroup.DOFade(1, 0.1f * durationMultiplier));
		actionMessageAnimationSequence.AppendInterval(0.5f * durationMultiplier);
		actionMessageAnimationSequence.Append(actionMessageCanvasGroup.DOFade(0, 0.5f * durationMultiplier));

		// If it's a power up addition message, fade text to a different foreground color:
		if(actorType == ActorType.Player)
		{
			// Only player messages fade to the foreground colour; enemy messages keep the enemy
			// colour until they fade out.
			actionMessageText.DOColor(ColorHelper.ForegroundColor, 0.3f * durationMultiplier).SetDelay(0.3f * durationMultiplier);
			actionMessageIcon.DOColor(ColorHelper.ForegroundColor, 0.3f * durationMultiplier).SetDelay(0.3f * durationMultiplier);
		}

		// Positive sound for every action message, enemy ones included.
		audioManager.PlayButton(2);
	}

	public void ShowSuperCounterMessage()
	{
		actionMessageText.text = "超级反击!";
		actionMessageIcon.sprite = superCounterSprite;
		// Shortened to 0.2 of the normal timing, 0.22 s in all.
		ShowActionMessage(0.2f);
	}

	public void ShowDangerSenseMessage()
	{
		actionMessageText.text = "危险!";
		actionMessageIcon.sprite = dangerSenseSprite;
		// 0.15 of the normal timing, about 0.17 s in all.
		ShowActionMessage(0.15f);
	}

	public void ShowCheatDeathMessage()
	{
		actionMessageText.text = "逃脱死亡!";
		actionMessageIcon.sprite = cheatDeathSprite;
		ShowActionMessage();
	}

	public void ShowReviveMessage()
	{
		actionMessageText.text = "第二次机会!";
		actionMessageIcon.sprite = reviveSprite;
		ShowActionMessage();
	}

	public void ShowDodgeMessage()
	{
		actionMessageText.text = "紧急传送!";
		actionMessageIcon.sprite = dodgeSprite;
		// 0.1 of the normal timing, 0.11 s in all.
		ShowActionMessage(0.1f);
	}

	public void ShowAimMessage()
	{
		actionMessageText.text = "校正目标的机会!";
		actionMessageIcon.sprite = aimSprite;
		ShowActionMessage();
	}

	/// <summary>
	/// The duration is used as the multiplier of ShowActionMessage; the text is cleared, so only
	/// the enemy coloured icon shows, and message is not used.
	/// </summary>
	public void ShowEnemyExtraLifeMessage(float duration, string message)
	{
		actionMessageText.text = "";
		actionMessageIcon.sprite = cheatDeathSprite;
		ShowActionMessage(duration, ActorType.Enemy);

		// Three sound pairs at 0.2, 0.4 and 0.6 s; Invoke relies on these method name strings
		// matching the methods below.
		Invoke("PlayExtraLifeSound1", 0.2f);
		Invoke("PlayExtraLifeSound2", 0.4f);
		Invoke("PlayExtraLifeSound3", 0.6f);
	}

	void PlayExtraLifeSound1()
	{
		audioManager.PlayButton(0);
		audioManager.PlayPositive(0);
	}

	void PlayExtraLifeSound2()
	{
		audioManager.PlayButton(-2);
		audioManager.PlayPositive(-2);
	}

	void PlayExtraLifeSound3()
	{
		audioManager.PlayButton(-1);
		audioManager.PlayPositive(-1);
	}

	#endregion

	#region Tip Messages

	/// <summary>
	/// Any direction other than Left falls into the right-swipe case through default.
	/// </summary>
	public void ShowSwipeMessage(SwipeDirection swipeDirection, float durationMultiplier = 1)
	{
		Vector2 handStartPosition;
		Vector2 handEndPosition;
		// The hand slides 600 units across, from -300 to 300 for a right swipe, in 0.075 s.
		float swipeDist = 300;
		switch(swipeDirection)
		{
			case SwipeDirection.Right:
			default:
				swipeMessageText.text = "向右滑动!";
				handStartPosition = new Vector2(-swipeDist, 0);
				handEndPosition = new Vector2(swipeDist, 0);
				// The trail is turned 180 degrees for a right swipe so it points behind the moving
				// hand.
				swipeHandTrail.transform.rotation = Quaternion.Euler(0, 0, 180);
				break;
			case SwipeDirection.Left:
				swipeMessageText.text = "向左滑动!";
				handStartPosition = new Vector2(swipeDist, 0);
				handEndPosition = new Vector2(-swipeDist, 0);
				swipeHandTrail.transform.rotation = Quaternion.Euler(0, 0, 0);
				break;
		}
		swipeHandTransform.anchoredPosition = handStartPosition;
		swipeHandTransform.DOAnchorPos(handEndPosition, 0.075f);

		// Set message colour
		Color color = ColorManager.Instance.ColorForActorType(ActorType.Player);
		Color endColor = ColorHelper.ForegroundColor;
		swipeMessageText.color = color;
		swipeHandImage.color = color;
		swipeHandTrail.color = endColor;
		trickShotText.color = endColor;
		trickShotImage.color = endColor;

		Color fadeInColor = ColorHelper.ForegroundColor;
		swipeMessageText.DOColor(fadeInColor, 0.3f * durationMultiplier).SetDelay(0.3f * durationMultiplier);
		swipeHandImage.DOColor(fadeInColor, 0.3f * durationMultiplier).SetDelay(0.3f * durationMultiplier);
		swipeHandTrail.DOColor(fadeInColor, 0.3f * durationMultiplier).SetDelay(0.3f * durationMultiplier);

		// Fade out existing animation
		if(swipeMessageAnimationSequence != null)
		{
			// Reset as in ShowMessage so a repeated tip restarts from invisible.
			swipeMessageAnimationSequence.Kill();
			swipeMessageCanvasGroup.alpha = 0;
		}

		swipeMessageAnimationSequence = DOTween.Sequence();
		// With multiplier 1: 0.05 s in, 0.55 s hold and 0.5 s out.
		swipeMessageAnimationSequence.Append(swipeMessageCanvasGroup.DOFade(1, 0.05f * durationMultiplier));
		swipeMessageAnimationSequence.AppendInterval(0.55f * durationMultiplier);
		swipeMessageAnimationSequence.Append(swipeMessageCanvasGroup.DOFade(0, 0.5f * durationMultiplier));
	}

	public void ShowSwipeResult(bool success, string message)
	{
		// Every step below is scaled by 0.25: 0.025 s in, 0.125 s hold and 0.125 s out; the icon
		// grows to twice its size over 0.25 s.
		float animationDuration = 0.25f;

		// Kill the existing swipe message
		swipeMessageAnimationSequence.Kill();
		swipeMessageCanvasGroup.alpha = 0;

		// Setup the result message
		swipeResultIcon.sprite = success ? swipeResultSuccessSprite : swipeResultFailSprite;
		swipeResultMessageText.text = message;

		// A local sequence that shadows the field of the same name; it is not stored, so later
		// calls do not kill it.
		Sequence messageAnimationSequence = DOTween.Sequence();
		messageAnimationSequence.Append(swipeResultMessageCanvasGroup.DOFade(1, 0.1f * animationDuration));
		messageAnimationSequence.AppendInterval(0.5f * animationDuration);
		messageAnimationSequence.Append(swipeResultMessageCanvasGroup.DOFade(0, 0.5f * animationDuration));

		// Successes use the player colour, failures the foreground colour.
		Color color = success ? ColorManager.Instance.ColorForActorType(ActorType.Player) : ColorHelper.ForegroundColor;
		swipeResultMessageText.color = color;
		swipeResultIcon.color = color;

		// Scale the success icon if needed
		swipeResultIcon.transform.localScale = Vector3.one;

		if(success)
		{
			swipeResultIcon.transform.DOScale(2, 1 * animationDuration);

			// Play extra particles
			PlaySpecialShotChargeUpEffect(chargeLevel, 30);
		}
	}

	#endregion

	#region Special Shot Charge

	/// <summary>
	/// Charge runs from 0 to 1; each of the two fills gets half of it, e.g. 0.6 gives 0.3 to each
	/// half.
	/// </summary>
	public void UpdateSpecialShotCharge(float charge)
	{
		float fadeDuration = 0.15f;

		specialShotChargeFillLeft.DOFillAmount(charge / 2, fadeDuration).SetEase(Ease.InOutBack);
		specialShotChargeFillRight.DOFillAmount(charge / 2, fadeDuration).SetEase(Ease.InOutBack);

		// Kill the current shaking effect
		specialShotChargeIconLeft.transform.DOKill();
		specialShotChargeIconRight.transform.DOKill();

		// Reset the charge icon positions
		specialShotChargeIconLeft.rectTransform.anchoredPosition = specialShotChargeIconLeftPosition;
		specialShotChargeIconRight.rectTransform.anchoredPosition = specialShotChargeIconRightPosition;

		// At 1 or more, the bar is full: icons shake and the full charge particles play.
		if(charge >= 1)
		{
			specialShotChargeText.text = "特殊一击准备!";

			specialShotChargeIconLeft.transform.DOShakePosition(0.5f, 5, 20, 90, false, true).SetLoops(-1);
			specialShotChargeIconRight.transform.DOShakePosition(0.5f, 5, 20, 90, false, true).SetLoops(-1);

			specialShotFullChargeParticles.Play();

			// A repeated full update plays only sound, at two steps above chargeLevel; the first
			// full update plays particles at one step above.
			if(hasFullCharge)
			{
				PlaySpecialShotChargeUpEffect(chargeLevel + 2, 30, true); // Sound only
			}
			else
			{
				hasFullCharge = true;
				PlaySpecialShotChargeUpEffect(chargeLevel + 1, 30); // Gets louder as it fills up
			}
		}
		else
		{
			// Anything below full clears the full flag, so the next time the bar fills it plays
			// particles again.
			hasFullCharge = false;

			// An empty bar resets the pitch count; a partial update plays at the current level and
			// then advances it, e.g. levels 0, 1, 2 for three successive gains.
			if(MathHelper.IsApproximatelyZero(charge))
			{
				chargeLevel = 0;
			}
			else
			{
				PlaySpecialShotChargeUpEffect(chargeLevel, 20);
				chargeLevel++;
			}

			specialShotChargeText.text = "SPECIAL SHOT CHARGE";

			// End the particle effect if we had one
			specialShotFullChargeParticles.Stop();

			// Play a particle effect at the sides of the bar
			specialShotChargeIncreaseParticles.Play();
		}
	}

	public void ShowSpecialShotChargeBar()
	{
		specialShotChargeCanvasGroup.alpha = 1;
	}

	/// <summary>
	/// The pitch index is level + 5 minus the special shot period, capped at 16; with level 3 and a
	/// period of 5 the index is 3 and (3 + 5) * 10 + 20 = 100 particles are emitted.
	/// </summary>
	void PlaySpecialShotChargeUpEffect(int level, int additionalParticleCount, bool soundOnly = false)
	{
		int audioIndex = Mathf.Min(level + 5 - gameManager.upgradeManager.SpecialShotPeriod, 16);
		audioManager.PlayPositive(audioIndex);

		if(!soundOnly)
		{
			// Particle count follows the sound index, so higher charge gives both a higher index
			// and more particles.
			specialShotChargeIncreaseParticles.Emit((audioIndex + 5) * 10 + additionalParticleCount);
		}
	}

	#endregion

	#region Level Progress UI

	/// <summary>
	/// Shows the level and the one after it, e.g. 7 and 8.
	/// </summary>
	public void UpdateLevelText(int level)
	{
		currentLevelText.text = level.ToString();
		nextLevelText.text = (level + 1).ToString();
	}

	public void UpdateProgress()
	{
		// Rounds already finished in this level; round 1 gives 0 and snaps the fill empty with no
		// tween.
		int levelProgress = gameManager.round - 1;
		if(levelProgress == 0)
		{
			levelProgressFill.fillAmount = 0;
		}
		else
		{
			// Otherwise the fill tweens to finished rounds over level length, e.g. round 3 of 5
			// gives 2 / 5 = 0.4 over 0.25 s.
			levelProgressFill.DOFillAmount((float)levelProgress / gameManager.currentLevelLength, 0.25f).SetEase(Ease.InOutBack);
		}
	}

	#endregion

	#region Coins UI

	public void UpdateCoinsText()
	{
		coinsText.text = CoinManager.GetCoins().ToString();

		// The punch is killed and the y reset to 0 first, so quick repeated updates do not stack
		// offsets.
		coinsImage.rectTransform.DOKill();
		coinsImage.rectTransform.anchoredPosition = new Vector2(coinsImage.rectTransform.anchoredPosition.x, 0);
		coinsImage.rectTransform.DOPunchPosition(Vector3.up * 20, 0.2f).SetEase(Ease.InOutCirc);
	}

	#endregion

	/// <summary>
	/// Called through ISkinChangeListener after Start registers this object with the skin manager.
	/// </summary>
	public void UpdateSkin(Skin skin)
	{
		UpdatePlayerColoredGraphics();
		UpdateEnemyColoredGraphics();
		UpdateAlternateColoredGraphics();

		// Only a message still visible is recoloured, using the actor that last set its colour.
		if(!MathHelper.IsApproximatelyZero(messageTextCG.alpha))
		{
			messageText.color = ColorManager.Instance.ColorForActorType(lastMessageColorOwner);
		}

		Color barColor = ColorHelper.PlayerColor;
		// The bar background is halfway between the player colour and the background colour.
		specialShotChargeBarBG.color = Color.Lerp(barColor, ColorHelper.BackgroundColor, 0.5f);

		// Charge particles get a gradient from a lightened player colour (80% toward the
		// foreground) at 0.3 to the alternate player colour at 1.
		Color lightBarColor = Color.Lerp(barColor, ColorHelper.ForegroundColor, 0.8f);
		Color alternateColor = ColorHelper.AlternatePlayerColor;
		ParticleSystem.MinMaxGradient newParticleGradient = new ParticleSystem.MinMaxGradient(new Gradient
		{
			mode = GradientMode.Blend,
			colorKeys = new GradientColorKey[] {
				new GradientColorKey(lightBarColor, 0.3f),
				new GradientColorKey(alternateColor, 1)
			}
		});
		newParticleGradient.mode = ParticleSystemGradientMode.TwoGradients;

		// Particle main modules are structs that write through to the system, so assigning
		// startColor on the local copy changes the particles.
		var fullChargeParticleMain = specialShotFullChargeParticles.main;
		fullChargeParticleMain.startColor = newParticleGradient;

		var chargeIncreaseParticleMain = specialShotChargeIncreaseParticles.main;
		chargeIncreaseParticleMain.startColor = newParticleGradient;
	}

	void UpdatePlayerColoredGraphics()
	{
		Color color = ColorHelper.PlayerColor;
		foreach(Graphic graphic in playerColoredGraphics)
		{
			graphic.color = color;
		}
	}

	void UpdateEnemyColoredGraphics()
	{
		Color color = ColorHelper.EnemyColor;
		foreach(Graphic graphic in enemyColoredGraphics)
		{
			graphic.color = color;
		}
	}

	void UpdateAlternateColoredGraphics()
	{
		Color color = ColorHelper.AlternatePlayerColor;
		foreach(Graphic graphic in alternateColoredGraphics)
		{
			graphic.color = color;
		}
	}

	/// <summary>
	/// Shows or hides every object in messageObjects together; Start calls it in test mode.
	/// </summary>
	public void UpdateMessageObjects(bool isShown)
	{
		foreach(GameObject obj in messageObjects)
		{
			obj.SetActive(isShown);
		}
	}

	public void UpdateMaxMessageObject(bool isShown)
	{
		maxMessageObject.SetActive(isShown);
	}
}
