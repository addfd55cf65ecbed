/*
 * Drives one thrown ball: its owner sets its tag and colours, physics carries it, and FixedUpdate
 * bends or speeds it while a trick flag is set. While an actor holds it, SelectOwner and
 * SuspendRigidBody keep it still and pulsing; ResumeRigidBody and a MakeIt method follow when it
 * is thrown. UpdateColor must run again whenever ballOwner changes. Collisions end most tricks,
 * flip ownership off a shielded player, or call Die, which reports wall hits to the GameManager.
 * Die clears isAlive, which stops all later colouring and forces, then removes the object once its
 * particles finish.
 */
using System;
using DG.Tweening;
using UnityEngine;

public class Ball : MonoBehaviour
{
    /// <summary>
    /// Top speed, as MaxPower × velocityMultiplier, past which accelerating and eagle shots stop
    /// pushing; MakeItAccelerate also divides power by it.
    /// </summary>
    public readonly int MaxPower = 120;

    public ActorType ballOwner;
    [NonSerialized]
    public bool isAlive = true;
    [NonSerialized]
    public int power;
    [NonSerialized]
    public bool isAceShot;
    [NonSerialized]
    public bool isSureKill;
    [NonSerialized]
    public bool willBeDodged;
    [NonSerialized]
    public int rallyCounter;
    /// <summary>
    /// While true, collisions are ignored, FixedUpdate applies no trick force, and UpdateColor
    /// pulses the sprite instead of setting a solid colour.
    /// </summary>
    [NonSerialized]
    public bool isHeld;

    Rigidbody2D rigidbody;
    Collider2D collider;
    SpriteRenderer spriteRenderer;
    public TrailRenderer trailRenderer;

    public ParticleSystem trailParticles;
    public ParticleSystem deathParticles;
    public ParticleSystem chargeParticles;
    public ParticleSystem superCounterParticles;

    public ParticleSystem curveParticles;
    public ParticleSystem extraTrailParticles;
    public ParticleSystem accelerateParticles;
    public ParticleSystem dragonEffectParticles;
    public ParticleSystem energyTrailParticles;
    [NonSerialized]
    public GameManager gameManager;
    public SpriteRenderer dragonEffectSR;

    bool isCurveShot;
    float hForce;

    bool isEagleShot;

    bool isAcceleratingShot;
    float vForce;

    bool isDragonShot;

    bool replaceWithTracker = false;

    /// <summary>
    /// Local scale the ball grows to; the trail width and the death swell are tied to it.
    /// </summary>
    float ballDefaultScale = 0.5f;

    void Awake() {
        rigidbody = GetComponent<Rigidbody2D>();
        collider = GetComponent<Collider2D>();
        spriteRenderer = GetComponent<SpriteRenderer>();

        // Set in Awake so the tracker sprite is in place before Start and before any owner
        // colouring.
        if (TestManager.Instance.replaceBall)
        {
            UpdateTrackerStatus(true);
        }
    }

