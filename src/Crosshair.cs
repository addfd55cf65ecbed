/*
 * Crosshair is active only under manual aim, and while shown it follows inputController.targetX at
 * the enemy's height. Show starts a fast colour and scale pulse; Hide stops it, fades out and
 * expands.
 */
using DG.Tweening;
using UnityEngine;

/// <summary>
/// Crosshair that locks to the enemy horizontally
/// </summary>
public class Crosshair : MonoBehaviour
{
    public HDeltaInputController inputController;
    public Enemy enemy;

    private SpriteRenderer spriteRenderer;
    private bool isMobile = false;

    // Start is called before the first frame update
    void Start()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();

        // A zero-duration fade keeps it invisible until Show is called.
        spriteRenderer.DOFade(0, 0);

        gameObject.SetActive(ABTestOptions.ManualAim);
    }

    // Update is called once per frame
    void Update()
    {
        // isMobile is the shown flag; when it is false the crosshair stays where it last was.
        if (isMobile)
        {
            transform.position = new Vector3(inputController.targetX, enemy.transform.position.y);
        }
    }

    /// <summary>
    /// Show the crosshair on mobile
    /// </summary>
    public void Show()
    {
        isMobile = true;

        // The running fade and grow, or an earlier pulse, are killed and the colour and scale reset
        // before the loops start, so every Show pulses from the same values every 0.1s.
        spriteRenderer.DOKill();
        transform.DOKill();
        spriteRenderer.color = ColorHelper.BackgroundColor;
        spriteRenderer.DOColor(ColorHelper.PlayerColor, 0.1f).SetLoops(-1, LoopType.Yoyo);
        transform.localScale = Vector3.one;
        transform.DOScale(0.75f, 0.1f).SetLoops(-1, LoopType.Yoyo);
    }

    /// <summary>
    /// Hide the crosshair on mobile
    /// </summary>
    public void Hide()
    {
        isMobile = false;

        float duration = 0.5f;

        // The pulse loops are killed first so they don't fight the fade and the grow to scale 2.
        spriteRenderer.DOKill();
        spriteRenderer.color = ColorHelper.BackgroundColor;
       
        spriteRenderer.DOFade(0, duration);

        transform.DOKill();
        transform.DOScale(2, duration);
    }
}
