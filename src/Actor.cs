/*
 * Runs one combatant, player or enemy, in a ball-throwing duel. It holds and throws the ball,
 * counters a caught ball, dies and respawns, and plays idle and particle effects. On an attack,
 * BeginAttack holds the ball and then calls Attack, which sets currentPower and schedules
 * ThrowBall and EndThrow by name with Invoke. CaughtBall follows the same path with its own
 * timings and can also set up a special shot. ThrowBall reads state left by earlier steps:
 * currentPower, currentAccuracy, holdingHand and the isThrowing*Shot flags. InitActor must run
 * before Die, because it builds the hands array that Die iterates.
 */
using UnityEngine;
using DG.Tweening;

public class Actor : MonoBehaviour
{
	/// <summary>
	/// Chooses the player or enemy branch for the round bonus, colours, curtain colour and haptics,
	/// and whether CaughtBall may start a special shot.
	/// </summary>
	[System.NonSerialized] public ActorType actorType;

	public float scale = 1f;

	/// <summary>
	/// ResetHands copies these sizes into the Hand components; HandSize.None also hides that side's
	/// speed-line particles.
	/// </summary>
	public HandSize rightHandSize = HandSize.Normal;
	public HandSize leftHandSize = HandSize.Normal;

	/// <summary>
	/// ResetHands copies both blend values unchanged into each hand.
	/// </summary>
	public float handForegroundBlend;
	public float handBackgroundBlend;

	/// <summary>
	/// Length of one full body sway in StartIdleAnim, which spends half of it moving each way; it
	/// is also passed to both hands.
	/// </summary>
	public float idleAnimationPeriod = 1f;

	// Power
	[System.NonSerialized] public int power = 4;

	/// <summary>
	/// Set by Attack or CaughtBall, may be overwritten by a trick or special-shot branch in
	/// ThrowBall, and finally copied into ball.power.
	/// </summary>
	[System.NonSerialized] public int currentPower;

	// How accurately can this actor throw
	[System.NonSerialized] public float accuracy = 0.33f;
	// How accurately can this actor throw in the heat of this particular match
	[System.NonSerialized] public float currentAccuracy;
	/// <summary>
	/// ThrowBall computes the miss range as max(1 - currentAccuracy, 0) * missFactor; with accuracy
	/// 0.33 and factor 1 the target x shifts by up to ±0.67.
	/// </summary>
	[System.NonSerialized] public float missFactor = 1f;
	/// <summary>
	/// Added to the incoming ball's power when countering, and also to the floor of the counter's
	/// power clamp.
	/// </summary>
	[System.NonSerialized] public int counterPowerBonus = 2;
	/// <summary>
	/// Adds a random extra of 0 to powerVolatility inclusive; the +1 is needed because the int
	/// overload of Random.Range excludes its upper bound.
	/// </summary>
	[System.NonSerialized] public int powerVolatility;

	// How likely the actor is to attempt a different trick
	[System.NonSerialized] public float trickiness;
	/// <summary>
	/// These are relative weights. A curve happens with chance curve/(sum of all three); otherwise
	/// ricochet beats accelerate with chance ricochet/(ricochet+accelerate). With weights 1,1,2 the
	/// overall split is 25%, 25%, 50%. If all three are zero, both ratios are NaN, both comparisons
	/// fail, and the accelerate branch runs.
	/// </summary>
	[System.NonSerialized] public float tendencyToRicochet;
	[System.NonSerialized] public float tendencyToCurve;
	[System.NonSerialized] public float tendencyToAccelerate;

	[Space(10)] // Components
	[SerializeField]
	public Rigidbody2D actorRigidBody;
	[SerializeField]
	public Collider2D actorCollider;
	[Space(10)]
	[SerializeField]
	public SpriteRenderer actorBody;
	[SerializeField]
	public SpriteRenderer actorFace;
	[SerializeField]
	public SpriteRenderer actorFaceAccent;
	
	[Space(10)]
	[SerializeField]
	public ParticleSystem trailParticles;
	[SerializeField]
	public ParticleSystem deathParticles;
	[SerializeField]
	public ParticleSystem chargeParticles;
	[SerializeField]
	public ParticleSystem rightSpeedLineParticles;
	[SerializeField]
	public ParticleSystem leftSpeedLineParticles;
	[SerializeField]
	public ParticleSystem cheatDeathParticles;
	[SerializeField]
	public ParticleSystem reviveParticles;

	[SerializeField]
	public GameObject faceObject;
	
	// Hands
	[SerializeField]
	public Hand rightHand;
	[SerializeField]
	public Hand leftHand;
	
	[System.NonSerialized]
	public GameObject[] hands;

	/// <summary>
	/// Set by HoldBall; Attack mirrors its wind-up and throw angles when this is Left.
	/// </summary>
	internal HandSide holdingHand;
	internal bool isHoldingBall;
	/// <summary>
	/// HoldBall() compares this with Random.value, so 0 always picks the right hand and 1 always
	/// picks the left.
	/// </summary>
	internal float lefthandedness;
	
