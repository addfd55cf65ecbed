/*
 * A power-up pickup that, once isMobile is set, falls straight down. Touching the player or a hand
 * counts as collected and the player's wall as missed. Either outcome is reported to the
 * GameManager its creator assigns, then the pickup plays out and removes itself. Its particles
 * take colours from the player palette in Awake.
 */
using System;
using DG.Tweening;
using UnityEngine;

public class SpecialShotChargeUp : MonoBehaviour
{
    float speed = 2;

    [NonSerialized]
    public bool isMobile;

    new Collider2D collider;

    [NonSerialized]
    public GameManager gameManager;

    public ParticleSystem collectParticles;
    public ParticleSystem idleParticles;
    public SpriteRenderer iconSpriteRenderer;
    public SpriteRenderer backgroundSpriteRenderer;
    
    void Awake()
    {
        // Fall speed in world units per second, doubled under that A/B option.
        speed = ABTestOptions.FasterPowerUp ? 4 : 2;

        collider = GetComponent<Collider2D>();
        iconSpriteRenderer.color = ColorHelper.AlternatePlayerColor;

        var color = ColorHelper.PlayerColor;
        var midColor = Color.Lerp(color, ColorHelper.ForegroundColor, 0.8f);
        var alternateColor = ColorHelper.AlternatePlayerColor;

        iconSpriteRenderer.color = alternateColor;

        // Two flat bands, the mid colour up to 0.3 and the alternate colour after, so random
        // sampling gives about 30% mid and 70% alternate particles.
        var gradient = new Gradient()
        {
            mode = GradientMode.Fixed,
            colorKeys = new GradientColorKey[]
            {
                new GradientColorKey(midColor, 0.3f),
                new GradientColorKey(alternateColor, 1),
            }
        };

        var minMaxGradient = new ParticleSystem.MinMaxGradient(gradient) { mode = ParticleSystemGradientMode.RandomColor };

        var collectParticlesMain = collectParticles.main;
        collectParticlesMain.startColor = minMaxGradient;
        var idleParticlesMain = idleParticles.main;
        idleParticlesMain.startColor = minMaxGradient;
    }

    void Start()
    {
        transform.localScale = Vector3.one * 0.01f;
        transform.DOScale(1, 0.2f);
    }

    void Update()
    {
        // Nothing moves it until isMobile is set.
        if (isMobile)
        {
            transform.position += Vector3.down * speed * Time.deltaTime;
        }
    }

    void OnTriggerEnter2D(Collider2D collision) {
        if (collision.CompareTag("Player") || collision.CompareTag("PlayerHand")) {
            gameManager.CollectSpecialShotChargeUp();
            Die();
        }
        else if (collision.CompareTag("PlayerWall")) {
            AudioManager.Instance.PlayButton(0); // Miss Sound
            gameManager.MissSpecialShotChargeUp();
            Die();
        }
    }

    void Die() {
        // Disabling the collider first keeps a second trigger from reporting the pickup twice.
        collider.enabled = false;
        iconSpriteRenderer.DOFade(0, 0.15f).SetDelay(0.15f);
        iconSpriteRenderer.transform.DOScale(1, 0.25f);
        backgroundSpriteRenderer.enabled = false;

        idleParticles.Stop();
        collectParticles.Play();
        // Half a second lets the collect particles and the icon fade finish.
        Destroy(gameObject, 0.5f);
    }
}
