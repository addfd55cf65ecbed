/*
 * Plays rallies with scripted touches and checks serves, catches and counters, enemy tricks and
 * movement, dodges, deaths, revives and goal-wall bonuses. At builds each session on a fresh temp
 * prefs file, with the tutorial marked done and a highest level saved. Rally loops, catching and
 * countering or tapping, until a condition holds. Meet drags the player into the path of the
 * enemy's ball. Private state is read by reflection through Field, which throws when the name is
 * not a non-public instance field of the object's own type.
 */
using System;
using System.Reflection;
using UnityEngine;
using Xunit;

// The enemy's play, catch and counter, hits and goal walls, played as the start builds the game.
public class RallyTests
{
    static Ball Ball => GameSession.Player.ball;
    static GameManager Game => GameSession.GameManager;
    static Enemy Enemy => GameSession.Enemy;
    static object Field(object o, string name) => o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
    /// <summary>
    /// True while the game waits for the player's throw tap, or while the throw input is still
    /// charging.
    /// </summary>
    static bool WaitsForTap => (bool)Field(Game, "waitingForPlayerInputToThrow") || (bool)Field(GameSession.Find<ThrowInputController>(), "isCharging");

    // A session at a saved level; prepare saves more progress first.
    static GameSession At(int level, int seed, bool testMode = false, Action prepare = null) {
        // The environment variable names the temp file, the prefs are cleared and rewritten, and
        // the same file is then passed to the session, so nothing saved by an earlier fact carries
        // over.
        string prefs = System.IO.Path.GetTempFileName();
        Environment.SetEnvironmentVariable("PLAYERPREFS_FILE", prefs);
        PlayerPrefs.DeleteAll();
        TutorialController.SetHasCompletedTutorial(true);
        PlayerPrefs.SetInt("HIGHEST_LEVEL_REACHED_KEY", level);
        prepare?.Invoke();
        GameSession game = new GameSession(testMode, seed: seed, prefsFile: prefs);
        game.Run("wait 1");
        return game;
    }

    // Taps through waiting turns and serves, catches and counters at aim(), until done() or time is up.
    static bool Rally(GameSession game, Func<float> aim, Func<bool> done, float seconds = 60) {
        // Works in 0.25 s slices. If the enemy's ball is flying it catches and counters at aim();
        // otherwise it taps if a throw is awaited and waits up to 0.25 s for done. The budget
        // counts slices, not game time: 60 s allows at most 240 slices, however long each catch
        // takes.
        for (float t = 0; t < seconds && !done(); t += 0.25f) {
            if (GameSession.EnemyBallInFlight) game.CatchAndCounter(aim());
            else {
                if (WaitsForTap) game.Run("tap 540 1200");
                game.WaitUntil(done, 0.25f);
            }
        }
        return done();
    }

    // Drags the player so that the point `offset` from its centre meets the enemy's flying ball.
    static void Meet(GameSession game, float offset) {
        Assert.True(game.WaitUntil(() => GameSession.EnemyBallInFlight));
        Transform player = GameSession.Player.transform;
        // goal is where the ball will cross the player's height, shifted by offset. The drag
        // converts it to screen pixels from the centre 540.
        float goal = GameSession.CrossingX(player.position.y) - offset;
        game.Run("down 540 300", "wait 0.05", $"move {540 + (goal - player.position.x) * GameSession.PixelsPerUnit} 300");
    }

    [Fact]
    public void EnemyServesThenThinksAndMovesAHandIntoTheCounter() {
        using GameSession game = At(1, 3);
        // At level 1 the enemy has no trickiness.
        Assert.Equal(0, Enemy.trickiness);
        game.TapTable();
        Assert.True(game.WaitUntil(() => GameSession.EnemyBallInFlight));
        Assert.Equal(Enemy.currentPower, Ball.power);
        // Launch speed scales linearly with power, giving 30 units per second at MaxPower, so half
        // power gives 15. Compared to 2 decimals.
        Assert.Equal(30f * Ball.power / Ball.MaxPower, Ball.GetComponent<Rigidbody2D>().velocity.magnitude, 2);
        Assert.True(game.CatchAndCounter(1.5f));
        // After the counter the enemy goes to Thinking, then Dodging, and ends up holding the ball
        // away from x 0.
        Assert.True(game.WaitUntil(() => EnemyState.Thinking.Equals(Field(Enemy, "state"))));
        Assert.True(game.WaitUntil(() => EnemyState.Dodging.Equals(Field(Enemy, "state"))));
        Assert.True(game.WaitUntil(() => Ball.isHeld && Ball.ballOwner == ActorType.Enemy, 5));
        Assert.NotEqual(0, Enemy.transform.position.x, 1);
    }

