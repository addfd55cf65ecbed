/*
 * Tutorial target that, when a Player-tagged collider enters its trigger, plays a checkmark
 * animation, destroys itself after one second and reports the hit to its TutorialController once.
 */
using UnityEngine;

using DG.Tweening;

public class TutorialTarget : MonoBehaviour
{
    public bool done = false;
    public SpriteRenderer bodySR;
    public SpriteRenderer checkmarkSR;
    public TutorialController tutorialController;

	void Start ()
    {
        var desiredColor = ColorHelper.ForegroundColor;
        // Keeps the body's own alpha while taking the foreground color.
        desiredColor.a = this.bodySR.color.a;
        this.bodySR.color = desiredColor;
        this.checkmarkSR.color = ColorHelper.BackgroundColor;
    }

    void OnTriggerEnter2D (Collider2D collision)
    {
        if (collision.CompareTag("Player"))
        {
            // The done flag blocks repeat reports from further trigger entries during the second
            // before destruction.
            if (this.done == false)
            {
                this.done = true;
                this.bodySR.DOFade(0f, 0.5f);
                Sequence seq = DOTween.Sequence();
                seq.Append(this.checkmarkSR.DOColor(ColorHelper.ForegroundColor, 0.5f));
                seq.Append(this.checkmarkSR.DOFade(0f, 0.25f));
                this.checkmarkSR.transform.DOScale(2f, 0.75f).SetDelay(0.25f);
                // Matches the one second the checkmark tweens take: a 0.25 s delay plus a 0.75 s
                // scale.
                Destroy(gameObject, 1f);

                this.tutorialController.TutorialTargetHit();
            }
        }
    }
}