	public Transform opponent;
	[System.NonSerialized]
	public Ball ball;
	[System.NonSerialized]
	public bool isThrowing;

	/// <summary>
	/// ThrowBall tests these flags in declaration order only when the trick roll fails, and the
	/// first true flag wins. ResetSpecialShotState clears all seven.
	/// </summary>
	[System.NonSerialized]
	public bool isThrowingEagleShot;
	[System.NonSerialized]
	public bool isThrowingDrillShot;
	[System.NonSerialized]
	public bool isThrowingPerfectRicochetShot;
	[System.NonSerialized]
	public bool isThrowingPowerShot;
	[System.NonSerialized]
	public bool isThrowingDragonShot;
	[System.NonSerialized]
	public bool isThrowingDancingDragonShot;
	[System.NonSerialized]
	public bool isThrowingEnergyShot;
	/// <summary>
	/// ThrowBall fills this from TargetPosition, then shifts x by the miss and by any trick or
	/// special-shot change before computing the direction.
	/// </summary>
	[System.NonSerialized]
	public Vector3 currentTargetPosition;
	
	// References and Components
	[SerializeField]
	public SpriteRenderer curtain;
	[SerializeField]
	public GameManager gameManager;

	[System.NonSerialized]
	public float currentPosY;
	[System.NonSerialized]
	public bool isAlive = true;

	internal bool isDodging;
	/// <summary>
	/// During a catch, an actor whose local x lies outside ±1.2 is tweened back to the nearest
	/// bound.
	/// </summary>
	const float xLimit = 1.2f;
	[System.NonSerialized]
	public bool isThrowingASpecialShot;

	[System.NonSerialized]
	public DG.Tweening.Sequence idleSequence;

	public SpriteRenderer tracker;
	/// <summary>
	/// When true, Die and Respawn toggle the tracker renderer instead of actorBody.
	/// </summary>
	private bool replaceWithTracker;

	public void InitActor()
	{
		hands = new GameObject[2] { leftHand.gameObject, rightHand.gameObject };

		actorFace.color = ColorHelper.BackgroundColor;
		actorFaceAccent.color = ColorHelper.ForegroundColor;

		// Pushes the serialized hand settings into both Hand components and resets them.
		ResetHands();
	}
	
	/// <summary>
	/// Holds the ball now and attacks 0.25 s later; Invoke looks the method up by its string name,
	/// so Attack must keep that name.
	/// </summary>
	public virtual void BeginAttack() {
		HoldBall();
		Invoke("Attack", 0.25f);
	}

	/// <summary>
	/// Chooses the per-round power bonus stored on gameManager for this actor's side.
	/// </summary>
	int RoundBonusPower => actorType == ActorType.Player
		? gameManager.playerRoundBonusPower
		: gameManager.enemyRoundBonusPower;

	public void Attack() {
		// Uses integer arithmetic throughout. For example, with MaxPower 20, power 4, bonus 1 and
		// volatility 2, the raw value is 5 to 7, clamped into [2, 20].
		currentPower = Mathf.Clamp(power + RoundBonusPower + Random.Range(0, powerVolatility + 1), ball.MaxPower / 10, ball.MaxPower);
		currentAccuracy = accuracy;

		isThrowing = true;
		// Physics stops acting on the body until EndThrow turns simulation back on.
		actorRigidBody.simulated = false;

		// animation
		float originDuration = 3f * currentPower / ball.MaxPower;
		float windUpAngle = 20f + 150f * currentPower / ball.MaxPower;
		float throwAngle = windUpAngle + 60;

		// Negating both angles mirrors the whole swing for a left-handed hold.
		if (holdingHand == HandSide.Left) {
			windUpAngle = -windUpAngle;
			throwAngle = -throwAngle;
		}

		var throwSequence = DG.Tweening.DOTween.Sequence();
		// The sequence has three steps: an additive wind-up of -windUpAngle, a 0.1 s additive
		// swing of throwAngle that ends 60° past the start, and a 0.5 s return to zero rotation.
		throwSequence.Append(transform.DOLocalRotate(new Vector3(0, 0, -windUpAngle), originDuration, DG.Tweening.RotateMode.LocalAxisAdd)
			.SetEase(DG.Tweening.Ease.InOutSine));
		throwSequence.Append(transform.DOLocalRotate(new Vector3(0, 0, throwAngle), 0.1f, DG.Tweening.RotateMode.LocalAxisAdd)
			.SetEase(DG.Tweening.Ease.InSine));
		throwSequence.Append(transform.DOLocalRotate(new Vector3(0, 0, 0), 0.5f, DG.Tweening.RotateMode.Fast)
			.SetEase(DG.Tweening.Ease.InOutSine));

		// The ball leaves at the end of the 0.1 s swing, and EndThrow runs once the 0.5 s return
		// finishes.
		Invoke("ThrowBall", 0.1f + originDuration);
		Invoke("EndThrow", 0.6f + originDuration);
	}

