/*
 * Builds and runs the skins screen. Start creates one SkinCell per skin from the prefab, stacks
 * the cells 450 units apart in the scroll content and records which cell is selected. Show
 * refreshes the coin count, every cell's state and the owned-skins progress bar, and resizes the
 * scroll view depending on whether a rewarded video is available. SkinCellSelected keeps a single
 * selectedSkinCell, so the previous cell can be redrawn when another is chosen. A completed
 * rewarded video grants 30 coins.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class SkinsUI : MonoBehaviour, ISkinChangeListener
{
    // PUBLIC VARIABLES - INSPECTOR
    
    [Header("Controllers")]
    public GameManager gameManager;
    public AudioManager audioManager;
    public MainUI mainUI;
    public PauseUI pauseUI;
    public LevelCompleteUI levelCompleteUI;

    [Header("UI Elements")]
    public Text coinsText;

    [Space(10)]
    public CanvasGroup canvasGroup;

    [Space(10)]
    public RectTransform scrollView;

    [Space(10)]
    public RectTransform scrollViewContent;

    [Space(10)]
    public Graphic[] coloredGraphics;

    [Space(10)]
    public GameObject skinCellPrefab;

    [Space(10)]
    public GameObject watchAdButton;

    [Header("Unlock Progress")]
    public Text unlockProgressText;
    public Image unlockProgressFill;

    // PRIVATE VARIABLES

    private List<SkinCell> skinCells;
    private bool levelComplete;
    private SkinCell selectedSkinCell;

    // UNITY FUNCTIONS

    void Start()
    {
        gameManager.skinManager.AddSkinChangeListener(this);

        CanvasHelper.Hide(canvasGroup);

        skinCells = new List<SkinCell>();

        Skin[] skins = gameManager.skinManager.AllSkins;
        float cellHeight = 450;
        // Content height is 450 per cell plus 150, so 10 skins give 4650.
        scrollViewContent.sizeDelta = new Vector2(scrollViewContent.sizeDelta.x, cellHeight * skins.Length + 150);

        for (int i = 0; i < skins.Length; i++)
        {
            Skin skin = skins[i];
            GameObject skinCellGO = Instantiate(skinCellPrefab, scrollViewContent);
            SkinCell skinCell = skinCellGO.GetComponent<SkinCell>();
            skinCell.Skin = skin;
            skinCell.skinsUI = this;

            RectTransform t = (RectTransform)skinCellGO.transform;
            // Cell i sits at y = -450 * i, so the first cell is at 0 and the fourth at -1350.
            t.anchoredPosition = new Vector2(0, i * -cellHeight);

            // The cell for the skin that is already selected becomes selectedSkinCell during
            // setup.
            if (skin.IsSelected)
            {
                SkinCellSelected(skinCell);
            }

            skinCells.Add(skinCell);
        }
    }

    // PUBLIC FUNCTIONS

    public void Show(bool levelComplete = false)
    {
        // Stored so that Hide knows whether to refresh the level-complete progress.
        this.levelComplete = levelComplete;

        UpdateCoinsText();

        foreach (SkinCell skinCell in skinCells)
        {
            skinCell.UpdateCellState();
        }

        UpdateUnlockProgress();

        // With an ad ready, the scroll view moves down 100 units and loses 200 units of height to
        // make room for the watch-ad button.
        if (VoodooSauce.IsRewardedVideoAvailable())
        {
            watchAdButton.SetActive(true);
            scrollView.anchoredPosition = new Vector2(0, -250);
            scrollView.sizeDelta = new Vector2(900, 1400);
        }
        else
        {
            watchAdButton.SetActive(false);
            scrollView.anchoredPosition = new Vector2(0, -150);
            scrollView.sizeDelta = new Vector2(900, 1600);
        }

        CanvasHelper.DoShow(canvasGroup, 0.5f);
    }

    public void Hide()
    {
        if (levelComplete) levelCompleteUI.UpdateButtonProgress();

        CanvasHelper.DoHide(canvasGroup, 0.25f);
    }

    public void UpdateCoinsText()
    {
        coinsText.text = CoinManager.GetCoins().ToString();
    }

    // PRIVATE FUNCTIONS
    
    private void UpdateUnlockProgress()
    {
        Skin[] skins = GameManager.Instance.skinManager.AllSkins;

        int ownedSkins = 0;
        int totalSkins = skins.Length;

        foreach (Skin skin in skins)
        {
            if (skin.IsOwned) ownedSkins++;
        }

        unlockProgressText.text = "解锁了" + ownedSkins + "关，共" + totalSkins;

        // The fill tweens over 0.25 s. SetUpdate(true) makes the DOTween tween ignore
        // Time.timeScale, so it still animates while the game is paused.
        float progress = (float) ownedSkins / totalSkins;

        // Animate image
        unlockProgressFill.DOFillAmount(progress, 0.25f).SetEase(Ease.InOutBack).SetUpdate(true);
    }

    // CONTROLLER FUNCTIONS

    public void PressCloseButton()
    {
        Hide();

        audioManager.PlayButton(1);
    }

    public void SkinCellSelected(SkinCell skinCell)
    {
        // The old cell is redrawn first so it leaves the selected view. Then the new cell is
        // stored and owned skins are recounted.
        if (selectedSkinCell != null)
        {
            selectedSkinCell.UpdateCellState();
        }

        selectedSkinCell = skinCell;
        UpdateUnlockProgress();
    }

    public void PressWatchAdForCoinButton()
    {
        VoodooSauce.ShowRewardedVideo(HandleRewardedResult);
    }

    void HandleRewardedResult(bool completed)
    {
        // In test mode with testRewardedAds set, every ad result counts as completed.
        if (TestManager.Instance.testRewardedAds)
        {
            completed = true;
        }

        if (completed)
        {
            AudioManager.Instance.PlayRicherPositive();

            CoinManager.EarnCoins(30);

            UpdateCoinsText();
            gameManager.mainUI.UpdateCoinsText();
        }
    }

    public void UpdateSkin(Skin skin)
    {
        foreach (Graphic graphic in coloredGraphics)
        {
            graphic.color = skin.color;
        }
    }
}
