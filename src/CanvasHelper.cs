/*
 * Extension methods that show, hide, pop and shine UI through CanvasGroup alpha, interactable and
 * blocksRaycasts, either at once or with DOTween tweens set to unscaled time, so they still run
 * while the time scale is slowed or zero.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public static class CanvasHelper
{

	public static void Hide (this CanvasGroup canvasGroup)
    {
        canvasGroup.gameObject.SetActive(false);
        canvasGroup.interactable = false;
        canvasGroup.blocksRaycasts = false;
        canvasGroup.alpha = 0;
    }

    public static void Show(this CanvasGroup canvasGroup)
    {
        canvasGroup.gameObject.SetActive(true);
        canvasGroup.interactable = true;
        canvasGroup.blocksRaycasts = true;
        canvasGroup.alpha = 1;
    }

    /// <summary>
    /// Input is disabled before the fade starts, and the object is deactivated only once the fade
    /// finishes.
    /// </summary>
    public static void DoHide (this CanvasGroup canvasGroup, float duration, float delay = 0f)
    {
        canvasGroup.interactable = false;
        canvasGroup.blocksRaycasts = false;

        canvasGroup.DOFade(0, duration).SetDelay(delay).SetUpdate(true).OnComplete(() =>
        {
            canvasGroup.gameObject.SetActive(false);
        });
    }

    /// <summary>
    /// The reverse of DoHide: the object is active at once, but input is enabled only when the fade
    /// completes.
    /// </summary>
    public static void DoShow (this CanvasGroup canvasGroup, float duration, float delay = 0f)
    {
        canvasGroup.gameObject.SetActive(true);

        canvasGroup.DOFade(1, duration).SetDelay(delay).SetUpdate(true).OnComplete(() =>
        {
            canvasGroup.interactable = true;
            canvasGroup.blocksRaycasts = true;
        });
    }

    /// <summary>
    /// Unlike DoShow, input flags change immediately and the GameObject is never activated or
    /// deactivated; showing also punches the position 100 units up with 6 vibrations.
    /// </summary>
    public static void DoPop (this CanvasGroup canvasGroup, bool show = true, float duration = 0.5f, float delay = 0f)
    {
        canvasGroup.alpha = show ? 0 : 1;
        canvasGroup.DOFade(show ? 1f : 0f, duration).SetDelay(delay).SetUpdate(true);

        if (show) canvasGroup.transform.DOPunchPosition(Vector3.up * 100, duration, 6, 0.5f).SetDelay(delay).SetUpdate(true);

        canvasGroup.interactable = show;
        canvasGroup.blocksRaycasts = show;        
    }

    /// <summary>
    /// Staggers the pops: group i waits initialDelay + i * delayBetween, e.g. 0.2, 0.3 and 0.4 s
    /// for three groups with 0.1 spacing and 0.2 initial delay.
    /// </summary>
    public static void DoPop (this CanvasGroup[] canvasGroups, bool show = true, float duration = 0.5f, float delayBetween = 0.1f, float initialDelay = 0f)
    {
        for (int i = 0; i < canvasGroups.Length; ++i)
        {
            float delay = i * delayBetween + initialDelay;
            var canvasGroup = canvasGroups[i];
            canvasGroup.alpha = show ? 0 : 1;
            canvasGroup.DoPop(show, duration, delay);
        }
    }

    public static void DoShine(this Graphic graphic, Color color, float duration = 0.5f)
    {
        // Loops forever, moving to the color and back over each duration.
        graphic.DOColor(color, duration).SetUpdate(true).SetLoops(-1, LoopType.Yoyo);
    }
    public static void DoShineWhite(this Graphic graphic, float duration = 0.5f)
    {
        graphic.DoShine(Color.white, duration);
    }


    /// <summary>
    /// Instant, with no tween and no change to whether the object is active.
    /// </summary>
    public static void SetHidden (this CanvasGroup canvasGroup, bool isHidden)
    {
        canvasGroup.alpha = isHidden ? 0 : 1;
        canvasGroup.interactable = !isHidden;
        canvasGroup.blocksRaycasts = !isHidden;
    }
}
