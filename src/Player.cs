/*
 * Drives the player character: horizontal movement that follows touch input, the charged serve,
 * catching, dodging, shields, cheat-death and revive handling, and skin and particle colouring.
 * Start wires the player up, and UpdateStats copies upgrade values into actor fields on start,
 * respawn and live resets. An attack runs BeginAttack, then charging through the throw input
 * controller, then Serve, which schedules ThrowBall and EndThrow with timed Invoke calls while a
 * rotation tween plays. A hit by the enemy ball in OnCollisionEnter2D leads to Dodge, to nothing
 * while a shield is held, or to Die, which chooses between cheat-death, the revive screen, moving
 * the player down, or losing the round.
 */
using System;
using UnityEngine;
using DG.Tweening;

public class Player : Actor, ISkinChangeListener
{
    [Header("Player Attributes")]
    public HDeltaInputController inputController;
    public ThrowInputController throwInputController;
    public Enemy enemy;
    public UpgradeManager upgradeManager;
    public Crosshair crosshair;

    /// <summary>
    /// Movement limits in world units per second. At a 0.02 s fixed step, acceleration is capped at
    /// 2.4 per step and release slows by 3 per step, so a top speed of 7 stops in three steps (7,
    /// 4, 1, 0).
    /// </summary>
    readonly float maxXSpeed = 7f;
    readonly float xSmoothTime = 1f;
    readonly float maxXAcceleration = 120f;
    readonly float xDeceleration = 150f;

    // Upgrades
    [NonSerialized] public float chanceToSlowTime;
    [NonSerialized] public float chanceToCheatDeath;
    [NonSerialized] public float chanceToDodge;
    [NonSerialized] public float chanceToCorrectAim;
    [NonSerialized] public float extraCoinMultiplier;
    [NonSerialized] public float chanceToDropSuperShotChargeUp;

    /// <summary>
    /// Horizontal velocity from the previous FixedUpdate, kept so the per-step acceleration can be
    /// measured and capped.
    /// </summary>
    float xVelocity;


    // Shield
    [NonSerialized] public bool hasShield;
    /// <summary>
    /// The particle objects are enabled in Start only when the shield option is on; the Play and
    /// Stop calls in GainShield and UseShield depend on that.
    /// </summary>
    public ParticleSystem shieldParticles;
    public ParticleSystem shieldBurstParticles;


    /// <summary>
    /// Registers for skin changes, then sets actorType and scale before InitActor so the base setup
    /// sees them. The stats are loaded last.
    /// </summary>
    void Start()
    {
        gameManager.skinManager.AddSkinChangeListener(this);

        shieldParticles.gameObject.SetActive(ABTestOptions.FsForShieldAfter20);
        shieldBurstParticles.gameObject.SetActive(ABTestOptions.FsForShieldAfter20);

        actorType = ActorType.Player;
        scale = 0.75f;
        transform.localScale = scale * Vector3.one;
        transform.parent.position = new Vector3(0f, -2.9f);

        InitActor();

        TestManager test = TestManager.Instance;
        UpdateTrackerStatus(test.isInTestMode && test.replacePlayer);

        UpdateStats();
    }

    /// <summary>
    /// Recomputes the combat stats from upgrade levels, with bases of 3 counter power and 12 power,
    /// and resets accuracy to 1.
    /// </summary>
    void UpdateStats()
    {
        accuracy = 1f;
        counterPowerBonus = 3 + upgradeManager.CounterBonus;
        power = 12 + upgradeManager.PowerBonus;

        chanceToSlowTime = upgradeManager.ChanceToSlowTime;
        chanceToDodge = upgradeManager.ChanceToDodge;
        chanceToCorrectAim = upgradeManager.ChanceToCorrectAim;
        extraCoinMultiplier = upgradeManager.ExtraCoinMultiplier;
        chanceToCheatDeath = upgradeManager.ChanceToCheatDeath;
        chanceToDropSuperShotChargeUp = upgradeManager.ChanceToDropSuperShotChargeUp;
        rightHandSize = upgradeManager.RightHandSize;
        leftHandSize = upgradeManager.LeftHandSize;
    }

    public override void ResetActor()
    {
        // A dead actor keeps its stats until Respawn, which always reloads them.
        if (isAlive)
        {
            UpdateStats();
        }

        base.ResetActor();
    }

    public override void Respawn()
    {
        UpdateStats();
        base.Respawn();
    }

