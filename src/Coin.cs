/*
 * Scales in on spawn, moves down each frame while mobile, and on touching the player or a hand
 * tells its CoinManager of a collect, or on a player wall of a miss, then plays exit effects and
 * destroys itself.
 */
using System;
using UnityEngine;
using DG.Tweening;

public class Coin : MonoBehaviour {

	[NonSerialized] public bool isMobile = false;
	[NonSerialized] public float speed;
	[NonSerialized] public CoinManager coinManager;

	public ParticleSystem collectParticles;
	public ParticleSystem idleParticles;
	public SpriteRenderer spriteRenderer;
	public SpriteRenderer backgroundSpriteRenderer;

	private Collider2D collider;

	/// <summary>
	/// Static, so the sound pattern runs on across coins: from false and 0, five collects play
	/// normal 0, richer 1, normal 2, richer 3, normal 4, then pitch wraps to 0 with richer next.
	/// </summary>
	private static bool playRicher = false;
	private static int pitch = 0;


	private void Awake() {
		collider = GetComponent<Collider2D>();
	}

	private void Start() {
		transform.localScale = Vector3.one * 0.01f;
		transform.DOScale(1f, 0.2f);
	}

	private void Update() {
		if (isMobile) {
			transform.position += Vector3.down * speed * Time.deltaTime;
			idleParticles.Stop();
		}
	}

	private void OnTriggerEnter2D(Collider2D collision) {
		if (collision.CompareTag("Player") || collision.CompareTag("PlayerHand")) {
			if (playRicher) {
				AudioManager.Instance.PlayRicherPositive(pitch);
			}
			else {
				AudioManager.Instance.PlayPositive(pitch);
			}
			playRicher = !playRicher;
			pitch++;
			if (pitch >= 5) {
				pitch = 0;
			}
			coinManager.CollectCoin(isMobile);
			Die();
		}
		else if (collision.CompareTag("PlayerWall")) {
			AudioManager.Instance.PlayButton(0);
			coinManager.MissCoin();
			Die();
		}
	}

	private void Die() {
		isMobile = false;
		// Disabled first so another trigger cannot count this coin again while it fades out.
		collider.enabled = false;
		spriteRenderer.DOFade(0f, 0.15f).SetDelay(0.15f);
		spriteRenderer.transform.DOScale(1f, 0.25f);
		backgroundSpriteRenderer.enabled = false;
		idleParticles.Stop();
		collectParticles.Play();
		Destroy(gameObject, 0.5f);
	}
}