    void Start()
    {
        ballDefaultScale = 0.5f;
        trailRenderer.widthMultiplier = ballDefaultScale;
        transform.localScale = Vector3.one * 0.01f;
        // Grows from nearly nothing to the default size in 0.2 s, divided by the grandparent's x
        // scale so that scale does not enlarge or shrink the ball.
        transform.DOScale(ballDefaultScale / transform.parent.parent.localScale.x, 0.2f);
        AudioManager.Instance.PlayButton(4); // Woosh Long

        if (TestManager.Instance.disableBallTrailParticles)
        {
            trailParticles.gameObject.SetActive(false);
            trailRenderer.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Freezes the ball for holding: with no collider and no simulation it neither moves nor
    /// collides, and the held colour pulse starts.
    /// </summary>
    public void SuspendRigidBody() {
        collider.enabled = false;
        rigidbody.velocity = Vector3.zero;
        rigidbody.angularVelocity = 0;
        rigidbody.simulated = false;
        StartColorAnim();
    }

    /// <summary>
    /// Velocity stays zero from SuspendRigidBody until something sets it after this call.
    /// </summary>
    public void ResumeRigidBody() {
        collider.enabled = true;
        rigidbody.simulated = true;
        StopColorAnim();
    }

    public void ResetScale() {
        transform.localScale = Vector3.one * ballDefaultScale;
    }

    /// <summary>
    /// Called when an actor takes the ball: marks it held and recolours it for the new owner.
    /// </summary>
    public void SelectOwner(ActorType ballOwner) {
        this.ballOwner = ballOwner;
        isHeld = true;
        UpdateColor();
    }

    public void UpdateColor() {
        // A dead ball keeps the colour Die gave it.
        if(!isAlive) {
            return;
        }

        Color color;
        Color alternateColor;

        if (ballOwner == ActorType.Player) {
            gameObject.tag = "PlayerBall";
            color = ColorHelper.PlayerColor;
            alternateColor = ColorHelper.AlternatePlayerColor;
        }
        else {
            gameObject.tag = "EnemyBall";
            color = ColorHelper.EnemyColor;
            alternateColor = ColorHelper.AlternateEnemyColor;
        }

        // 80% of the way from the owner colour to the foreground colour.
        var midColor = Color.Lerp(color, ColorHelper.ForegroundColor, 0.8f);

        // Fixed mode makes three flat bands (owner colour to 0.33, mid colour to 0.66, alternate
        // colour to 1), so RandomColor sampling gives each particle one of three colours, about a
        // third each.
        var gradient = new Gradient() { mode = GradientMode.Fixed, colorKeys = new GradientColorKey[] {
                new GradientColorKey(color, 0.33f),
                new GradientColorKey(midColor, 0.66f),
                new GradientColorKey(alternateColor, 1)
            }
        };

        var minMaxGradient = new ParticleSystem.MinMaxGradient(gradient) { mode = ParticleSystemGradientMode.RandomColor };

        var trailParticlesMain = trailParticles.main;
        trailParticlesMain.startColor = minMaxGradient;

        trailRenderer.startColor = color;
        // The trail fades from the owner colour to fully transparent at its tail.
        var endColor = color;
        endColor.a = 0;
        trailRenderer.endColor = endColor;

        var deathParticlesMain = deathParticles.main;
        deathParticlesMain.startColor = minMaxGradient;

        var chargeParticlesMain = chargeParticles.main;
        chargeParticlesMain.startColor = minMaxGradient;

        var superCounterParticlesMain = superCounterParticles.main;
        superCounterParticlesMain.startColor = minMaxGradient;

        var curveParticlesMain = curveParticles.main;
        curveParticlesMain.startColor = minMaxGradient;

        var extraTrailParticlesMain = extraTrailParticles.main;
        extraTrailParticlesMain.startColor = minMaxGradient;

        var accelerateParticlesMain = accelerateParticles.main;
        accelerateParticlesMain.startColor = minMaxGradient;

        var dragonEffectParticlesMain = dragonEffectParticles.main;
        dragonEffectParticlesMain.startColor = minMaxGradient;

        var energyTrailParticlesMain = energyTrailParticles.main;
        energyTrailParticlesMain.startColor = minMaxGradient;

        dragonEffectSR.color = color;

        // if replacing with a "tracker" (location capture device)
        // temporarily disable ball color manipulation
        if (replaceWithTracker)
            return;

        if(isHeld) {
            StartColorAnim();
        }
        else {
            spriteRenderer.color = color;
        }
    }

    public void PlayChargeEffect() {
        AudioManager.Instance.PlayShortCharge(0); // Charging Up 09

        if (TestManager.Instance.disableBallTrailParticles)
            return;

        chargeParticles.gameObject.SetActive(true);
        chargeParticles.Play();
    }

    public void PlaySuperCounterEffect() {
        AudioManager.Instance.PlayShortCharge(0); // Charging Up 09

        if (TestManager.Instance.disableBallTrailParticles)
            return;

        superCounterParticles.gameObject.SetActive(true);
        superCounterParticles.Play();
    }

    void OnCollisionEnter2D(Collision2D collision) {
        if(isHeld) {
            return;
        }

        // Any contact, even a bounce, ends curve and acceleration tricks, while eagle and dragon
        // shots keep going.
        if (!isEagleShot && !isDragonShot) {
            StopTrick();
        }

        var collider = collision.collider;

        if (ballOwner == ActorType.Player) {
            if(collider.CompareTag("Enemy")) {
                // Moving the ball to the contact point before Die makes the death burst appear
                // where it struck.
                ContactPoint2D[] contacts = new ContactPoint2D[1];
                collision.GetContacts(contacts);
                transform.position = contacts[0].point;
                Die();
            }
        }
        else {
            if(collider.CompareTag("Player")) {
                // A dodged ball passes the player untouched; this return also skips the wall
                // checks below.
                if(willBeDodged) {
                    return;
                }
                var player = GameManager.Instance.player;
                // A shield turns the ball around instead of ending it: it becomes the player's
                // ball, is recoloured, and keeps flying while the shield is used up.
                if(player.hasShield) {
                    ballOwner = ActorType.Player;
                    UpdateColor();
                    GameManager.Instance.player.UseShield();
                }
                else {
                    ContactPoint2D[] contacts = new ContactPoint2D[1];
                    collision.GetContacts(contacts);
                    transform.position = contacts[0].point;
                    Die();
                }
            }
        }

        // Wall checks apply whatever the owner; each reports the hit to the GameManager before the
        // ball dies.
        if(collider.CompareTag("EnemyWall")) {
            GameManager.Instance.BallHitsEnemyWall();
            Die();
        }
        else if(collider.CompareTag("PlayerWall")) {
            GameManager.Instance.BallHitsPlayerWall();
            Die();
        }
    }

    Color CurrentBallColor() {
        return ballOwner == ActorType.Player ? ColorManager.Instance.PlayerColor : ColorManager.Instance.enemyColor;
    }

    public void StartColorAnim() {
        // if replacing with a "tracker" (location capture device)
        // temporarily disable ball color manipulation
        if (replaceWithTracker)
            return;

        // Killing running tweens first keeps pulses from stacking when this is called again.
        spriteRenderer.DOKill();

        var color = CurrentBallColor();
        spriteRenderer.color = Color.Lerp(color, ColorHelper.ForegroundColor, 0.3f);
        // Starts 30% toward the foreground colour and yoyos to the owner colour every 0.2 s until
        // a later DOKill.
        spriteRenderer.DOColor(color, 0.2f).SetEase(Ease.InOutSine).SetLoops(-1, LoopType.Yoyo);
    }

    public void StopColorAnim() {
        // if replacing with a "tracker" (location capture device)
        // temporarily disable ball color manipulation
        if (replaceWithTracker)
            return;

        spriteRenderer.DOKill();
        // Settles faster the stronger the throw: power 3 or less takes 1 s, power 15 takes 0.2 s,
        // power 30 or more takes 0.1 s.
        spriteRenderer.DOColor(CurrentBallColor(), 1.0f / Mathf.Clamp(power / 3f, 1, 10));
    }

    public void Stop() {
        rigidbody.velocity = Vector3.zero;
        rigidbody.angularVelocity = 0;
    }

    void Die() {
        // With death particles turned off for testing, the ball is removed at once with no effect.
        if (TestManager.Instance.disableBallDeathParticles)
        {
            Destroy(gameObject);
            return;
        }

        // Shows the plain sprite again, since a dragon shot hides it.
        dragonEffectSR.enabled = false;
        spriteRenderer.enabled = true;

        StopTrick();
        // Clearing isAlive stops FixedUpdate and UpdateColor from touching the ball while it
        // lingers.
        isAlive = false;
        // SuspendRigidBody starts a colour pulse; the DOKill below cancels it.
        SuspendRigidBody();
        trailRenderer.emitting = false;
        deathParticles.Play();
        // Lingers two seconds so the death particles can finish.
        Destroy(gameObject, 2);

        // if replacing with a "tracker" (location capture device)
        // temporarily disable ball color manipulation
        if (replaceWithTracker)
        {
            spriteRenderer.enabled = false;
            return;
        }

        spriteRenderer.DOKill();
        spriteRenderer.color = CurrentBallColor();
        // Holds the owner colour for 0.2 s, then fades over 0.2 s while swelling to four times the
        // default scale.
        spriteRenderer.DOFade(0, 0.2f).SetDelay(0.2f);
        spriteRenderer.transform.DOScale(ballDefaultScale * 4f, 0.3f);
    }

    public void MakeItCurve(int sign) {
        isCurveShot = true;
        // The sign picks the side of the bend and the size is random, so sign -1 gives -0.75 to
        // -1.5.
        hForce = sign * UnityEngine.Random.Range(0.75f, 1.5f);

        if (TestManager.Instance.disableBallTrailParticles)
            return;

        curveParticles.gameObject.SetActive(true);
        curveParticles.Play();
    }

    public void MakeItAnEagleShot() {
        isEagleShot = true;

        if (TestManager.Instance.disableBallTrailParticles)
            return;

        curveParticles.gameObject.SetActive(true);
        curveParticles.Play();
    }

    public void MakeItAccelerate(int power) {
        // Normalised power: power 60 gives vForce 0.5, a push of 30 along the flight direction
        // each physics step.
        vForce = (float)power / MaxPower;
        isAcceleratingShot = true;

        if (TestManager.Instance.disableBallTrailParticles)
            return;

        accelerateParticles.gameObject.SetActive(true);
        accelerateParticles.Play();
    }

    public void MakeItADrillShot() {
        // Drill shots always push at half strength, whatever their power; the speed cap still uses
        // the power field.
        vForce = 0.5f;
        isAcceleratingShot = true;

        if (TestManager.Instance.disableBallTrailParticles)
            return;

        accelerateParticles.gameObject.SetActive(true);
        var accelParticlesMain = accelerateParticles.main;
        // Shorter particle lifetimes than an accelerating shot.
        accelParticlesMain.startLifetime = new ParticleSystem.MinMaxCurve(0.1f, 0.6f);
        accelerateParticles.Play();
    }

    public void MakeItADragonShot() {
        isDragonShot = true;

        if (TestManager.Instance.disableBallTrailParticles)
            return;

        // The dragon sprite replaces the ball sprite and trail particles; Die shows the ball
        // sprite again.
        dragonEffectSR.gameObject.SetActive(true);
        dragonEffectParticles.gameObject.SetActive(true);
        dragonEffectParticles.Play();
        trailParticles.Stop();
        spriteRenderer.enabled = false;
    }

    void FixedUpdate() {
        // Only a live, thrown ball gets trick forces; the branches exclude each other, so curve
        // wins if several flags are set.
        if(!isAlive || isHeld) {
            return;
        }

        if (isCurveShot) {
            var velocity = rigidbody.velocity;
            // The sideways push along world x grows with speed; the spin is visual and scaled the
            // same way.
            rigidbody.AddForce(hForce * Vector2.right * velocity.magnitude);
            rigidbody.angularVelocity = hForce * 100 * velocity.magnitude;
        } else if (isAcceleratingShot) {
            var velocity = rigidbody.velocity;
            var velocityMag = velocity.magnitude;
            // Pushes only below both caps: with power 60 the ball stops gaining at 90 ×
            // velocityMultiplier, under the MaxPower cap of 120 × velocityMultiplier.
            if (velocityMag < power * gameManager.velocityMultiplier * 1.5f &&
                velocityMag < MaxPower * gameManager.velocityMultiplier) {
                rigidbody.AddForce(60 * vForce * velocity.normalized);
            }
        } else if (isEagleShot) {
            var velocity = rigidbody.velocity;
            var directionToPlayer = GameManager.Instance.player.TargetPosition() - transform.position;
            var directionToPlayerRotation = MathHelper.DirectionToRotation(directionToPlayer);
            var ballRotation = MathHelper.DirectionToRotation(velocity);
            // Heading and direction to the player are compared as z angles in degrees, the short way
            // round; the sign says which way to steer.
            var diff = Mathf.DeltaAngle(directionToPlayerRotation.eulerAngles.z, ballRotation.eulerAngles.z);
            var diffSign = Mathf.Sign(diff);
            var diffAbs = Mathf.Abs(diff);

            // Within 5 degrees the curl particles give way to the acceleration particles.
            if (diffAbs < 5) {
                curveParticles.Stop();
                if (!TestManager.Instance.disableBallTrailParticles) {
                    accelerateParticles.gameObject.SetActive(true);
                    accelerateParticles.Play();
                }
            }

            // Once lined up, the ball flies straight and speeds up until MaxPower ×
            // velocityMultiplier.
            if (MathHelper.IsApproximatelyZero(diffAbs)) {
                var velocityMag = velocity.magnitude;
                if (velocityMag < MaxPower * gameManager.velocityMultiplier) {
                    rigidbody.AddForce(60 * velocity.normalized);
                }
                rigidbody.angularVelocity = 0;
            } else {
                var distance = directionToPlayer.magnitude;
                // Steering fades with distance squared and counts at most 15 degrees of error: an
                // error of 30 at distance 2 gives 15 × 3 / 4 = 11.25, then times speed.
                var force = Mathf.Min(diffAbs, 15) * 3 / (distance * distance);
                var velocityMag = velocity.magnitude;
                rigidbody.AddForce(force * velocityMag * Vector2.right * diffSign);
                rigidbody.angularVelocity = force * 50 * velocityMag;
            }
        } else if (isDragonShot) {
            var velocity = rigidbody.velocity;
            // Dragon shots apply no force; the effect sprite just faces along the flight path.
            dragonEffectSR.transform.rotation = MathHelper.DirectionToRotation(velocity);
        }
    }

    /// <summary>
    /// The dragon effect objects stay active; only the curve and acceleration particles stop.
    /// </summary>
    public void StopTrick() {
        isCurveShot = false;
        isAcceleratingShot = false;
        isEagleShot = false;
        isDragonShot = false;
        curveParticles.Stop();
        accelerateParticles.Stop();
    }

    /// <summary>
    /// While the tracker is on, the sprite is forced white and the colour methods leave it that
    /// way.
    /// </summary>
    public void UpdateTrackerStatus(bool replaceWithTracker)
    {
        this.replaceWithTracker = replaceWithTracker;
        var testManager = TestManager.Instance;
        spriteRenderer.sprite = replaceWithTracker ? testManager.trackerSprite : testManager.defaultBallSprite;

        // ensure no color tinting
        if (replaceWithTracker)
        {
            spriteRenderer.color = Color.white;
        }
    }
}