    void FixedUpdate()
    {
        float prevXVel = xVelocity;

        // Starts from the physics velocity so collisions and other forces are taken into account
        // before input is applied.
        xVelocity = actorRigidBody.velocity.x;

        if (isThrowing)
        {
            xVelocity = 0;
        }
        else if (inputController.inputDown)
        {
            float distance = Mathf.Abs(inputController.targetX - transform.position.x);
            // Only the ref velocity is used; the smoothed position that is returned is thrown
            // away. Smooth time grows with distance, so a far target is approached over a longer
            // time, e.g. 3 units away gives 3 s.
            Mathf.SmoothDamp(transform.position.x, inputController.targetX, ref xVelocity, xSmoothTime * distance, maxXSpeed, Time.fixedDeltaTime);

            // Caps the change in speed per step. E.g. going from 0 toward 7, the velocity rises by
            // 2.4 per step at a 0.02 s step instead of jumping.
            float XAcceleration = xVelocity - prevXVel;
            float maxAcc = maxXAcceleration * Time.fixedDeltaTime;

            if (XAcceleration > maxAcc)
            {
                xVelocity = prevXVel + maxAcc;
            }
            else if (XAcceleration < -maxAcc)
            {
                xVelocity = prevXVel - maxAcc;
            }
        }
        else
        {
            float xVelAbs = Mathf.Abs(xVelocity);

            float acc = xDeceleration * Time.fixedDeltaTime;
            // Snaps to zero instead of subtracting, so a small velocity cannot flip sign and
            // jitter around rest.
            if (acc > xVelAbs)
            {
                xVelocity = 0;
            }
            else
            {
                xVelocity -= acc * Mathf.Sign(xVelocity);
            }
        }

        if (xVelocity > maxXSpeed)
        {
            xVelocity = maxXSpeed;
        }
        else if (xVelocity < -maxXSpeed)
        {
            xVelocity = -maxXSpeed;
        }

        Vector2 vel = actorRigidBody.velocity;
        vel.x = xVelocity;
        actorRigidBody.velocity = vel;

        // Rotation is left alone during a throw, so the serve tween can lean the body; otherwise
        // the body stays upright, and spin is always cleared.
        if (!isThrowing)
        {
            transform.rotation = Quaternion.identity;
        }

        actorRigidBody.angularVelocity = 0;
    }

    public override void BeginAttack()
    {
       // The body is zeroed and slid to its local origin over 0.5 s; charging starts 0.25 s after
       // that move has finished.
       HoldBall();
        isThrowing = true;
        actorRigidBody.velocity = Vector2.zero;
        transform.DOLocalMove(Vector3.zero, 0.5f);

        Invoke("StartCharging", 0.75f);
    }

    public void UpdateCharge(float charge)
    {
        // Leans the body back up to 60 degrees as the charge goes from 0 to 1.
        transform.localRotation = Quaternion.Euler(new Vector3(0, 0, charge * -60f));

    }

    void StartCharging()
    {
        throwInputController.StartCharging();
    }

    public void Serve(float charge)
    {
        // Maps the charge to a quarter of the ball's maximum power, with at least 1. E.g. MaxPower
        // 100 and charge 0.5 give 12, which the clamp below then raises to at least half the base
        // power plus the round bonus.
        currentPower = Mathf.Max((int)(charge * ball.MaxPower / 4f), 1);
        // Only a full charge counts as a max serve: the ball gets full power, becomes a sure kill
        // and shows its extra trail.
        bool serveAce = charge >= 1;

        if (serveAce)
        {
            currentPower = ball.MaxPower;

            ball.isSureKill = true;
            ball.PlayChargeEffect();
            ball.extraTrailParticles.gameObject.SetActive(true);
            ball.extraTrailParticles.Play();

            AchievementManager.IncrementMaxServeCount();
        }

        ball.isAceShot = true;
        ball.StopTrick();

        currentPower += gameManager.playerRoundBonusPower;
        currentPower = Mathf.Clamp(currentPower, power/2 + gameManager.playerRoundBonusPower, ball.MaxPower);

        currentAccuracy = charge;

        isThrowing = true;
        // Physics is switched off so the tween, not the rigidbody, moves the body while it winds
        // up.
        actorRigidBody.simulated = false;

        // Wind-up time scales with the power fraction. E.g. a normal serve at 50 of 100 power
        // takes 2.5 × 0.5 = 1.25 s.
        float goTime = (serveAce ? 2.25f : 2.5f) * currentPower / ball.MaxPower;
        float returnTime = serveAce ? 0.05f : 0.1f;


        Sequence throwSequence = DOTween.Sequence();
        // Winds 10 degrees past the charge lean, snaps forward to 60 degrees, then either spins
        // 300 more degrees with an elastic ease (max serve) or eases back upright.
        throwSequence.Append(transform.DOLocalRotate(new Vector3(0, 0, charge * -60f - 10f), goTime, RotateMode.Fast)
            .SetEase(Ease.InOutSine));
        throwSequence.Append(transform.DOLocalRotate(new Vector3(0, 0, 60), returnTime, RotateMode.Fast)
            .SetEase(Ease.InSine));

        if (serveAce)
        {
            throwSequence.Append(transform.DOLocalRotate(new Vector3(0, 0, 300), 2.0f, RotateMode.LocalAxisAdd)
                .SetEase(Ease.OutElastic, 0f, 1.5f));

        }
        else
        {
            throwSequence.Append(transform.DOLocalRotate(new Vector3(0, 0, 0), 0.5f, RotateMode.Fast)
                .SetEase(Ease.InOutSine));
        }

        // The ball leaves as the forward snap ends, or halfway through it for a max serve.
        // EndThrow waits longer for a max serve so the 2 s spin has time to play.
        Invoke("ThrowBall", goTime + (serveAce ? returnTime/2 : returnTime));
        Invoke("EndThrow", goTime + returnTime + (serveAce ? 1.1f : 0.1f));
    }