	public virtual void ThrowBall() {
		// Detaching the ball from the hand lets it move on its own once its rigidbody resumes.
		ball.transform.SetParent(null); // release the ball
		ball.ResetScale();

		ball.isHeld = false;
		isHoldingBall = false;

		// direction
		currentTargetPosition = TargetPosition();

		// A uniform offset in [-missRange, missRange] is added to the target x, which is then
		// clamped to ±2.5.
		float missRange = Mathf.Max(1f - currentAccuracy, 0f) * missFactor;
		float missAmount = Random.Range(-missRange, missRange);

		currentTargetPosition.x = Mathf.Clamp(currentTargetPosition.x + missAmount, -2.5f, 2.5f);

		ball.ResumeRigidBody();

		// speedPower sets only the launch velocity and effects, while currentPower becomes
		// ball.power, so a trick can slow the ball without lowering its power.
		int speedPower = currentPower;

		// Tricks
		if (trickiness > Random.value)
		{
			if (
				(tendencyToCurve / (tendencyToCurve + tendencyToRicochet + tendencyToAccelerate))
				> Random.value)
			{
				// inwards is +1 or -1: it is -1 when the ball is to the actor's right, and its
				// sign flips again when the actor's z rotation exceeds 90°.
				float inwards = (ball.transform.position.x > transform.position.x ? -1 : 1)
					*
					(transform.localRotation.eulerAngles.z > 90f ? -1 : 1)
					;

				// A curve flies at two-thirds power, with a floor of MaxPower/10, and curves
				// toward -inwards.
				speedPower = Mathf.Max(2 * currentPower / 3, ball.MaxPower / 10);
				ball.MakeItCurve((int)-inwards);
			}
			else if (
				(tendencyToRicochet / (tendencyToRicochet + tendencyToAccelerate))
				> Random.value
				)
			{
				float inwards = (ball.transform.position.x > transform.position.x ? -1 : 1)
					*
					(transform.localRotation.eulerAngles.z > 90f ? -1 : 1)
					;

				// A ricochet is raised to at least a quarter of MaxPower, and it flies at that
				// same power.
				currentPower = Mathf.Max(currentPower, ball.MaxPower / 4);
				speedPower = currentPower;

				float x0 = currentTargetPosition.x;

				// overshoot: 2.75 = a proper perfect ricochet
				// overshoot: 3.75 = definitely off
				float overshoot = inwards * 2.75f;
				// Mirrors the aim point about x = overshoot. For example, inwards 1 and x0 0.5
				// give a new target x of 5.0.
				currentTargetPosition.x = 2 * overshoot - x0;
			}
			else
			{
				// constant deceleration of lenght * acceleration(~speed at origin)
				speedPower = Mathf.Max(currentPower / 12, ball.MaxPower / 12);
				ball.MakeItAccelerate(currentPower);
			}
		}
		else if (isThrowingEagleShot)
		{
			// An eagle shot is fixed at two-fifths of MaxPower, and its target moves 8 units
			// toward the opponent's side (-1 when the actor is right of the opponent).
			currentPower = 2 * ball.MaxPower / 5;
			speedPower = currentPower;

			// Transpose shot to the opponent's side
			float inwards = transform.position.x - opponent.position.x > 0f ? -1f : 1f;
			currentTargetPosition.x += 8f * inwards;
			
			ball.MakeItAnEagleShot();
			ball.isSureKill = true;

			// Every special-shot branch sets this achievement flag and increments the shared
			// special-shot counter.
			gameManager.achievementManager.hasMadeASpecialShot = true;
			AchievementManager.IncrementSpecialShotCount();
		}
		else if (isThrowingDrillShot)
		{
			currentPower = ball.MaxPower;
			// The ball carries MaxPower but is launched with only 1/MaxPower of full speed.
			speedPower = 1;
			ball.isSureKill = true;
			ball.MakeItADrillShot();
			
			gameManager.achievementManager.hasMadeASpecialShot = true;
			AchievementManager.IncrementSpecialShotCount();
		}
		else if (isThrowingPerfectRicochetShot)
		{
			float inwards = (ball.transform.position.x > transform.position.x ? -1 : 1)
					*
					(transform.localRotation.eulerAngles.z > 90f ? -1 : 1)
					;

			// A perfect ricochet uses three-quarters of MaxPower and the same mirrored target as
			// the trick ricochet, but it is a sure kill.
			currentPower = 3 * ball.MaxPower / 4;
			speedPower = currentPower;

			float x0 = currentTargetPosition.x;

			// overshoot: 2.75 = a proper perfect ricochet
			// overshoot: 3.75 = definitely off
			float overshoot = inwards * 2.75f;
			currentTargetPosition.x = 2 * overshoot - x0;

			ball.isSureKill = true;

			gameManager.achievementManager.hasMadeASpecialShot = true;
			AchievementManager.IncrementSpecialShotCount();
		}
		else if (isThrowingPowerShot)
		{
			currentPower = ball.MaxPower;
			speedPower = currentPower;
			ball.isSureKill = true;
			ball.extraTrailParticles.gameObject.SetActive(true);
			ball.extraTrailParticles.Play();

			gameManager.achievementManager.hasMadeASpecialShot = true;
			AchievementManager.IncrementSpecialShotCount();
		}
		else if (isThrowingDragonShot)
		{
			currentPower = ball.MaxPower;
			speedPower = currentPower;
			ball.isSureKill = true;
			
			ball.MakeItADragonShot();

			// The ball-to-opponent distance at release sets the slow-motion call's second
			// argument, divided by 3 here and by 2.5 for the dancing dragon.
			float distanceAtHit = (ball.transform.position - opponent.transform.position).magnitude;
			if (!TestManager.Instance.disableSlowMotion)
			{
				TimeScaleManager.Instance.PlaySlowMotionEffect(0.025f, distanceAtHit / 3, 0.025f, 0.01f);
			}

			gameManager.achievementManager.hasMadeASpecialShot = true;
			AchievementManager.IncrementSpecialShotCount();
		}
		else if (isThrowingDancingDragonShot)
		{
			float inwards = (ball.transform.position.x > transform.position.x ? -1 : 1)
					*
					(transform.localRotation.eulerAngles.z > 90f ? -1 : 1)
					;

			currentPower = ball.MaxPower;
			speedPower = currentPower;

			float x0 = currentTargetPosition.x;

			// overshoot: 2.75 = a proper perfect ricochet
			// overshoot: 3.75 = definitely off
			float overshoot = inwards * 2.75f;
			currentTargetPosition.x = 2 * overshoot - x0;

			ball.isSureKill = true;
			ball.MakeItADragonShot();

			float distanceAtHit = (ball.transform.position - opponent.transform.position).magnitude;
			if (!TestManager.Instance.disableSlowMotion)
			{
				TimeScaleManager.Instance.PlaySlowMotionEffect(0.025f, distanceAtHit / 2.5f, 0.025f, 0.01f);
			}

			gameManager.achievementManager.hasMadeASpecialShot = true;
			AchievementManager.IncrementSpecialShotCount();
		}
		else if (isThrowingEnergyShot)
		{
			currentPower = ball.MaxPower;
			speedPower = currentPower;
			ball.isSureKill = true;
			ball.trailParticles.Stop();

			ball.energyTrailParticles.gameObject.SetActive(true);
			ball.energyTrailParticles.Play();
			ball.PlaySuperCounterEffect();

			// Stops any running time-scale animation before starting the energy shot's slow
			// motion; the slow motion itself is skipped when the test flag disables it.
			TimeScaleManager.Instance.StopTimeAnimation();
			if (!TestManager.Instance.disableSlowMotion)
			{
				TimeScaleManager.Instance.PlaySlowMotionEffect(0.01f, 1.5f, 0f, 0.01f);
			}
			
			gameManager.achievementManager.hasMadeASpecialShot = true;
			AchievementManager.IncrementSpecialShotCount();
		}

		// The vector is multiplied left to right, so speedPower/MaxPower is never integer-divided;
		// z is dropped when the value is assigned to the 2D velocity.
		Vector3 direction = (currentTargetPosition - ball.transform.position).normalized;
		Rigidbody2D ballRb = ball.GetComponent<Rigidbody2D>();
		
		ball.power = currentPower;
		ballRb.velocity = direction * gameManager.velocityMultiplier * speedPower / ball.MaxPower;

		// audio and visual (speed lines)
		float whooshPitch = 0.5f + 1.2f * speedPower / ball.MaxPower;
		AudioManager.Instance.PlayWhoosh(whooshPitch, whooshPitch);
		if (speedPower >= ball.MaxPower)
			PlayHeavySpeedEffect();
		else
			PlayLightSpeedEffect();
	}