    [Fact]
    public void FromLevelFourTheEnemyThrowsTricksAndStepsTowardsThePlayer() {
        using GameSession game = At(4, 1);
        // From level 4 on, trickiness comes from the enemy class.
        Assert.Equal(Enemy.enemyClass.trickiness, Enemy.trickiness);
        string tricks = "";
        bool steppedNearer = false;
        Assert.True(Rally(game, () => Enemy.transform.position.x, () => {
            if (GameSession.EnemyBallInFlight) {
                // Each flying ball is marked C for a curve shot, A for an accelerating shot, or R
                // for a target beyond |x| 3. Straight shots add nothing.
                tricks += (bool)Field(Ball, "isCurveShot") ? "C" : (bool)Field(Ball, "isAcceleratingShot") ? "A" : Mathf.Abs(Enemy.currentTargetPosition.x) > 3 ? "R" : "";
            }
            // a step forward (up its local y) brings the enemy nearer the player
            steppedNearer |= Enemy.transform.localPosition.y > 0.2f && Enemy.transform.position.y - GameSession.Player.transform.position.y < 5.6f;
            return tricks.Length > 0 && steppedNearer;
        }, 120));
    }

    [Fact]
    public void ACaughtBallGoesBackHarderAtTheCrosshairAndTheEnemyCatchesItToo() {
        using GameSession game = At(1, 3);
        game.TapTable();
        Assert.True(game.WaitUntil(() => GameSession.EnemyBallInFlight));
        int served = Ball.power;
        // Catching at -1.2 gives the ball to the player and slows time. Once it is thrown, the
        // crosshair and the ball's crossing at the enemy's height both sit at -1.2, to one
        // decimal.
        Assert.True(game.CatchAndCounter(-1.2f));
        Assert.Equal(ActorType.Player, Ball.ballOwner);
        Assert.True(Time.timeScale < 1);
        Assert.True(game.WaitUntil(() => !Ball.isHeld, 2));
        Assert.Equal(-1.2f, GameSession.Find<Crosshair>().transform.position.x, 1);
        Assert.Equal(-1.2f, GameSession.CrossingX(Enemy.transform.position.y), 1);
        // The player's counter is harder than the serve, and the enemy's return is harder again.
        Assert.True(Ball.power > served);
        int countered = Ball.power;
        Assert.True(game.WaitUntil(() => Ball.isHeld && Ball.ballOwner == ActorType.Enemy, 5));
        Assert.True(game.WaitUntil(() => GameSession.EnemyBallInFlight, 2));
        Assert.True(Ball.power > countered);
    }

    [Fact]
    public void TheFirstBodyHitIsDodgedWithADefenseUpgradeAndHardBallsMayBeSensed() {
        // With defense level 1 the first direct hit is marked as dodged. The player teleports 1.5
        // units sideways, prints the teleport message, counts one teleport and keeps the ball.
        using (GameSession game = At(1, 3, prepare: () => PlayerPrefs.SetInt("DEFENSE_LEVEL_KEY", 1))) {
            game.TapTable();
            Meet(game, 0);
            Assert.True(Ball.willBeDodged);
            Assert.True(game.WaitUntil(() => (bool)Field(GameSession.Player, "isDodging"), 5));
            float x = GameSession.Player.transform.position.x;
            Assert.True(game.WaitUntil(() => Game.achievementManager.hasUsedDodge, 1));
            Assert.Equal(1.5f, Mathf.Abs(GameSession.Player.transform.position.x - x), 1);
            game.Run("up", "wait 0.5");
            Assert.Contains("紧急传送!", game.Output);
            Assert.Equal(1, AchievementManager.TeleportCount);
            Assert.Equal(ActorType.Player, Ball.ballOwner);
            Assert.True(GameSession.Player.isAlive);
        }
        using (GameSession game = At(1, 3)) {
            // With a slow-time chance of 1 and a 110-power serve, the danger message appears and
            // time slows to 0.15 within 0.05 s.
            GameSession.Player.chanceToSlowTime = 1;
            Enemy.power = 110;
            game.TapTable();
            Assert.True(game.WaitUntil(() => GameSession.EnemyBallInFlight, 5));
            Assert.Contains("危险!", game.Output);
            game.Run("wait 0.05");
            Assert.Equal(0.15f, Time.timeScale, 2);
            Assert.Equal(1, AchievementManager.SlowTimeCount);
        }
    }

    [Fact]
    public void ABallOnTheEnemyWinsTheRoundAndOnThePlayerOffersARevive() {
        using GameSession game = At(1, 3);
        Transform camera = Camera.main.transform;
        Vector3 rest = camera.position;
        float shake = 0;
        Assert.True(Rally(game, () => Enemy.transform.position.x, () => !Enemy.isAlive));
        // The predicate records the largest camera offset seen, so it passes only once the camera
        // has shaken more than 0.01 and then returned exactly to rest.
        Assert.True(game.WaitUntil(() => (shake = Mathf.Max(shake, (camera.position - rest).magnitude)) > 0.01f && camera.position == rest, 1));
        // Any one of the listed hit messages satisfies the check.
        Assert.Contains(new[] { "压碎的!", "破坏的!", "破碎的!", "粉碎的!", "断裂的!", "折断的!", "撞坏的!" }, message => game.Output.Contains("messageText: " + message));
        Assert.Equal(2, Game.round);
        // The rally continues until the enemy serves in round 2. The player is then put in the
        // ball's path, dies, and the revive countdown starts.
        Assert.True(Rally(game, () => 2.5f, () => GameSession.EnemyBallInFlight));
        Meet(game, 0);
        Assert.True(game.WaitUntil(() => !GameSession.Player.isAlive, 5));
        Assert.True((bool)Field(GameSession.Find<ReviveUI>(), "isCountingDown"));
    }

