/*
 * Runs the match loop in which a player and an enemy throw one shared ball back and forth. A
 * scene-wide singleton set in Awake, it starts the tutorial or a game in Start, spawns a fresh
 * ball in RestartTurn, then either waits for a tap or throws at once in StartThrow, and reacts to
 * wall hits, won rounds and lost rounds. Fields such as round, turnOwner and the two round bonus
 * powers carry state between these steps and are cleared on win, loss and reload. Most steps chain
 * through Invoke with method names as strings and fixed delays. It also keeps a special-shot
 * charge and win/lose streaks that tune a saved difficulty value.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

/// <summary>
/// Registered as a skin listener in Start, outside the tutorial, so UpdateSkin can recolor the
/// scene.
/// </summary>
public class GameManager : MonoBehaviour, ISkinChangeListener
{
    /// <summary>
    /// Default ball speed factor read by UpdateVelocityMultiplier; a test override multiplies it,
    /// so a multiplier of 1.5 gives 45.
    /// </summary>
    readonly int BaseVelocityMultiplier = 30;

    public LevelManager levelManager;
    public UpgradeManager upgradeManager;
    public CoinManager coinManager;
    public SkinManager skinManager;
    public ColorManager colorManager;
    public AchievementManager achievementManager;
    public TutorialController tutorialController;
    public SpecialShotController specialShotController;
    public BGParticleManager bgParticleManager;

    [System.NonSerialized] public GameState gameState;
    public Player player;
    public Enemy enemy;
    public GameObject ballPrefab;
    /// <summary>
    /// Enemy serves the first round; RestartGame resets this, and AdvanceRound and
    /// MovePlayerDownCont derive it from round parity.
    /// </summary>
    [System.NonSerialized] public ActorType turnOwner = ActorType.Enemy;

    [System.NonSerialized] public int opponentsDefeated;
    [System.NonSerialized] public int round;
    /// <summary>
    /// Cached round count of the current level, used as the divisor for the progress fill;
    /// refreshed by RestartGame and when AdvanceRound moves to a new level.
    /// </summary>
    [System.NonSerialized] public int currentLevelLength;
    /// <summary>
    /// Lets the boss intro appear only on the first turn of a boss encounter, not after each wall
    /// hit; cleared on boss defeat, loss and reload.
    /// </summary>
    bool hasShownBossMessage;
    /// <summary>
    /// Limits CheckForCoinDrop to one roll per round; cleared when a round ends.
    /// </summary>
    bool hasRolledForCoin;
    [System.NonSerialized] public int extraRevives;
    /// <summary>
    /// Grows each time the ball reaches a goal wall and resets to 0 when a round ends, so both
    /// bonus fields being 0 marks the first throw of a round.
    /// </summary>
    [System.NonSerialized] public int enemyRoundBonusPower;
    [System.NonSerialized] public int playerRoundBonusPower;
    [System.NonSerialized] public bool hasCorrectedAim;
    public SpriteRenderer[] enemyColoredSpriteRenderers;
    public SpriteRenderer[] playerColoredSpriteRenderers;
    public GoalWall playerWall;
    public GoalWall enemyWall;
    [System.NonSerialized] public bool onTutorial;

    [Header("UI")]
    public MainUI mainUI;
    public GameOverUI gameOverUI;
    public TutorialUI tutorialUI;
    public LevelCompleteUI levelCompleteUI;
    public ReviveUI reviveUI;

    /// <summary>
    /// Set while a thrower holds the ball and waits for a tap; cleared only once the attack
    /// actually begins in ReadyToContinue.
    /// </summary>
    bool waitingForPlayerInputToThrow;
    /// <summary>
    /// In explicit-input mode, false while a touch carried over from before the throw is still
    /// held, so only a fresh press continues.
    /// </summary>
    bool allowTouchToContinue;
    bool showingContinueMessage;
    bool showingStartScreen;
    /// <summary>
    /// True from a press made during ongoing play and not over UI, until the button is released.
    /// </summary>
    bool inputDown;
    /// <summary>
    /// PlayerPrefs key under which DynamicDifficultyModifier is saved.
    /// </summary>
    readonly string DynamicDifficultyModifierKey = "DynamicDifficultyModifierKey";

    // special shots
    [Space(10)]
    public GameObject specialShotChargeUpPrefab;
    /// <summary>
    /// Kept between 0 and 1; IncreaseSpecialShotCharge snaps values above 0.99 to exactly 1.
    /// </summary>
    float specialShotCharge;
    bool specialShotChargeUpExists;

    /// <summary>
    /// Singleton reference assigned in Awake.
    /// </summary>
    public static GameManager Instance = null;

    [System.NonSerialized]
    public int loseStreak;
    [System.NonSerialized]
    public int winStreak;
    
    /// <summary>
    /// Overwritten by UpdateVelocityMultiplier from Start, so an inspector value here does not
    /// survive play start.
    /// </summary>
    public float velocityMultiplier = 30f;
    
    void Start() {
        UpdateVelocityMultiplier();

        AnalyticsManager.InitializeGameAnalytics();
        // The tutorial forces level 1 with enemy color index 0, and it skips the top bar, the skin
        // listener and RestartGame.
        if (onTutorial) {
            levelManager.levelNo = 1;
            round = 1;

            colorManager.UpdateEnemyColor(0);
            UpdateEnemyClass();
            UpdateColor();

            StartTutorial();
        } else {
            // initialize skin, must match skin that's currently drawn
            skinManager.AddSkinChangeListener(this);

            mainUI.ShowTopBar();
            if (upgradeManager.CanThrowSpecialShots) {
                mainUI.ShowSpecialShotChargeBar();
            }

            RestartGame();

            // Banner is delayed one second after the game restarts.
            Invoke("ShowBanner", 1f);
        }
    }

    void ShowBanner() {
        VoodooSauce.ShowBanner();
    }

    /// <summary>
    /// Begins a turn: both actors reset and one new ball is shared by both, so whoever owns the
    /// turn throws the same object.
    /// </summary>
    public void RestartTurn() {
        gameState = GameState.Ongoing;
        player.ResetActor();
        enemy.ResetActor();

        // Test switch that makes the player serve every turn.
        if (TestManager.Instance.alwaysServe) {
            turnOwner = ActorType.Player;
        }

        GameObject ballGO = Instantiate(ballPrefab);
        Ball newBall = ballGO.GetComponent<Ball>();
        newBall.gameManager = this;
        player.ball = newBall;
        enemy.ball = newBall;
        ballGO.SetActive(false); // hide ball behind enemy until it's its turn

        // Boss intro shows once, and StartTurn waits 2 seconds so the message can be read first.
        if (enemy.IsBoss && !hasShownBossMessage) {
            hasShownBossMessage = true;

            EnemyClass enemyClass = enemy.enemyClass;
            mainUI.ShowBossMessage(enemyClass.enemyName, enemyClass.enemyTitle);
            Invoke("StartTurn", 2f);
        } else {
            StartTurn();
        }
    }

    /// <summary>
    /// Both branches start the throw after 0.2 seconds; only outside the tutorial, and never on the
    /// start screen, is the turn message shown, since ReadyToStart shows it later.
    /// </summary>
    void StartTurn() {
        if (onTutorial) {
            // skip message if in tutorial
            Invoke("StartThrow", 0.2f);
        } else {
            if (!ShouldShowStartScreen) {
                mainUI.ShowTurnMessage(turnOwner);
            }
            Invoke("StartThrow", 0.2f);
        }
    }

    /// <summary>
    /// Rolls at most once per round, never for bosses or in the tutorial. With a multiplier of 1.5
    /// the chance is 0.3; on levels 7 and 16 it becomes 1 + 0.5 × 3 = 2.5, giving 0.5.
    /// </summary>
    void CheckForCoinDrop() {
        if (!hasRolledForCoin && !enemy.IsBoss && !onTutorial) {
            hasRolledForCoin = true;

            float extraCoinMultiplier = player.extraCoinMultiplier;
            if (LevelNo == 7 || LevelNo == 16) {
                // these two levels have limited opportunities to gain coins, so boost powerup
                extraCoinMultiplier = 1 + (extraCoinMultiplier - 1) * 3;
            }

            if (Random.value < 0.2f * extraCoinMultiplier) { // 20% chance
                coinManager.DropRandomCoin();
            }
        }
    }

    /// <summary>
    /// True only for the first throw of a level: round 1, no wall hits yet, outside the tutorial.
    /// </summary>
    bool ShouldShowStartScreen { get { return round == 1 && playerRoundBonusPower == 0 && enemyRoundBonusPower == 0 && !onTutorial; } }

    void StartThrow() {
        // Level start is reported only for the first throw of a round 1, not after goal-wall
        // rethrows.
        if (round == 1 && playerRoundBonusPower == 0 && enemyRoundBonusPower == 0) {
            AnalyticsManager.LevelStart(LevelNo);
        }

        // The current turn owner throws, which may be the enemy; the player's tap still releases
        // it.
        Actor thrower = turnOwner == ActorType.Enemy ? (Actor)enemy : (Actor)player;

        // Either throw automatically after input is released or on touch "releasing" the touch screen
        if (ABTestOptions.RequireExplicitInput) {
            thrower.HoldBall();
            waitingForPlayerInputToThrow = true;
            if (ShouldShowStartScreen) {
                Invoke("ShowStartScreen", 0.05f);
            } else {
                Invoke("ShowContinueMessage", 0.8f);
            }

            // they must fully release input before pressing it, because
            // sometimes people are still holding touch down when moving to the
            // next level
            allowTouchToContinue = !inputDown;
        } else {
            // Without explicit input it waits only when no press is held and not in the tutorial;
            // a held press or the tutorial makes the thrower attack at once.
            if (!inputDown && !onTutorial) {
                thrower.HoldBall();
                waitingForPlayerInputToThrow = true;
                if (ShouldShowStartScreen) {
                    Invoke("ShowStartScreen", 0.05f);
                } else {
                    Invoke("ShowContinueMessage", 0.8f);
                }
            } else {
                // Attack and coin roll run inside the ad-check callback, so they wait for whatever
                // that check does.
                AdManager.Instance.CheckForInterstialAfterInput(() => {
                    thrower.BeginAttack();
                    CheckForCoinDrop();
                });
            }
        } 
    }

    /// <summary>
    /// Runs 0.8 seconds after StartThrow, so it rechecks the wait flag in case the throw has
    /// already begun.
    /// </summary>
    void ShowContinueMessage() {
        if (waitingForPlayerInputToThrow) {
            mainUI.ShowContinueMessage();
            showingContinueMessage = true;
        }
    }

    void HideContinueMessage() {
        mainUI.HideContinueMessage();
        showingContinueMessage = false;
    }

    void ShowStartScreen() {
        mainUI.ShowStartScreen();
        showingStartScreen = true;
    }

    void HideStartScreen() {
        mainUI.HideStartScreen();
        showingStartScreen = false;
    }

    void Update() {
        // On Android the Escape key is the back button; it calls a GameExit method on the current
        // Unity activity through the Java bridge.
        if (Input.GetKeyDown(KeyCode.Escape)) {
            Debug.Log("-----tuichu-----");
            AndroidJavaClass androidJavaClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            object[] info = {"1"};
            androidJavaClass.GetStatic<AndroidJavaObject>("currentActivity").Call("GameExit",info);
        }
        //record touch input down states
        if (Input.GetMouseButtonDown(0) && gameState == GameState.Ongoing && 
            !UIHelper.IsPointerOverUIObject) {
            inputDown = true;
        } else if (Input.GetMouseButtonUp(0)) {
            inputDown = false;
        }

        // Explicit mode needs a release before a press: a touch held since StartThrow first flips
        // allowTouchToContinue, then a new press dismisses the message or screen.
        if (ABTestOptions.RequireExplicitInput) {
            if (waitingForPlayerInputToThrow) {
                if (allowTouchToContinue) {
                    if (inputDown) { // check new press
                        if (showingContinueMessage) {
                            HideContinueMessage();
                            ReadyToContinue();
                        }
                        // Leaving the start screen waits 0.5 seconds before ReadyToStart shows the
                        // turn message.
                        if (showingStartScreen) {
                            HideStartScreen();
                            Invoke("ReadyToStart", 0.5f);
                        }
                    }
                } else {
                    if (!inputDown) {  // check for release
                        allowTouchToContinue = true;
                    }
                }
            }
        } else {
            // deactivate continue message with any press
            if (waitingForPlayerInputToThrow && inputDown) {
                if (showingContinueMessage) {
                    HideContinueMessage();
                    ReadyToContinue();
                }
                if (showingStartScreen) {
                    HideStartScreen();
                    Invoke("ReadyToStart", 0.5f);
                }
            }
        }
    }

    /// <summary>
    /// Same dismissal as a tap on the start screen, but it first shows an interstitial and grants
    /// the player a shield.
    /// </summary>
    public void StartWithShield() {
        AdManager.Instance.ShowInterstitialForShield();
        player.GainShield();
        HideStartScreen();
        Invoke("ReadyToStart", 0.5f);
    }

    /// <summary>
    /// The wait flag clears only inside the callback, so taps arriving before the ad check finishes
    /// still see the thrower waiting.
    /// </summary>
    void ReadyToContinue() {
        AdManager.Instance.CheckForInterstialAfterInput(() => {
            Actor thrower = turnOwner == ActorType.Enemy ? (Actor)enemy : (Actor)player;
            thrower.BeginAttack();
            CheckForCoinDrop();
            waitingForPlayerInputToThrow = false;
        });
    }

    /// <summary>
    /// Mirrors StartTurn: turn message, then the throw 0.2 seconds later.
    /// </summary>
    void ReadyToStart() {
        mainUI.ShowTurnMessage(turnOwner);
        Invoke("ReadyToContinue", 0.2f);
    }

    /// <summary>
    /// In the tutorial a goal against the player just replays the catch lesson. Otherwise the
    /// enemy's bonus rises by 6 on the first hit and by 12 after that (0 to 6 to 18), the enemy
    /// powers up and serves next.
    /// </summary>
    public void BallHitsPlayerWall() {
        if (onTutorial) {
            Invoke("StartCatchTutorial", 0.5f);
            AudioManager.Instance.PlayButton(0);
        } else {
			
			if (enemyRoundBonusPower < 2) {
				enemyRoundBonusPower += 6;
			} else {
				enemyRoundBonusPower += 12;
			}
			
            mainUI.ShowEnemyPowerUpMessage();
            turnOwner = ActorType.Enemy;
            enemy.PowerUp();
            RestartTurn();
        }
    }

    /// <summary>
    /// No tutorial branch here: the player's bonus follows the same 6 then 12 steps, the
    /// special-shot charge rises, and the player serves next.
    /// </summary>
    public void BallHitsEnemyWall() {
		if (playerRoundBonusPower < 2) {
			playerRoundBonusPower += 6;
		} else {
			playerRoundBonusPower += 12;
		}
		
        IncreaseSpecialShotCharge();
        mainUI.ShowPlayerPowerUpMessage();
        turnOwner = ActorType.Player;
        player.PowerUp();
        RestartTurn();
    }

    /// <summary>
    /// Ends a round the player won: per-round flags and bonuses reset and the interstitial check
    /// fires after 0.5 seconds in both tutorial and normal play.
    /// </summary>
    public void WinRound() {
        Invoke("CheckForInterstitialAfterEnemyDefeat", 0.5f);

        enemyRoundBonusPower = 0;
        playerRoundBonusPower = 0;
        hasCorrectedAim = false;
        hasRolledForCoin = false;
        opponentsDefeated++;

        AudioManager.Instance.PlayLevelComplete();
        
        if (onTutorial) {
            DefeatedTutorialEnemy();
        }
        else {
            round++;
            // A boss that is no longer alive ends the level: progress, win streak, highest level
            // and social report all use the next level number.
            if (enemy.IsBoss && !enemy.isAlive) {
                hasShownBossMessage = false;

                mainUI.UpdateProgress();

                IncreaseWinStreak();

                int currentLevelNo = LevelNo;
                int nextLevelNo = currentLevelNo + 1;
                levelManager.SetHighestLevelReached(nextLevelNo);
                SocialController.Instance.ReportLevelCompletion(nextLevelNo);

                string[] defeatMessages = enemy.enemyClass.defeatMessages;
                // Integer division makes the index advance once per bossClasses.Length ×
                // levels.Length levels; with 2 boss classes, 10 levels and 3 messages, level 45
                // gives 44 / 2 / 10 = 2, and 2 % 3 = 2.
                int messageIndex = ((currentLevelNo - 1) / levelManager.LevelForLevelNo(currentLevelNo).bossClasses.Length / levelManager.levels.Length) % (defeatMessages.Length);
                mainUI.ShowWinMessage(defeatMessages[messageIndex], 1f);
                // The level-complete screen comes later, through EndCoinRain; a regular win goes
                // straight to AdvanceRound.
                Invoke("StartCoinRain", 1f);
            } else {
                if (player.ball.isAceShot)
                {
                    mainUI.ShowAceMessage();
                }
                else
                {
                    mainUI.ShowMookWinMessage(round);
                }
                Invoke("AdvanceRound", 1f);
            }
        }
    }

    void CheckForInterstitialAfterEnemyDefeat() {
        AdManager.Instance.CheckForInterstitialAfterEnemyDefeat();
    }

    public void StartCoinRain() {
        mainUI.ShowCoinRainMessage();
        coinManager.SpawnCoinRain();   
    }

    /// <summary>
    /// Both outcomes show the level-complete screen after 1.25 seconds; only collecting every coin
    /// gets the perfect message instead of the coin count.
    /// </summary>
    public void EndCoinRain(int coinsCollected, bool hasCollectedAll) {
        if (hasCollectedAll) {
            mainUI.ShowPerfectMessage();
            AudioManager.Instance.PlayLevelComplete();
            Invoke("ShowLevelCompleteUI", 1.25f);
        } else {
            mainUI.ShowWinMessage(coinsCollected + " 金币!", 1f);
            AudioManager.Instance.PlayRicherPositive(5);
            Invoke("ShowLevelCompleteUI", 1.25f);
        }
    }

    /// <summary>
    /// Show(true) marks a completed level; LoseRound and MovePlayerDownCont use Show(false) when
    /// achievements are pending.
    /// </summary>
    public void ShowLevelCompleteUI() {
        gameState = GameState.Complete;
        levelCompleteUI.Show(true);
        AnalyticsManager.LevelComplete(LevelNo);
    }

    /// <summary>
    /// Moves to the next round over 1.4 seconds (5 × 0.28), the span shared by the progress fill,
    /// the particle slide, the player animation and the delay before RestartTurn.
    /// </summary>
    public void AdvanceRound() {
        float baseAnimDuration = 0.28f;
        float tweenDuration = 5f * baseAnimDuration;

        // update level progress
        if (enemy.IsBoss && !enemy.isAlive) {
            levelManager.AdvanceToNextLevel();
            round = 1;
            mainUI.UpdateProgress();

            currentLevelLength = levelManager.LevelLength;
            mainUI.UpdateLevelText(LevelNo);
			
            if (upgradeManager.CanThrowSpecialShots) {
                mainUI.ShowSpecialShotChargeBar();
            }
        } else {
            mainUI.levelProgressFill.DOFillAmount((float)(round - 1) / currentLevelLength, tweenDuration)
                .SetEase(Ease.InOutQuad);
        }

        // Enemy color is updated before UpdateColor further down, which reads
        // colorManager.enemyColor.
        UpdateEnemyColor();
        if (enemy.isAlive) { // only changes if alive, so animated is safe
            enemy.UpdateColor();
        }

        // background particle shuffle
        if (bgParticleManager.bgParticlesOn) {
            ParticleSystem[] bgParticles = {
                colorManager.currentPlayerBackgroundParticles, colorManager.currentEnemyBackgroundParticles};
            foreach (ParticleSystem bgParticle in bgParticles) {
                bgParticle.transform.DOMoveY(-10, tweenDuration)
                    .SetEase(Ease.InOutQuad)
                    .OnComplete(() => {
                        bgParticle.transform.position = Vector3.up * 10;
                    });
            }

            // update noise modifier
            float randomNoiseModifierX = Random.Range(0f, 0.2f);
            float randomNoiseModifierY = Random.Range(0f, 0.1f);

            ParticleSystem[] newBgParticles = {
                colorManager.nextPlayerBackgroundParticles, colorManager.nextEnemyBackgroundParticles};
            foreach (ParticleSystem newBgParticle in newBgParticles) {
                newBgParticle.gameObject.SetActive(true);
                newBgParticle.transform.DOMoveY(0, tweenDuration)
                    .SetEase(Ease.InOutQuad);
                var noise = newBgParticle.noise;
                noise.strengthXMultiplier = randomNoiseModifierX;
                noise.strengthYMultiplier = randomNoiseModifierY;
            }
        }

        UpdateColor(true);

        // A new enemy class is loaded only when the last one is no longer alive.
        if (!enemy.isAlive) {
            UpdateEnemyClass();
        }

        // move player
        player.StopIdleAnim();
        float wiggleDegrees = 12;
        player.transform.DOKill(false);
        player.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 0));
        Sequence wiggle = DOTween.Sequence();
        wiggle.Append(player.transform.DOLocalRotate(new Vector3(0, 0, -wiggleDegrees / 2), baseAnimDuration / 2, RotateMode.Fast).SetEase(Ease.InOutQuad));
        wiggle.Append(player.transform.DOLocalRotate(new Vector3(0, 0, wiggleDegrees), baseAnimDuration, RotateMode.Fast).SetEase(Ease.InOutQuad));
        wiggle.Append(player.transform.DOLocalRotate(new Vector3(0, 0, -wiggleDegrees), baseAnimDuration, RotateMode.Fast).SetEase(Ease.InOutQuad));
        wiggle.Append(player.transform.DOLocalRotate(new Vector3(0, 0, wiggleDegrees), baseAnimDuration, RotateMode.Fast).SetEase(Ease.InOutQuad));
        wiggle.Append(player.transform.DOLocalRotate(new Vector3(0, 0, -wiggleDegrees / 2), baseAnimDuration, RotateMode.Fast).SetEase(Ease.InOutQuad));
        wiggle.Append(player.transform.DOLocalRotate(new Vector3(0, 0, 0), baseAnimDuration / 2, RotateMode.Fast).SetEase(Ease.InOutQuad));
        wiggle.SetEase(Ease.InOutQuad);

        Sequence pulse = DOTween.Sequence();
        for (int i = 0; i < 5; i++) {
            pulse.Append(player.transform.DOScale(Vector3.one * player.scale * 0.95f, baseAnimDuration / 2).SetEase(Ease.OutQuad));
            pulse.Append(player.transform.DOScale(Vector3.one * player.scale * 1f, baseAnimDuration / 2).SetEase(Ease.InQuad));
        }
        pulse.SetEase(Ease.InOutQuad);
        
        // move bg particles
        if (bgParticleManager.bgParticlesOn) {
            ParticleSystem oldCurrentPlayerBackgroundParticles = colorManager.currentPlayerBackgroundParticles;
            ParticleSystem oldCurrentEnemyBackgroundParticles = colorManager.currentEnemyBackgroundParticles;
            
            colorManager.currentPlayerBackgroundParticles = colorManager.nextPlayerBackgroundParticles;
            colorManager.currentEnemyBackgroundParticles = colorManager.nextEnemyBackgroundParticles;
            colorManager.nextPlayerBackgroundParticles = oldCurrentPlayerBackgroundParticles;
            colorManager.nextEnemyBackgroundParticles = oldCurrentEnemyBackgroundParticles;

            Invoke("DeactivateNextBGParticles", tweenDuration);
        }

        enemy.UpdateStats();
        enemy.UpdateEnemyAppearance();

        // Odd rounds go to the enemy and even rounds to the player, matching round 1 with the
        // enemy serving.
        turnOwner = round % 2 == 0 ? ActorType.Player : ActorType.Enemy;
        Invoke("RestartTurn", tweenDuration);
    }

    // expects the bg particles to be on their new sides (and reset for old sides)
    void DeactivateNextBGParticles() {
        ParticleSystem[] newBgParticles = {
            colorManager.nextPlayerBackgroundParticles, colorManager.nextEnemyBackgroundParticles};
        foreach (ParticleSystem newBgParticle in newBgParticles) {
            newBgParticle.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Normal loss resets round state, counts a lose streak and reports failure. With unreported
    /// achievements the level-complete screen appears in its loss form; otherwise the game restarts
    /// after one second.
    /// </summary>
    public void LoseRound() {
        if (onTutorial) {
            Invoke("StartCatchTutorial", 0.5f);
        } else {
            Invoke("CheckForInterstialAfterGameOver", 0.5f);

            enemyRoundBonusPower = 0;
            playerRoundBonusPower = 0;
            hasCorrectedAim = false;
            hasShownBossMessage = false;
            hasRolledForCoin = false;

            IncreaseLoseStreak();
            AnalyticsManager.LevelFailed(LevelNo);

            if (achievementManager.UnreportedAchievementsExist) {
                gameState = GameState.Complete;
                levelCompleteUI.Show(false);
            } else {
                mainUI.ShowLoseMessage();

                Invoke("RestartGame", 1f);
            }
        }
    }

    /// <summary>
    /// Alternative loss that drops the player back a round instead of restarting; the drop itself
    /// starts 0.5 seconds later.
    /// </summary>
    public void MovePlayerDown() {
        if (onTutorial) {
            Invoke("StartCatchTutorial", 0.5f);
        } else {
            Invoke("CheckForInterstialAfterGameOver", 0.5f);

            enemyRoundBonusPower = 0;
            playerRoundBonusPower = 0;
            hasCorrectedAim = false;
            hasShownBossMessage = false;
            hasRolledForCoin = false;

            Invoke("MovePlayerDownCont", 0.5f);
        }
    }

    /// <summary>
    /// With round above 1 it steps back one round over 2 seconds (round 4 becomes 3 and the fill
    /// tweens to 2 / length); at round 1 it ends like LoseRound's final branch.
    /// </summary>
    public void MovePlayerDownCont() {
        float duration = 2f;
        Ease easeType = Ease.InOutQuad;
        

        if (round > 1) {
            round--;

            // add health if on boss level
            if (enemy.IsBoss) {
                if (enemy.hitPoints < enemy.enemyClass.maxHitPoints) {
                    enemy.hitPoints++;
                }
            }

            // turn off visual effects
            player.DisableTrails();
            enemy.DisableTrails();

            // move cars
            enemy.MoveUp(duration, easeType);
            player.transform.DOLocalMoveY(0, duration)
                .SetEase(easeType);


            // background particle shuffle
            ParticleSystem[] bgParticles = {
                colorManager.currentPlayerBackgroundParticles, colorManager.currentEnemyBackgroundParticles};
            foreach (ParticleSystem bgParticle in bgParticles) {
                bgParticle.transform.DOMoveY(10, duration)
                    .SetEase(Ease.InOutQuad)
                    .OnComplete(() => {
                        bgParticle.transform.position = Vector3.up * 10;
                    });
            }

            // update noise modifier
            float randomNoiseModifierX = Random.Range(0f, 0.2f);
            float randomNoiseModifierY = Random.Range(0f, 0.1f);

            ParticleSystem[] newBgParticles = {
                colorManager.nextPlayerBackgroundParticles, colorManager.nextEnemyBackgroundParticles};
            foreach (ParticleSystem newBgParticle in newBgParticles) {
                newBgParticle.transform.position = Vector3.down * 10;
                // New particles are turned on only when background particles are enabled, but the
                // reference swap below still runs.
                newBgParticle.gameObject.SetActive(bgParticleManager.bgParticlesOn);
                newBgParticle.transform.DOMoveY(0, duration)
                    .SetEase(Ease.InOutQuad);
                var noise = newBgParticle.noise;
                noise.strengthXMultiplier = randomNoiseModifierX;
                noise.strengthYMultiplier = randomNoiseModifierY;
            }

            // move bg particles
            ParticleSystem oldCurrentPlayerBackgroundParticles = colorManager.currentPlayerBackgroundParticles;
            ParticleSystem oldCurrentEnemyBackgroundParticles = colorManager.currentEnemyBackgroundParticles;
            
            colorManager.currentPlayerBackgroundParticles = colorManager.nextPlayerBackgroundParticles;
            colorManager.currentEnemyBackgroundParticles = colorManager.nextEnemyBackgroundParticles;
            colorManager.nextPlayerBackgroundParticles = oldCurrentPlayerBackgroundParticles;
            colorManager.nextEnemyBackgroundParticles = oldCurrentEnemyBackgroundParticles;
            Invoke("DeactivateNextBGParticles", duration);

            UpdateEnemyColor();
            UpdateColor(true);
            // Runs after round was lowered, so the enemy class matches the earlier round.
            UpdateEnemyClass();

            ColorManager.Instance.UpdateBackgroundIcons(enemy.enemyClass.BackgroundTexture, true);

            // Halfway through the move, at 1 second, the enemy is refreshed; at 2 seconds trails
            // come back and the turn restarts.
            Invoke("MovePlayerDownAnimMid", duration / 2);
            Invoke("MovePlayerDownAnimEnd", duration);

            turnOwner = round % 2 == 0 ? ActorType.Player : ActorType.Enemy;

            // update progress bar
            mainUI.levelProgressFill.DOFillAmount((float)(round - 1) / currentLevelLength, duration)
                .SetEase(easeType);

            Invoke("RestartTurn", duration);
        } else {
            
            if (achievementManager.UnreportedAchievementsExist) {
                gameState = GameState.Complete;
                levelCompleteUI.Show(false);
            } else {
                mainUI.ShowLoseMessage();
                Invoke("RestartGame", 1f);
            }
        }

    }

    /// <summary>
    /// Refreshes the enemy while it is mid-move and marks it not alive, as RestartGame and
    /// StartCatchTutorial do before a turn.
    /// </summary>
    void MovePlayerDownAnimMid() {
        enemy.UpdateStats();
        enemy.UpdateEnemyAppearance(false);
        enemy.isAlive = false;
    }

    /// <summary>
    /// Restores the trails turned off at the start of MovePlayerDownCont.
    /// </summary>
    void MovePlayerDownAnimEnd() {
        player.EnableTrails();
        enemy.EnableTrails();
    }

    void CheckForInterstialAfterGameOver() {
        AdManager.Instance.CheckForInterstialAfterGameOver();
    }

    /// <summary>
    /// Starts the current level from round 1 with the enemy serving. Color is set before the class
    /// and appearance, then the first turn begins.
    /// </summary>
    public void RestartGame() {
        turnOwner = ActorType.Enemy;
        round = 1;
        opponentsDefeated = 0;

        levelManager.Restart();
        currentLevelLength = levelManager.LevelLength;

        UpdateEnemyColor();
        UpdateColor();
        UpdateEnemyClass();
        enemy.UpdateStats();
        enemy.UpdateEnemyAppearance();
        enemy.isAlive = false;

        mainUI.UpdateLevelText(LevelNo);
        mainUI.UpdateProgress();

        RestartTurn();
    }

    /// <summary>
    /// Clears round flags and the start screen, destroys the ball in play and drops the enemy's
    /// hold on it, then RestartGame spawns a new ball.
    /// </summary>
    public void ReloadGame() {
        enemyRoundBonusPower = 0;
        playerRoundBonusPower = 0;
        hasCorrectedAim = false;
        hasShownBossMessage = false;
        hasRolledForCoin = false;

        HideStartScreen();

        if (enemy.ball.gameObject != null) {
            Destroy(enemy.ball.gameObject);
        }
        enemy.isHoldingBall = false;

        RestartGame();
    }

    /// <summary>
    /// Enemy-colored sprites tween over 2 seconds when animated, player sprites always change at
    /// once, and each wall gets its own color first and the opponent's second.
    /// </summary>
    public void UpdateColor(bool animated = false) {
        Ball ball = player.ball;
        if (ball) {
            ball.UpdateColor();
        }

        Color enemyColor = colorManager.enemyColor;
        Color playerColor = colorManager.PlayerColor;

        foreach (SpriteRenderer enemyColoredSpriteRenderer in enemyColoredSpriteRenderers) {
            if (animated) {
                enemyColoredSpriteRenderer.DOColor(enemyColor, 2f)
                    .SetEase(Ease.InOutQuad);
            }
            else {
                enemyColoredSpriteRenderer.color = enemyColor;
            }
        }

        foreach (SpriteRenderer playerColoredSpriteRenderer in playerColoredSpriteRenderers) {
            playerColoredSpriteRenderer.color = playerColor;
        }

        playerWall.SetColors(playerColor, enemyColor, animated);
        enemyWall.SetColors(enemyColor, playerColor, animated);
    }

    /// <summary>
    /// While paused, Update ignores new presses because it only records them during ongoing play.
    /// </summary>
    public void PauseGame() {
        gameState = GameState.Paused;
        TimeScaleManager.Instance.Pause();
        AudioManager.Instance.StopCharging();
    }

    public void ResumeGame() {
        gameState = GameState.Ongoing;
        TimeScaleManager.Instance.Resume();
    }

    /// <summary>
    /// Resumes from the level-complete screen; AdvanceRound sees the dead boss and loads the next
    /// level.
    /// </summary>
    public void ContinueToNextLevel() {
        gameState = GameState.Ongoing;
        AdvanceRound();
    }

    // tutorial functions
    void StartTutorial() {
        AnalyticsManager.TutorialStarted();

        round = 0;

        StartMoveTutorial();

        UpdateEnemyClass();
    }

    /// <summary>
    /// Same ball setup as RestartTurn but with no turn started, so nothing is thrown during the
    /// move lesson.
    /// </summary>
    void StartMoveTutorial() {
        tutorialUI.ShowLearnMove();
        gameState = GameState.Ongoing;
        player.ResetActor();
        enemy.ResetActor();
        GameObject ballGO = Instantiate(ballPrefab);
        Ball newBall = ballGO.GetComponent<Ball>();
        newBall.gameManager = this;
        player.ball = newBall;
        enemy.ball = newBall;
        ballGO.SetActive(false); // hide ball behind enemy until it's its turn
    }

    /// <summary>
    /// onTutorial clears first so the RestartGame 1.25 seconds later and later turns take the
    /// normal path.
    /// </summary>
    void DefeatedTutorialEnemy() {
        onTutorial = false;
        tutorialController.CompleteTutorial();
        tutorialUI.HideLearnCatch();
        mainUI.ShowTopBar();
        mainUI.ShowTutorialCompleteMessage();
        VoodooSauce.ShowBanner();
        AnalyticsManager.TutorialCompleted();
        Invoke("RestartGame", 1.25f);
    }

    /// <summary>
    /// Catch message at 1.25 seconds, catch lesson at 2.25 seconds.
    /// </summary>
    public void CompleteMoveTutorial() {
        AudioManager.Instance.PlayPositive(2);
        tutorialUI.HideLearnMove();
        mainUI.ShowMoveLearnedMessage();
        Invoke("ShowCatchMessage", 1.25f);
        Invoke("StartCatchTutorial", 2.25f);
    }

    void ShowCatchMessage() {
        mainUI.ShowCatchMessage();
    }

    /// <summary>
    /// Sets up a tutorial catch: the enemy serves with color index 0. Because onTutorial is set,
    /// StartTurn skips messages and StartThrow throws at once.
    /// </summary>
    void StartCatchTutorial() {
        tutorialUI.ShowLearnCatch();

        turnOwner = ActorType.Enemy;
        colorManager.UpdateEnemyColor(0);
        UpdateColor();
        UpdateEnemyClass();
        enemy.UpdateStats();
        enemy.UpdateEnemyAppearance();
        enemy.isAlive = false;
        RestartTurn();
    }

    // special shot controllers
    public void IncreaseSpecialShotCharge() {
        if (!upgradeManager.CanThrowSpecialShots) { return; }

        if (TestManager.Instance.testSpecialShots) {
            specialShotCharge = 1;
        } else {
            specialShotCharge = Mathf.Clamp(specialShotCharge + 1f / upgradeManager.SpecialShotPeriod, 0, 1);
        }

        if (specialShotCharge > 0.99f) {
            specialShotCharge = 1;
        }

        mainUI.UpdateSpecialShotCharge(specialShotCharge);
    }

    public void FillSpecialShotCharge() {
        if (!upgradeManager.CanThrowSpecialShots) { return; }

        specialShotCharge = 1;
        mainUI.UpdateSpecialShotCharge(specialShotCharge);
    }

    public void ResetSpecialShotCharge() {
        if (!upgradeManager.CanThrowSpecialShots) { return; }

        specialShotCharge = 0;
        mainUI.UpdateSpecialShotCharge(specialShotCharge);
    }

    /// <summary>
    /// Uses the same 0.99 threshold as the snap in IncreaseSpecialShotCharge.
    /// </summary>
    public bool HasFullSpecialShotCharge { get { return specialShotCharge >= 0.99f; } }

    /// <summary>
    /// At most one pickup at a time, none above the charge threshold (0.88 or 0.7) or while a
    /// random coin is out. It spawns on the side opposite the player, so a player at x &gt; 0 gets
    /// x between −2.5 and −2.3, one unit below the enemy.
    /// </summary>
    public void DropSpecialShotChargeUp() {
        float chargeThreshold = ABTestOptions.FasterPowerUp ? 0.88f : 0.7f;
        if (specialShotChargeUpExists || specialShotCharge > chargeThreshold || coinManager.randomCoinExists) { return; }

        specialShotChargeUpExists = true;
        int posOrNeg = player.transform.position.x > 0 ? -1 : 1;
        float xPos = Random.Range(2.3f, 2.5f) * posOrNeg;

        AudioManager.Instance.PlayButton(4);

        GameObject specialShotChargeUp = Instantiate(specialShotChargeUpPrefab);
        SpecialShotChargeUp specialShotChargeUpComponent = specialShotChargeUp.GetComponent<SpecialShotChargeUp>();
        specialShotChargeUpComponent.gameManager = this;
        specialShotChargeUpComponent.isMobile = true;

        specialShotChargeUp.transform.position = new Vector2(xPos, enemy.transform.position.y - 1f);
    }

    /// <summary>
    /// Clearing the flag lets DropSpecialShotChargeUp spawn another pickup.
    /// </summary>
    public void CollectSpecialShotChargeUp() {
        specialShotChargeUpExists = false;
        FillSpecialShotCharge();
        AchievementManager.IncrementChargeUpCollectionCount();
    }

    public void MissSpecialShotChargeUp() {
        specialShotChargeUpExists = false;
    }

    /// <summary>
    /// Reads the current LevelNo and round, so it must run after round changes.
    /// </summary>
    void UpdateEnemyClass() {
        enemy.SetEnemyClass(
            levelManager.GetEnemyClass(LevelNo, round),
            LevelNo,
            round
        );
    }

    /// <summary>
    /// Color index is the value for the zero-based level plus the zero-based round; if
    /// RoundIndexForLevel returns 12, round 3 gives 14.
    /// </summary>
    public void UpdateEnemyColor() {
        colorManager.UpdateEnemyColor(
            levelManager.RoundIndexForLevel(levelManager.levelNo - 1) + round - 1
        );
    }

    public int LevelNo { get { return levelManager.levelNo; } }

    /// <summary>
    /// The first instance wins; any later copy destroys its whole GameObject.
    /// </summary>
    void Awake() {
        if (Instance == null) {
            Instance = this;
        } else if (Instance != this) {
            Destroy(gameObject);
        }
    }

    // dynamic difficulty functions

    public int DynamicDifficultyModifier {
        get {
            return ABTestOptions.StaticDifficulty ? 0 : PlayerPrefs.GetInt(DynamicDifficultyModifierKey); }
        set {
            if (ABTestOptions.StaticDifficulty) { return; }
            PlayerPrefs.SetInt(DynamicDifficultyModifierKey, value); PlayerPrefs.Save();
        } 
    }

    /// <summary>
    /// Keeps the modifier between −9 and 90.
    /// </summary>
    void DecreaseDynamicDifficulty() { DynamicDifficultyModifier = Mathf.Max(-9, DynamicDifficultyModifier - 1); }
    void IncreaseDynamicDifficulty() { DynamicDifficultyModifier = Mathf.Min(90, DynamicDifficultyModifier + 1); }

    /// <summary>
    /// Softer mode lowers difficulty on the 3rd loss in a row and on every loss from the 5th on;
    /// otherwise it lowers on every level-1 loss and from the 2nd loss in a row.
    /// </summary>
    void IncreaseLoseStreak() {
        winStreak = 0;
        loseStreak++;

        if (ABTestOptions.SofterDynamicDifficulty) {
            if (loseStreak == 3 || loseStreak > 4) {
                DecreaseDynamicDifficulty();
            }
        } else {
            if (LevelNo == 1 || loseStreak > 1) {
                DecreaseDynamicDifficulty();
            }
        }
    }

    /// <summary>
    /// Called only on a boss defeat. Softer mode raises difficulty from the 3rd win in a row;
    /// otherwise it raises on every even streak count (2, 4, 6).
    /// </summary>
    void IncreaseWinStreak() {
        loseStreak = 0;
        winStreak++;

        if (ABTestOptions.SofterDynamicDifficulty) {
            if (winStreak > 2) {
                IncreaseDynamicDifficulty();
            }
        } else {
            if (winStreak % 2 == 0) {
                IncreaseDynamicDifficulty();
            }
        }

    }

    public void ResetDynamicDifficulty() { DynamicDifficultyModifier = 0; }

    /// <summary>
    /// Skin-listener callback; recolors at once, without animation.
    /// </summary>
    public void UpdateSkin(Skin skin) {
        UpdateColor();
    }

    /// <summary>
    /// Test override multiplies the base factor; without it the base factor of 30 is used.
    /// </summary>
    public void UpdateVelocityMultiplier() {

        TestManager testManager = TestManager.Instance;

        if (testManager.overrideBallSpeed) {
            velocityMultiplier = BaseVelocityMultiplier * testManager.ballSpeedMultiplier;
        }
        else {
            velocityMultiplier = BaseVelocityMultiplier;
        }
        
    }

    
}
