/*
 * Draws the throw charge meter: StartCharge resets and fades it in, UpdateCharge moves and tints
 * two cursors as the charge changes, and SelectCharge plays a release animation, haptics and a
 * sound. The three charge colors come from ColorManager and are refreshed on each StartCharge and
 * through the skin-change listener registered in Start. Awake caches the CanvasGroup that Start
 * and the animations fade.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class ThrowUI : MonoBehaviour, ISkinChangeListener
{
    CanvasGroup canvasGroup;

    public CanvasGroup chargeBarCanvasGroup;
    public Image chargeBarFill;
    public CanvasGroup chargeBarFillCanvasGroup;
    public Image[] chargeBarSections;
    public Image chargeCursorLeft;
    public Image chargeCursorRight;
    public Text maxPowerText;

    public Color maxChargeColor;
    public Color midChargeColor;
    public Color minChargeColor;

    private void Awake()
	{
        canvasGroup = GetComponent<CanvasGroup>();
	}

    private void Start()
    {
        canvasGroup.alpha = 0;
        SkinManager.Instance.AddSkinChangeListener(this);
    }

    public void UpdateCharge (float charge)
    {
        // Fill runs opposite to charge: at 0.5 the fill is 0.5, the cursors sit at y 300 and x
        // ±140, and both take midChargeColor exactly.
        chargeBarFill.fillAmount = 1f - charge;
        
        float chargePosY = charge * 600;
        float chargePosX = 60 + charge * 160;
        chargeCursorLeft.rectTransform.anchoredPosition  = new Vector2(-chargePosX, chargePosY);
        chargeCursorRight.rectTransform.anchoredPosition = new Vector2( chargePosX, chargePosY);

        Color c;
        if (charge > 0.5f)
            c = Color.Lerp(midChargeColor, maxChargeColor, (charge - .5f) * 2);
        else
            c = Color.Lerp(minChargeColor, midChargeColor, charge * 2);

        chargeCursorLeft.color = c;
        chargeCursorRight.color = c;
        AudioManager.Instance.PlayCharging(charge);
    }

    public void SelectCharge (float charge)
    {
        // Max is decided before clamping, so 1.3 still counts as max; everything after uses the
        // value clamped to 0.1..1.
        bool isMaxCharge = charge >= 1;
        charge = Mathf.Clamp(charge, 0.1f, 1f);

        UpdateCharge(charge);

        // Kills running fades on the panel so it is fully visible before the release animation
        // starts.
        canvasGroup.DOKill();
        canvasGroup.alpha = 1;

        if (isMaxCharge) //If we specifically got a max LAUNCH charge
        {
            float maxAnimation = 0.5f;

            maxPowerText.DOColor(minChargeColor, maxAnimation);
            maxPowerText.DOColor(ColorHelper.ForegroundColor, 0.4f).SetDelay(maxAnimation);
            chargeBarCanvasGroup.DOFade(0, maxAnimation);

            Sequence seq = DOTween.Sequence();
            seq.Append(maxPowerText.transform.DOScale(1f, 0.1f).SetEase(Ease.OutBack));
            seq.Append(maxPowerText.transform.DOScale(1.2f, 2.5f));

            canvasGroup.DOFade(0, 1.5f).SetDelay(1f);

            HapticFeedback.ImpactMedium();
        }
        else //Just a normal throw
        {
            // E.g. charge 0.6 fades over 0.3 s after a 0.24 s delay; the duration hits its 0.1 s
            // floor below charge 0.2, the delay below 0.5.
            float fadeDuration = Mathf.Max(0.1f, .5f * charge);
            float fadeDelay = Mathf.Max(0.1f, .2f * charge);

            canvasGroup.DOFade(0, fadeDuration).SetDelay(fadeDelay * 2);
            HapticFeedback.ImpactLight();
        }

        AnimateCursorSelection(chargeCursorLeft, true, isMaxCharge);
        AnimateCursorSelection(chargeCursorRight, false, isMaxCharge);

        AudioManager.Instance.StopCharging();
        // Sound index: charge 1 gives 3, charge 0.5 gives -2.
        int index = (int)(charge * 10) - 7;
        AudioManager.Instance.PlayRicherPositive(index);
    }

    /// <summary>
    /// A max release flings the cursor in world space to x ±2.5 on an arc up to y 3.5 and down to
    /// 1.7, spinning three full turns in opposite directions per side and fading over the last
    /// quarter second. A normal release squashes it flat to x scale 10, negated for the right
    /// cursor so it keeps its mirrored scale, and fades it after 0.2 s.
    /// </summary>
    void AnimateCursorSelection (Image cursor, bool left, bool maxCharge = false)
    {
        if (maxCharge)
        {
            float xFactor = (left ? -1f : 1f);
            float animationDuration = 1f;

            cursor.DOColor(ColorHelper.ForegroundColor, animationDuration);
            cursor.transform.DOMoveX(2.5f * xFactor, animationDuration).SetEase(Ease.Linear);

            Sequence seq = DOTween.Sequence();
            seq.Append(cursor.transform.DOMoveY(3.5f, animationDuration / 2).SetEase(Ease.OutCirc));
            seq.Append(cursor.transform.DOMoveY(1.7f, animationDuration / 2).SetEase(Ease.InCirc));
            cursor.transform.DOLocalRotate(new Vector3(0, 0, -360 * xFactor * 3f), animationDuration, RotateMode.WorldAxisAdd).SetEase(Ease.Linear);
            cursor.DOFade(0, animationDuration / 4).SetEase(Ease.Linear).SetDelay(animationDuration * 3 / 4);
        }
        else
        {
            float animationLength = 0.2f;
            cursor.rectTransform.DOScale(new Vector3(10f * (left ? 1 : -1), 0.01f, 1f), animationLength);
            cursor.DOColor(ColorHelper.ForegroundColor, animationLength);
            cursor.DOFade(0, animationLength).SetDelay(animationLength);
        }
    }

    public void StartCharge()
    {
        UpdateColors();
        // The text takes the background color so it stays unseen until a max release recolors it;
        // scale 0.33 lets the 0.1 s pop to 1 show.
        maxPowerText.color = ColorManager.Instance.backgroundColor;

        maxPowerText.transform.localScale = Vector3.one * 0.33f;
        chargeBarCanvasGroup.alpha = 0;
        chargeBarCanvasGroup.DOFade(1, 0.5f);

        this.chargeBarFillCanvasGroup.alpha = 1f;

        canvasGroup.DOFade(1, 0.5f);
        // Undoes the scale and rotation left by the last selection animation; UpdateCharge(0)
        // below resets positions and restores cursor alpha from minChargeColor.
        chargeCursorLeft.rectTransform.localScale = Vector3.one;
        chargeCursorLeft.rectTransform.localRotation = Quaternion.identity;
        chargeCursorRight.rectTransform.localScale = new Vector3(-1f, 1f, 1f);
        chargeCursorRight.rectTransform.localRotation = Quaternion.identity;

        UpdateCharge(0);
    }

    public void UpdateSkin (Skin skin)
    {
        UpdateColors();
    }

    void UpdateColors()
    {
        minChargeColor = ColorManager.Instance.PlayerColor;
        midChargeColor = (ColorHelper.GetColorGroup(minChargeColor) == ColorGroup.Yellow) ? ColorHelper.AlternateCoinColor : ColorHelper.CoinColor;
        maxChargeColor = ColorManager.Instance.enemyColor;

        // Needs at least ten sections; section 0 gets charge 1.0 (the max color) and section 9
        // gets 0.1.
        for (int i = 0; i < 10; ++i)
        {
            var chargeSection = chargeBarSections[i];
            var charge = (10 - i) / 10f;
            chargeSection.color = ColorForCharge(charge);
        }
    }

    /// <summary>
    /// Same split as UpdateCharge: below 0.5 it blends min to mid, above it mid to max.
    /// </summary>
    Color ColorForCharge (float charge)
    {
        return (charge > 0.5f)
            ? Color.Lerp(midChargeColor, maxChargeColor, (charge - .5f) * 2)
            : Color.Lerp(minChargeColor, midChargeColor, charge * 2);
    }
}
