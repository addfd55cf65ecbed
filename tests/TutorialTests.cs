using Xunit;

public class TutorialTests
{
    [Fact]
    public void FirstRunTutorialIsPlayedThroughAndSaved() {
        using GameSession game = new GameSession(tutorialDone: false);
        string shown = game.Run("wait 1", "down 540 960", "move 30 960", "wait 4", "move 1050 960", "wait 7", "up", "wait 4");
        Assert.Contains("不错!", shown);
        Assert.True(GameSession.GameManager.onTutorial);
        game.TapTable();
        Assert.True(game.CatchAndCounter(GameSession.Enemy.transform.position.x));
        shown = game.Run("wait 4");
        Assert.Contains("教学完成!", shown);
        Assert.True(TutorialController.GetHasCompletedTutorial());
        Assert.False(GameSession.GameManager.onTutorial);
    }
}
