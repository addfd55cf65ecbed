/*
 * Drives a GameSession through host commands (clicks, waits, touches and field sets) and asserts
 * on the game's static state and on the text the session prints. The areas covered are the pause
 * and settings panels, store purchases, the admin panel, sound pitch and haptics, ad and analytics
 * cadence, and cohort switches. Helpers turn a bare button name into a click command, parse a
 * shown float, read the master mixer volume and collect the message objects. Each fact disposes
 * its own session through using. Several facts depend on process-wide state (PlayerPrefs, an
 * environment variable, a static field), which they set before creating the session.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Pause, store and start-screen buttons, admin menu, sound and haptics, ads, analytics, cohorts.
public class MenuTests
{
    /// <summary>
    /// Shorthand for GameSession's lookup. Game and Player below are expression-bodied properties,
    /// so they are re-read from the session on each access rather than captured once.
    /// </summary>
    static T Find<T>() where T : Component => GameSession.Find<T>();
    static GameManager Game => GameSession.GameManager;
    static Player Player => GameSession.Player;
    // Host commands; a word without a space is a button: "click " is put before it.
    static string Play(GameSession game, params string[] commands) => game.Run(commands.Select(c => c.Contains(' ') ? c : "click " + c).ToArray());
    /// <summary>
    /// Splits the show reply on " = " and parses the right-hand side with the invariant culture, so
    /// a decimal point parses the same under any locale. A reply without " = " throws instead of
    /// returning a value.
    /// </summary>
    static float Shown(GameSession game, string path) => float.Parse(game.Run("show " + path).Split(" = ")[1], CultureInfo.InvariantCulture);
    /// <summary>
    /// True only when the mixer reports MasterVol at exactly -80. If GetFloat fails, the &amp;&amp;
    /// short-circuits to false.
    /// </summary>
    static bool Muted => AudioManager.Instance.mixer.GetFloat("MasterVol", out float volume) && volume == -80;
    // The objects of the messages MainUI shows in play, then of the max-power text.
    static GameObject[] Messages(MainUI ui) => new Component[] { ui.messageText, ui.powerUpMessageText, ui.bossMessageCG, ui.actionMessageCanvasGroup,
        ui.swipeMessageCanvasGroup, ui.swipeResultMessageCanvasGroup, Find<ThrowUI>().maxPowerText }.Select(message => message.gameObject).ToArray();

    [Fact]
    public void PauseStopsGameTimeAndResumeRestoresIt() {
        using GameSession game = new GameSession();
        game.Run("wait 2");
        // The tap starts play, and waiting for the enemy's ball to be in flight means the pause
        // freezes it mid-air, so its position can be compared afterwards.
        game.TapTable();
        Assert.True(game.WaitUntil(() => GameSession.EnemyBallInFlight));
        Transform ball = Player.ball.transform;
        Vector3 ballAt = ball.position;
        // Every press after the pause is made while time is stopped. Sound and haptics are each
        // toggled off here and toggled back on in the second batch below.
        string shown = Play(game, "MainUI.PressPauseButton", "wait 1", "PauseUI.PressSettingsButton", "PauseUI.PressSoundButton", "PauseUI.PressHapticButton",
            "PauseUI.PressEditPrivacyPolicyButton", "PauseUI.PressSkinsButton", "PauseUI.PressUpgradesButton", "wait 1");
        // An unchanged ball position shows that physics is halted while paused. This session is
        // not in test mode, unlike the admin tests, and the admin button stays hidden.
        Assert.True(Time.timeScale == 0 && Game.gameState == GameState.Paused && ball.position == ballAt);
        Assert.True(Find<PauseUI>().isVisible && Find<SkinsUI>().canvasGroup.gameObject.activeSelf && Find<UpgradesUI>().canvasGroup.gameObject.activeSelf);
        Assert.True(!AudioManager.Instance.soundOn && !HapticFeedback.On && Muted && !Find<PauseUI>().adminMenuButton.activeSelf);
        Assert.Contains("GDPR settings shown", shown);
        // The success haptic appears in the batch that switches haptics back on. Resume then
        // restores a time scale of 1, and the ball has moved within 0.1 s.
        Assert.Contains("[Haptic] Success", Play(game, "PauseUI.PressSoundButton", "PauseUI.PressHapticButton", "PauseUI.PressResumeButton", "wait 0.1"));
        Assert.True(AudioManager.Instance.soundOn && HapticFeedback.On && !Muted);
        Assert.True(Time.timeScale == 1 && Game.gameState == GameState.Ongoing && ball.position != ballAt);
    }

    [Fact]
    public void StoreButtonsGivePremiumLivesAndAShield() {
        using GameSession game = new GameSession(seed: 2);
        // A restore attempt while purchasing is unavailable must show the error text and leave no
        // loading overlay active.
        Assert.Contains("Purchase could not be completed. (PurchasingUnavailable)", Play(game, "wait 2", "PurchaseController.PressRestoreButton", "wait 1"));
        Assert.False(Find<LoadingUI>().canvasGroup.gameObject.activeSelf);
        // Refusing the no-ads dialog must not grant premium.
        Play(game, "DialogUI.PressDoneButton", "PurchaseController.PressNoAdsButton", "DialogUI.PressRefuseButton");
        Assert.False(VoodooSauce.IsPremium());
        // Two accepted extra-life offers leave a saved count of 20, so each grants 10. The shield
        // press also shows an interstitial.
        string shown = Play(game, "MainUI.PressExtraLifeButton", "DialogUI.PressAcceptButton", "MainUI.PressExtraLifeButton", "DialogUI.PressAcceptButton",
            "MainUI.PressLeaderboardButton", "MainUI.PressShieldButton");
        Assert.Equal(20, PersistenceHelper.GetInt(PersistenceKey.ExtraLifeCount));
        Assert.Contains("[Social] leaderboard", shown);
        Assert.Contains("interstitial shown", shown);
        Assert.True(Player.hasShield);
        // After the first no-ads purchase succeeds, the second press reports the existing upgrade,
        // and restore then prints no "Restoring" line.
        shown = Play(game, "PurchaseController.PressNoAdsButton", "DialogUI.PressAcceptButton", "PurchaseController.PressNoAdsButton", "PurchaseController.PressRestoreButton");
        Assert.True(VoodooSauce.IsPremium());
        Assert.Matches("Upgraded to Premium!(.|\n)*You already upgraded to premium!", shown);
        Assert.DoesNotContain("Restoring", shown);
        // The enemy's throw hits the standing player: the shield turns it back and wins the round.
        game.TapTable();
        Assert.True(game.WaitUntil(() => !Player.hasShield));
        Assert.Equal(ActorType.Player, Player.ball.ballOwner);
        // Round 2 must arrive within 5 s of the turned-back throw.
        Assert.True(game.WaitUntil(() => Game.round == 2, 5));
    }

    [Fact]
    public void AdminMenuSelectsALevelAndResetsToTheTutorial() {
        using GameSession game = new GameSession(testMode: true);
        // With test mode on, the pause menu's admin button is active and the admin panel opens
        // fully opaque.
        Play(game, "wait 2", "MainUI.PressPauseButton", "PauseUI.PressAdminMenuButton", "wait 1");
        Assert.True(Find<PauseUI>().adminMenuButton.activeSelf && Find<AdminUI>().canvasGroup.alpha == 1);
        // Each field is set with a set command, and then its Edited or Changed handler is clicked
        // explicitly.
        string shown = Play(game, "set AdminUI.levelInputText.text 3", "AdminUI.EditedLevelInputText", "set AdminUI.levelToggle.isOn true",
            "AdminUI.ChangedLevelToggle", "AdminUI.PressCloseButton", "wait 2");
        Assert.True(Game.LevelNo == 3 && Time.timeScale == 1);
        Assert.Contains("currentLevelText: 3", shown);
        // The whole output of this test-mode session contains no analytics line.
        Assert.DoesNotContain("[Analytics]", game.Output);
        // Resetting progress returns to level 1 with the tutorial active.
        Play(game, "AdminUI.PressResetProgressButton", "wait 1");
        Assert.True(Game.onTutorial && Game.LevelNo == 1);
        // The touch script presses at the centre, drags far left, then far right, holds and
        // releases. The tutorial must print its expected message within that time.
        Assert.Contains("不错!", game.Run("down 540 960", "move 30 960", "wait 4", "move 1050 960", "wait 7", "up", "wait 4"));
    }

    [Fact]
    public void AdminSettingsAreSavedAppliedAndRestored() {
        // A unique temp path receives a copy of the first session's prefs file, which the second
        // session loads, so every admin setting must survive a restart.
        string copy = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid() + ".txt");
        using (GameSession game = new GameSession(testMode: true)) {
            Play(game, "wait 1", "set AdminUI.bgColorInputField.text #FF0000", "set AdminUI.ballSpeedSlider.value 2", "AdminUI.ChangedBallSpeedSliderValue");
            AdminUI admin = Find<AdminUI>();
            // Reflection turns on every public Toggle field except levelToggle and then invokes
            // each public method matching ^Changed.*Toggle$ except ChangedLevelToggle. A new
            // toggle and handler pair that follows this naming is therefore covered without
            // editing the test.
            foreach (FieldInfo toggle in typeof(AdminUI).GetFields().Where(f => f.FieldType == typeof(Toggle) && f.Name != "levelToggle")) {
                ((Toggle)toggle.GetValue(admin)).isOn = true;
            }
            foreach (MethodInfo changed in typeof(AdminUI).GetMethods().Where(m => Regex.IsMatch(m.Name, "^Changed.*Toggle$") && m.Name != "ChangedLevelToggle")) {
                changed.Invoke(admin, null);
            }
            // The invalid colour "zz" leaves the background image clear, and the non-numeric level
            // prints "Invalid level". The following tap and press show the thumb tracker, since
            // thumb tracking was just enabled.
            string shown = Play(game, "set AdminUI.bgColorInputField.text zz", "AdminUI.EditedColorBGInputText", "set AdminUI.levelInputText.text x",
                "AdminUI.EditedLevelInputText", "tap 540 1200", "down 540 300", "wait 0.2");
            Assert.Contains("Invalid level", shown);
            Assert.True(admin.bgColorImage.color == Color.clear && Find<HDeltaInputController>().thumbTracker.gameObject.activeSelf);
            // With the hide toggles on, none of the seven message objects is active.
            Assert.All(Messages(Find<MainUI>()), message => Assert.False(message.activeSelf));
            File.Copy(game.PrefsFile, copy);
        }
        using GameSession restarted = new GameSession(testMode: true, prefsFile: copy);
        restarted.Run("wait 1");
        TestManager test = TestManager.Instance;
        Assert.True(test.godMode && test.disableSlowMotion && test.disableBallTrailParticles && test.disableBallDeathParticles && test.enableThumbTracking);
        Assert.True(Find<SkinManager>().AllSkins.All(skin => skin.IsOwned) && !Find<BGParticleManager>().bgParticlesOn);
        GameObject[] messages = Messages(Find<MainUI>());
        Assert.All(messages, message => Assert.False(message.activeSelf));
        Assert.True(Find<Camera>().backgroundColor == Color.red && Player.ball.GetComponent<SpriteRenderer>().sprite == test.trackerSprite);
        Assert.True(Player.tracker.gameObject.activeSelf && GameSession.Enemy.tracker.gameObject.activeSelf);
        // The saved slider value 2 is reapplied as a velocity multiplier of 60.
        Assert.True(Game.velocityMultiplier == 60 && Find<AdminUI>().ballSpeedSlider.value == 2 && Find<AdminUI>().godModeToggle.isOn);
        // Clearing the hide-messages toggle reactivates only the first six objects. The max-power
        // text stays hidden until its own toggle is cleared.
        Play(restarted, "set AdminUI.hideUIMessagesToggle.isOn false", "AdminUI.ChangedHideUIMessagesToggle");
        Assert.True(messages.Take(6).All(message => message.activeSelf) && !messages[6].activeSelf);
        Play(restarted, "set AdminUI.hideMaxMessageToggle.isOn false", "AdminUI.ChangedHideMaxMessageToggle");
        Assert.True(messages[6].activeSelf);
    }

    [Fact]
    public void SoundsPlayAtTheirPitchStepsMuteAndHapticsFollowTheToggles() {
        using GameSession game = new GameSession(seed: 2);
        Play(game, "wait 2", "AudioManager.PlaySuccess");
        // After one PlaySuccess call, sampled every 0.2 s, the positive source reads 0, 1 and then
        // 3 semitones up, with pitch 2^(n/12): 1, about 1.0595, about 1.1892. The button source is
        // three semitones above it, for example 2^(3/12) ≈ 1.1892 at the first sample. Both are
        // compared to 4 decimals.
        foreach (int semitones in new[] { 0, 1, 3 }) {
            Assert.Equal(Mathf.Pow(2, semitones / 12f), Shown(game, "AudioManager.positiveAS.pitch"), 4);
            Assert.Equal(Mathf.Pow(2, (semitones + 3) / 12f), Shown(game, "AudioManager.buttonAS.pitch"), 4);
            game.Run("wait 0.2");
        }
        Play(game, "MainUI.PressSettingsButton", "MainUI.PressSoundButton");
        // Muting also saves SoundOff as 1.
        Assert.True(Muted && PlayerPrefs.GetInt("SoundOff") == 1);
        // Haptics is switched on directly through the static setter, so the failure haptic can be
        // checked before the button turns it off.
        HapticFeedback.On = true;
        Assert.Contains("[Haptic] Failure", game.TapTable() + game.Run("wait 4"));
        // Once the haptic button has turned haptics off, the following lost game prints no haptic
        // line and HapticOff is saved as 1.
        string shown = Play(game, "MainUI.PressHapticButton", "tap 540 1200", "wait 5");
        Assert.Contains("游戏失败", shown);
        Assert.DoesNotContain("[Haptic]", shown);
        Assert.Equal(1, PlayerPrefs.GetInt("HapticOff"));
    }

    [Fact]
    public void AdsAndLevelEventsFollowTheirCadence() {
        // A test-mode session earlier in this process turned analytics off for the process's life.
        typeof(AnalyticsManager).GetField("disabled", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
        using GameSession game = new GameSession(seed: 2);
        // The banner must not appear before 0.9 s but must appear by 2 s.
        Assert.DoesNotContain("banner shown", game.Run("wait 0.9"));
        string shown = game.Run("wait 1.1");
        Assert.Contains("banner shown", shown);
        // Eight tap-and-wait cycles restart level 1 several times and end in a failure, yet only
        // one interstitial appears across all of them.
        for (int i = 0; i < 8; i++) {
            shown += game.TapTable() + game.Run("wait 4");
        }
        Assert.Single(Regex.Matches(shown, "interstitial shown"));
        Assert.True(Regex.Matches(shown, "level_start Level 1").Count > 2);
        Assert.Contains("[Analytics] level_fail Level 1", shown);
        Assert.Contains("game finished: failed, score 1", shown);
        int coins = CoinManager.GetCoins();
        // The watch-ad button's rewarded video adds exactly 30 coins.
        Assert.Contains("rewarded video shown", Play(game, "SkinsUI.PressWatchAdForCoinButton"));
        Assert.Equal(coins + 30, CoinManager.GetCoins());
        // Calling ShowLevelCompleteUI directly logs level_complete without a level being played
        // out.
        Game.ShowLevelCompleteUI();
        Assert.DoesNotContain("interstitial shown", Play(game, "wait 1", "LevelCompleteUI.PressContinueButton")); // the next input shows it
        Assert.Contains("[Analytics] level_complete Level 1", game.Output);
    }

    [Fact]
    public void CohortsSwitchSpeedPowerUpAndUpgrades() {
        // The cohort is read from an environment variable when a session is built. The saved value
        // is put back in finally, so the other facts in the process see the original value even if
        // an assertion fails.
        string saved = Environment.GetEnvironmentVariable("VOODOO_COHORT");
        try {
            (int power, float fall, string offense) Start(string cohort) {
                Environment.SetEnvironmentVariable("VOODOO_COHORT", cohort);
                using GameSession game = new GameSession();
                IncUpgradeManager upgrades = Find<IncUpgradeManager>();
                upgrades.offenseAlternateUpgrades[0].description = "alternate";
                Game.DropSpecialShotChargeUp();
                Transform chargeUp = Find<SpecialShotChargeUp>().transform;
                float y = chargeUp.position.y;
                game.Run("wait 0.5");
                return (GameSession.Enemy.power, y - chargeUp.position.y, upgrades.UpgradeDescription(IncUpgradeType.Offense));
            }
            // Setting the variable to null removes it, which gives the default cohort used as the
            // baseline.
            var plain = Start(null);
            var slower = Start("Speed Down");
            var faster = Start("Speed Up & Faster Power Up");
            var alternate = Start("Alternate Upgrades");
            // Speed Down lowers the enemy's power and Speed Up raises it, while Alternate Upgrades
            // leaves it unchanged. The faster cohort's charge-up falls twice as far in the same
            // half second, compared to 2 decimals.
            Assert.True(slower.power < plain.power && plain.power < faster.power && alternate.power == plain.power);
            Assert.Equal(2 * plain.fall, faster.fall, 2);
            Assert.True(plain.offense == "进攻 1" && alternate.offense == "alternate");
        } finally {
            Environment.SetEnvironmentVariable("VOODOO_COHORT", saved);
        }
    }
}
