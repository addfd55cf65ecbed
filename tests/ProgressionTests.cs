/*
 * Plays whole levels through a GameSession and checks what progress leaves behind: round and level
 * counters, enemy colours, coins, revives, difficulty and the saved prefs file. The prefs file is
 * read as text, with a tab between each key and its value. SureWinSession sets test-mode flags and
 * reloads so that the player cannot lose. TapUntil repeats a tap and a half-second wait until a
 * condition holds, and fails the test if the limit passes first. Each fact disposes its session at
 * the end.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

// Progression, coins, losing and reviving, the game over screen.
public class ProgressionTests
{
    static GameManager Game => GameSession.GameManager;

    // Test mode: the player serves every turn at full charge and dodges every ball (the admin's reload applies it).
    static GameSession SureWinSession(int seed) {
        GameSession game = new GameSession(testMode: true, seed: seed);
        game.Run("wait 1", "set TestManager.alwaysServe true", "set TestManager.allServesAreMax true", "set TestManager.godMode true",
            "click GameManager.ReloadGame");
        return game;
    }

    // Taps the table every half second (start, continue, serve) until the condition holds.
    static string TapUntil(GameSession game, Func<bool> done, float seconds = 40) {
        string shown = "";
        // The condition is checked before each tap, so a condition that is already true costs no
        // tap. With the default 40 s the loop makes at most 80 taps.
        for (float t = 0; t < seconds && !done(); t += 0.5f) {
            shown += game.Run("tap 540 1200", "wait 0.5");
        }
        // The final assertion turns a timeout into a test failure rather than a silent return.
        Assert.True(done());
        return shown;
    }

    /// <summary>
    /// Reads the whole prefs file each time, so it reflects whatever the session has saved so far.
    /// </summary>
    static string Prefs(GameSession game) => File.ReadAllText(game.PrefsFile);

    [Fact]
    public void RoundsAdvanceToTheBossWhoseDefeatSavesAndOpensTheNextLevel() {
        using GameSession game = SureWinSession(1);
        MainUI mainUI = GameSession.Find<MainUI>();
        Color firstColor = ColorManager.Instance.enemyColor;
        ParticleSystem firstBackground = ColorManager.Instance.currentEnemyBackgroundParticles;
        // Level 1 has three rounds, so once round 2 starts the progress fill must reach 1/3.
        Assert.Equal(3, Game.currentLevelLength);
        TapUntil(game, () => Game.round == 2);
        Assert.True(game.WaitUntil(() => mainUI.levelProgressFill.fillAmount == 1f / 3, 5));
        Assert.NotEqual(firstColor, ColorManager.Instance.enemyColor);
        Assert.NotSame(firstBackground, ColorManager.Instance.currentEnemyBackgroundParticles);
        // The new background particles' first gradient key is tinted 75% of the way from the new
        // enemy colour to the background colour.
        Color tint = ColorManager.Instance.currentEnemyBackgroundParticles.main.startColor.gradient.colorKeys[0].color;
        Assert.True(tint == Color.Lerp(ColorManager.Instance.enemyColor, ColorManager.Instance.backgroundColor, .75f));
        // Playing on to Complete runs through the boss round. The output then reports score 2 on
        // the leaderboard, shows 11 coins and saves a highest level of 2.
        string shown = TapUntil(game, () => Game.gameState == GameState.Complete);
        Assert.Contains("bossNameText: 怪兽!!!", shown);
        Assert.True(GameSession.Enemy.IsBoss);
        Assert.Contains("Reporting score 2 on leaderboard HighestLevel", shown);
        Assert.Contains("coinsText: 11", shown);
        Assert.Contains("HIGHEST_LEVEL_REACHED_KEY\t2", Prefs(game));
        // a finger still down from the last level does not start the next one
        shown = game.Run("wait 1", "show LevelCompleteUI.levelText.text", "show LevelCompleteUI.levelCompleteLabel.text",
            "click LevelCompleteUI.PressSkinDoneButton", "click LevelCompleteUI.PressContinueButton", "down 540 1200", "wait 3");
        // The complete screen still names level 1 while the main UI already shows level 2.
        Assert.Contains("= 关卡 1", shown);
        Assert.Contains("= 完成!", shown);
        Assert.Contains("currentLevelText: 2", shown);
        Assert.DoesNotContain("messageText: 你的回合", shown);
        // Only after the finger is lifted and a fresh tap is made does the turn message appear.
        Assert.Contains("messageText: 你的回合", game.Run("up", "wait 0.1", "tap 540 1200", "wait 1"));
        // Level 2 starts at round 1 of 5 with a mook enemy and an empty progress bar.
        Assert.Equal((2, 1, 5, GameState.Ongoing), (Game.LevelNo, Game.round, Game.currentLevelLength, Game.gameState));
        Assert.Contains(GameSession.Enemy.enemyClass, Game.levelManager.mookClasses);
        Assert.Equal(0, mainUI.levelProgressFill.fillAmount);
    }

    [Fact]
    public void DroppedAndRainedCoinsAreCollectedByTouchAndSaved() {
        using GameSession game = SureWinSession(2);
        // First play until a random coin is on the table, then until the enemy dies, so the drag
        // below is not interrupted by a rally.
        TapUntil(game, () => Game.coinManager.randomCoinExists);
        Coin coin = GameSession.Find<Coin>();
        Player player = GameSession.Player;
        TapUntil(game, () => !GameSession.Enemy.isAlive);
        game.WaitUntil(() => !player.isThrowing);
        // Converts the coin's x offset from the player into screen pixels around the screen centre
        // 540, so the drag moves the player onto the coin.
        float fingerX = 540 + (coin.transform.position.x - player.transform.position.x) * GameSession.PixelsPerUnit;
        game.Run("down 540 300", "wait 0.05", $"move {fingerX} 300");
        Assert.True(game.WaitUntil(() => !Game.coinManager.randomCoinExists, 6));
        game.Run("up");
        // The one dropped coin brings the total to 11, and the prefs file already holds it under
        // "coins".
        Assert.Equal(11, CoinManager.GetCoins());
        Assert.Contains("coins\t11", Prefs(game));
        // the rain after the boss: the player catches the coins in its lane; the rest reach the player's wall
        TapUntil(game, () => Game.gameState == GameState.Complete);
        int rainCoins = Game.coinManager.GetCoinsCollectedThisLevel();
        // Only part of the rain is caught, so the count lies between 1 and 14. The total and the
        // saved value both grow by exactly that count.
        Assert.InRange(rainCoins, 1, 14);
        Assert.Equal(11 + rainCoins, CoinManager.GetCoins());
        Assert.Contains("coins\t" + (11 + rainCoins), Prefs(game));
    }

    [Fact]
    public void CoinRainAllCollectedIsPerfect() {
        using GameSession game = new GameSession();
        // The fanfare source is found before the rain, so it can be checked once the level
        // completes.
        AudioSource fanfare = Engine.Active<AudioSource>().Find(source => source.name == "levelCompleteAS");
        game.Run("wait 1");
        string shown = game.Run("click GameManager.StartCoinRain");
        Player player = GameSession.Player;
        // Each active coin is moved onto the player with a 0.05 s wait in between, so every coin
        // is collected.
        foreach (Coin coin in Engine.Active<Coin>()) {
            coin.transform.position = player.transform.position;
            shown += game.Run("wait 0.05");
        }
        shown += game.Run("wait 2");
        // Collecting all 15 rain coins brings the total to 25, prints the perfect message, plays
        // the fanfare and completes the level.
        Assert.Equal(25, CoinManager.GetCoins());
        Assert.Equal(15, Game.coinManager.GetCoinsCollectedThisLevel());
        Assert.Contains("完美!", shown);
        Assert.True(fanfare.isPlaying);
        Assert.Equal(GameState.Complete, Game.gameState);
    }

    [Fact]
    public void LostRoundsOfferRevivalByAdOrExtraLifeThenTheLevelRestarts() {
        using GameSession game = new GameSession(testMode: true, seed: 1);
        ReviveUI revive = GameSession.Find<ReviveUI>();
        Func<bool> reviveShown = () => revive.canvasGroup.gameObject.activeSelf;
        // round 1: no revive screen
        string shown = TapUntil(game, () => Game.loseStreak == 1);
        Assert.Contains("messageText: 游戏失败", shown);
        Assert.False(reviveShown());
        // Sure serves win round 1. The flags are then cleared, so a later loss in round 2 brings
        // up the revive screen.
        game.Run("set TestManager.alwaysServe true", "set TestManager.allServesAreMax true");
        TapUntil(game, () => Game.round == 2);
        game.Run("set TestManager.alwaysServe false", "set TestManager.allServesAreMax false");
        TapUntil(game, reviveShown);
        int round = Game.round;
        // The first revive is paid with an ad. The second uses the buy button, which first grants
        // 10 extra lives and relabels itself, and then spends one, leaving 9 saved.
        shown = game.Run("wait 1", "click ReviveUI.PressReviveButton", "wait 2");
        Assert.Contains("rewarded video shown: completed", shown);
        Assert.Contains("第二次机会!", shown);
        TapUntil(game, reviveShown);
        shown = game.Run("wait 1", "click ReviveUI.PressBuyButton", "wait 1");
        Assert.Contains("Got 10 Extra Lives!", shown);
        Assert.Contains("buyText: USE EXTRA LIFE", shown);
        game.Run("click ReviveUI.PressBuyButton", "wait 2");
        Assert.Equal(9, Game.reviveUI.purchaseController.extraLifeCount);
        Assert.Contains("KEY_ExtraLifeCount\t9", Prefs(game));
        TapUntil(game, reviveShown);
        // A revive keeps the current round instead of restarting the level.
        Assert.Equal(round, Game.round);
        game.Run("wait 4");
        Assert.False(revive.timerImage.gameObject.activeSelf); // time is up for the ad
        // Refusing the third revive restarts level 1 at round 1, with the lose streak at 2.
        shown = game.Run("click ReviveUI.PressRefuseButton", "wait 2");
        Assert.Contains("messageText: 游戏失败", shown);
        Assert.Equal((1, 1, 2), (Game.LevelNo, Game.round, Game.loseStreak));
    }

    [Fact]
    public void LossStreaksLowerTheSavedDifficulty() {
        using GameSession game = new GameSession();
        int[] modifiers = new int[5]; // the softer rule: the third loss in a row, then each past the fourth
        for (int i = 0; i < modifiers.Length; i++) {
            // Each forced loss is followed by 1.5 s of play before the modifier is read.
            game.Run("click GameManager.LoseRound", "wait 1.5");
            modifiers[i] = Game.DynamicDifficultyModifier;
        }
        Assert.Equal(new[] { 0, 0, -1, -1, -2 }, modifiers);
        // The last value, -2, is also what ends up saved.
        Assert.Contains("DynamicDifficultyModifierKey\t-2", Prefs(game));
    }

    [Fact]
    public void GameOverScreenShowsScoreAndLevelAndRestarts() {
        // nothing in the game opens it: used here once the player is hit (no turn pending, no ball held)
        using GameSession game = SureWinSession(1);
        // Winning round 1 first guarantees at least one defeated opponent, so the score shown
        // later is positive.
        TapUntil(game, () => Game.round == 2);
        game.Run("set TestManager.alwaysServe false", "set TestManager.allServesAreMax false", "set TestManager.godMode false");
        TapUntil(game, () => GameSession.Find<ReviveUI>().canvasGroup.gameObject.activeSelf);
        int score = Game.opponentsDefeated;
        Assert.True(score > 0);
        string shown = game.Run("wait 1", "click GameOverUI.Show", "wait 0.5");
        Assert.Contains("scoreText: " + score, shown);
        Assert.Contains("levelText: 关卡 1", shown);
        GameOverUI gameOver = GameSession.Find<GameOverUI>();
        Assert.True(gameOver.canvasGroup.gameObject.activeSelf);
        // Restart resets the round to 1 and the defeated count to 0. After a tap the enemy has the
        // turn and its ball is active.
        shown = game.Run("click GameOverUI.PressRestartButton", "wait 1", "tap 540 1200", "wait 2");
        Assert.False(gameOver.canvasGroup.gameObject.activeSelf);
        Assert.Equal((1, 0), (Game.round, Game.opponentsDefeated));
        Assert.Contains("messageText: 对手回合", shown);
        Assert.True(GameSession.Enemy.ball.gameObject.activeSelf);
    }

    [Fact]
    public void LevelLengthAndEnemyClassFollowTheLevelNumber() {
        using GameSession game = new GameSession();
        LevelManager levels = Game.levelManager;
        int[] lengths = new int[10];
        // Setting levelNo directly and reading LevelLength gives each level's round count without
        // playing it.
        for (int level = 1; level <= 10; level++) {
            levels.levelNo = level;
            lengths[level - 1] = levels.LevelLength;
        }
        Assert.Equal(new[] { 3, 5, 5, 4, 3, 5, 7, 5, 7, 3 }, lengths);
        Assert.Equal(3 + 5 + 5, levels.RoundIndexForLevel(3)); // the rounds before level 4, which pick its colours
        levels.levelNo = 1;
        // In level 1, round 2 uses the level's mook class and the last round, 3, its first boss
        // class. Level 10's last round uses level 1's second boss class.
        Assert.Same(levels.levels[0].mookClass, levels.GetEnemyClass(1, 2));
        Assert.Same(levels.levels[0].bossClasses[0], levels.GetEnemyClass(1, 3));
        levels.levelNo = 2;
        Assert.Contains(levels.GetEnemyClass(2, 4), levels.mookClasses);
        Assert.Same(levels.levels[1].bossClasses[0], levels.GetEnemyClass(2, 5));
        levels.levelNo = 10;
        Assert.Same(levels.levels[0].bossClasses[1], levels.GetEnemyClass(10, 3));
        Assert.Contains(levels.GetEnemyClass(10, 1), levels.mookClasses);
    }
}
