/*
 * Tests the upgrade systems through a GameSession. It covers coin-bought offense, defense and
 * special levels, the PlayerPrefs keys they save and the bonuses they set on the Player. It also
 * covers the special-shot charge and its rotating shot kinds, and the upgrades screen's tiers and
 * level locks. Prefs writes a throwaway saved-progress file that a session loads through
 * prefsFile, so a test can start at chosen levels.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

public class UpgradeTests
{
    // A saved-progress file with the tutorial done and the given ints.
    static string Prefs(params (string key, int value)[] values) {
        // A fresh Guid in the name gives each call its own file. Every file marks the tutorial
        // done, so sessions start past it.
        string file = Path.Combine(Path.GetTempPath(), "upgrade-tests-" + System.Guid.NewGuid() + ".txt");
        string text = "int\tHAS_COMPLETED_TUTORIAL_KEY\t1\n";
        foreach ((string key, int value) in values) {
            text += "int\t" + key + "\t" + value + "\n";
        }
        File.WriteAllText(file, text);
        return file;
    }

    static float BallSpeed => GameSession.Player.ball.GetComponent<Rigidbody2D>().velocity.magnitude;

    [Fact]
    public void ChargeUpFillsTheBarAndTheNextCatchThrowsADrillShot() {
        // one offense upgrade gives the left hand, which reaches the charge-up on the far side
        using GameSession game = new GameSession(testMode: true, seed: 2, prefsFile: Prefs(("SPECIAL_LEVEL_KEY", 7), ("OFFENSE_LEVEL_KEY", 1)));
        GameManager gameManager = GameSession.GameManager;
        Player player = GameSession.Player;
        // Turns on the test switch through the session's set command before the table tap, so the
        // first serve already uses it.
        game.Run("wait 1", "set TestManager.testChargePowerUps true");
        game.TapTable();
        Assert.True(game.WaitUntil(() => GameSession.EnemyBallInFlight)); // the serve drops a charge-up on the side away from the player
        Assert.False(gameManager.HasFullSpecialShotCharge);
        SpecialShotChargeUp chargeUp = GameSession.Find<SpecialShotChargeUp>();
        // Slides the finger away from center by the charge-up's offset from the player, in pixels,
        // so the player moves under it. The finger stays down until the bar is full.
        game.Run("down 540 300", $"move {540 + (chargeUp.transform.position.x - player.transform.position.x) * GameSession.PixelsPerUnit} 300");
        Assert.True(game.WaitUntil(() => gameManager.HasFullSpecialShotCharge, 3));
        game.Run("up");
        Assert.Contains("specialShotChargeText: 特殊一击准备!", game.Output);
        Assert.True(game.CatchAndCounter(GameSession.Enemy.transform.position.x));
        Assert.Contains("messageText: 螺旋攻击!", game.Output);
        Assert.True(game.WaitUntil(() => !player.ball.isHeld, 2));
        Assert.True(player.ball.isSureKill);
        // Speed is sampled right after release and again 0.2 later, and the drill must gain more
        // than 3 in that time.
        float speed = BallSpeed;
        game.Run("wait 0.2");
        Assert.True(BallSpeed > speed + 3); // the drill speeds up
        Assert.True(game.WaitUntil(() => gameManager.round == 2, 3));
    }

    [Fact]
    public void TestSwitchChargesOnACounterAndLevel11ThrowsAnEagleShot() {
        using GameSession game = new GameSession(testMode: true, seed: 2, prefsFile: Prefs(("SPECIAL_LEVEL_KEY", 11)));
        game.Run("wait 1", "set TestManager.testSpecialShots true");
        game.TapTable();
        // With testSpecialShots on, a single counter at x 1.5 is enough to fill the charge. The
        // next counter, at x 0, spends it on the level 11 shot kind.
        Assert.True(game.CatchAndCounter(1.5f));
        Assert.True(GameSession.GameManager.HasFullSpecialShotCharge);
        Assert.True(game.CatchAndCounter(0));
        Assert.Contains("messageText: 鹰射!", game.Output);
        Ball ball = GameSession.Player.ball;
        Assert.True(game.WaitUntil(() => !ball.isHeld, 2));
        Assert.True(ball.isSureKill);
        float vx = ball.GetComponent<Rigidbody2D>().velocity.x;
        game.Run("wait 0.3");
        // Compared to one decimal place, the horizontal velocity after 0.3 must differ from its
        // value at release.
        Assert.NotEqual(vx, ball.GetComponent<Rigidbody2D>().velocity.x, 1); // it curls in flight
        Assert.True(game.WaitUntil(() => GameSession.GameManager.round == 2, 4));
    }

    [Fact]
    public void ChargeGrowsOnCountersAndGoalsByThePeriodOnlyOnceUnlocked() {
        using GameSession game = new GameSession();
        game.Run("wait 1");
        GameManager gameManager = GameSession.GameManager;
        // Before any Special level, both calls must leave the charge empty and its canvas hidden
        // at alpha 0.
        gameManager.IncreaseSpecialShotCharge();
        gameManager.FillSpecialShotCharge();
        Assert.False(gameManager.HasFullSpecialShotCharge);
        Assert.Equal(0, GameSession.Find<MainUI>().specialShotChargeCanvasGroup.alpha);
        gameManager.upgradeManager.incUpgradeManager.BuyUpgrade(IncUpgradeType.Special);
        Assert.Equal(11, gameManager.upgradeManager.SpecialShotPeriod);
        for (int i = 0; i < 10; i++) {
            gameManager.IncreaseSpecialShotCharge();
        }
        Assert.False(gameManager.HasFullSpecialShotCharge);
        // Ten counters fall one step short of the period of 11, and this goal supplies the
        // eleventh step that fills the bar.
        gameManager.BallHitsEnemyWall();
        Assert.True(gameManager.HasFullSpecialShotCharge);
    }

    [Fact]
    public void ShotKindsJoinTheRotationByUpgradeLevel() {
        using GameSession game = new GameSession();
        game.Run("wait 1");
        SpecialShotController controller = GameSession.GameManager.specialShotController;
        IncUpgradeManager manager = GameSession.GameManager.upgradeManager.incUpgradeManager;
        // Each read of CurrentSpecialShotType advances the rotation, so n reads return the next n
        // kinds in order.
        List<SpecialShotType> Take(int n) {
            List<SpecialShotType> shots = new List<SpecialShotType>();
            for (int i = 0; i < n; i++) {
                shots.Add(controller.CurrentSpecialShotType);
            }
            return shots;
        }
        // Level 0 gives only PowerShot. At level 3 EnergyShot joins and the two alternate,
        // starting from EnergyShot.
        Assert.Equal(new[] { SpecialShotType.PowerShot, SpecialShotType.PowerShot }, Take(2));
        for (int i = 0; i < 3; i++) {
            manager.BuyUpgrade(IncUpgradeType.Special);
        }
        Assert.Equal(new[] { SpecialShotType.EnergyShot, SpecialShotType.PowerShot, SpecialShotType.EnergyShot }, Take(3));
        for (int i = 3; i < 13; i++) {
            manager.BuyUpgrade(IncUpgradeType.Special);
        }
        // After 13 levels, seven reads give seven different kinds, the first being
        // DancingDragonShot, whose name is also checked.
        List<SpecialShotType> all = Take(7);
        Assert.Equal(SpecialShotType.DancingDragonShot, all[0]);
        Assert.Equal(7, new HashSet<SpecialShotType>(all).Count);
        Assert.Equal("飞龙一击", controller.NameForSpecialShot(all[0]));
    }

    [Fact]
    public void StartScreenUpgradePanelSpendsCoinsAndChangesThePlayer() {
        using GameSession game = new GameSession();
        game.Run("wait 1");
        IncUpgradeUI ui = GameSession.Find<IncUpgradeUI>();
        Player player = GameSession.Player;
        // Offense level 0 costs 5, which is 0*0 + 5 under the cost rule checked in the next test.
        Assert.Equal("进攻 1", ui.descriptionText.text);
        Assert.Equal("5", ui.costText.text);
        Assert.Equal(HandSize.None, player.leftHandSize);
        // Switching to the offense tab and buying spends 5. Coins of 5 afterwards mean the session
        // started with 10, and the next cost is 1*1 + 5 = 6.
        string shown = game.Run("click IncUpgradeUI.PressOffenseTabButton", "click IncUpgradeUI.PressBuyUpgradeButton", "wait 0.5");
        Assert.Contains("coinsText: 5", shown);
        Assert.Contains("costText: 6", shown);
        Assert.Equal(1, PlayerPrefs.GetInt("OFFENSE_LEVEL_KEY"));
        Assert.Equal(HandSize.Small, player.leftHandSize);
        Assert.True(player.leftHand.handCollider.enabled);
        Assert.Equal(4, player.counterPowerBonus);
        game.Run("click IncUpgradeUI.PressBuyUpgradeButton"); // 6 > 5 coins: refused
        Assert.Equal(5, CoinManager.GetCoins());
        Assert.Equal(1, PlayerPrefs.GetInt("OFFENSE_LEVEL_KEY"));
        // Defense level 0 also costs 5, taking coins to 0. Defense level 1 gives a dodge chance of
        // (1 + 1) / 2 * 0.05 = 0.05.
        shown = game.Run("click IncUpgradeUI.PressDefenseTabButton", "click IncUpgradeUI.PressBuyUpgradeButton", "wait 0.5");
        Assert.Contains("descriptionText: 防守 2", shown);
        Assert.Equal(0, CoinManager.GetCoins());
        Assert.Equal(0.05f, player.chanceToDodge, 3);
    }

    [Fact]
    public void IncrementalLevelsCostSaveAndSetTheBonuses() {
        using GameSession game = new GameSession();
        game.Run("wait 1");
        UpgradeManager upgrades = GameSession.GameManager.upgradeManager;
        IncUpgradeManager manager = upgrades.incUpgradeManager;
        // Offense power steps by 3 every six levels from level 2: 0 for levels 0-1, 3 for 2-7, 6
        // for 8-13, 9 for 14-19 and 12 for 20-21.
        int[] power = { 0, 0, 3, 3, 3, 3, 3, 3, 6, 6, 6, 6, 6, 6, 9, 9, 9, 9, 9, 9, 12, 12 };
        HandSize[] left = { HandSize.None, HandSize.Small, HandSize.Normal, HandSize.Large, HandSize.Gigantic };
        HandSize[] right = { HandSize.Small, HandSize.Normal, HandSize.Large, HandSize.Gigantic };
        for (int level = 0; level <= 21; level++) {
            Assert.Equal(level * level + 5, manager.UpgradeCost(IncUpgradeType.Offense));
            Assert.Equal(power[level], upgrades.PowerBonus);
            // Integer division sets the hand sizes. Left uses (level + 5) / 6, so level 0 is None,
            // 1-6 Small and 19-21 Gigantic. Right uses (level + 2) / 6, so 0-3 is Small, 4-9
            // Normal and 16-21 Gigantic.
            Assert.Equal(left[(level + 5) / 6], upgrades.LeftHandSize);
            Assert.Equal(right[(level + 2) / 6], upgrades.RightHandSize);
            Assert.Equal(level / 3 + 1, upgrades.CounterBonus);
            // At level 21 the cost rule still gives 21*21 + 5 = 446, but CanUpgrade is false and
            // no purchase is made.
            Assert.Equal(level < 21, manager.CanUpgrade(IncUpgradeType.Offense));
            if (level < 21) {
                manager.BuyUpgrade(IncUpgradeType.Offense);
                Assert.Equal(level + 1, PlayerPrefs.GetInt("OFFENSE_LEVEL_KEY"));
            }
        }
        for (int level = 0; level < 10; level++) {
            // Integer division alternates the defense bonuses: dodge rises on odd levels and
            // cheat-death on even ones. For example, level 3 gives 0.10 dodge and 0.05
            // cheat-death, and both reach 0.25 at level 10.
            Assert.Equal((level + 1) / 2 * 0.05f, upgrades.ChanceToDodge, 4);
            Assert.Equal(level / 2 * 0.05f, upgrades.ChanceToCheatDeath, 4);
            manager.BuyUpgrade(IncUpgradeType.Defense);
        }
        Assert.Equal(0.25f, upgrades.ChanceToDodge, 4);
        Assert.Equal(0.25f, upgrades.ChanceToCheatDeath, 4);
        Assert.Equal(10, PlayerPrefs.GetInt("DEFENSE_LEVEL_KEY"));
        // At defense level 10, the tab shows its finished text and hides the buy button.
        Assert.Contains("descriptionText: 所有的升级已解锁", game.Run("click IncUpgradeUI.PressDefenseTabButton"));
        Assert.False(GameSession.Find<IncUpgradeUI>().buyButton.activeSelf);
        // The special period drops by one every four levels: 11 for levels 0-3, 10 for 4-7 and 9
        // at 8. Special shots become throwable from level 1.
        int[] period = { 11, 11, 11, 11, 10, 10, 10, 10, 9 };
        for (int level = 0; level < period.Length; level++) {
            Assert.Equal(period[level], upgrades.SpecialShotPeriod);
            Assert.Equal(level > 0, upgrades.CanThrowSpecialShots);
            manager.BuyUpgrade(IncUpgradeType.Special);
        }
        Assert.Equal(9, PlayerPrefs.GetInt("SPECIAL_LEVEL_KEY"));
    }

    [Fact]
    public void UpgradesScreenShowsNineCellsWithTierAndLevelRequirement() {
        using GameSession game = new GameSession(prefsFile: Prefs(("HIGHEST_LEVEL_REACHED_KEY", 2)));
        game.Run("wait 1", "click MainUI.PressPauseButton", "click PauseUI.PressUpgradesButton", "wait 1");
        Assert.Equal(1, GameSession.Find<UpgradesUI>().canvasGroup.alpha);
        Assert.Equal(9, Engine.Active<UpgradeCell>().Count);
        UpgradeCell strength = GameSession.Find<UpgradeCell>(0), counter = GameSession.Find<UpgradeCell>(1);
        Assert.Equal("力量", strength.upgradeTitleText.text);
        // With the saved highest level at 2, strength shows 1 of 7 and is unlocked, while counter
        // sits at 0 of 7 behind a level-2 requirement.
        Assert.Equal("1 of 7", strength.progressText.text);
        Assert.False(strength.levelRequirementView.activeSelf);
        Assert.Equal("0 of 7", counter.progressText.text);
        Assert.Equal("通过关卡 2 来解锁", counter.levelRequirementText.text);
        Assert.True(counter.levelRequirementView.activeSelf);
        game.Run("click UpgradesUI.PressCloseButton", "wait 1");
        GameSession.Find<UpgradesUI>().Show(true); // from the level complete screen: the tier level 2 unlocks
        Assert.Equal("1 of 7", counter.progressText.text);
        Assert.False(counter.levelRequirementView.activeSelf);
        UpgradeManager upgrades = GameSession.GameManager.upgradeManager;
        // Setting levelNo directly moves the tiers. At level 12, counter is tier 2 and aim tier 1.
        // At level 64, extra coin is tier 7 and no upgrade is tied to that level.
        upgrades.levelManager.levelNo = 12;
        Assert.Equal(2, upgrades.GetCurrentUpgradeTier(UpgradeType.Counter));
        Assert.Equal(1, upgrades.GetCurrentUpgradeTier(UpgradeType.Aim));
        upgrades.levelManager.levelNo = 64;
        Assert.Equal(7, upgrades.GetCurrentUpgradeTier(UpgradeType.ExtraCoin));
        Assert.Null(upgrades.GetUpgradeForLevel(64));
    }
}
