/*
 * Drives the computer opponent: it decides where to move before each incoming ball, slides
 * sideways through its rigidbody, picks throw targets and reacts to hits and catches. Movement
 * runs as a small state machine. SignalDefense starts a random think countdown, Update turns the
 * countdown into a target X and switches to Dodging, and FixedUpdate steers toward that X until
 * arrival, then thinks again or idles. SetEnemyClass stores the class, level and round, which
 * UpdateStats and UpdateEnemyAppearance then read to derive difficulty, size, vertical pattern,
 * sprites and collider. Die settles hit points and the extra life before the round is won.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class Enemy : Actor, ISkinChangeListener
{
    [Header("Enemy Attributes")]
    public Actor player;

    [HideInInspector]
    public int level;
    [HideInInspector]
    public int round;
    [HideInInspector]
    public EnemyClass enemyClass;

    EnemyColliderType colliderType;
    public Collider2D circleCollider;
    public Collider2D squareCollider;
    public Collider2D triangleCollider;

    /// <summary>
    /// Working horizontal velocity, reloaded from the rigidbody and written back to it in every
    /// FixedUpdate step.
    /// </summary>
    float xVelocity;
    float maxXSpeed = 1000f;
    float xSmoothTime = 0.05f;
    float xDeceleration = 16f;
    float handOffset = 1.42f;
    /// <summary>
    /// Unclamped product of the level and difficulty factors built in UpdateStats; it divides think
    /// durations and smooth time, and damps the urge to run in Update.
    /// </summary>
    float responseModifier;
    float minThinkDuration = 0.4f;
    float maxThinkDuration = 0.6f;
    float movementAccuracy = 0.5f;
    float restlessness = 0.5f;
    float cowardice = 0.5f;
    float bodyTargetingPreference = 0.33f;
    /// <summary>
    /// Levels up to this value use the early reaction curve in UpdateStats; higher levels use the
    /// slower late curve.
    /// </summary>
    readonly int difficultyRampThreshold = 15;

    /// <summary>
    /// The extra life is available while hasAnExtraLife is true and hasUsedExtraLife is false;
    /// UseExtraLife consumes it.
    /// </summary>
    bool hasAnExtraLife, hasUsedExtraLife;

    [System.NonSerialized]
    public int hitPoints;

    /// <summary>
    /// Template pools that UpdateStats draws from to vary non-boss enemies after level 2.
    /// </summary>
    MagicBag<MookSizeTemplate> mookSizeBag;
    MagicBag<MookMovementTemplate> mookMovementBag;
    /// <summary>
    /// Vertical stepping pattern applied in CaughtBall; the limits are distances from local y 0
    /// forward (positive) and backward (negative).
    /// </summary>
    VerticalMovementMode verticalMovementMode;
    float yForwardLimit;
    float yBackwardLimit;
    float yIncrement;
    float yIncrementDuration;
    /// <summary>
    /// Direction of the next Loop step: +1 steps forward, -1 steps backward; Random mode redraws it
    /// on each catch.
    /// </summary>
    int yIncrementSign;

    /// <summary>
    /// Idle, Thinking or Dodging, set only through the Signal methods.
    /// </summary>
    EnemyState state;
    float movementTargetX;
    float currentThinkTime;

    void Awake()
    {
        actorType = ActorType.Enemy;

        mookSizeBag = new MagicBag<MookSizeTemplate>(
            MookSizeTemplate.Small,
            MookSizeTemplate.Large
        );

        mookMovementBag = new MagicBag<MookMovementTemplate>(
            MookMovementTemplate.Backliner,
            MookMovementTemplate.Frontliner,
            MookMovementTemplate.Looper,
            MookMovementTemplate.Chaotic
        );
    }

    void Start()
    {
        // Places the parent at (0, 2.9) before InitActor runs.
        transform.parent.position = new Vector3(0f, 2.9f);
        InitActor();

        gameManager.skinManager.AddSkinChangeListener(this);

        TestManager manager = TestManager.Instance;
        // Passes true only when test mode and replaceEnemy are both set.
        UpdateTrackerStatus(manager.isInTestMode && manager.replaceEnemy);
    }

    void Update()
    {
        // Process movement thinking here.
        if (state == EnemyState.Thinking)
        {
            // Think time counts down in real frames; the decision below is made once it drops
            // below zero.
            currentThinkTime -= Time.deltaTime;

            if (currentThinkTime < 0f)
            {
                // With no ball in play, the enemy switches to Dodging toward the target it already
                // had.
                if (ball == null)
                {
                    SignalDodge();
                    return;
                }

                // A sure-kill ball is not dodged; the enemy idles.
                if (ball.isSureKill)
                {
                    SignalRest();
                    return;
                }

                // Run chance grows with the square of ball power and shrinks as responseModifier
                // rises. Example: cowardice 0.5, power 10, MaxPower 20, responseModifier 1 gives
                // 0.5 + 0.3 - 0.5 = 0.3, so the enemy runs about 30% of the time.
                float threshold = cowardice + ball.power * ball.power * cowardice * 0.12f / responseModifier / ball.MaxPower - 0.5f;
                float randomPick = Random.value;
                bool isRunning = threshold > randomPick;

                // Aim error also grows with power squared: power 10 and MaxPower 20 give 0.25, and
                // movementAccuracy 0.5 halves it to a ±0.125 range.
                float maxError = ball.power * ball.power * 0.05f / ball.MaxPower;
                float errorBoundary = Mathf.Max(1f - movementAccuracy, 0f) * maxError;
                float error = Random.Range(-errorBoundary, errorBoundary);

                if (isRunning)
                {
                    // Running means heading to x = ±2 on the side opposite the player's aim point.
                    if (player.currentTargetPosition.x > 0f)
                    {
                        movementTargetX = -2f;
                    }
                    else
                    {
                        movementTargetX = 2f;
                    }
                }
                else
                {
                    movementTargetX = player.currentTargetPosition.x;

                    // Outside ±1.1, the body target is pulled toward the center by one scaled hand
                    // offset, so a hand rather than the body lands on the aim point (1.5 becomes
                    // 0.08 at scale 1).
                    if (movementTargetX > 1.1f)
                    {
                        movementTargetX -= handOffset * scale;
                    }
                    else if (movementTargetX < -1.1f)
                    {
                        movementTargetX += handOffset * scale;
                    }
                    else
                    {
                        // Near the center, the offset goes away from the ball's current x instead.
                        if (movementTargetX - ball.transform.position.x < 0f)
                        {
                            movementTargetX -= handOffset * scale;
                        }
                        else
                        {
                            movementTargetX += handOffset * scale;
                        }
                    }
                }

                movementTargetX = movementTargetX + error;

                // Clamps the final target, error included, to the ±2.5 movement range.
                if (movementTargetX > 2.5f)
                {
                    movementTargetX = 2.5f;
                }
                else if (movementTargetX < -2.5f)
                {
                    movementTargetX = -2.5f;
                }

                SignalDodge();
            }
        }
    }

    private void FixedUpdate()
    {
        // Starts from the rigidbody's actual x velocity so collisions and other forces are
        // respected.
        xVelocity = actorRigidBody.velocity.x;

        if (isThrowing)
        {
            xVelocity = 0f;
        }
        else if (state == EnemyState.Dodging)
        {
            float distance = Mathf.Abs(movementTargetX - transform.position.x);
            // Only the velocity written through ref is used; the return value is discarded. Smooth
            // time scales with distance, so long moves ease in longer while short corrections
            // snap.
            Mathf.SmoothDamp(transform.position.x, movementTargetX, ref xVelocity, xSmoothTime * distance, maxXSpeed, Time.fixedDeltaTime);

            // Arrival within 0.01: with probability restlessness the enemy thinks again and picks
            // a new spot; otherwise it idles.
            if (distance < 0.01f)
            {
                if (restlessness > Random.value)
                {
                    SignalDefense();
                }
                else
                {
                    SignalRest();
                }
            }
        }
        else
        {
            float xSpeed = Mathf.Abs(xVelocity);
            // Outside dodging, the enemy slows by xDeceleration per second (0.32 per step at a
            // 0.02 s step) and stops rather than overshooting past zero.
            float deceleration = xDeceleration * Time.fixedDeltaTime;

            if (deceleration > xSpeed)
            {
                xVelocity = 0f;
            }
            else
            {
                xVelocity -= deceleration * Mathf.Sign(xVelocity);
            }
        }

        // Only x is overwritten; vertical velocity is kept.
        Vector2 translation = actorRigidBody.velocity;
        translation.x = xVelocity;
        actorRigidBody.velocity = translation;
    }

    public override void Die(Vector2 relativeVelocity)
    {
        // Any hit stops movement first.
        SignalRest();

        bool isExtraLifeAvailable = hasAnExtraLife && !hasUsedExtraLife;
        // Counts as final unless multi-HP bosses are enabled and more than one hit point remains.
        bool isFinalHit = !(ABTestOptions.BossesWithMultipleHP && hitPoints > 1);

        // Slow motion and the medium haptic fire only on a killing hit by a max-power ball, a boss
        // or a sure-kill ball, with no extra life left.
        if ((ball.power >= ball.MaxPower || IsBoss || ball.isSureKill) && !isExtraLifeAvailable && isFinalHit)
        {
            if (!TestManager.Instance.disableSlowMotion)
            {
                TimeScaleManager.Instance.PlaySlowMotionEffect(0.1f, 1.5f, 0.05f, 0.25f);
            }

            HapticFeedback.ImpactMedium();
        }
        else
        {
            HapticFeedback.ImpactLight();
        }

        // Enemies with multiple HP times.
        if (ABTestOptions.BossesWithMultipleHP)
        {
            // A non-final hit skips base.Die: the enemy stays alive, drops 10 units, idles and
            // tweens back to currentPosY, and the round still counts as won.
            if (hitPoints > 1)
            {
                hitPoints -= 1;

                float delay = 3f;
                float duration = 0.95f;
                float reboundInterval = 2f;
                // 3 - 0.95 - 2 leaves a 0.05 s pause; trails are off from the end of the fall
                // until the full 3 s delay.
                float idleInterval = delay - duration - reboundInterval;

                Invoke("DisableTrails", duration);
                Invoke("EnableTrails", delay);

                Vector3 localTarget = transform.localPosition - 10f * Vector3.up;
                Vector3 reboundTarget = new Vector3(0f, currentPosY);
                Sequence sequence = DOTween.Sequence();
                sequence.Append(transform.DOLocalMove(localTarget, duration).SetEase(Ease.Linear));
                sequence.AppendInterval(idleInterval);
                sequence.Append(transform.DOLocalMove(reboundTarget, reboundInterval).SetEase(Ease.InOutSine));

                float minStrength = 0.09f;
                float maxStrength = 0.12f;
                float minDuration = 0.2f;
                float maxDuration = 0.5f;
                // Shake strength and length scale linearly with ball power, from 0.09 and 0.2 s up
                // to 0.12 and 0.5 s at max power.
                float ratio = (float) ball.power / ball.MaxPower;

                float strength = Mathf.Lerp(minStrength, maxStrength, ratio);
                float shakeDuration = Mathf.Lerp(minDuration, maxDuration, ratio);
                CameraShake.Shake(strength, shakeDuration, transform.up);

                AudioManager.Instance.PlayCrash();
                UpdateColor();
                gameManager.WinRound();
                return;
            }
        }

        base.Die(relativeVelocity);

        // With the extra life unused, the round is not won; a message and particles play, and
        // UseExtraLife restarts the turn after 2 s.
        if (isExtraLifeAvailable)
        {
            float delay = 2.0f;
            gameManager.mainUI.ShowEnemyExtraLifeMessage(delay, enemyClass.cheatDeathMessage);
            cheatDeathParticles.Play();
            Invoke("UseExtraLife", delay);
        }
        else
        {
            gameManager.WinRound();
        }
    }

    /// <summary>
    /// Marking the life used makes Respawn and UpdateEnemyAppearance switch to the extra-life
    /// sprites; the restarted turn goes to the enemy.
    /// </summary>
    void UseExtraLife()
    {
        hasUsedExtraLife = true;

        gameManager.turnOwner = ActorType.Enemy;
        gameManager.RestartTurn();
    }

    public override Vector3 TargetPosition()
    {
        // Uses integer thresholds of half MaxPower before level 13 and one third before level 5.
        // When either holds and the class preference is below 1, the preference is replaced by
        // 0.33.
        bool extraPlayerBodyPreference =
            bodyTargetingPreference < 1f &&
            ((currentPower > ball.MaxPower/2 && gameManager.LevelNo < 13) ||
             (currentPower > ball.MaxPower/3 && gameManager.LevelNo < 5));

        float modifiedBodyTargetingPreference = extraPlayerBodyPreference ? 0.33f : bodyTargetingPreference;

        Vector3 targetPosition;

        // Separate random draws: the body first, then a coin flip between the two hands for the
        // rest.
        if (Random.value <= modifiedBodyTargetingPreference)
        {
            targetPosition = opponent.position;
        }
        else if (Random.value < 0.5f)
        {
            targetPosition = opponent.GetComponent<Actor>().hands[0].transform.position;
        }
        else
        {
            targetPosition = opponent.GetComponent<Actor>().hands[1].transform.position;
        }

        // Nudges the aim half a scaled unit toward y = 0, i.e. toward the enemy's own side.
        if (targetPosition.y > 0)
        {
            targetPosition += (Vector3.down * 0.5f) * scale;
        }
        else
        {
            targetPosition += (Vector3.up * 0.5f) * scale;
        }

        return targetPosition;
    }

    public override void ThrowBall()
    {
        base.ThrowBall();

        // Each round, the enemy is more likely to catch the ball.
        float catchPreferenceModifier = round == 1 ? 0.5f : Mathf.Lerp(1f, 1.5f, (round - 1)/4f);

        int levelNo = gameManager.LevelNo;

        if (levelNo == 9 || levelNo == 18)
        {
            catchPreferenceModifier *= 3f;
        }

        if (!gameManager.achievementManager.hasUsedDodge)
        {
            // Until the player has dodged once, the large modifier makes this throw almost surely
            // dodged.
            catchPreferenceModifier = 100f;
        }

        TestManager manager = TestManager.Instance;
        bool godMode = manager.isInTestMode && manager.godMode;

        // Here the roll is the player's chance to dodge this throw; if it fails, the slow-time
        // check below may apply.
        bool isDodging = godMode || gameManager.player.chanceToDodge * catchPreferenceModifier > Random.value;

        if (isDodging)
        {
            ball.willBeDodged = true;
        }
        else
        {
            // Power = 3/4 MaxPower
            int startPowerFrom = 3 * ball.MaxPower / 4;
            // Slow time is only possible above three quarters of MaxPower. Example: MaxPower 20
            // gives a start of 15; power 18 gives 3/5 = 0.6, squared 0.36, so the modifier is
            // 2.08.
            int slowTimeContribution = ball.power - startPowerFrom;

            if (slowTimeContribution > 0)
            {
                float slowTimeFactor = (float) slowTimeContribution / (ball.MaxPower - startPowerFrom);
                float timeSlowModifier = Mathf.Lerp(1f, 4f, slowTimeFactor * slowTimeFactor);

                if (levelNo == 6 || levelNo == 15)
                {
                    timeSlowModifier = 3 * timeSlowModifier;
                }

                if (!gameManager.achievementManager.hasUsedSlowTime)
                {
                    // The first slow time is near-guaranteed until it has happened once;
                    // disableSlowMotion then overrides everything to zero.
                    timeSlowModifier = 100f;
                }

                if (manager.disableSlowMotion)
                {
                    timeSlowModifier = 0f;
                }

                if ((gameManager.player.chanceToSlowTime * timeSlowModifier > Random.value))
                {
                    gameManager.achievementManager.hasUsedSlowTime = true;
                    AchievementManager.IncrementSlowTimeCount();
                    gameManager.mainUI.ShowDangerSenseMessage();
                    TimeScaleManager.Instance.AnimateTimeScale(0.15f, 0.03f);
                }
            }
        }

        // Test mode always drops a charge-up and skips the normal roll.
        if (manager.testChargePowerUps)
        {
            gameManager.DropSpecialShotChargeUp();
            return;
        }

        // Dropping power up.
        float chargeUpDropChance = gameManager.player.chanceToDropSuperShotChargeUp;

        if (chargeUpDropChance > 0f)
        {
            // Guaranteed until the player has collected one. After that, bosses scale the chance
            // by lose streak: 0 halves it, 3–5 gives ×1.5, above 5 gives ×2, and 1–2 leaves it as
            // is.
            if (!gameManager.achievementManager.hasCollectedChargeUp)
            {
                chargeUpDropChance = 1f;
            }
            else if (IsBoss)
            {
                int loseStreak = gameManager.loseStreak;

                if (loseStreak == 0)
                {
                    chargeUpDropChance *= 0.5f;
                }
                else if (loseStreak > 5)
                {
                    chargeUpDropChance *= 2f;
                }
                else if (loseStreak > 2)
                {
                    chargeUpDropChance *= 1.5f;
                }
            }

            if (chargeUpDropChance > Random.value)
            {
                gameManager.DropSpecialShotChargeUp();
            }
        }
    }

    public override void CaughtBall(HandSide handSide)
    {
        base.CaughtBall(handSide);
        SignalRest();

        // Each catch moves the enemy one vertical step unless it is Stationary.
        if (VerticalMovementMode.Stationary == verticalMovementMode)
        {
            return;
        }

        if (VerticalMovementMode.Forward == verticalMovementMode)
        {
            currentPosY = currentPosY + yIncrement;

            // Forward and Backward modes stop for good at their limit by switching to Stationary.
            if (yForwardLimit <= currentPosY)
            {
                currentPosY = yForwardLimit;
                verticalMovementMode = VerticalMovementMode.Stationary;
            }
        }
        else if (VerticalMovementMode.Backward == verticalMovementMode)
        {
            currentPosY = currentPosY - yIncrement;

            if (yBackwardLimit <= -currentPosY)
            {
                currentPosY = -yBackwardLimit;
                verticalMovementMode = VerticalMovementMode.Stationary;
            }
        }
        else
        {
            // Loop keeps its sign and bounces between the two limits; Random redraws the sign on
            // every catch before stepping.
            if (VerticalMovementMode.Random == verticalMovementMode)
            {
                yIncrementSign = Random.value > 0.5f ? 1 : -1;
            }

            currentPosY = currentPosY + yIncrement*yIncrementSign;

            if (1 == yIncrementSign)
            {
                if (yForwardLimit <= currentPosY)
                {
                    currentPosY = yForwardLimit;
                    yIncrementSign = -1;
                }
            }
            else
            {
                if (yBackwardLimit <= -currentPosY)
                {
                    currentPosY = -yBackwardLimit;
                    yIncrementSign = 1;
                }
            }
        }

        // Tweens only local Y to the new step over yIncrementDuration.
        transform.DOLocalMoveY(currentPosY, yIncrementDuration);
    }

    public override void ResetActor()
    {
        // Stops any dodge before the base reset.
        SignalRest();
        base.ResetActor();
    }

    public override void Respawn()
    {
        // After the extra life is used, respawn keeps the extra-life sprites and does not refill
        // hit points.
        bool isExtraLifeUsed = hasAnExtraLife && hasUsedExtraLife;

        if (isExtraLifeUsed)
        {
            Sprite bodySprite = enemyClass.extraLifeBodySprite;
            FaceSpriteSet faceSpriteSet = enemyClass.extraLifeFaceSpriteSet;

            actorBody.sprite = bodySprite;
            actorFace.sprite = faceSpriteSet.faceSprite;
            actorFaceAccent.sprite = faceSpriteSet.faceAccentSprite;
        }

        if (ABTestOptions.BossesWithMultipleHP && !isExtraLifeUsed)
        {
            hitPoints = enemyClass.maxHitPoints;
        }

        base.Respawn();
    }

    public void MoveUp(float duration, Ease ease)
    {
        // Tweens local Y to -10 and hides trails.
        transform.DOLocalMoveY(-10f, duration).SetEase(ease);
        DisableTrails();
    }

    void OnCollisionEnter2D(Collision2D collision)
    {
        // Only colliders tagged PlayerBall cause death.
        if (collision.collider.CompareTag("PlayerBall"))
        {
            Die(collision.relativeVelocity);
        }
    }

    public void UpdateSkin(Skin skin)
    {
        UpdateColor();

        // Hands are reset only while alive.
        if (isAlive)
        {
            rightHand.ResetHand();
            leftHand.ResetHand();
        }
    }

    public void SignalDefense()
    {
        // Starts a new think countdown drawn between the current min and max durations.
        currentThinkTime = Random.Range(minThinkDuration, maxThinkDuration);
        state = EnemyState.Thinking;
    }

    public void SignalRest()
    {
        state = EnemyState.Idle;
    }

    public void SignalDodge()
    {
        state = EnemyState.Dodging;
    }

    public void UpdateStats()
    {
        // Integer division counts full passes through the level list and adds the dynamic
        // modifier. For example, level 25 with 18 levels gives 1 plus the modifier; each point
        // then adds 1/18 to difficultyLevelModifier.
        int bossDifficultyLevel = (gameManager.LevelNo - 1) / gameManager.levelManager.levels.Length + gameManager.DynamicDifficultyModifier;
        float difficultyLevelModifier = Mathf.LerpUnclamped(1f, 2f, bossDifficultyLevel / 18f);

        // Enemy difficulty.
        float levelReactionModifier;

        if (level <= difficultyRampThreshold)
        {
            // The early curve runs from 0.4 at level 1 to 0.61 at level 15; the late curve starts
            // at 0.61 at level 16 and adds 0.6 per 80 levels, so the two curves meet without a
            // jump.
            levelReactionModifier = Mathf.LerpUnclamped(0.4f, 1f, (level - 1f)/40f);
        }
        else
        {
            levelReactionModifier = 0.61f + Mathf.LerpUnclamped(0f, 0.6f, (level - difficultyRampThreshold - 1f)/80f);
        }

        responseModifier = levelReactionModifier * difficultyLevelModifier;
        // Power stats use the clamped value, at least 1 and at most 2 or 3. Think durations and
        // smoothing use the raw responseModifier, so level 1 (0.4) thinks 2.5 times longer than
        // the class values.
        float responseCoeff = Mathf.Clamp(responseModifier, 1f, ABTestOptions.HigherSpeedCap ? 3f : 2f) * ABTestOptions.SpeedMultiplier;
        print("bossDifficultyLevel: " + bossDifficultyLevel + ", DynamicDifficultyModifier: " + gameManager.DynamicDifficultyModifier +", responseModifier: " + responseModifier);

        // Integer math: level 1 gives -6, level 2 gives -2, levels 5–7 give -1, and level 8 onward
        // gives 0.
        int powerOffset = (level == 1) ? -6 : -3 + Mathf.Min(3, (level + 1)/3);
        power = Mathf.CeilToInt(enemyClass.power * responseCoeff) + powerOffset;
        counterPowerBonus = Mathf.CeilToInt(enemyClass.counterPowerBonus * responseCoeff);
        powerVolatility = Mathf.CeilToInt(enemyClass.powerVolatility * responseCoeff);

        minThinkDuration = enemyClass.minThinkDuration / responseModifier;
        maxThinkDuration = enemyClass.maxThinkDuration / responseModifier;
        xSmoothTime = enemyClass.xSmoothTime / responseModifier;
        accuracy = enemyClass.accuracy;
        bodyTargetingPreference = enemyClass.bodyTargetingPreference;

        // The tutorial enemy always aims at the body with no power, and effectively never finishes
        // thinking.
        if (gameManager.onTutorial)
        {
            bodyTargetingPreference = 1f;
            accuracy = 1f;
            power = 0;
            powerVolatility = 0;
            minThinkDuration = 1000f;
            maxThinkDuration = 1000f;
        }

        // Unaffected attributes.
        restlessness = enemyClass.restlessness;
        cowardice = enemyClass.cowardice;
        movementAccuracy = enemyClass.movementAccuracy;
        trickiness = enemyClass.trickiness;
        tendencyToRicochet = enemyClass.tendencyToRicochet;
        tendencyToCurve = enemyClass.tendencyToCurve;
        tendencyToAccelerate = enemyClass.tendencyToAccelerate;

        if (level < 4 && !enemyClass.isBoss)
        {
            trickiness = 0f;
        }

        missFactor = enemyClass.missFactor;
        rightHandSize = enemyClass.rightHandSize;
        leftHandSize = enemyClass.leftHandSize;
        handForegroundBlend = enemyClass.handForegroundBlend;
        handBackgroundBlend = enemyClass.handBackgroundBlend;
        handForegroundBlend = 0f;
        handBackgroundBlend = 0f;
        lefthandedness = enemyClass.lefthandedness;
        idleAnimationPeriod = enemyClass.idleAnimationPeriod;

        // The used flag is cleared only when switching from a class without an extra life to one
        // with it.
        if (!hasAnExtraLife && enemyClass.hasAnExtraLife)
        {
            hasUsedExtraLife = false;
        }

        hasAnExtraLife = enemyClass.hasAnExtraLife;

        float sizeDifficultyModifier = 1f;

        scale = enemyClass.scale * sizeDifficultyModifier;
        transform.localScale = scale * Vector3.one;

        // The Y position is reset to the class start only while dead, so a living enemy is not
        // moved.
        if (!isAlive)
        {
            currentPosY = enemyClass.initialY;
            Vector3 position = transform.localPosition;
            position.y = currentPosY;    
            transform.localPosition = position;
        }

        verticalMovementMode = enemyClass.verticalMovementMode;
        yForwardLimit = enemyClass.yForwardLimit;
        yBackwardLimit = enemyClass.yBackwardLimit;
        yIncrement = enemyClass.yIncrement;
        yIncrementDuration = enemyClass.yIncrementDuration;
        yIncrementSign = 1;

        // Modify some random attributes for mooks.
        if (!enemyClass.isBoss)
        {
            // Non-boss enemies above level 2 each get an independent 50% chance of a movement
            // template and of a size template.
            if (level > 2 && Random.value < 0.5f)
            {
                MookMovementTemplate mookMovementTemplate = mookMovementBag.Pick();

                switch (mookMovementTemplate)
                {
                    case MookMovementTemplate.Backliner:
                        verticalMovementMode = VerticalMovementMode.Backward;
                        yForwardLimit = 0.5f;
                        yBackwardLimit = 0.5f;
                        yIncrement = 0.5f;
                        yIncrementDuration = 0.05f;
                        break;
                    case MookMovementTemplate.Frontliner:
                        verticalMovementMode = VerticalMovementMode.Forward;
                        yForwardLimit = 0.5f;
                        yBackwardLimit = 0.5f;
                        yIncrement = 0.5f;
                        yIncrementDuration = 0.05f;
                        break;
                    case MookMovementTemplate.Looper:
                        verticalMovementMode = VerticalMovementMode.Loop;
                        yForwardLimit = 0.5f;
                        yBackwardLimit = 0.5f;
                        yIncrement = 0.5f;
                        yIncrementDuration = 0.05f;
                        break;
                    case MookMovementTemplate.Chaotic:
                        verticalMovementMode = VerticalMovementMode.Random;
                        yForwardLimit = 0.5f;
                        yBackwardLimit = 0.5f;
                        yIncrement = 0.5f;
                        yIncrementDuration = 0.05f;
                        break;
                }
            }

            if (level > 2 && Random.value < 0.5f)
            {
                MookSizeTemplate mookSizeTemplate = mookSizeBag.Pick();

                switch (mookSizeTemplate)
                {
                    case MookSizeTemplate.Small:
                        scale = 0.6f * sizeDifficultyModifier;
                        transform.localScale = scale * Vector3.one;
                        break;
                    case MookSizeTemplate.Large:
                        scale = 0.9f * sizeDifficultyModifier;
                        transform.localScale = scale * Vector3.one;
                        break;
                }
            }
        }
    }

    public void SetEnemyClass(EnemyClass enemyClass, int level, int round)
    {
        // Only stores values; call UpdateStats and UpdateEnemyAppearance afterwards to apply them.
        this.enemyClass = enemyClass;
        this.level = level;
        this.round = round;
    }

    public void UpdateEnemyAppearance(bool updateBG = true)
    {
        // Round 0 uses the first sprite entries; other rounds use the class's own selection.
        bool isFirstRound = (round == 0);

        Sprite bodySprite = isFirstRound ? enemyClass.bodySprites[0] : enemyClass.BodySprite;
        FaceSpriteSet faceSpriteSet = isFirstRound ? enemyClass.faceSpriteSets[0] : enemyClass.FaceSpriteSet;

        if (hasAnExtraLife && hasUsedExtraLife)
        {
            bodySprite = enemyClass.extraLifeBodySprite;
            faceSpriteSet = enemyClass.extraLifeFaceSpriteSet;
        }

        actorBody.sprite = bodySprite;
        actorFace.sprite = faceSpriteSet.faceSprite;
        actorFaceAccent.sprite = faceSpriteSet.faceAccentSprite;

        rightHand.spriteRenderer.sprite = enemyClass.handSprite;
        leftHand.spriteRenderer.sprite = enemyClass.handSprite;

        // The face sorts above its accent unless accentBehind is set.
        if (faceSpriteSet.accentBehind)
        {
            actorFace.sortingOrder = 2;
            actorFaceAccent.sortingOrder = 1;
        }
        else
        {
            actorFace.sortingOrder = 1;
            actorFaceAccent.sortingOrder = 2;
        }

        if (updateBG)
        {
            ColorManager.Instance.UpdateBackgroundIcons(enemyClass.BackgroundTexture, true);
        }

        colliderType = enemyClass.colliderType;

        // Enables the one collider matching the class and makes it the actor's collider; an
        // unmatched type leaves both unchanged.
        switch (colliderType)
        {
            case EnemyColliderType.Circle:
                actorCollider = circleCollider;
                circleCollider.enabled = true;
                squareCollider.enabled = false;
                triangleCollider.enabled = false;
                break;
            case EnemyColliderType.Square:
                actorCollider = squareCollider;
                circleCollider.enabled = false;
                squareCollider.enabled = true;
                triangleCollider.enabled = false;
                break;
            case EnemyColliderType.Triangle:
                actorCollider = triangleCollider;
                circleCollider.enabled = false;
                squareCollider.enabled = false;
                triangleCollider.enabled = true;
                break;
        }
    }

    public bool IsBoss { get { return enemyClass.isBoss; } }
}
