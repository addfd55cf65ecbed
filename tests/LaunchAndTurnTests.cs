/*
 * Plays the game through GameSession's host commands to check start-up, the restoring of saved
 * progress, the serve charge meter, dragging and catching, the exit key and high-score storage,
 * and runs the separate wheel example through its Main entry. Each test builds its own GameSession
 * or resets the engine, so scene state and the saved-progress file do not carry from one test to
 * the next. Most checks either read printed `name: text` lines, which is how UI text changes show
 * up, or inspect components found through Engine.Active.
 */
extern alias WheelExample;

using System;
using System.IO;
using System.Reflection;
using DG.Tweening;
using UnityEngine;
using Xunit;

public class LaunchAndTurnTests
{
    /// <summary>
    /// Fill of the first active ThrowUI's charge bar. Tests treat it as the meter's position, e.g.
    /// waiting until it is below 0.05 before a tap serves at full power.
    /// </summary>
    static float ChargeFill => GameSession.Find<ThrowUI>().chargeBarFill.fillAmount;

    // Test mode, every turn the player's: the start screen waits for a tap on the table.
    static GameSession PlayerServes() {
        GameSession game = new GameSession(testMode: true);
        // ReloadGame is clicked after alwaysServe is set so the reloaded level starts with the
        // player serving. The one-second wait lets the start screen come up before the test looks
        // at it.
        game.Run("set TestManager.alwaysServe true", "click GameManager.ReloadGame", "wait 1");
        return game;
    }

    /// <summary>
    /// The first session turns sound and haptics off, raises the highest level, earns coins and
    /// selects skin 1, then copies its saved-progress file. The second session starts on that copy,
    /// so its prefsFile is non-null and GameSession neither clears prefs nor marks the tutorial
    /// done.
    /// </summary>
    [Fact]
    public void SecondStartRestoresProgressAndShowsStartScreen() {
        string copy = Path.GetTempFileName();
        using (GameSession first = new GameSession()) {
            first.Run("wait 1", "click MainUI.PressSettingsButton", "click MainUI.PressSoundButton", "click MainUI.PressHapticButton");
            GameSession.GameManager.levelManager.SetHighestLevelReached(3);
            // The fresh save's 10 coins plus these 32 give the 42 checked after the restart.
            CoinManager.EarnCoins(32);
            SkinManager skins = SkinManager.Instance;
            SkinManager.SetSkinOwned(skins.skins[1].ID, true);
            skins.UpdateSkin(skins.skins[1]);
            // Copied inside the using block, because Dispose deletes the session's own file.
            File.Copy(first.PrefsFile, copy, true);
        }
        try {
            using GameSession game = new GameSession(prefsFile: copy);
            // game.Output holds what was printed while the scene loaded. The extra 0.9 seconds
            // stay short of the banner, which must first appear between 0.9 and 1.1 seconds after
            // start.
            string shown = game.Output + game.Run("wait 0.9");
            GameManager manager = GameSession.GameManager;
            Assert.Equal(3, manager.LevelNo);
            Assert.Contains("currentLevelText: 3", shown);
            Assert.Contains("coinsText: 42", shown);
            Assert.Equal(SkinManager.Instance.skins[1].ID, SkinManager.Instance.currentSkin.ID);
            Assert.Equal(SkinManager.Instance.skins[1].color, manager.player.actorBody.color);
            // -80 on MasterVol is the volume the single press of the sound button left saved.
            Assert.True(manager.mainUI.audioManager.mixer.GetFloat("MasterVol", out float volume) && volume == -80);
            Assert.False(HapticFeedback.On);
            Assert.Equal(5.3333f, GameSession.Find<Camera>().orthographicSize, 3);
            Assert.Equal(60, Application.targetFrameRate);
            Assert.Contains("Authentication failed", shown);
            Assert.True(manager.mainUI.isShowingStartScreen);
            Assert.Equal(1f, manager.mainUI.incUpgradeUI.incUpgradeCanvasGroup.alpha);
            Assert.DoesNotContain("banner shown", shown);
            Assert.Contains("banner shown", game.Run("wait 0.2"));
        } finally {
            // HapticFeedback.On is static and was switched off by the first session. It is set
            // back here even if an assert failed, so later tests start with haptics on.
            HapticFeedback.On = true;
        }
    }