    public override void ThrowBall()
    {
        base.ThrowBall();

        // Same conditions as TargetPosition's crosshair aim, so the crosshair is hidden only for
        // throws it aimed.
        if (ABTestOptions.ManualAim && !isThrowingASpecialShot && !ball.isAceShot)
        {
            crosshair.Hide();
        }

        enemy.SignalDefense();
    }

    public override void Die(Vector2 relativeVelocity)
    {
        int round = gameManager.round;
        // Cheat-death odds grow with the round: 0.5× in round 1, then 1×, 1.125×, 1.25×, 1.375×,
        // and 1.5× from round 5 on, since Lerp clamps. E.g. a 2% chance in round 3 becomes 2.5%.
        float multiplier = round == 1 ? 0.5f : Mathf.Lerp(1f, 1.5f, (round - 1)/4f);

        int levelNo = gameManager.LevelNo;

        if (levelNo == 5 || levelNo == 14)
        {
            multiplier *= 3f;
        }

        // Until cheat-death has been used once, the multiplier is 100, so any chance of 1% or more
        // succeeds.
        if (!gameManager.achievementManager.hasUsedCheatDeath)
        {
            multiplier = 100f;
        }

        bool skipGameOver = false;

        if ((chanceToCheatDeath * multiplier > UnityEngine.Random.value) || 
            TestManager.Instance.testCheatDeath)
        {
            AchievementManager.IncrementCheatDeathCount();
            gameManager.achievementManager.hasUsedCheatDeath = true;

            if (!TestManager.Instance.disableSlowMotion)
            {
                TimeScaleManager.Instance.PlaySlowMotionEffect(0.2f, 1.0f, 0.2f, 0.2f);
            }

            HapticFeedback.Success();
            gameManager.mainUI.ShowCheatDeathMessage();
            cheatDeathParticles.Play();
            AudioManager.Instance.PlayRicherPositive(2);

            // Death is skipped after a 1 s delay through CheatDeath, which hands the turn to the
            // enemy and restarts it.
            Invoke("CheatDeath", 1.0f);
            skipGameOver = true;
        }
        else
        {
            // In both this branch and the cheat-death branch the flag is set, but base.Die still
            // runs below; only the move-down branch returns before it.
            if (gameManager.round > 1 &&
                (TestManager.Instance.testRewardedAds || VoodooSauce.IsRewardedVideoAvailable()))
            {
                gameManager.reviveUI.Show();
                skipGameOver = true;
            }
            else if (ABTestOptions.GoBackInsteadOfGameOver && round > 1)
            {
                float presentationTime = 0.5f;
                // Slides the player 10 units down over 0.5 s. Shake strength and duration scale
                // with the ball's power fraction, e.g. half power gives 0.105 and 0.35 s.
                Vector3 movePos = transform.localPosition - 10f * Vector3.up;

                Sequence moveDown = DOTween.Sequence();
                moveDown.Append(transform.DOLocalMove(movePos, presentationTime)
                    .SetEase(Ease.Linear));

                float camShakeStrength = Mathf.Lerp(0.09f, .12f, ((float)ball.power/ball.MaxPower));
                float camShakeDuration = Mathf.Lerp(0.2f, .5f, ((float)ball.power/ball.MaxPower));

                CameraShake.Shake(camShakeStrength, camShakeDuration, transform.up);

                AudioManager.Instance.PlayCrash();
                HapticFeedback.Failure();

                if (!skipGameOver)
                {
                    gameManager.MovePlayerDown();
                }
                return;
            }
            else
            {
                gameManager.ResetSpecialShotCharge();
                gameManager.LoseRound();

                HapticFeedback.Failure();
            }
        }

        base.Die(relativeVelocity);
    }

