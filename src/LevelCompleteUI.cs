/*
 * Drives the end-of-level screen. Show picks one of three panels: the newest upgrade, earned skin
 * rewards, or the continue panel with coin totals. It pops the chosen canvas groups after an
 * optional progress-bar delay. The upgrade and skin panels are stepped through by their done
 * buttons, which share achievements and achievementIndex so each earned skin is shown once before
 * the continue panel appears. The continue panel counts coins up in a coroutine and may then start
 * a looping pulse on the skins button. Skin changes arrive through the listener interface.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Registered with the skin manager in Start, so UpdateSkin recolors coloredGraphics whenever the
/// skin changes.
/// </summary>
public class LevelCompleteUI : MonoBehaviour, ISkinChangeListener
{
    [Header("Controllers")]
    public GameManager gameManager;
    public AudioManager audioManager;
    public UpgradeManager upgradeManager;
    public SkinsUI skinsUI;
    public UpgradesUI upgradesUI;

    [Header("UI Elements")]
    public CanvasGroup canvasGroup;
    public Text levelText;
    public Text levelCompleteLabel;

    [Space(10)]
    public CanvasGroup[] mainCanvasGroups;

    [Space(10)]
    public Graphic[] coloredGraphics;
    public Graphic[] enemyColoredGraphics;

    [Header("Level Progress Bar")]
    public CanvasGroup levelProgressBarCanvasGroup;
    public Text currentLevelText;
    public Text nextLevelText;
    public Image levelProgressFill;

    [Header("Continue UI Elements")]
    public CanvasGroup continueCanvasGroup;
    public Text coinsText;
    public Text continueButtonText;
    public RectTransform skinsButton;
    public Image upgradesButton;

    [Space(10)]
    public Image upgradesProgressImage;
    public Text upgradesProgressText;
    public Image skinsProgressImage;
    public Text skinsProgressText;

    [Space(10)]
    public CanvasGroup doubleCoinButtonCanvasGroup;
    public Text addedCoinText;
    public CanvasGroup addedCoinCanvasGroup;

    [Space(10)]
    public CanvasGroup[] continueUICanvasGroups;

    [Header("Upgrade UI Elements")]
    public CanvasGroup upgradeCanvasGroup;
    public Text upgradeTitleText;
    public Text upgradeDescriptionText;
    public Image upgradeIconImage;

    [Space(10)]
    public CanvasGroup[] upgradeUICanvasGroups;

    [Header("Skin UI Elements")]
    public CanvasGroup skinCanvasGroup;
    public Text skinUnlockedLabel;
    public Text skinTitleText;
    public Text achievementDescriptionText;
    public Image skinBodyImage;
    public Image skinFaceImage;
    public Image skinFaceAccentImage;
    public Image skinDoneButton;

    [Space(10)]
    public CanvasGroup[] skinUICanvasGroups;

    /// <summary>
    /// Stored by Show and read by PressContinueButton to choose between advancing to the next level
    /// and restarting.
    /// </summary>
    private bool levelComplete;
    /// <summary>
    /// Achievements earned this level, captured in Show and walked in order by UpdateSkinSection.
    /// </summary>
    private Achievement[] achievements;
    /// <summary>
    /// Index of the next achievement to display; UpdateSkinSection advances it, so
    /// HasMoreSkinsToShow turns false after the last one.
    /// </summary>
    private int achievementIndex;
    /// <summary>
    /// Set in Show and read by IncrementCoins once the count-up ends; true when achievements were
    /// earned, or when a skin is affordable and the button has not been pulsed before.
    /// </summary>
    private bool shouldHighlightSkins;
    /// <summary>
    /// Looping pulse tween on the skins button; null whenever no pulse is running.
    /// </summary>
    private Sequence skinsButtonSeq;
    /// <summary>
    /// Set by HighlightSkinsButton and never reset, so affordability alone pulses the button only
    /// once for this component's lifetime.
    /// </summary>
    private bool hasHighlightedSkinsButton;

    /// <summary>
    /// Standard Mono
    /// </summary>
    void Start()
    {
        // Registering here is what lets the skin manager call UpdateSkin on this screen.
        gameManager.skinManager.AddSkinChangeListener(this);

        // The screen stays hidden until Show is called.
        CanvasHelper.Hide(canvasGroup);

        // For testing
        if (TestManager.Instance.showLevelCompleteScreen)
        {
            // Test path: forces the complete state and opens the screen after one second through
            // ShowComplete.
            gameManager.gameState = GameState.Complete;
            Invoke("ShowComplete", 1.0f);
        }
    }

    /// <summary>
    /// For testing
    /// </summary>
    void ShowComplete()
    {
        Show(true);
    }

    /// <summary>
    /// Shows itself
    /// </summary>
    public void Show(bool levelComplete = true)
    {
        this.levelComplete = levelComplete;

        continueButtonText.text = levelComplete ? "下一关" : "重玩";

        UpdateEnemyColoredGraphics();

        int levelNum= gameManager.LevelNo;

        CanvasHelper.DoShow(canvasGroup, 0.25f, 0.0f);

        // Resets the "+N" coin label to invisible at y=0, so AnimateCoins can slide it up to 80
        // again on each showing.
        addedCoinCanvasGroup.alpha = 0.0f;
        addedCoinText.rectTransform.anchoredPosition = new Vector2(addedCoinText.rectTransform.anchoredPosition.x, 0);

        int coinsCollectedThisLevel = gameManager.coinManager.GetCoinsCollectedThisLevel();
        // The double-coin offer appears only when coins were collected this level.
        doubleCoinButtonCanvasGroup.gameObject.SetActive(coinsCollectedThisLevel > 0);

        // A completed level waits 0.6 s for the progress bar to fill, while the other variant pops
        // its content at once. The same delay times PlayRewardAudio and the DoPop below.
        float delay = levelComplete ? 0.6f : 0.0f;

        if (levelComplete)
        {
            levelProgressBarCanvasGroup.alpha = 1.0f;
            currentLevelText.text = levelNum.ToString();
            nextLevelText.text = (levelNum + 1).ToString();

            levelProgressFill.fillAmount = 0.0f;
            // The fill goes from 0 to 1 over the same 0.6 s, and the bar then fades out in 0.1 s
            // starting right after.
            levelProgressFill.DOFillAmount(1.0f, delay).SetEase(Ease.InSine);

            levelProgressBarCanvasGroup.DOFade(0.0f, 0.1f).SetDelay(delay);

            AudioManager.Instance.PlaySuccess();
            levelText.text = "关卡 " + levelNum;
            levelCompleteLabel.text = "完成!";
        }
        else
        {
            levelProgressBarCanvasGroup.alpha = 0.0f;
            levelText.text = "奖励";
            levelCompleteLabel.text = "收获!";
        }
        Invoke("PlayRewardAudio", delay);

        Upgrade newestUpgrade = upgradeManager.GetNewestUpgrade();
        achievements = gameManager.achievementManager.AchievementsEarnedThisLevel;
        achievementIndex = 0;
        // Computed before any panel shows, because IncrementCoins reads it only when the count-up
        // ends.
        shouldHighlightSkins = achievements.Length > 0 || (gameManager.skinManager.HasEnoughCoinsToBuyASkin() && !hasHighlightedSkinsButton);

        // mainCanvasGroups always pop; the branch below appends the groups of the one panel it
        // chose.
        System.Collections.Generic.List<CanvasGroup> canvasGroupList = new System.Collections.Generic.List<CanvasGroup>(mainCanvasGroups);

        // Priority is a new upgrade (only after a completed level), then unseen skin rewards, then
        // the continue panel. For example, the reward variant with two earned achievements skips
        // the upgrade and shows the first skin.
        if (newestUpgrade != null && levelComplete)
        {
            CanvasHelper.Hide(continueCanvasGroup);
            CanvasHelper.Show(upgradeCanvasGroup);
            CanvasHelper.Hide(skinCanvasGroup);

            upgradeTitleText.text = newestUpgrade.title;
            upgradeDescriptionText.text = newestUpgrade.description;
            upgradeIconImage.sprite = newestUpgrade.icon;

            canvasGroupList.AddRange(upgradeUICanvasGroups);
        }
        else if(HasMoreSkinsToShow)
        {
            CanvasHelper.Hide(continueCanvasGroup);
            CanvasHelper.Hide(upgradeCanvasGroup);
            CanvasHelper.Show(skinCanvasGroup);

            // Fills the panel from achievements[0] and advances achievementIndex to 1.
            UpdateSkinSection();

            canvasGroupList.AddRange(skinUICanvasGroups);
        }
        else
        {
            CanvasHelper.Show(continueCanvasGroup);
            CanvasHelper.Hide(upgradeCanvasGroup);
            CanvasHelper.Hide(skinCanvasGroup);

            UpdateButtonProgress();

            canvasGroupList.AddRange(continueUICanvasGroups);

            // The coin count-up starts here only for the continue panel; the other panels start it
            // from their done buttons.
            AnimateCoins(0.75f);
        }
        CanvasGroup[] canvasGroups = canvasGroupList.ToArray();
        CanvasHelper.DoPop(canvasGroups, true, 0.5f, 0.1f, delay);

        Color enemyColor = ColorManager.Instance.enemyColor;
        foreach (Graphic enemyColoredGraphic in enemyColoredGraphics)
        {
            enemyColoredGraphic.color = enemyColor;
        }
    }

    void PlaySuccess2()
    {
        AudioManager.Instance.PlayPositive(5);
        AudioManager.Instance.PlayButton(5);
    }

    /// <summary>
    /// Plays four button tones at 0.2, 0.4, 0.6 and 0.7 s after the call, with indices 3, 1, 4 and
    /// 5.
    /// </summary>
    void PlayRewardAudio()
    {
        float delay = 0.2f;
        Invoke("PlayPositive1", delay * 1.0f);
        Invoke("PlayPositive2", delay * 2.0f);
        Invoke("PlayPositive3", delay * 3.0f);
        Invoke("PlayPositive4", delay * 3.5f);
    }

    void PlayPositive1()
    {
        AudioManager.Instance.PlayButton(3);
    }

    void PlayPositive2()
    {
        AudioManager.Instance.PlayButton(1);
    }

    void PlayPositive3()
    {
        AudioManager.Instance.PlayButton(4);
    }

    void PlayPositive4()
    {
        AudioManager.Instance.PlayButton(5);
    }

    /// <summary>
    /// Hides itself
    /// </summary>
    public void Hide()
    {
        CanvasHelper.DoHide(canvasGroup, 0.25f, 0.0f);
    }

    /// <summary>
    /// Closes the upgrade panel and moves on to skin rewards if any remain, otherwise to the
    /// continue panel and its coin count-up.
    /// </summary>
    public void PressUpgradeDoneButton()
    {
        CanvasHelper.DoHide(upgradeCanvasGroup, 0.25f, 0.0f);

        // Restarts the walk at the first earned achievement, since Show skipped the skin branch
        // when it showed an upgrade.
        achievementIndex = 0;
        if (HasMoreSkinsToShow)
        {
            ShowSkinSection();
        }
        else
        {
            UpdateButtonProgress();
            CanvasHelper.Show(continueCanvasGroup);
            CanvasHelper.DoPop(continueUICanvasGroups, true, 0.5f, 0.1f, 0.0f);
            AnimateCoins(0.25f);
        }

        audioManager.PlayButton(1);
    }

    /// <summary>
    /// True while achievementIndex has not passed the last earned achievement; with no achievements
    /// it is false.
    /// </summary>
    private bool HasMoreSkinsToShow
    {
        get
        {
            return achievements.Length > achievementIndex;
        }
    }

    /// <summary>
    /// Used for skin panels reached through a done button. Unlike Show, it replays the reward tones
    /// and pops only the skin groups, with no delay.
    /// </summary>
    private void ShowSkinSection()
    {
        PlayRewardAudio();

        CanvasHelper.Hide(continueCanvasGroup);
        CanvasHelper.Hide(upgradeCanvasGroup);
        CanvasHelper.Show(skinCanvasGroup);

        UpdateSkinSection();

        CanvasHelper.DoPop(skinUICanvasGroups, true, 0.5f, 0.1f, 0.0f);
    }

    /// <summary>
    /// Requires HasMoreSkinsToShow to be true, otherwise the array index is out of range; each call
    /// consumes one achievement.
    /// </summary>
    private void UpdateSkinSection()
    {
        Achievement achievement = achievements[achievementIndex];
        Skin skin = achievement.rewardSkin;

        Sprite bodySprite = skin.bodySprite;
        // The image is made square at the sprite's pixel width; for example, a 128-wide sprite
        // gives a 128×128 box.
        skinBodyImage.rectTransform.sizeDelta = Vector2.one * bodySprite.rect.width;

        skinBodyImage.sprite = bodySprite;
        skinBodyImage.color = skin.color;

        if(skin.faceSprite != null)
        {
            Sprite faceSprite = skin.faceSprite;
            skinFaceImage.rectTransform.sizeDelta = Vector2.one * faceSprite.rect.width;

            skinFaceImage.sprite = faceSprite;
            skinFaceImage.enabled = true;
        }
        else
        {
            skinFaceImage.enabled = false;
        }

        if (skin.faceAccentSprite != null)
        {
            Sprite faceAccentSprite = skin.faceAccentSprite;
            skinFaceAccentImage.rectTransform.sizeDelta = Vector2.one * faceAccentSprite.rect.width;

            skinFaceAccentImage.sprite = faceAccentSprite;
            skinFaceAccentImage.enabled = true;
        }
        else
        {
            skinFaceAccentImage.enabled = false;
        }

        // Swapping puts the accent sprite in the face image's draw slot and the face sprite in the
        // accent slot. The colors flip too, so each sprite keeps its own foreground or background
        // color.
        if (skin.accentBehind)
        {
            // Swap the sprites
            Sprite tempSprite = skinFaceImage.sprite;
            skinFaceImage.sprite = skinFaceAccentImage.sprite;
            skinFaceAccentImage.sprite = tempSprite;

            skinFaceImage.color = ColorHelper.ForegroundColor;
            skinFaceAccentImage.color = ColorHelper.BackgroundColor;
        }
        else
        {
            skinFaceImage.color = ColorHelper.BackgroundColor;
            skinFaceAccentImage.color = ColorHelper.ForegroundColor;
        }

        skinTitleText.text = skin.SkinName;
        skinUnlockedLabel.color = skin.color;
        skinDoneButton.color = skin.color;

        achievementDescriptionText.text = achievement.SuccessMessage;

        // Advancing here is what lets PressSkinDoneButton step to the next achievement.
        achievementIndex++;
    }

    /// <summary>
    /// Shows the next earned skin; after the last one it closes the skin panel and opens the
    /// continue panel.
    /// </summary>
    public void PressSkinDoneButton()
    {
        if (HasMoreSkinsToShow)
        {
            ShowSkinSection();
        }
        else
        {
            UpdateButtonProgress();
            CanvasHelper.DoHide(skinCanvasGroup, 0.25f, 0.0f);
            CanvasHelper.Show(continueCanvasGroup);
            CanvasHelper.DoPop(continueUICanvasGroups, true, 0.5f, 0.1f, 0.0f);
            AnimateCoins(0.25f);
        }

        audioManager.PlayButton(1);
    }

    private void AnimateCoins(float delay)
    {
        int coins = CoinManager.GetCoins();
        int addedCoins = gameManager.coinManager.GetCoinsCollectedThisLevel();

        AnimateCoins(coins, addedCoins, delay);
    }

    /// <summary>
    /// coinsText first shows the stored total minus addedCoins, and IncrementCoins then counts up
    /// by one every 0.02 s after delay. For example, a total of 150 with 20 added shows 130 and
    /// reaches 150 after about 0.4 s.
    /// </summary>
    private void AnimateCoins(int coins, int addedCoins, float delay)
    {
        coinsText.color = ColorHelper.ForegroundColor;
        coinsText.text = (CoinManager.GetCoins() - addedCoins).ToString();

        if(addedCoins > 0)
        {
            addedCoinText.text = "+" + addedCoins;

            float fadeTime = 0.3f;
            // The "+N" label rises to y=80 while fading in over 0.3 s, starting together with the
            // count-up.
            addedCoinText.rectTransform.DOAnchorPosY(80.0f, fadeTime).SetDelay(delay);
            addedCoinCanvasGroup.DOFade(1.0f, fadeTime).SetDelay(delay);
        }

        StartCoroutine(IncrementCoins(coins, addedCoins, delay));
    }

    /// <summary>
    /// Pulses to 1.05, 1.0, 1.1 and 1.0 in 0.1 s steps, then pauses 0.6 s, repeating endlessly via
    /// SetLoops(-1) until StopHighlightingSkinsButton kills it.
    /// </summary>
    private void HighlightSkinsButton()
    {
        hasHighlightedSkinsButton = true;

        // Kills any running pulse first, so two sequences never drive the same transform.
        StopHighlightingSkinsButton();

        Ease scaleEase = Ease.InOutSine;

        skinsButtonSeq = DOTween.Sequence();
        skinsButtonSeq.Append(skinsButton.transform.DOScale(1.05f, 0.1f).SetEase(Ease.OutQuad));
        skinsButtonSeq.Append(skinsButton.transform.DOScale(1.0f, 0.1f).SetEase(scaleEase));
        skinsButtonSeq.Append(skinsButton.transform.DOScale(1.1f, 0.1f).SetEase(Ease.OutQuad));
        skinsButtonSeq.Append(skinsButton.transform.DOScale(1.0f, 0.1f).SetEase(scaleEase));
        skinsButtonSeq.AppendInterval(0.6f);

        skinsButtonSeq.SetLoops(-1);

        skinsButtonSeq.Play();
    }

    private void StopHighlightingSkinsButton()
    {
        if (skinsButtonSeq != null)
        {
            skinsButtonSeq.Kill();
            skinsButtonSeq = null;
        }

        // Scale is reset because a pulse killed midway could leave the button enlarged.
        skinsButton.transform.localScale = Vector3.one;
    }

    /// <summary>
    /// Waits delay, then writes each intermediate total. When addedCoins is zero, the loop is
    /// skipped and only the highlight check runs.
    /// </summary>
    private IEnumerator IncrementCoins(int coins, int addedCoins, float delay)
    {
        yield return new WaitForSeconds(delay);

        for (int i = 0; i < addedCoins; i++)
        {
            coinsText.text = (coins - addedCoins + i + 1).ToString();
            yield return new WaitForSeconds(0.02f);
        }

        if(shouldHighlightSkins)
        {
            HighlightSkinsButton();
        }
    }

    /// <summary>
    /// Stops the pulse and hides this screen before handing control back, then asks AdManager
    /// whether an interstitial is due.
    /// </summary>
    public void PressContinueButton()
    {
        StopHighlightingSkinsButton();

        Hide();

        audioManager.PlayButton(2);

        if(levelComplete)
            gameManager.ContinueToNextLevel();
        else
            gameManager.RestartGame();

        AdManager.Instance.CheckForInterstitialAfterLevelComplete();
    }

    public void PressSkinsButton()
    {
        skinsUI.Show(true);
        audioManager.PlayButton(2);

        StopHighlightingSkinsButton();
    }

    public void PressUpgradesButton()
    {
        upgradesUI.Show(true);
        audioManager.PlayButton(2);
    }

    public void PressDoubleCoinButton()
    {
        // DoubleCoins runs as the interstitial's completion callback.
        VoodooSauce.ShowInterstitial(DoubleCoins);
    }

    /// <summary>
    /// Grants this level's collected coins a second time. It replays the count-up from the total
    /// minus twice those coins up to the new total, then hides the offer.
    /// </summary>
    private void DoubleCoins()
    {
        AudioManager.Instance.PlayRicherPositive(2);

        int coinsEarned = gameManager.coinManager.GetCoinsCollectedThisLevel();
        CoinManager.EarnCoins(coinsEarned);

        int coins = CoinManager.GetCoins();
        AnimateCoins(coins, coinsEarned * 2, 0.0f);

        // The main UI's coin display is refreshed too, since the stored total changed.
        gameManager.mainUI.UpdateCoinsText();
        doubleCoinButtonCanvasGroup.gameObject.SetActive(false);
    }

    public void UpdateCoinsText()
    {
        coinsText.text = CoinManager.GetCoins().ToString();
    }

    /// <summary>
    /// Animates two fill bars after a 0.5 s delay: owned skins out of all skins, and the level
    /// number capped at 63.
    /// </summary>
    public void UpdateButtonProgress()
    {
        //// Update skins progress
        Skin[] allSkins = gameManager.skinManager.AllSkins;
        int ownedSkins = 0;
        int totalSkins = allSkins.Length;
        foreach (Skin skin in allSkins)
        {
            if (skin.IsOwned)
            {
                ownedSkins++;
            }
        }
        skinsProgressText.text = ownedSkins + " / " + totalSkins;
        float skinsProgress = (float)ownedSkins / totalSkins;

        skinsProgressImage.DOFillAmount(skinsProgress, 0.25f).SetDelay(0.5f).SetEase(Ease.InOutBack);

        //// Update upgrades progress
        int maxLevel = 7 * 9;
        int completedLevels = Mathf.Min(gameManager.LevelNo, maxLevel);

        upgradesProgressText.text = completedLevels + " / " + maxLevel;
        float upgradesProgress = (float)completedLevels / maxLevel; 

        upgradesProgressImage.DOFillAmount(upgradesProgress, 0.25f).SetDelay(0.5f).SetEase(Ease.InOutBack);
    }

    public void UpdateSkin(Skin skin)
    {
        foreach(Graphic coloredGraphic in coloredGraphics)
        {
            coloredGraphic.color = skin.color;
        }

        UpdateEnemyColoredGraphics();
    }

    private void UpdateEnemyColoredGraphics()
    {
        Color enemyColor = ColorManager.Instance.enemyColor;
        foreach (Graphic enemyColoredGraphic in enemyColoredGraphics)
        {
            enemyColoredGraphic.color = enemyColor;
        }
    }
}
