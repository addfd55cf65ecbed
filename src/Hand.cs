/*
 * Hand drives one actor's hand. It sizes its sprite and trigger collider from HandSize, tints it
 * from the actor's colour, runs a looping pulse while idle and tweens it down and out when it
 * falls away. Catches are passed to the owner along with the hand's side. UpdateHandSize is the
 * only place that sets currentHandScale, so it must run before any scale is applied.
 * UpdateHandColor is the only place that sets handColor, and StopIdleAnim snaps back to both
 * values.
 */
using DG.Tweening;
using UnityEngine;

/// <summary>
/// Class for the hand objects
/// </summary>
public class Hand : MonoBehaviour
{
    public float idleAnimationPeriod = 1;
    public HandSide handSide;
    public Actor owner;

    [Header("Customization")]
    public HandSize handSize = HandSize.Normal;
    public float handForegroundBlend;
    public float handBackgroundBlend;
    private Color handColor;

    //Visuals
    public SpriteRenderer spriteRenderer;

    //Private
    private readonly float smallHandScale = 0.6f;
    private readonly float normalHandScale = 0.8f;
    private readonly float largeHandScale = 0.95f;
    private readonly float giganticHandScale = 1.1f;

    private readonly float smallHandColliderRadius = 0.4f;
    private readonly float normalHandColliderRadius = 0.45f;
    private readonly float largeHandColliderRadius = 0.65f;
    private readonly float giganticHandColliderRadius = 0.75f;

    public CircleCollider2D handCollider;
    private float currentHandScale;

    /// <summary>
    /// Called when a ball has been caught
    /// </summary>
    public void CaughtBall()
    {
        owner.CaughtBall(handSide);
    }

    /// <summary>
    /// Resets hand properties
    /// </summary>
    public void ResetHand()
    {
        // The left hand sits at +0.95 local x and the right at -0.95; the rotation reset undoes
        // the tilt that Disjoint applies.
        float xPos = handSide == HandSide.Left ? 0.95f : -0.95f;

        transform.localPosition = new Vector3(xPos, 0, 0);
        transform.localRotation = Quaternion.identity;

        UpdateHandColor();
        UpdateHandSize();

        spriteRenderer.transform.localScale = Vector3.one * currentHandScale;

        // The pulse is restarted only if the sprite renderer already has a playing tween, so a
        // hand that was idling picks up the new size and colour.
        if (DOTween.IsTweening(spriteRenderer, true))
        {
            StartIdleAnim();
        }
    }

    private void UpdateHandSize()
    {
        // None hides the hand and returns before currentHandScale is set, so that field keeps
        // whatever value it had before.
        if (handSize == HandSize.None)
        {
            handCollider.enabled = false;
            spriteRenderer.enabled = false;
            return;
        }
        else
        {
            handCollider.enabled = true;
            spriteRenderer.enabled = true;
        }

        float colliderAdditionalSize;

        // The player's collider is always padded by 0.05. The enemy's shrinks by 0.05 only under
        // manual aim, so a Normal enemy gets 0.45 - 0.05 = 0.40.
        if (ABTestOptions.ManualAim)
        {
            colliderAdditionalSize = owner.actorType == ActorType.Player ? 0.05f : -0.05f;
        }
        else
        {
            colliderAdditionalSize = owner.actorType == ActorType.Player ? 0.05f : 0;
        }

        switch (handSize)
        {
            case HandSize.Small:
                currentHandScale = smallHandScale;
                handCollider.radius = smallHandColliderRadius + colliderAdditionalSize;
                break;
            // Normal and any value not listed fall here; None has already returned.
            default:
                currentHandScale = normalHandScale;
                handCollider.radius = normalHandColliderRadius + colliderAdditionalSize;
                break;
            case HandSize.Large:
                currentHandScale = largeHandScale;
                handCollider.radius = largeHandColliderRadius + colliderAdditionalSize;
                break;
            case HandSize.Gigantic:
                currentHandScale = giganticHandScale;
                handCollider.radius = giganticHandColliderRadius + colliderAdditionalSize;
                break;
        }
    }

    /// <summary>
    /// Updates properties of hand color
    /// </summary>
    private void UpdateHandColor()
    {
        // The actor colour moves toward the background by handBackgroundBlend, then toward the
        // foreground by handForegroundBlend; a blend of 0 leaves that step unchanged.
        Color actorColor = ColorManager.Instance.ColorForActorType(owner.actorType);
        Color midColor = Color.Lerp(actorColor, ColorHelper.BackgroundColor, handBackgroundBlend);
        handColor = Color.Lerp(midColor, ColorHelper.ForegroundColor, handForegroundBlend);
        spriteRenderer.color = handColor;
    }

    /// <summary>
    /// Starts idle animation
    /// </summary>
    public void StartIdleAnim()
    {
        if (handSize == HandSize.None)
            return;

        // Old tweens are killed first so loops don't stack, and the size and colour are recomputed
        // so the pulse starts from current values.
        spriteRenderer.transform.DOKill();
        UpdateHandSize();

        spriteRenderer.DOKill();
        UpdateHandColor();

        // Each yoyo half takes half the period, so one grow-and-shrink takes idleAnimationPeriod;
        // a Normal hand with period 1 grows from 0.8 to 0.96 in 0.5s.
        float animationInterval = idleAnimationPeriod / 2;

        float endingScale = currentHandScale * 1.2f;

        float delay = 0;
        // Delaying the left hand by half a period makes the two hands pulse in alternation.
        if (handSide == HandSide.Left)
        {
            delay = animationInterval;
        }

        spriteRenderer.transform.DOScale(endingScale, animationInterval)
            .SetEase(Ease.InOutSine)
            .SetDelay(delay)
            .SetLoops(-1, LoopType.Yoyo);

        // The colour pulses 30% of the way toward the foreground and back, looping until killed.
        Color endingColor = Color.Lerp(handColor, ColorHelper.ForegroundColor, 0.3f);

        spriteRenderer.DOColor(endingColor, animationInterval)
            .SetEase(Ease.InOutSine)
            .SetDelay(delay)
            .SetLoops(-1, LoopType.Yoyo);
    }

    /// <summary>
    /// Kills both idle loops and snaps the scale and colour back to the base values from the last
    /// update.
    /// </summary>
    public void StopIdleAnim()
    {
        spriteRenderer.transform.DOKill();
        spriteRenderer.transform.localScale = Vector3.one * currentHandScale;

        spriteRenderer.DOKill();

        spriteRenderer.color = handColor;
    }

    /// <summary>
    /// Hand falls away after you have caught a ball
    /// </summary>
    public void Disjoint()
    {
        spriteRenderer.DOKill();
        transform.DOKill();

        // The hand drops to about -2.5 local y, plus up to 0.1 at random, and fades over this
        // duration, while it tilts about 50 degrees outward (±5) in 0.1s.
        float duration = 0.25f;

        transform.DOLocalMoveY(-2.5f + Random.value * 0.1f, duration)
            .SetEase(Ease.Linear);

        float rotationAngle = ((handSide == HandSide.Left) ? 1 : -1) * 50 + Random.Range(-5f, 5f);

        transform.DOLocalRotate(new Vector3(0, 0, rotationAngle), 0.1f);

        spriteRenderer.DOFade(0, duration);
    }
}