    /// <summary>
    /// After the first turn, the next one waits for a tap rather than starting by itself. Once game
    /// time is past 31 seconds, the tap that starts a turn also shows an interstitial, which the
    /// stub completes at once, so the turn still begins.
    /// </summary>
    [Fact]
    public void TapStartsTurnLaterTurnWaitsAndAnAdComesAfter30Seconds() {
        using GameSession game = PlayerServes();
        MainUI mainUI = GameSession.GameManager.mainUI;
        Assert.True(mainUI.isShowingStartScreen);
        string shown = game.Run("wait 2");
        Assert.True(mainUI.isShowingStartScreen);
        shown = game.TapTable();
        Assert.False(mainUI.isShowingStartScreen);
        Assert.Contains("你的回合", shown);
        Assert.DoesNotContain("interstitial", shown);
        Assert.True(game.WaitUntil(() => ChargeFill < 0.05f, 4));
        // A tap on the table at the near-empty meter reached above, which serves.
        game.Run("tap 540 900");
        Assert.True(game.WaitUntil(() => GameSession.GameManager.round == 2, 6));
        Assert.True(game.WaitUntil(() => mainUI.messageText.text == "点击开始...", 5));
        game.Run("wait 1");
        Assert.False(GameSession.Player.isThrowing);
        // Waits until game time passes 31 seconds, just over the 30 in the test's name; the wait's
        // own result is not asserted.
        game.WaitUntil(() => Time.time > 31, 30);
        shown = game.TapTable();
        Assert.Contains("interstitial shown", shown);
        Assert.True(GameSession.Player.isThrowing);
    }

    /// <summary>
    /// Moving the finger from x 540 to 900 pixels asks for x = (900 − 540) / 180 = 2 units. The
    /// player must travel there over time rather than jump, with its highest horizontal speed
    /// between 0.5 and 7.
    /// </summary>
    [Fact]
    public void DragMovesPlayerSmoothlyAndCrosshairFollowsAtEnemyHeight() {
        using GameSession game = new GameSession();
        Player player = GameSession.Player;
        HDeltaInputController input = GameSession.Find<HDeltaInputController>();
        game.Run("wait 1", "down 540 300", "wait 0.05", "move 900 300");
        float fastest = 0;
        // Used as a WaitUntil condition: it records the highest horizontal speed seen each frame
        // and returns false, so the wait always runs its full time.
        bool Track() {
            fastest = Mathf.Max(fastest, Mathf.Abs(player.actorRigidBody.velocity.x));
            return false;
        }
        game.WaitUntil(Track, 0.3f);
        Assert.Equal(2, input.targetX, 2);
        Assert.InRange(player.transform.position.x, 0.05f, 1.5f);
        game.WaitUntil(Track, 2);
        Assert.InRange(fastest, 0.5f, 7f);
        Assert.Equal(2, player.transform.position.x, 0);
        game.Run("up", "wait 1");
        // Lifting the finger must leave the player at rest.
        Assert.Equal(0f, player.actorRigidBody.velocity.x);
        MainUI mainUI = GameSession.GameManager.mainUI;
        // After the drag, either the start screen or the waiting message may show; both mean a tap
        // starts the next turn.
        Assert.True(game.WaitUntil(() => mainUI.isShowingStartScreen || mainUI.messageText.text == "点击开始...", 10));
        game.TapTable();
        // The counter is aimed at x = -1.5, so the crosshair must sit at that x and at the enemy's
        // height.
        Assert.True(game.CatchAndCounter(-1.5f));
        Crosshair crosshair = GameSession.Find<Crosshair>();
        Assert.Equal(-1.5f, crosshair.transform.position.x, 1);
        Assert.Equal(GameSession.Enemy.transform.position.y, crosshair.transform.position.y, 3);
        // shown again before the hide's fade ends, and once more (a catch after a special shot): one pulse
        crosshair.Hide();
        crosshair.Show();
        crosshair.Show();
        // DOTween's DOKill returns how many tweens it stopped. One on the transform and one on the
        // sprite means the repeated Show calls did not stack extra tweens.
        Assert.Equal((1, 1), (crosshair.transform.DOKill(), crosshair.GetComponent<SpriteRenderer>().DOKill()));
    }

