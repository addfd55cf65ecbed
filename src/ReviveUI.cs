/*
 * Runs the revive prompt. Show starts a 3 s draining timer on the watch-ad button and pops the buy
 * button, whose label depends on the extra-life count. The player can watch a rewarded video,
 * spend or buy extra lives, or refuse; outcomes go through gameManager.player. Expire is scheduled
 * 3.5 s after Show and removes only the watch-ad part while isCountingDown is still set.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class ReviveUI : MonoBehaviour
{
    [Header("Controllers")]
    public GameManager gameManager;
    public PurchaseController purchaseController;

    [Header("UI Elements")]
    public CanvasGroup canvasGroup;

    [Space(10)]
    public Image timerImage;
    public Image reviveButton;
    public Image reviveIcon;
    public Text reviveText;

    [Space(10)]
    public Image buyButton;
    public Image buyIconButton;
    public Text buyText;
    public Text extraLifeCountText;

    [Space(10)]
    public Image refuseButton;

    [Space(10)]
    public CanvasGroup[] elementCanvasGroups;
    public CanvasGroup[] expandedElementCanvasGroups;
    public Graphic[] playerColoredGraphics;
    public Graphic[] alternateColoredGraphics;

    /// <summary>
    /// True from Show until a hide; it makes a late Expire do nothing once a choice has cleared it.
    /// </summary>
    private bool isCountingDown = false;

    /// <summary>
    /// Standard Mono
    /// </summary>
    void Start () {
        CanvasHelper.Hide(canvasGroup);
    }

    /// <summary>
    /// Shows itself
    /// </summary>
    public void Show()
    {
        UpdateColors();

        CanvasHelper.DoShow(canvasGroup, 0.5f, 0.0f);

        timerImage.gameObject.SetActive(true);
        timerImage.fillAmount = 1.0f;
        // The timer drains from 1 to 0 over 3 s after a 0.5 s delay, ending at 3.5 s, the same
        // moment Expire is invoked.
        timerImage.DOFillAmount(0.0f, 3.0f).SetDelay(0.5f).SetEase(Ease.Linear);

        RectTransform timerRectTransform = timerImage.rectTransform;

        buyButton.gameObject.SetActive(true);
        CanvasHelper.DoPop(expandedElementCanvasGroups, true, 0.5f, 0.1f, 0.0f);

        // Resets the timer and buy buttons to x=-260 and x=260 on every showing.
        timerRectTransform.anchoredPosition = new Vector2(-260, timerRectTransform.anchoredPosition.y);
        RectTransform buyRectTransform = buyButton.rectTransform;
        buyRectTransform.anchoredPosition = new Vector2(260, buyRectTransform.anchoredPosition.y);

        UpdateExtraLifeButtonContent();

        isCountingDown = true;
        Invoke("Expire", 3.5f);
    }

    /// <summary>
    /// Hides itself
    /// </summary>
    private void Hide()
    {
        isCountingDown = false;

        CanvasHelper.DoHide(canvasGroup, 0.1f, 0.0f);

        timerImage.DOKill();
    }

    /// <summary>
    /// Removes only the ad timer button and stops its countdown, leaving the buy and refuse buttons
    /// usable.
    /// </summary>
    private void HideWatchAdButton()
    {
        isCountingDown = false;

        CanvasHelper.DoHide(timerImage.GetComponent<CanvasGroup>(), 0.1f, 0.0f);

        timerImage.DOKill();
    }

    /// <summary>
    /// Button callback to watch ad to revive
    /// </summary>
    public void PressReviveButton()
    {
        // The prompt closes before the video plays, so HandleRewardedResult decides between revive
        // and loss.
        Hide();

        VoodooSauce.ShowRewardedVideo(HandleRewardedResult);
    }

    void HandleRewardedResult(bool completed)
    {
        // This test setting treats every video as watched.
        if (TestManager.Instance.testRewardedAds)
        {
            completed = true;
        }

        if (completed)
        {
            AudioManager.Instance.PlayRicherPositive(2);
            gameManager.player.Revive();
        }
        else
        {
            gameManager.player.Lose();
        }

        Hide();
    }

    /// <summary>
    /// Button callback to purchase to revive
    /// </summary>
    public void PressBuyButton()
    {
        // With lives in stock, one is spent to revive at once. Otherwise the ad option is removed
        // and the purchase starts; its callback only refreshes the label, so a second press uses a
        // new life.
        if (purchaseController.extraLifeCount > 0)
        {
            AudioManager.Instance.PlayRicherPositive(2);
            gameManager.player.Revive();
            purchaseController.DecreaseExtraLifeCount();
            Hide();
        }
        else
        {
            HideWatchAdButton();
            purchaseController.PurchaseRevivePack10(RevivePack10Purchased);
        }
    }

    void RevivePack10Purchased()
    {
        AudioManager.Instance.PlayRicherPositive(2);
        UpdateExtraLifeButtonContent();
    }

    /// <summary>
    /// The label offers the extra life with its count while any remain, otherwise the 10-life pack
    /// with a blank count.
    /// </summary>
    void UpdateExtraLifeButtonContent()
    {
        if (purchaseController.extraLifeCount > 0)
        {
            buyText.text = "USE EXTRA LIFE";
            extraLifeCountText.text = purchaseController.extraLifeCount.ToString();
        }
        else
        {
            buyText.text = "BUY 10 LIVES";
            extraLifeCountText.text = string.Empty;
        }
    }

    /// <summary>
    /// Button callback to refuse to revive
    /// </summary>
    public void PressRefuseButton()
    {
        gameManager.player.Lose();
        Hide();
    }

    /// <summary>
    /// Invoked from Show; does nothing if a button press already cleared isCountingDown.
    /// </summary>
    private void Expire()
    {
        if(isCountingDown)
        {
            HideWatchAdButton();
        }
    }

    /// <summary>
    /// Colors the refuse button with the enemy color, and the two graphic sets with the player and
    /// alternate player colors.
    /// </summary>
    void UpdateColors()
    {
        refuseButton.color = ColorHelper.EnemyColor;

        Color playerColor = ColorHelper.PlayerColor;
        foreach(Graphic g in playerColoredGraphics)
        {
            g.color = playerColor;
        }

        Color alternatePlayerColor = ColorHelper.AlternatePlayerColor;
        foreach (Graphic g in alternateColoredGraphics)
        {
            g.color = alternatePlayerColor;
        }
    }
}