	/// <summary>
	/// Aims 0.5 units from the opponent toward y = 0: down when the opponent is above 0, otherwise
	/// up.
	/// </summary>
	public virtual Vector3 TargetPosition(){
		Vector3 localTarget = opponent.position;

		if (localTarget.y > 0)
		{
			localTarget += Vector3.down * 0.5f;
		}
		else
		{
			localTarget += Vector3.up * 0.5f;
		}

		return localTarget;
	}

	public void HoldBall()
	{
		// Does nothing while a ball is already held; otherwise lefthandedness picks the hand.
		if (!isHoldingBall)
			HoldBall(lefthandedness > Random.value ? HandSide.Left : HandSide.Right);
	}

	public void HoldBall(HandSide handSide)
	{
		isHoldingBall = true;
		holdingHand = handSide;
		float xInverter;
		Transform handTransform;

		if (handSide == HandSide.Right)
		{
			xInverter = 1f;
			handTransform = rightHand.transform;
		}
		else
		{
			xInverter = -1f;
			handTransform = leftHand.transform;
		}

		// Parents the ball to the chosen hand and offsets it 0.15 outward, mirrored by xInverter,
		// and 0.15 up.
		ball.transform.SetParent(handTransform); // hold the ball
		ball.transform.localPosition = new Vector3(xInverter * 0.15f, 0.15f, 0f);
		ball.gameObject.SetActive(true);

		// The ball's physics stays suspended until ThrowBall resumes it, and holding the ball
		// stops the idle sway.
		ball.SuspendRigidBody();
		ball.SelectOwner(actorType);

		StopIdleAnim();
	}