    /// <summary>
    /// While paused, a tap neither moves the meter nor serves, and a tap on the top bar does not
    /// serve either. A tap with the bar nearly empty serves at MaxPower as a sure kill and counts
    /// one max serve. A later serve gets power (int)(accuracy × 30) with a floor of 6, e.g. 0.45
    /// gives 13 and 0.1 gives 6, and it does not count as a max serve.
    /// </summary>
    [Fact]
    public void ChargeMeterSwingsAndTapServesWithItsPower() {
        using GameSession game = PlayerServes();
        game.TapTable();
        Assert.True(game.WaitUntil(() => ChargeFill < 0.9f, 2));
        float before = ChargeFill;
        // The pause is made by setting gameState directly, not through a menu.
        GameSession.GameManager.gameState = GameState.Paused;
        game.Run("wait 0.2", "tap 540 900", "wait 0.1");
        Assert.Equal(before, ChargeFill);
        Assert.True(GameSession.Player.ball.isHeld);
        GameSession.GameManager.gameState = GameState.Ongoing;
        // Once resumed, the meter must swing down to 0 and back up past 0.3.
        Assert.True(game.WaitUntil(() => ChargeFill == 0, 3));
        Assert.True(game.WaitUntil(() => ChargeFill > 0.3f, 3));
        game.Run("tap 540 1700", "wait 0.1"); // on the top bar, not the table
        Assert.True(GameSession.Player.ball.isHeld);
        Assert.True(game.WaitUntil(() => ChargeFill < 0.05f, 4));
        // Read before the full-power serve, so the count can be checked to rise by exactly one and
        // not again after the weaker serve.
        int maxServes = AchievementManager.MaxServeCount;
        game.Run("tap 540 900");
        Player player = GameSession.Player;
        Assert.Equal(player.ball.MaxPower, player.currentPower);
        Assert.True(player.ball.isSureKill);
        Assert.Equal(maxServes + 1, AchievementManager.MaxServeCount);
        Assert.True(game.WaitUntil(() => GameSession.GameManager.round == 2, 6));
        Assert.True(game.WaitUntil(() => GameSession.GameManager.mainUI.messageText.text == "点击开始...", 5));
        game.TapTable();
        Assert.True(game.WaitUntil(() => ChargeFill < 0.6f, 3));
        game.Run("tap 540 900");
        float charge = player.currentAccuracy;
        Assert.InRange(charge, 0.1f, 0.9f);
        Assert.Equal(Mathf.Max((int)(charge * 30), 6), player.currentPower);
        Assert.False(player.ball.isSureKill);
        Assert.Equal(maxServes + 1, AchievementManager.MaxServeCount);
    }

    [Fact]
    public void EscapeAsksTheActivityToExit() {
        using GameSession game = new GameSession();
        // A key other than Escape must not request an exit.
        game.Run("wait 1", "key A");
        Assert.False(Engine.ExitRequested);
        string shown = game.Run("key Escape");
        Assert.Contains("currentActivity.GameExit(1)", shown);
        Assert.True(Engine.ExitRequested);
        // After the exit request, Execute refuses further commands and returns false.
        Assert.False(Engine.Execute("wait 1"));
    }

    [Fact]
    public void OnlyAHigherScoreIsStoredAsNew() {
        using GameSession game = new GameSession();
        // Only a strictly higher score is stored: 5 is new, a second 5 and then 3 are not, and 8
        // replaces it.
        Assert.True(HighScoreController.ProcessNewScore(5));
        Assert.False(HighScoreController.ProcessNewScore(5));
        Assert.False(HighScoreController.ProcessNewScore(3));
        Assert.Equal(5, HighScoreController.GetHighScore());
        Assert.True(HighScoreController.ProcessNewScore(8));
        Assert.Equal(8, HighScoreController.GetHighScore());
    }

    // Runs the wheel example holding the named key; returns what it printed.
    static string Wheel(string key) {
        // Resets first so the example starts on an empty engine rather than on the previous test's
        // scene.
        Engine.Reset();
        TextWriter console = Console.Out;
        StringWriter printed = new StringWriter();
        // The example's printing is read from Console.Out, which is swapped for a StringWriter and
        // put back in finally even if Main throws.
        Console.SetOut(printed);
        try {
            // Main is non-public and static, so it is found by reflection and called with the key
            // name as its only argument.
            typeof(WheelExample::Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { new[] { key } });
        } finally {
            Console.SetOut(console);
        }
        return printed.ToString();
    }

    [Fact]
    public void HeldArrowsSpinTheWheelAndFeedItsMotionToTheMaterial() {
        try {
            // With UpArrow held, the wheel spins at an angular x velocity near -11, and
            // _MotionAmount is -angularVelocity.x / 100, e.g. -(-11) / 100 = 0.11, matching the
            // printed value.
            Assert.Contains("_MotionAmount = 0.11", Wheel("UpArrow"));
            // The example's objects stay active in the engine after Main returns, so Find reaches
            // them.
            Rigidbody body = GameSession.Find<Rigidbody>();
            Renderer motion = GameSession.Find<Renderer>();
            int motionAmountId = Shader.PropertyToID("_MotionAmount");
            Assert.InRange(body.angularVelocity.x, -12.5f, -9.5f);
            Assert.Equal(-body.angularVelocity.x / 100, motion.material.GetFloat(motionAmountId), 4);
            Assert.NotEqual(0f, body.transform.rotation.x);
            Engine.Execute("wait 0.5");
            Assert.Equal(-body.angularVelocity.x / 100, motion.material.GetFloat(motionAmountId), 4);
            // 150 DownArrow key commands drive the amount down to exactly -0.25.
            for (int frame = 0; frame < 150; frame++) {
                Engine.Execute("key DownArrow");
            }
            Assert.Equal(-0.25f, motion.material.GetFloat(motionAmountId));
            Assert.Contains("_MotionAmount = -0.11", Wheel("DownArrow"));
        } finally {
            // Reset in finally so the wheel's objects do not remain for later tests.
            Engine.Reset();
        }
    }
}
