/*
 * On a trigger hit, a player hand reacts only to balls tagged EnemyBall and any other hand only to
 * PlayerBall. It counts only balls that are alive and not sure-kill, then tells the hand, which
 * informs its owner.
 */
using UnityEngine;

/// <summary>
/// Handles collisions for a hand with balls
/// </summary>
public class HandCollisionController : MonoBehaviour
{
    public Hand hand;

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (hand.owner.actorType == ActorType.Player)
        {
            if (collision.CompareTag("EnemyBall"))
            {
                var ball = collision.GetComponent<Ball>();
                if (ball.isAlive && !ball.isSureKill)
                {
                    hand.CaughtBall();
                }
            }
        }
        else if (collision.CompareTag("PlayerBall"))
        {
            var ball = collision.GetComponent<Ball>();
            if (ball.isAlive && !ball.isSureKill)
            {
                hand.CaughtBall();
            }
        }
    }
}
