using UnityEngine;

public static class HighScoreController
{
    private static string HIGHSCORE_KEY = "HIGHSCORE_KEY";

    public static bool ProcessNewScore(int score)
    {
        int highScore = GetHighScore();

        if (score > highScore)
        {
            SetHighScore(score);
            
            return true;
        }

        return false;
    }

    public static int GetHighScore()
    {
        return PlayerPrefs.GetInt(HIGHSCORE_KEY);
    }

    public static void SetHighScore(int highScore)
    {
        PlayerPrefs.SetInt(HIGHSCORE_KEY, highScore);
        PlayerPrefs.Save();
    }
}
