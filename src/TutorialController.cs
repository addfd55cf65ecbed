/*
 * Starts the movement tutorial on first launch, or when testTutorial is set, by placing two
 * targets. Hitting both finishes the move step, and completion is stored in PlayerPrefs.
 */
using UnityEngine;

public class TutorialController : MonoBehaviour {
    public GameManager gameManager;
    public TutorialUI tutorialUI;
    public MainUI mainUI;
    private static string HAS_COMPLETED_TUTORIAL_KEY = "HAS_COMPLETED_TUTORIAL_KEY";
    public GameObject tutorialTargetPrefab;
    private int targetsHit;

    [Header("Testing")]
    public bool testTutorial;

    private void Awake() {
        if(!GetHasCompletedTutorial() || testTutorial) {
            gameManager.onTutorial = true;
            StartTutorial();
        } else {
            gameManager.onTutorial = false;
        }
    }

    public void TutorialTargetHit() {
        targetsHit += 1;
        // The first hit only plays a sound; the second calls CompleteMoveTutorial.
        if(targetsHit > 1) {
            gameManager.CompleteMoveTutorial();
        } else {
            AudioManager.Instance.PlayPositive(1);
        }
    }


    public void StartTutorial() {
        GameObject targetObject = Instantiate(tutorialTargetPrefab);
        // The two targets sit symmetrically at x = -2 and 2, and each gets a back-reference so it
        // can report hits here.
        targetObject.transform.position = new Vector3(-2, -3);
        targetObject.GetComponent<TutorialTarget>().tutorialController = this;


        targetObject = Instantiate(tutorialTargetPrefab);
        targetObject.transform.position = new Vector3(2, -3);
        targetObject.GetComponent<TutorialTarget>().tutorialController = this;
    }

    public void CompleteTutorial() {
        SetHasCompletedTutorial(true);
    }

    public static void SetHasCompletedTutorial(bool hasCompletedTutorial) {
        PlayerPrefs.SetInt(HAS_COMPLETED_TUTORIAL_KEY, hasCompletedTutorial ? 1 : 0);
        PlayerPrefs.Save();
    }

    public static bool GetHasCompletedTutorial() {
        // A missing key reads as 0, so a fresh install counts as not completed.
        return (PlayerPrefs.GetInt(HAS_COMPLETED_TUTORIAL_KEY) == 0) ? false : true;
    }
}