    /// <summary>
    /// Reuses the cheat-death restart after a 1 s delay, with revive feedback instead.
    /// </summary>
    public void Revive()
    {
        gameManager.mainUI.ShowReviveMessage();
        AudioManager.Instance.PlayRicherPositive(2);
        reviveParticles.Play();

        Invoke("CheatDeath", 1.0f);
    }

    /// <summary>
    /// Ends the loss with the same two outcomes as the last two branches of Die, choosing by the
    /// option alone with no round check.
    /// </summary>
    public void Lose()
    {
        if (ABTestOptions.GoBackInsteadOfGameOver)
        {
            gameManager.MovePlayerDown();
        }
        else
        {
            gameManager.ResetSpecialShotCharge();
            gameManager.LoseRound();
        }

        HapticFeedback.Failure();
    }

    public override void CaughtBall(HandSide handSide)
    {
        base.CaughtBall(handSide);

        // A caught ball clears any pending dodge. The special shot charge grows with each catch.
        ball.willBeDodged = false;
        isDodging = false;

        if (ABTestOptions.ManualAim && !isThrowingASpecialShot)
        {
            crosshair.Show();
        }

        gameManager.IncreaseSpecialShotCharge();
    }

    /// <summary>
    /// Marking the player not alive makes ResetActor skip UpdateStats during the restart.
    /// </summary>
    void CheatDeath()
    {
        gameManager.turnOwner = ActorType.Enemy;
        isAlive = false;
        gameManager.RestartTurn();
    }

    void OnCollisionEnter2D(Collision2D collision)
    {
        if (collision.collider.CompareTag("EnemyBall"))
        {
            // The ball carries the dodge decision. The teleport runs 0.05 s later, after the speed
            // effect starts. With a shield and no dodge, the hit is ignored here.
            if (ball.willBeDodged)
            {
                isDodging = true;
                PlayHeavySpeedEffect();
                Invoke("Dodge", 0.05f);
            }
            else if (!hasShield)
            {
                Die(collision.relativeVelocity);
            }
        }
    }

    void Dodge()
    {
        gameManager.achievementManager.hasUsedDodge = true;
        AchievementManager.IncrementTeleportCount();

        if (!TestManager.Instance.disableSlowMotion)
        {
            TimeScaleManager.Instance.PlaySlowMotionEffect(0.05f, 1.0f, 0f, 0.5f);
        }

        gameManager.mainUI.ShowDodgeMessage();
        AudioManager.Instance.PlayRicherPositive(2);

        HapticFeedback.ImpactMedium();

        // On the left half with a left hand, the player jumps 1.5 units right and the ball is put
        // into the left hand; otherwise the player jumps left and the ball goes to the right hand.
        if (transform.position.x < 0 && leftHandSize != HandSize.None)
        {
            transform.position += 1.5f * Vector3.right;
            ball.Stop();
            ball.transform.position = leftHand.transform.position;
        }
        else
        {
            transform.position += 1.5f * Vector3.left;
            ball.Stop();
            ball.transform.position = rightHand.transform.position;
        }
    }

    public void GainShield()
    {
        hasShield = true;
        shieldParticles.Play();
        shieldBurstParticles.Play();
        
        AudioManager.Instance.PlayShield();

    }

    public void UseShield()
    {
        // Spends the shield on a full-power, full-accuracy, sure-kill throw, then clears the flag
        // and stops the looping particles, playing the burst once more.
        currentPower = ball.MaxPower;

        ball.isSureKill = true;
        ball.extraTrailParticles.gameObject.SetActive(true);
        ball.extraTrailParticles.Play();
        ball.StopTrick();

        currentAccuracy = 1;

        ThrowBall();

        hasShield = false;
        shieldParticles.Stop();
        shieldBurstParticles.Play();

        AudioManager.Instance.PlayShield();
    }

    public override Vector3 TargetPosition()
    {
        // Manual aim applies only to ordinary returns; special shots and serves keep the base
        // target.
        if (ABTestOptions.ManualAim && 
            !isThrowingASpecialShot && 
            !ball.isAceShot)
        {
            return crosshair.transform.position;
        }

        return base.TargetPosition();
    }

