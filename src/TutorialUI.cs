/*
 * Tutorial prompts for moving and catching: both start hidden and are faded in and out on request,
 * and the move prompt has a hand that sweeps back and forth.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class TutorialUI : MonoBehaviour
{
    [Header("UI Elements")]
    public CanvasGroup learnMoveCanvasGroup;
    public CanvasGroup learnCatchCanvasGroup;
    public Image tutorialHand;
    
    void Awake()
    {
        CanvasHelper.Hide(learnMoveCanvasGroup);
        CanvasHelper.Hide(learnCatchCanvasGroup);
    }

    void Start()
    {
        // The hand is tinted in Start with the foreground color.
        tutorialHand.color = ColorHelper.ForegroundColor;
    }

    public void ShowLearnMove()
    {
        CanvasHelper.DoShow(learnMoveCanvasGroup, 0.5f, 0f);
        AnimateHand();
    }

    void AnimateHand()
    {
        // The hand starts 160 units left, then yoyos to +160 and back forever, one second each
        // way.
        float localPositionX = 160f;

        tutorialHand.rectTransform.anchoredPosition = new Vector2(-localPositionX, 0f);
        tutorialHand.rectTransform.DOLocalMoveX(localPositionX, 1f)
            .SetEase(Ease.InOutSine)
            .SetLoops(-1, LoopType.Yoyo);
    }

    public void HideLearnMove()
    {
        CanvasHelper.DoHide(learnMoveCanvasGroup, 0.25f, 0f);
    }

    public void ShowLearnCatch()
    {
        CanvasHelper.DoShow(learnCatchCanvasGroup, 0.5f, 0f);
    }

    public void HideLearnCatch()
    {
        CanvasHelper.DoHide(learnCatchCanvasGroup, 0.25f, 0f);
    }
}