	public virtual void CaughtBall(HandSide handSide)
	{
		// With manual aim, every player catch opens with a slow-motion effect.
		if (ABTestOptions.ManualAim && actorType == ActorType.Player)
		{
			TimeScaleManager.Instance.PlaySlowMotionEffect(0.5f, 0.4f, 0.1f, 0.1f);
		}
		
		// This 0.2 s is the first half-turn's length, the delay before ThrowBall, the swipe window
		// and the length of the move tweens.
		const float ActionDuration = 0.2f;
		// Clears special-shot flags left from an earlier throw, so only flags set during this
		// catch affect the counter.
		ResetSpecialShotState();

		// clean up current ball
		ball.StopTrick();

		isThrowing = true;
		actorRigidBody.simulated = false;

		// For example, with power 4, bonus 2 and volatility 0, an incoming power of 10 gives 12,
		// and an incoming power of 1 is raised to the floor of 6.
		currentPower = Mathf.Clamp(ball.power + counterPowerBonus + Random.Range(0, powerVolatility + 1), power + counterPowerBonus, ball.MaxPower);
		currentAccuracy = accuracy;

		ball.isAceShot = false;

		// visual
		ParticleSystem backgroundParticles = actorType == ActorType.Player
			? ColorManager.Instance.currentEnemyBackgroundParticles
			: ColorManager.Instance.currentPlayerBackgroundParticles;

		var particlesTranform = backgroundParticles.transform;
		particlesTranform.DOKill(false);
		backgroundParticles.transform.localScale = Vector3.one;
		particlesTranform.DOScale(1.15f, 0.1f).SetLoops(2, DG.Tweening.LoopType.Yoyo);
		backgroundParticles.Emit(5);

		// counter inverter
		float xInverter = handSide == HandSide.Right ? -1 : 1;

		// hold ball again
		HoldBall(handSide);

		// Special shot swipe detector
		isThrowingASpecialShot = false;
		// Sampled before any move tween starts; every positioning decision below uses this value.
		float currentPosX = transform.localPosition.x;
		
		// Only the player can start a special shot, and only when not dodging and with a full
		// charge.
		if (actorType == ActorType.Player && !isDodging && gameManager.HasFullSpecialShotCharge)
		{
			TimeScaleManager.Instance.PlaySlowMotionEffect(0.075f, 0.9f, 0f, ActionDuration);

			SpecialShotType specialShotType = gameManager.specialShotController.CurrentSpecialShotType;

			// Testing specific special shot type throw
			TestManager testManager = TestManager.Instance;
			// When special-shot testing is on, the first enabled test flag replaces the chosen
			// shot type.
			if (testManager.testSpecialShots)
			{
				if (testManager.testEagleShots) { specialShotType = SpecialShotType.EagleShot; }
				else if (testManager.testDrillShots) { specialShotType = SpecialShotType.DrillShot; }
				else if (testManager.testRicochetShots) { specialShotType = SpecialShotType.PerfectRicochetShot; }
				else if (testManager.testPowerShots) { specialShotType = SpecialShotType.PowerShot; }
				else if (testManager.testDragonShots) { specialShotType = SpecialShotType.DragonShot; }
				else if (testManager.testDancingDragonShots) { specialShotType = SpecialShotType.DancingDragonShot; }
				else if (testManager.testEnergyShots) { specialShotType = SpecialShotType.EnergyShot; }
			}

			// With manual aim, the shot is committed at once and the charge bar is emptied;
			// otherwise a swipe in the required direction must be detected within ActionDuration.
			if (ABTestOptions.ManualAim)
			{
				isThrowingASpecialShot = true;
				gameManager.player.UpdateSpecialShotState(specialShotType);
				gameManager.mainUI.ShowWinMessage(gameManager.specialShotController.NameForSpecialShot(specialShotType) + "!", 1f);
				
				// Immediately reset charge bar
				gameManager.ResetSpecialShotCharge();
			}
			else
			{
				SwipeDirection swipeDirection;

				// Power shots, dragon shots and energy shots are thrown with the main hand.
				// Whilst drill shots, eagle shots and perfect ricochets with the counter hand
				if (specialShotType == SpecialShotType.PowerShot
					|| specialShotType == SpecialShotType.DragonShot
					|| specialShotType == SpecialShotType.EnergyShot)
				{
					// Main-hand shots use the holding hand's direction, eagle shots use the side
					// of the court the actor stands on, and the rest use the opposite hand's
					// direction.
					swipeDirection = ball.transform.parent == rightHand.transform
						? SwipeDirection.Right
						: SwipeDirection.Left;
				}
				else if (specialShotType == SpecialShotType.EagleShot)
				{
					swipeDirection = transform.position.x > 0
						? SwipeDirection.Right
						: SwipeDirection.Left;
				}
				else
				{
					swipeDirection = ball.transform.parent == rightHand.transform
						? SwipeDirection.Left
						: SwipeDirection.Right;
				}

				isThrowingASpecialShot = true;
				gameManager.specialShotController.StartSwipeDetection(swipeDirection, ActionDuration, specialShotType);
			}

			// Moves the actor before the throw: an eagle shot moves to ±1.5 by catching hand,
			// energy and dragon shots clamp to ±xLimit, ricochet types move to x = 0, and other
			// shots move 0.8 inward.
			if (specialShotType == SpecialShotType.EagleShot)
			{
				// Get close to the net
				float inwards = handSide == HandSide.Right ? 1f : -1f;
				transform.DOLocalMoveX(inwards * 1.5f, ActionDuration);
			}
			else if (specialShotType == SpecialShotType.EnergyShot || specialShotType == SpecialShotType.DragonShot)
			{
				// Get close to the borders
				if (currentPosX < -xLimit)
				{
					transform.DOLocalMoveX(-xLimit, ActionDuration);
				}
				else if (currentPosX > xLimit)
				{
					transform.DOLocalMoveX(xLimit, ActionDuration);
				}
			}
			else if (specialShotType == SpecialShotType.PerfectRicochetShot || specialShotType == SpecialShotType.DancingDragonShot)
			{
				// Get to the middle of the court
				transform.DOLocalMoveX(0, ActionDuration);
			}
			else
			{
				// Get away from the border
				float inwards = currentPosX > 0 ? 1f : -1f;
				// For example, x = 1.0 moves to 0.2 and x = -1.0 moves to -0.2.
				transform.DOLocalMoveX(currentPosX - inwards * 0.8f, ActionDuration);
			}
		}
		else if (actorType == ActorType.Player
			 && !TimeScaleManager.Instance.IsInNormalTimeScale && !isDodging)
		{
			TimeScaleManager.Instance.AnimateTimeScale(1f, ActionDuration);
		}
		
		if (isThrowingASpecialShot)
		{
			HapticFeedback.ImpactMedium();
			PlayHeavySpeedEffect();
		}
		else
		{
			if (actorType == ActorType.Player)
			{
				HapticFeedback.ImpactLight();
			}
			PlayLightSpeedEffect();
		}

		// Ordinary counters pull the actor back inside ±xLimit; special shots have already chosen
		// their own move above.
		if (!isThrowingASpecialShot)
		{
			// Get away from the net to meet the ball at an optimal point,
			// give a more natural feeling to player
			if (currentPosX < -xLimit)
			{
				transform.DOLocalMoveX(-xLimit, ActionDuration);
			}
			else if (currentPosX > xLimit)
			{
				transform.DOLocalMoveX(xLimit, ActionDuration);
			}
		}
		
		// note: DOTween doesn't support rotation towards angle between 90 and 270 in relative mode, so we are doing manual tweening here
		var counterSeq = DG.Tweening.DOTween.Sequence(); // new Sequence
		// Two additive 180° world-axis turns make a full spin: the first is linear over
		// ActionDuration, and the second uses throwDuration with the ease chosen below.
		counterSeq.Append(transform.DOLocalRotate(new Vector3(0, 0, 180 * xInverter), ActionDuration, DG.Tweening.RotateMode.WorldAxisAdd)
			.SetEase(DG.Tweening.Ease.Linear));

		float throwDuration;
		if (isThrowingASpecialShot)
		{
			throwDuration = 0.5f;
			counterSeq.Append(transform.DOLocalRotate(new Vector3(0, 0, 180 * xInverter), throwDuration, DG.Tweening.RotateMode.WorldAxisAdd)
			.SetEase(DG.Tweening.Ease.OutBack, 2f));
			// A special counter ends after the whole 0.7 s spin. An ordinary counter ends at 0.3 s
			// while its spin keeps running until 0.5 s.
			Invoke("EndThrow", ActionDuration + throwDuration);
		}
		else
		{
			throwDuration = 0.3f;
			counterSeq.Append(transform.DOLocalRotate(new Vector3(0, 0, 180 * xInverter), throwDuration, DG.Tweening.RotateMode.WorldAxisAdd)
			.SetEase(DG.Tweening.Ease.OutSine));
			Invoke("EndThrow", ActionDuration + 0.1f);
		}
		// The ball is released right after the first half-turn, at 0.2 s in both cases.
		Invoke("ThrowBall", ActionDuration);
		AudioManager.Instance.PlayCatch();
	}