    [Fact]
    public void ABossMayUseItsExtraLifeAndThePlayerMayCheatDeathOnce() {
        using (GameSession game = At(3, 1, testMode: true)) {
            TestManager test = TestManager.Instance;
            // Only bosses, with sure maximum serves. The reload below applies the flags.
            test.spawnOnlyBosses = test.alwaysServe = test.allServesAreMax = true;
            game.Run("click GameManager.ReloadGame", "wait 3");
            Assert.True(Enemy.IsBoss);
            Assert.True(Rally(game, () => 0, () => !Enemy.isAlive, 20));
            // The boss comes back once, keeping round 1, and its second defeat moves play to round
            // 2.
            Assert.True(game.WaitUntil(() => Enemy.isAlive, 3));
            Assert.Equal(1, Game.round);
            Assert.True(Rally(game, () => 0, () => !Enemy.isAlive, 20));
            Assert.Equal(2, Game.round);
        }
        // Defense level 2 with one earlier teleport makes the next fatal hit print the cheat-death
        // message. The player returns alive and the turn passes to the enemy. A second fatal hit
        // is an ordinary loss, and the count stays 1. from limits each search to output produced
        // after that hit.
        using (GameSession game = At(1, 3, prepare: () => {
            PlayerPrefs.SetInt("DEFENSE_LEVEL_KEY", 2);
            PersistenceHelper.SetInt(PersistenceKey.TeleportCount, 1);
        })) {
            game.TapTable();
            Meet(game, 0);
            int from = game.Output.Length;
            Assert.True(game.WaitUntil(() => !GameSession.Player.isAlive, 5));
            game.Run("up", "wait 1.5");
            Assert.Contains("逃脱死亡!", game.Output.Substring(from));
            Assert.True(game.WaitUntil(() => GameSession.Player.isAlive, 5));
            Assert.Equal(1, AchievementManager.CheatDeathCount);
            Assert.Equal(ActorType.Enemy, Game.turnOwner);
            Assert.True(Rally(game, () => 0, () => GameSession.EnemyBallInFlight, 5));
            Meet(game, 0);
            from = game.Output.Length;
            Assert.True(game.WaitUntil(() => !GameSession.Player.isAlive, 5));
            game.Run("up", "wait 1.5");
            Assert.Contains("游戏失败", game.Output.Substring(from));
            Assert.Equal(1, AchievementManager.CheatDeathCount);
        }
    }

    [Fact]
    public void ABallOnAGoalWallPowersUpTheOtherSideAndRestartsTheTurn() {
        using GameSession game = At(1, 3);
        CanvasGroup message = GameSession.Find<MainUI>().powerUpMessageTextCG;
        // The first wall hit sets the enemy's bonus to 6 and the second to 18. After each one the
        // tap-to-start prompt appears and the enemy holds the ball again.
        foreach (int bonus in new[] { 6, 18 }) {
            Assert.True(Rally(game, () => 0, () => GameSession.EnemyBallInFlight, 10));
            // Moves the player 1.6 units from the ball's crossing towards x 0, so the ball misses
            // the player and reaches the wall.
            Meet(game, Mathf.Sign(GameSession.CrossingX(-2.9f)) * 1.6f);
            int from = game.Output.Length;
            Assert.True(game.WaitUntil(() => Game.enemyRoundBonusPower == bonus && message.alpha > 0.5f, 5));
            game.Run("up", "wait 1");
            Assert.Contains("点击开始...", game.Output.Substring(from));
            Assert.True(Ball.isHeld && Ball.ballOwner == ActorType.Enemy);
        }
        // Aiming at 2.4 on the side away from the enemy lets a counter reach the enemy's wall.
        // This gives the player a bonus of 6 and the turn.
        Assert.True(Rally(game, () => Enemy.transform.position.x > 0 ? -2.4f : 2.4f, () => Game.playerRoundBonusPower > 0, 90));
        Assert.Equal(6, Game.playerRoundBonusPower);
        Assert.Equal(ActorType.Player, Game.turnOwner);
        Assert.True(game.WaitUntil(() => message.alpha > 0.5f, 1));
        Assert.True(game.WaitUntil(() => Ball.isHeld && Ball.ballOwner == ActorType.Player, 2));
    }
}
