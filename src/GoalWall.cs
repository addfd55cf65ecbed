/*
 * Colored goal wall that flashes the opponent's color on any hit except from actors, then fades
 * back. Each such hit also calls RestoreTimeScale.
 */
using DG.Tweening;
using UnityEngine;

public class GoalWall : MonoBehaviour
{
    Color color;
    Color opponentColor;
    SpriteRenderer spriteRenderer;

    void Awake()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();
    }

    public void SetColors(Color color, Color opponentColor, bool animated = false)
    {
        this.color = color; 
        this.opponentColor = opponentColor;

        if (animated)
        {
            spriteRenderer.DOColor(color, 2f).SetEase(Ease.InOutSine);
        }
        else
        {
            spriteRenderer.color = color;
        }
    }

    void OnCollisionEnter2D(Collision2D collision)
    {
        // Bodies tagged Enemy or Player are ignored; anything else triggers the flash.
        if (collision.collider.CompareTag("Enemy") || collision.collider.CompareTag("Player"))
        {
            return;
        }

        // Turns to the opponent color in 0.1 s, holds for 0.5 s, then eases back over 0.5 s.
        Sequence sequence = DOTween.Sequence();
        sequence.Append(spriteRenderer.DOColor(opponentColor, 0.1f));
        sequence.AppendInterval(0.5f);
        sequence.Append(spriteRenderer.DOColor(color, 0.5f).SetEase(Ease.InOutSine));

        TimeScaleManager.Instance.RestoreTimeScale();
    }
}