	public void EndThrow()
	{
		// Undoes the throw state that Attack and CaughtBall set, and restarts the idle sway.
		isThrowing = false;
		actorRigidBody.simulated = true;
		StartIdleAnim();
	}

	public virtual void Die(Vector2 relativeVelocity)
	{
		// Returns time to normal before the death effects play.
		if (!TimeScaleManager.Instance.IsInNormalTimeScale)
		{
			TimeScaleManager.Instance.RestoreTimeScale();
		}
		isAlive = false;
		actorCollider.enabled = false;
		// Hides whichever renderer UpdateTrackerStatus made visible.
		if (replaceWithTracker) {
			tracker.enabled = false;
		}
		else {
			actorBody.enabled = false;
		}
		trailParticles.gameObject.SetActive(false);

		faceObject.SetActive(false);

		// particle system
		Vector2 killingDirection = relativeVelocity.normalized;
		// Forces the vertical part of the kill direction to point away from y = 0, toward the
		// actor's own side. Its x is left as is, so the vector is no longer unit length.
		if (killingDirection.y > 0 && transform.position.y < 0)
		{
			killingDirection.y = -1;
		}
		else if (killingDirection.y < 0 && transform.position.y > 0)
		{
			killingDirection.y = 1;
		}
		// Clamping x to ±0.25 limits how far the body sprite tilts, while the particles use the
		// full kill direction.
		Vector2 directionForSprite = new Vector2(Mathf.Clamp(killingDirection.x, -0.25f, 0.25f), killingDirection.y);
		transform.rotation = MathHelper.DirectionToRotation(directionForSprite);
		deathParticles.transform.rotation = MathHelper.DirectionToRotation(killingDirection);
		deathParticles.Play();

		// Ensure the actor is stopped when dead
		actorRigidBody.velocity = Vector2.zero; // Stop move
		actorRigidBody.angularVelocity = 0f; // Stop rotating

		// hand
		foreach (var hand in hands)
		{
			var handComponent = hand.GetComponent<Hand>();
			handComponent.Disjoint();
		}

		// shake
		float camShakeStrength = Mathf.Lerp(0.09f, 0.12f, (float)ball.power / ball.MaxPower);
		float camShakeDuration = Mathf.Lerp(0.2f, 0.5f, (float)ball.power / ball.MaxPower);
		CameraShake.Shake(camShakeStrength, camShakeDuration, transform.up);

		AudioManager.Instance.PlayCrash();
	}
	
