/*
 * Signs the local user in to the platform's social service on Start and posts level numbers to one
 * leaderboard, logging each outcome. A single instance is kept in Instance for callers.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms.GameCenter;

public class SocialController : MonoBehaviour
{
    public static SocialController Instance;

    const string highestLevelLeaderboardID = "HighestLevel";
    
    void Start()
    {
        Social.localUser.Authenticate((bool success) => {
            // handle success or failure
            if (success)
            {
                Debug.Log("Authentication successful");
                string userInfo = "Username: " + Social.localUser.userName +
                    "\nUser ID: " + Social.localUser.id +
                    "\nIsUnderage: " + Social.localUser.underage;
                Debug.Log(userInfo);
            }
            else
                Debug.Log("Authentication failed");
         });
    }

    bool UserHasLoggedIn() {
        return Social.localUser.authenticated;
    }

    public void ReportLevelCompletion(int level) {
        // The level number itself is sent as the score.
        ReportScore(level, highestLevelLeaderboardID);
    }

    void ReportScore(long score, string leaderboardID)
    {
        Debug.Log("Reporting score " + score + " on leaderboard " + leaderboardID);
	    // Runs asynchronously; only the log learns whether the report succeeded.
	    Social.ReportScore(score, leaderboardID, success => {
    	    Debug.Log(success ? "Reported score successfully" : "Failed to report score");
        });
    }

    public static void ShowLeaderboardUI() {
        Social.ShowLeaderboardUI();
    }
    
    private void Awake()
    {
        // The first instance wins; a later one destroys its whole GameObject, not just this
        // component.
        if(Instance == null)
        {
            Instance = this;
        }
        else if (Instance != this)
        {
            Destroy(this.gameObject);
        }
    }
}
