/*
 * Plays levels to their end and works the level-complete, skins and upgrades screens through
 * GameSession's click commands, then checks achievements, skin ownership and colour grouping
 * directly on the managers. Saved values such as the highest level and the achievement counters
 * are written through PlayerPrefs or PersistenceHelper before play, so that one serve or one won
 * level crosses a target. Screen state is read from canvas-group alphas and from the printed
 * `name: text` lines.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class LevelCompleteAndSkinsTests
{
    static LevelCompleteUI LevelComplete => GameSession.Find<LevelCompleteUI>();
    /// <summary>
    /// The i-th active skin cell, in the order the engine lists them.
    /// </summary>
    static SkinCell Cell(int i) => GameSession.Find<SkinCell>(i);

    /// <summary>
    /// In test mode every enemy is a boss and every serve is a maximal sure kill, so the level 3
    /// boss falls after the four taps. The complete screen shows the level-completion skin first,
    /// the max-serve skin after the first Done, and Continue only after the second Done.
    /// </summary>
    [Fact]
    public void BeatenBossShowsLevelCompleteWithEarnedSkinsDoubleCoinsAndContinue() {
        using GameSession game = new GameSession(testMode: true);
        // Highest level 3 makes the reload start on level 3, as the printed level text confirms.
        PlayerPrefs.SetInt("HIGHEST_LEVEL_REACHED_KEY", 3);
        // A max-serve count of 2 leaves that achievement one serve away;
        // AchievementsAreEarnedPerTypeAndReportedOnce shows it is earned on the step from 2 to 3.
        PersistenceHelper.SetInt(PersistenceKey.MaxServeCount, 2);
        game.Run("wait 1", "set TestManager.spawnOnlyBosses true", "set TestManager.alwaysServe true",
            "set TestManager.allServesAreMax true", "click GameManager.ReloadGame", "wait 3");
        // the level 3 boss has an extra life: two sure-kill serves
        game.Run("tap 540 1200", "wait 3", "tap 540 1200", "wait 8", "tap 540 1200", "wait 3", "tap 540 1200");
        Assert.True(game.WaitUntil(() => GameSession.GameManager.gameState == GameState.Complete, 25));
        game.Run("wait 1");
        Assert.Equal(1, LevelComplete.canvasGroup.alpha);
        Assert.Equal(0, LevelComplete.continueCanvasGroup.alpha);
        int coins = CoinManager.GetCoins(), collected = GameSession.GameManager.coinManager.GetCoinsCollectedThisLevel();
        Assert.True(collected > 0);
        string shown = game.Output;
        Assert.Contains("levelText: 关卡 3", shown);
        Assert.Contains("levelCompleteLabel: 完成!", shown);
        Assert.Contains("skinTitleText: achievement_LevelCompletion", shown);
        // Only the text after the last levelText line is searched, so the max-serve title must not
        // have appeared yet on the current screen.
        Assert.DoesNotContain("achievement_MaxServe", shown.Substring(shown.LastIndexOf("levelText:")));

        shown = game.Run("click LevelCompleteUI.PressSkinDoneButton", "wait 1");
        Assert.Contains("skinTitleText: achievement_MaxServe", shown);
        Assert.Equal(0, LevelComplete.continueCanvasGroup.alpha);
        Assert.Equal(1, LevelComplete.skinCanvasGroup.alpha);
        shown = game.Run("click LevelCompleteUI.PressSkinDoneButton", "wait 2");
        Assert.Equal(1, LevelComplete.continueCanvasGroup.alpha);
        // The coins counter starts from the total before this level and ticks upward. The trailing
        // \n keeps e.g. 25 from matching the start of 250.
        Assert.Contains($"addedCoinText: +{collected}", shown);
        Assert.Contains($"coinsText: {coins - collected}\n", shown);
        Assert.Contains($"coinsText: {coins - collected + 1}\n", shown);
        Assert.Equal(coins.ToString(), LevelComplete.coinsText.text);

        // The double-coin button plays an interstitial, which the stub shows at once, then adds
        // this level's collection a second time: coins + collected.
        shown = game.Run("click LevelCompleteUI.PressDoubleCoinButton", "wait 2");
        Assert.Contains("interstitial shown", shown);
        Assert.Equal(coins + collected, CoinManager.GetCoins());
        Assert.Equal((coins + collected).ToString(), LevelComplete.coinsText.text);

        // The skins and upgrades screens open over the level-complete screen and close back to it;
        // Continue then moves to level 4 with play ongoing.
        game.Run("click LevelCompleteUI.PressSkinsButton", "wait 1");
        Assert.Equal(1, GameSession.Find<SkinsUI>().canvasGroup.alpha);
        game.Run("click SkinsUI.PressCloseButton", "click LevelCompleteUI.PressUpgradesButton", "wait 1");
        Assert.Equal(1, GameSession.Find<UpgradesUI>().canvasGroup.alpha);
        game.Run("click UpgradesUI.PressCloseButton", "click LevelCompleteUI.PressContinueButton", "wait 3");
        Assert.Equal(4, GameSession.GameManager.LevelNo);
        Assert.Equal(GameState.Ongoing, GameSession.GameManager.gameState);
    }

    /// <summary>
    /// With seed 2, the first turn ends in a loss, so the screen shows the replay label and the
    /// reward title. The max-serve achievement, already at count 3 but never reported, is still
    /// shown as earned. Continue then replays the level from round 1.
    /// </summary>
    [Fact]
    public void LostLevelWithUnreportedAchievementShowsRewardThenReplays() {
        using GameSession game = new GameSession(seed: 2);
        PersistenceHelper.SetInt(PersistenceKey.MaxServeCount, 3);
        game.Run("wait 1");
        game.TapTable();
        Assert.True(game.WaitUntil(() => GameSession.GameManager.gameState == GameState.Complete, 20));
        string shown = game.Output;
        Assert.Contains("continueButtonText: 重玩", shown);
        Assert.Contains("levelText: 奖励", shown);
        Assert.Contains("levelCompleteLabel: 收获!", shown);
        Assert.Contains("skinTitleText: achievement_MaxServe", shown);
        game.Run("click LevelCompleteUI.PressSkinDoneButton", "wait 1", "click LevelCompleteUI.PressContinueButton", "wait 2");
        Assert.Equal(GameState.Ongoing, GameSession.GameManager.gameState);
        Assert.Equal(1, GameSession.GameManager.round);
    }

    [Fact]
    public void SkinsAreBoughtSelectedAndKeptOnTheNextStart() {
        string saved = Path.Combine(Path.GetTempPath(), "skins-" + System.Guid.NewGuid() + ".txt");
        using (GameSession game = new GameSession()) {
            game.Run("click PauseUI.PressSkinsButton", "wait 1");
            // Seven cells: the free first skin is selected, the second is sold for 50, and the
            // fourth shows its achievement instruction.
            Assert.Equal(7, Engine.Active<SkinCell>().Count);
            Assert.True(Cell(0).selectedView.activeSelf);
            Assert.True(Cell(1).buyButton.activeSelf);
            Assert.Equal("50", Cell(1).priceText.text);
            Assert.Equal("完成关卡：3!", Cell(3).instructionText.text);

            game.Run("click SkinCell.2.BuySkin"); // 10 coins, costs 100: refused
            Assert.Equal(10, CoinManager.GetCoins());
            Assert.False(Cell(2).Skin.IsOwned);
            // Five watched ads take the 10 coins to 160, so each ad gives 30.
            for (int i = 0; i < 5; i++) {
                game.Run("click SkinsUI.PressWatchAdForCoinButton");
            }
            Assert.Equal("160", GameSession.Find<SkinsUI>().coinsText.text);

            // Buying skin 1 for 50 and skin 2 for 100 takes 160 back down to 10.
            game.Run("click SkinCell.1.BuySkin", "click SkinCell.2.BuySkin", "wait 1");
            Assert.Equal(10, CoinManager.GetCoins());
            Assert.True(Cell(1).checkmarkView.activeSelf && Cell(2).checkmarkView.activeSelf);
            // Read before the selection, so the test can show that choosing a skin also changes
            // the enemy's colour.
            Color enemyColor = ColorManager.Instance.enemyColor;
            game.Run("click SkinCell.1.SelectSkin", "click SkinsUI.PressCloseButton", "wait 1");
            Assert.Equal(Cell(1).Skin.color, GameSession.Player.actorBody.color);
            Assert.NotEqual(enemyColor, ColorManager.Instance.enemyColor);
            Assert.True(Cell(1).selectedView.activeSelf && Cell(2).selectButton.activeSelf);
            // Copied before Dispose deletes the session's file.
            File.Copy(game.PrefsFile, saved);
        }
        // Restarted on the copy: the selected skin, the ownership of skin 2 and the coin count all
        // come back.
        using (GameSession game = new GameSession(prefsFile: saved)) {
            game.Run("wait 1");
            Assert.Equal("red", SkinManager.Instance.currentSkin.ID);
            Assert.Equal(SkinManager.Instance.currentSkin.color, GameSession.Player.actorBody.color);
            Assert.True(SkinManager.Instance.skins[2].IsOwned);
            Assert.Equal(10, CoinManager.GetCoins());
        }
    }

    [Fact]
    public void AchievementsAreEarnedPerTypeAndReportedOnce() {
        using GameSession game = new GameSession();
        AchievementManager manager = GameSession.GameManager.achievementManager;
        Assert.Empty(manager.AchievementsEarnedThisLevel);
        // Each counter starts one step short of its target, so nothing is earned yet. The next
        // lines move every counter one step on, and all four achievements, one per type, become
        // earned.
        PlayerPrefs.SetInt("HIGHEST_LEVEL_REACHED_KEY", 3);
        PersistenceHelper.SetInt(PersistenceKey.SpecialShotCount, 4);
        PersistenceHelper.SetInt(PersistenceKey.MaxServeCount, 2);
        PersistenceHelper.SetInt(PersistenceKey.ChargeUpCollectionCount, 2);
        Assert.All(manager.achievements, a => Assert.False(a.IsEarned));
        PlayerPrefs.SetInt("HIGHEST_LEVEL_REACHED_KEY", 4);
        PersistenceHelper.SetInt(PersistenceKey.SpecialShotCount, 5);
        AchievementManager.IncrementMaxServeCount();
        AchievementManager.IncrementChargeUpCollectionCount();
        Assert.All(manager.achievements, a => Assert.True(a.IsEarned));

        // Reading AchievementsEarnedThisLevel marks what it returns as reported, so a second read
        // is empty. ResetProgress brings all four back.
        Assert.True(manager.UnreportedAchievementsExist);
        Assert.Equal(manager.achievements, manager.AchievementsEarnedThisLevel);
        Assert.All(manager.achievements, a => Assert.True(a.HasBeenReported));
        Assert.Empty(manager.AchievementsEarnedThisLevel);
        manager.ResetProgress();
        Assert.Equal(4, manager.AchievementsEarnedThisLevel.Length);
    }

    /// <summary>
    /// The free skin is always owned. A coin skin is owned when marked so or when its price is 0. A
    /// reward skin becomes owned once the highest level reached is set to its target + 1.
    /// </summary>
    [Fact]
    public void SkinOwnershipFollowsItsUnlockMethod() {
        using GameSession game = new GameSession();
        Skin[] skins = SkinManager.Instance.AllSkins;
        Skin free = skins[0], coin = skins[1], reward = skins[3];
        Assert.True(free.IsOwned);
        Assert.False(coin.IsOwned);
        SkinManager.SetSkinOwned(coin.ID, true);
        Assert.True(coin.IsOwned);
        SkinManager.SetSkinOwned(coin.ID, false);
        coin.price = 0;
        Assert.True(coin.IsOwned);
        // Price and highest level are put back, so the test-mode checks below start from unowned
        // skins.
        coin.price = 50;
        Assert.False(reward.IsOwned);
        PlayerPrefs.SetInt("HIGHEST_LEVEL_REACHED_KEY", reward.achievement.intTarget + 1);
        Assert.True(reward.IsOwned);
        PlayerPrefs.SetInt("HIGHEST_LEVEL_REACHED_KEY", 1);

        // accessToAllSkins alone changes nothing; with isInTestMode also on, every skin counts as
        // owned.
        TestManager.Instance.accessToAllSkins = true;
        Assert.False(coin.IsOwned); // only in test mode
        TestManager.Instance.isInTestMode = true;
        Assert.All(skins, s => Assert.True(s.IsOwned));
    }

    [Fact]
    public void ColorsFallIntoSixGroups() {
        // One sample colour for each of the six groups, so every group is reached at least once.
        Assert.Equal(ColorGroup.Yellow, new Color(0.9f, 0.8f, 0.9f).GetColorGroup());
        Assert.Equal(ColorGroup.Magenta, new Color(0.9f, 0.2f, 0.8f).GetColorGroup());
        Assert.Equal(ColorGroup.Turquoise, new Color(0.2f, 0.8f, 0.8f).GetColorGroup());
        Assert.Equal(ColorGroup.Red, new Color(0.9f, 0.5f, 0.5f).GetColorGroup());
        Assert.Equal(ColorGroup.Green, new Color(0.2f, 0.8f, 0.3f).GetColorGroup());
        Assert.Equal(ColorGroup.Blue, new Color(0.5f, 0.5f, 0.4f).GetColorGroup());
    }
}
