using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Starts the game as the README's start command does, on a fresh saved-progress file, and plays
// it through the host's commands.
public sealed class GameSession : IDisposable
{
    public const float PixelsPerUnit = 180f; // 1080 pixels across 6 world units
    readonly StringWriter output = new StringWriter();
    readonly string prefsFile;

    public GameSession(bool testMode = false, bool tutorialDone = true, int seed = 1, string prefsFile = null) {
        Engine.Reset();
        this.prefsFile = prefsFile ?? Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid() + ".txt");
        Environment.SetEnvironmentVariable("PLAYERPREFS_FILE", this.prefsFile);
        if (prefsFile == null) {
            PlayerPrefs.DeleteAll();
            if (tutorialDone) {
                TutorialController.SetHasCompletedTutorial(true);
            }
        }
        UnityEngine.Random.InitState(seed);
        SceneBuilder.testMode = testMode;
        Engine.RegisterScene(0, SceneBuilder.Build);
        Engine.Output = output;
        SceneManager.LoadScene(0);
    }

    public string PrefsFile => prefsFile;

    // Runs host commands; returns what the game printed meanwhile.
    public string Run(params string[] commands) {
        int start = output.GetStringBuilder().Length;
        foreach (string command in commands) {
            Engine.Execute(command);
        }
        return output.ToString().Substring(start);
    }

    public string Output => output.ToString();

    public static T Find<T>(int index = 0) where T : Component => Engine.Active<T>()[index];

    public static Player Player => Find<Player>();
    public static Enemy Enemy => Find<Enemy>();
    public static GameManager GameManager => GameManager.Instance;

    // Waits up to `seconds` for a condition, a frame at a time.
    public bool WaitUntil(Func<bool> condition, float seconds = 20) {
        for (int frame = 0; frame < seconds * 60; frame++) {
            if (condition()) {
                return true;
            }
            Engine.Frames(1);
        }
        return condition();
    }

    // A tap on the table, away from the player, starting a waiting turn.
    public string TapTable() => Run("tap 540 1200", "wait 1");

    public static bool EnemyBallInFlight {
        get {
            Ball ball = Player.ball;
            return ball && ball.isAlive && !ball.isHeld && ball.ballOwner == ActorType.Enemy
                && ball.GetComponent<Rigidbody2D>().velocity.y < 0;
        }
    }

    // Where the flying ball crosses height y, folding its path at the side walls.
    public static float CrossingX(float y) {
        Ball ball = Player.ball;
        Vector2 velocity = ball.GetComponent<Rigidbody2D>().velocity;
        float x = ball.transform.position.x + velocity.x * (y - ball.transform.position.y) / velocity.y;
        const float edge = 2.75f;
        while (x > edge || x < -edge) {
            x = x > edge ? 2 * edge - x : -2 * edge - x;
        }
        return x;
    }

    // Drags the finger so that the player's hand meets the enemy's ball, then, once caught, aims
    // the counter at aimX. Returns whether the ball was caught.
    public bool CatchAndCounter(float aimX) {
        if (!WaitUntil(() => EnemyBallInFlight)) {
            return false;
        }
        Player player = Player;
        Hand hand = player.rightHandSize != HandSize.None ? player.rightHand : player.leftHand;
        float handOffset = hand.transform.position.x - player.transform.position.x;
        float goal = CrossingX(hand.transform.position.y) - handOffset;
        HDeltaInputController input = Find<HDeltaInputController>();
        float fingerX = 540;
        Run($"down {fingerX} 300", "wait 0.05");
        fingerX += (goal - player.transform.position.x) * PixelsPerUnit;
        Run($"move {fingerX} 300");
        bool caught = WaitUntil(() => player.ball && player.ball.isHeld && player.ball.ballOwner == ActorType.Player, 6);
        if (caught) {
            fingerX += (aimX - input.targetX) * PixelsPerUnit;
            Run($"move {fingerX} 300", "wait 0.1");
        }
        Run("up", "wait 0.05");
        return caught;
    }

    public void Dispose() {
        Engine.Reset();
        Engine.Output = null;
        File.Delete(prefsFile);
    }
}