    public override void UpdateColor()
    {
        base.UpdateColor();

        if (!ABTestOptions.FsForShieldAfter20)
        {
            return;
        }

        Color actorColor;
        Color altColor;

        if (actorType == ActorType.Player)
        {
            actorColor = ColorHelper.PlayerColor;
            altColor = ColorHelper.AlternatePlayerColor;
        }
        else
        {
            actorColor = ColorHelper.EnemyColor;
            altColor = ColorHelper.AlternateEnemyColor;
        }
        // Mixes the actor colour 80% toward the foreground colour for the middle band.
        Color lightedColor = Color.Lerp(actorColor, ColorHelper.ForegroundColor, 0.80f);


        // Fixed mode gives three flat bands (actor up to 0.33, lighter up to 0.66, alternate to
        // 1). RandomColor samples it per particle, so each particle gets roughly one of three
        // colours.
        Gradient gradient = new Gradient()
        {
            mode = GradientMode.Fixed,
            colorKeys = new GradientColorKey[]
            {
                new GradientColorKey(actorColor, 0.33f),
                new GradientColorKey(lightedColor, 0.66f),
                new GradientColorKey(altColor, 1f)
            }
        };

        ParticleSystem.MinMaxGradient minMaxGradient = 
            new ParticleSystem.MinMaxGradient(gradient)
        { mode = ParticleSystemGradientMode.RandomColor };

        ParticleSystem.MainModule shieldMain = shieldParticles.main;
        shieldMain.startColor = minMaxGradient;

        ParticleSystem.MainModule shieldBurstMain = shieldBurstParticles.main;
        shieldBurstMain.startColor = minMaxGradient;
    }

    public void UpdateSpecialShotState(SpecialShotType specialShotType)
    {
        switch (specialShotType)
        {
            case SpecialShotType.EagleShot:
                gameManager.player.isThrowingEagleShot = true;
                break;
            case SpecialShotType.DrillShot:
                gameManager.player.isThrowingDrillShot = true;
                break;
            case SpecialShotType.PerfectRicochetShot:
                gameManager.player.isThrowingPerfectRicochetShot = true;
                break;
            case SpecialShotType.PowerShot:
                gameManager.player.isThrowingPowerShot = true;
                break;
            case SpecialShotType.DragonShot:
                gameManager.player.isThrowingDragonShot = true;
                break;
            case SpecialShotType.DancingDragonShot:
                gameManager.player.isThrowingDancingDragonShot = true;
                break;
            default:
                gameManager.player.isThrowingEnergyShot = true;
                break;
        }
    }

    public void UpdateSkin(Skin skin)
    {
        actorBody.sprite = skin.bodySprite;
        actorFace.sprite = skin.faceSprite;
        actorFaceAccent.sprite = skin.faceAccentSprite;

        actorBody.color = skin.color;
        
        leftHand.spriteRenderer.sprite = skin.handSprite;
        rightHand.spriteRenderer.sprite = skin.handSprite;

        // Puts the accent behind or in front of the face by swapping their sort orders.
        if (skin.accentBehind)
        {
            actorFace.sortingOrder = 2;
            actorFaceAccent.sortingOrder = 1;
        }
        else
        {
            actorFace.sortingOrder = 1;
            actorFaceAccent.sortingOrder = 2;
        }

        rightHand.spriteRenderer.color = skin.color;
        leftHand.spriteRenderer.color = skin.color;

        idleAnimationPeriod = skin.idleAnimationPeriod;
        rightHand.idleAnimationPeriod = idleAnimationPeriod;
        leftHand.idleAnimationPeriod = idleAnimationPeriod;

        handBackgroundBlend = skin.handBackgroundBlend;
        handForegroundBlend = skin.handForegroundBlend;
        handBackgroundBlend = 0.0f;
        handForegroundBlend = 0.0f;
        rightHand.handBackgroundBlend = handBackgroundBlend;
        rightHand.handForegroundBlend = handForegroundBlend;
        leftHand.handBackgroundBlend = handBackgroundBlend; 
        leftHand.handForegroundBlend = handForegroundBlend;

        // The hands and idle animation restart only for a live player, and the idle animation only
        // if one was already running, so the new sprites and period take effect at once.
        if (isAlive)
        {
            rightHand.ResetHand();
            leftHand.ResetHand();

            if (idleSequence != null)
            {
                StartIdleAnim();
            }
        }

        UpdateColor();
    }

}
