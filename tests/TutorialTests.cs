/*
 * Plays scripted touch input through a GameSession to check the first-run tutorial. A finished
 * catch-and-counter lesson is saved and ends tutorial mode, while a missed catch leaves the lesson
 * running and unsaved. A separate test checks that MagicBag never picks the same item twice in a
 * row.
 */
using System.Linq;
using Xunit;

public class TutorialTests
{
    // Ends back in the middle, where the catch lesson's ball, thrown at the body, is in the hand's reach.
    static string LearnToMove(GameSession game) =>
        game.Run("wait 1", "down 540 960", "move 30 960", "wait 4", "move 1050 960", "wait 7", "move 540 960", "wait 4", "up", "wait 1");

    [Fact]
    public void FirstRunTutorialIsPlayedThroughAndSaved() {
        using GameSession game = new GameSession(tutorialDone: false);
        Assert.Contains("不错!", LearnToMove(game));
        Assert.True(GameSession.GameManager.onTutorial);
        game.TapTable();
        Assert.True(game.WaitUntil(() => GameSession.EnemyBallInFlight));
        Assert.Equal(GameSession.Player.transform.position.x, GameSession.CrossingX(-2.9f), 1); // the tutorial enemy throws at the body
        Assert.True(game.CatchAndCounter(GameSession.Enemy.transform.position.x));
        Assert.Contains("教学完成!", game.Run("wait 4"));
        Assert.True(TutorialController.GetHasCompletedTutorial());
        Assert.False(GameSession.GameManager.onTutorial);
    }

    [Fact]
    public void MissedCatchRepeatsTheLesson() {
        using GameSession game = new GameSession(tutorialDone: false);
        LearnToMove(game);
        game.TapTable();
        Assert.True(game.WaitUntil(() => GameSession.EnemyBallInFlight));
        // Picks a spot 2.5 units to the side opposite the ball's crossing point, so the player
        // stands clear of the throw.
        float away = GameSession.CrossingX(-2.9f) > 0 ? -2.5f : 2.5f;
        // Turns that world offset from the player into a finger x around the screen center 540.
        // For a player at 0 and a target of -2.5, the finger lands 2.5 units' worth of pixels left
        // of center.
        float fingerX = 540 + (away - GameSession.Player.transform.position.x) * GameSession.PixelsPerUnit;
        string shown = game.Run("down 540 300", $"move {fingerX} 300", "wait 4", "up", "wait 3");
        Assert.DoesNotContain("ImpactLight", shown);
        Assert.True(GameSession.Player.ball.isHeld && GameSession.Player.ball.ballOwner == ActorType.Enemy);
        // Tapping again must restart the same lesson: a new enemy throw, tutorial mode still on
        // and nothing saved.
        game.TapTable();
        Assert.True(game.WaitUntil(() => GameSession.EnemyBallInFlight));
        Assert.True(GameSession.GameManager.onTutorial);
        Assert.False(TutorialController.GetHasCompletedTutorial());
    }

    [Fact]
    public void MagicBagNeverRepeatsThePreviousPickAcrossRefills() {
        UnityEngine.Random.InitState(3);
        MagicBag<int> bag = new MagicBag<int>(1, 2, 3);
        // Sixty picks from a three-item bag span many refills, so the loop below also checks the
        // step from one refill to the next.
        int[] picks = Enumerable.Range(0, 60).Select(i => bag.Pick()).ToArray();
        for (int i = 1; i < picks.Length; i++) {
            Assert.NotEqual(picks[i - 1], picks[i]);
        }
        Assert.Equal(new[] { 1, 2, 3 }, picks.Distinct().OrderBy(p => p));
        Assert.Equal(7, new MagicBag<int>(7).Pick());
    }
}
