/*
 * Runs a timed swipe prompt that turns a left or right horizontal swipe into a special shot.
 * StartSwipeDetection shows the prompt, activates this object so Update polls the mouse, and
 * schedules EndDetection as a timeout. Update records where the press began and compares the
 * horizontal drag with a threshold. The result is success, a wrong-direction failure or, if the
 * timer fires first, a "Too Late" message. Each outcome clears the shared isDetecting flag, so
 * only the first outcome acts. CurrentSpecialShotType picks which shot is offered from the
 * unlocked shots.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class SpecialShotController : MonoBehaviour {
    public GameManager gameManager;

    private bool isDetecting;
    private bool mouseDown;
    private Vector3 initialPosition;
    private SwipeDirection desiredSwipeDirection;
    private SpecialShotType specialShotType;
    private float swipeThreshold;
    public MagicStack<SpecialShotType> specialShots;

    public void StartSwipeDetection(
        SwipeDirection swipeDirection, float duration, SpecialShotType shotType) {
        desiredSwipeDirection = swipeDirection;
        specialShotType = shotType;
        gameManager.mainUI.ShowSwipeMessage(swipeDirection, 1f);
        gameObject.SetActive(true);
        isDetecting = true;
        // If the button went down this very frame, the start point is taken now; otherwise Update
        // waits for a press.
        mouseDown = Input.GetMouseButtonDown(0);
        if (mouseDown) {
            initialPosition = Input.mousePosition;
        }
        // Cancels any earlier timeout so a new prompt gets its full duration.
        CancelInvoke("EndDetection");
        Invoke("EndDetection", duration);
    }

    private void Start() {
        // The threshold is a twentieth of screen width, for example 54 pixels on a 1080-wide
        // screen. The object starts inactive until a prompt begins.
        swipeThreshold = Screen.width / 20.0f;
        gameObject.SetActive(false);
        specialShots = new MagicStack<SpecialShotType>(new SpecialShotType[] {
            SpecialShotType.PowerShot,
        });
    }

    private void Update() {
        if (!isDetecting) {
            return;
        }
        if (!mouseDown) {
            if (Input.GetMouseButtonDown(0)) {
                mouseDown = true;
                initialPosition = Input.mousePosition;
            }
        }
        else {
            // Measures the distance from the press point to the current pointer every frame,
            // whether or not the button is still held.
            Vector3 swipeVector = Input.mousePosition - initialPosition;
            SwipeResult swipeResult = CheckSwipeResult(swipeVector, desiredSwipeDirection);
            switch(swipeResult) {
                case SwipeResult.Right:
                    SwipeSuccessful();
                    break;
                case SwipeResult.Wrong:
                    WrongSwipe();
                    break;
                default:
                    break;
            }
        }
    }

    /// <summary>
    /// Only x matters, and the Vector3 drops z when converted. A drag of +60 against a 54 threshold
    /// gives Right when Right was asked and Wrong otherwise. A drag within the threshold stays
    /// Neutral, and detection goes on.
    /// </summary>
    private SwipeResult CheckSwipeResult(Vector2 swipeVector, SwipeDirection swipeDirection) {
        if(swipeVector.x > swipeThreshold) {
            return swipeDirection == SwipeDirection.Right ? SwipeResult.Right : SwipeResult.Wrong;
        }
        if(swipeVector.x < -swipeThreshold) {
            return swipeDirection == SwipeDirection.Left ? SwipeResult.Right : SwipeResult.Wrong;
        }
        return SwipeResult.Neutral;
    }

    private void SwipeSuccessful() {
        isDetecting = false;
        gameManager.player.UpdateSpecialShotState(specialShotType);
        gameManager.mainUI.ShowSwipeResult(true, NameForSpecialShot(specialShotType) + "!");
        gameObject.SetActive(false);
        AudioManager.Instance.PlayPositive(3);
        AudioManager.Instance.PlayButton(3);
        // A second sound follows after 0.015 seconds through PlaySuccess2.
        Invoke("PlaySuccess2", 0.015f);
        HapticFeedback.ImpactMedium();
        gameManager.ResetSpecialShotCharge();
    }

    public string NameForSpecialShot(SpecialShotType specialShotType) {
        // Returns the display name for each shot type, with one shared fallback name for any other
        // type, such as EnergyShot.
        switch(specialShotType) {
            case SpecialShotType.EagleShot:
                return "鹰射";
            case SpecialShotType.DrillShot:
                return "螺旋攻击";
            case SpecialShotType.PerfectRicochetShot:
                return "跳弹攻击";
            case SpecialShotType.PowerShot:
                return "强力攻击";
            case SpecialShotType.DragonShot:
                return "龙射";
            case SpecialShotType.DancingDragonShot:
                return "飞龙一击";
            default:
                return "蓄力一击";
        }
    }

    private void PlaySuccess2() {
        AudioManager.Instance.PlayPositive(5);
        AudioManager.Instance.PlayButton(5);
    }

    private void WrongSwipe() {
        isDetecting = false;
        // A wrong swipe also clears the player's eagle-shot flag and spends the charge.
        gameManager.player.isThrowingEagleShot = false;
        gameObject.SetActive(false);
        gameManager.mainUI.ShowSwipeResult(false, "Wrong Direction");
        AudioManager.Instance.PlayButton(-4);
        gameManager.ResetSpecialShotCharge();
    }

    private void EndDetection() {
        if (isDetecting) {
            gameManager.mainUI.ShowSwipeResult(false, "Too Late");
            AudioManager.Instance.PlayButton(-4);
            isDetecting = false;
            gameObject.SetActive(false);
        }
    }

    public SpecialShotType CurrentSpecialShotType { get {
            // Builds the unlocked list from the highest tier down, with PowerShot always last. For
            // example, upgrade level 7 gives DrillShot, PerfectRicochetShot, EnergyShot and
            // PowerShot.
            List<SpecialShotType> specialShotList = new List<SpecialShotType>();
            if(ABTestOptions.IncrementalUpgrades) {
                int upgradeLevel = gameManager.upgradeManager.incUpgradeManager.UpgradeLevel(IncUpgradeType.Special);
                if (upgradeLevel >= 13) { specialShotList.Add(SpecialShotType.DancingDragonShot); }
                if (upgradeLevel >= 11) { specialShotList.Add(SpecialShotType.EagleShot); }
                if (upgradeLevel >= 9) { specialShotList.Add(SpecialShotType.DragonShot); }
                if (upgradeLevel >= 7) { specialShotList.Add(SpecialShotType.DrillShot); }
                if (upgradeLevel >= 5) { specialShotList.Add(SpecialShotType.PerfectRicochetShot); }
                if (upgradeLevel >= 3) { specialShotList.Add(SpecialShotType.EnergyShot); }
                specialShotList.Add(SpecialShotType.PowerShot);
            } else {
                // Without incremental upgrades, unlocks follow the level number, so level 13
                // unlocks DrillShot, DragonShot, PerfectRicochetShot, EnergyShot and PowerShot.
                int levelNo = gameManager.LevelNo;
                if(levelNo > 21) { specialShotList.Add(SpecialShotType.EagleShot); }
                if(levelNo > 20) { specialShotList.Add(SpecialShotType.DancingDragonShot); }
                if(levelNo > 12) { specialShotList.Add(SpecialShotType.DrillShot); }
                if(levelNo > 11) { specialShotList.Add(SpecialShotType.DragonShot); }
                if(levelNo > 3) { specialShotList.Add(SpecialShotType.PerfectRicochetShot); }
                if(levelNo > 2) { specialShotList.Add(SpecialShotType.EnergyShot); }
                specialShotList.Add(SpecialShotType.PowerShot);
            }
            // The stack is replaced only when the number of unlocked shots differs from its size,
            // so its state is kept while that number stays the same.
            if(specialShotList.Count != specialShots.Count) {
                specialShots.SetNewElements(specialShotList.ToArray());
            }
            return specialShots.Take();
        }
    }
}