	/// <summary>
	/// A player's death here loses the round for the player; an enemy's death wins it.
	/// </summary>
	void RestartGame()
	{
		if (actorType == ActorType.Player)
		{
			gameManager.LoseRound();
		}
		else
		{
			gameManager.WinRound();
		}
	}

	/// <summary>
	/// A living actor resets in place, while a dead one plays the curtain and respawns by name
	/// after 0.12 s.
	/// </summary>
	public virtual void ResetActor(){
		if (isAlive){
			ResetSpecialShotState();

			actorRigidBody.velocity = Vector3.zero; // Stop move
			actorRigidBody.angularVelocity = 0f; // Stop rotating
			
			// Ensure the opponent position is right on respawn
			if (actorType == ActorType.Enemy)
			{
				// Only the enemy is tweened back to (0, currentPosY) in this branch.
				transform.DOLocalMove(new Vector3(0, currentPosY, 0), 0.5f);
			}

			ResetHands();
			StartIdleAnim();
		} else {
			PlayCurtainAnim();
			Invoke("Respawn", 0.12f);
		}
	}

	/// <summary>
	/// Turns back on each part that Die hid or disabled, resets the pose to (0, currentPosY) with
	/// no rotation, then recolours and restarts the hands and idle sway.
	/// </summary>
	public virtual void Respawn()
	{
		isAlive = true;
		ResetSpecialShotState();

		transform.localPosition = new Vector3(0, currentPosY, 0);
		transform.localRotation = Quaternion.identity;
		actorCollider.enabled = true;
		if (replaceWithTracker) {
			tracker.enabled = true;
		}
		else {
			actorBody.enabled = true;
		}
		trailParticles.gameObject.SetActive(true);
		
		faceObject.SetActive(true);

		UpdateColor();
		ResetHands();
		StartIdleAnim();
	}

	public void ResetHands()
	{
		rightHand.idleAnimationPeriod = idleAnimationPeriod;
		rightHand.handSize = rightHandSize;
		rightHand.handBackgroundBlend = handBackgroundBlend;
		rightHand.handForegroundBlend = handForegroundBlend;
		rightHand.ResetHand();
		// Hides a side's speed lines when that hand has HandSize.None.
		rightSpeedLineParticles.gameObject.SetActive(rightHandSize != HandSize.None);

		leftHand.idleAnimationPeriod = idleAnimationPeriod;
		leftHand.handSize = leftHandSize;
		leftHand.handBackgroundBlend = handBackgroundBlend;
		leftHand.handForegroundBlend = handForegroundBlend;
		leftHand.ResetHand();
		leftSpeedLineParticles.gameObject.SetActive(leftHandSize != HandSize.None);
	}

	public void DisableTrails()
	{
		trailParticles.gameObject.SetActive(false);
	}

	public void EnableTrails()
	{
		trailParticles.gameObject.SetActive(true);
	}

	/// <summary>
	/// Restarts cleanly if already running. The body starts at x -0.02, eases to +0.02 and back in
	/// half a period each way, and loops without end.
	/// </summary>
	public void StartIdleAnim()
	{
		if (idleSequence != null) StopIdleAnim();

		leftHand.StartIdleAnim();
		rightHand.StartIdleAnim();

		// body idle anim
		float idleOffset = 0.02f;
		actorBody.transform.localPosition = Vector3.left * idleOffset;

		Ease easeType = Ease.InOutSine;
		idleSequence = DG.Tweening.DOTween.Sequence();
		idleSequence.Append(actorBody.transform.DOLocalMoveX(idleOffset, idleAnimationPeriod / 2f)
			.SetEase(easeType));
		idleSequence.Append(actorBody.transform.DOLocalMoveX(-idleOffset, idleAnimationPeriod / 2f)
			.SetEase(easeType));

		idleSequence.SetLoops(-1, DG.Tweening.LoopType.Restart);
	}

	/// <summary>
	/// Calls Kill on idleSequence without a null check, then snaps the body back to x 0.
	/// </summary>
	public void StopIdleAnim()
	{
		leftHand.StopIdleAnim();
		rightHand.StopIdleAnim();

		idleSequence.Kill();
		idleSequence = null;
		actorBody.transform.localPosition = Vector3.zero;
	}

	public void PowerUp()
	{
		chargeParticles.Play();
		AudioManager.Instance.PlayShortCharge(6);
	}

	public void PlayCurtainAnim()
	{
		// The curtain grows from 0.01 to 8 over 0.3 s and fades out between 0.2 and 0.4 s.
		curtain.transform.localScale = Vector3.one * 0.01f;
		curtain.color = ColorManager.Instance.ColorForActorType(actorType);
		curtain.transform.DOScale(8, 0.3f);
		curtain.DOFade(0, 0.2f).SetDelay(0.2f);
	}

	public void PlayLightSpeedEffect()
	{
		PlaySpeedEffect(rightSpeedLineParticles, false);
		PlaySpeedEffect(leftSpeedLineParticles, false);
	}

	public void PlayHeavySpeedEffect()
	{
		PlaySpeedEffect(rightSpeedLineParticles, true);
		PlaySpeedEffect(leftSpeedLineParticles, true);
	}

	public void PlaySpeedEffect(ParticleSystem particles, bool heavy)
	{
		// A heavy effect bursts 12 particles with lifetimes of 0.1 to 0.45 s; a light one bursts 3
		// with lifetimes of 0.1 to 0.2 s.
		int burstParticleCount = heavy ? 12 : 3;
		particles.emission.SetBurst(0, new ParticleSystem.Burst(0f, burstParticleCount));
		
		// Unity's particle module structs write through to their system, so setting fields on this
		// local copy changes the particles.
		var mainModule = particles.main;
		mainModule.startLifetime = new ParticleSystem.MinMaxCurve(0.1f, (heavy ? 0.45f : 0.2f));

		particles.Play();
	}

	public virtual void UpdateColor()
	{
		Color actorColor, altColor;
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

		// The gradient holds the actor colour up to 0.33, then a colour 80% toward the foreground
		// at 0.66, then the alternate colour at 1. RandomColor mode gives each particle a random
		// sample from it.
		var lightedColor = Color.Lerp(actorColor, ColorHelper.ForegroundColor, 0.8f);
		var colorGradient = new Gradient
		{
			mode = GradientMode.Blend,
			colorKeys = new GradientColorKey[]
			{
				new GradientColorKey(actorColor, 0.33f),
				new GradientColorKey(lightedColor, 0.66f),
				new GradientColorKey(altColor, 1),
			}
		};
		var gradient = new ParticleSystem.MinMaxGradient(colorGradient)
		{
			mode = ParticleSystemGradientMode.RandomColor
		};

		var trailMain = trailParticles.main;
		trailMain.startColor = gradient;

		var deathMain = deathParticles.main;
		deathMain.startColor = gradient;

		var chargeMain = chargeParticles.main;
		chargeMain.startColor = gradient;

		var rightSpeedLineMain = rightSpeedLineParticles.main;
		rightSpeedLineMain.startColor = gradient;	

		var leftSpeedLineMain = leftSpeedLineParticles.main;
		leftSpeedLineMain.startColor = gradient;
		
		var cheatDeathMain = cheatDeathParticles.main;
		cheatDeathMain.startColor = gradient;

		// The revive particles are optional; every other particle system here must be assigned.
		if (reviveParticles != null)
		{
			var revivedMain = reviveParticles.main;
			revivedMain.startColor = gradient;
		}
		
		actorBody.color = actorColor;
	}

	private void ResetSpecialShotState()
	{
		isThrowingEagleShot = false;
		isThrowingDrillShot = false;
		isThrowingPerfectRicochetShot = false;
		isThrowingPowerShot = false;
		isThrowingDragonShot = false;
		isThrowingDancingDragonShot = false;
		isThrowingEnergyShot = false;
	}

	/// <summary>
	/// Switches which GameObject is active; Die and Respawn then toggle the matching renderer.
	/// </summary>
	public void UpdateTrackerStatus(bool replaceWithTracker)
	{
		this.replaceWithTracker = replaceWithTracker;
		tracker.gameObject.SetActive(replaceWithTracker);
		actorBody.gameObject.SetActive(!replaceWithTracker);
	}
}
