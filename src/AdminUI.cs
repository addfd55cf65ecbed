/*
 * Drives an in-game admin panel that reads test and debug settings from PersistenceHelper into its
 * widgets and writes later changes back to storage and to the live objects that use them. Start
 * fills the widgets only when TestManager reports test mode. After that, the handlers store each
 * new value and push it to TestManager, GameManager or their sub-objects, and some also refresh
 * the display at once. Show and Hide fade the panel through the CanvasGroup extensions. The close
 * button reloads the game when a specific level is chosen, and the reset button clears progress
 * and reloads the first scene.
 */
using UnityEngine;

using UnityEngine.UI;
using UnityEngine.SceneManagement;
using DG.Tweening;

public class AdminUI : MonoBehaviour
{
    [Header("Controllers")]
    public GameManager gameManager;
    /// <summary>
    /// Holds the flags most handlers write, such as godMode, specificLevel and ballSpeedMultiplier.
    /// </summary>
    public TestManager testManager;

    [Header("UI Elements")]
    public CanvasGroup canvasGroup;

    [Space(10)]
    public Toggle levelToggle;
    public InputField levelInputText;

    [Space(10)]
    public Toggle accessToAllSkinsToggle;

    [Space(10)]
    public Toggle disableBGParticlesToggle;

    [Space(10)]
    public Toggle overrideBGColorToggle;
    public InputField bgColorInputField;
    public Image bgColorImage;

    [Space(10)]
    public Toggle hideUIMessagesToggle;
    public Toggle hideMaxMessageToggle;

    [Space(10)]
    public Toggle enableThumbTrackingToggle;
    public Toggle replacePlayerToggle;
    public Toggle replaceEnemyToggle;
    public Toggle replaceBallToggle;

    public Toggle disableBallTrailParticlesToggle;
    public Toggle disableBallDeathParticlesToggle;

    [Space(10)]
    public Toggle godModeToggle;
    public Toggle disableSlowMotionToggle;

    [Space(10)]
    public Toggle ballSpeedToggle;
    public Text ballSpeedText;
    public Slider ballSpeedSlider;

    [Header("Misc")]
    public Camera camera;

    // Start is called before the first frame update
    void Start()
    {
        // Starts hidden at once, without a fade: the object is deactivated, alpha set to 0 and
        // input blocked until Show is called.
        this.canvasGroup.Hide();

        // Outside test mode the widgets keep their scene values and stored settings are not read
        // back into them.
        if (this.testManager.isInTestMode == true)
        {
            this.levelToggle.isOn = PersistenceHelper.GetBool(PersistenceKey.LoadSpecificLevel);
            this.levelInputText.text = PersistenceHelper.GetInt(PersistenceKey.SpecificLevel).ToString();

            this.disableBGParticlesToggle.isOn = PersistenceHelper.GetBool(PersistenceKey.DisableBGParticles);

            this.overrideBGColorToggle.isOn = PersistenceHelper.GetBool(PersistenceKey.OverrideBGColor);
            var bgColor = PersistenceHelper.GetString(PersistenceKey.BackgroundColor);
            // Stored text that is not a valid HTML color falls back to green in both preview and
            // field, and the fallback is not saved.
            if (ColorUtility.TryParseHtmlString(bgColor, out Color result))
            {
                bgColorImage.color = result;
                bgColorInputField.text = bgColor;
            }
            else
            {
                bgColorImage.color = Color.green;
                bgColorInputField.text = "#00FF00";
            }

            this.accessToAllSkinsToggle.isOn = PersistenceHelper.GetBool(PersistenceKey.AccessToAllSkins);

            this.hideUIMessagesToggle.isOn = PersistenceHelper.GetBool(PersistenceKey.HideUIMessages);
            this.hideMaxMessageToggle.isOn = PersistenceHelper.GetBool(PersistenceKey.HideMaxMessage);

            this.enableThumbTrackingToggle.isOn = PersistenceHelper.GetBool(PersistenceKey.EnableThumbTracking);
            this.replacePlayerToggle.isOn = PersistenceHelper.GetBool(PersistenceKey.ReplacePlayer);
            this.replaceEnemyToggle.isOn = PersistenceHelper.GetBool(PersistenceKey.ReplaceEnemy);
            this.replaceBallToggle.isOn = PersistenceHelper.GetBool(PersistenceKey.ReplaceBall);

            this.disableBallTrailParticlesToggle.isOn = PersistenceHelper.GetBool(PersistenceKey.DisableBallTrailParticles);
            this.disableBallDeathParticlesToggle.isOn = PersistenceHelper.GetBool(PersistenceKey.DisableBallDeathParticles);

            this.godModeToggle.isOn = PersistenceHelper.GetBool(PersistenceKey.GodMode);
            this.disableSlowMotionToggle.isOn = PersistenceHelper.GetBool(PersistenceKey.DisableSlowMotion);

            this.ballSpeedToggle.isOn = PersistenceHelper.GetBool(PersistenceKey.OverrideBallSpeed);
            float speedMultiplier = PersistenceHelper.GetFloat(PersistenceKey.BallSpeedMultiplier);
            // Stored multipliers below 0.099 are shown as 1, e.g. 0.05 becomes 1 while 0.1 stays
            // 0.1.
            if (speedMultiplier < .099f)
                speedMultiplier = 1;
            this.ballSpeedSlider.value = speedMultiplier;
            UpdateBallSpeedText(speedMultiplier);
        }
    }

    public void Show()
    {
        // Fades in over 0.5 s on unscaled time; buttons become usable only when the fade ends.
        this.canvasGroup.DoShow(0.5f);
    }

    public void Hide()
    {
        // Input is cut off at once, then the panel fades over 0.25 s and is deactivated.
        this.canvasGroup.DoHide(0.25f);
    }

    public void PressCloseButton()
    {
        // With a specific level chosen, the time animation is stopped and the time scale restored
        // before the game reloads; the panel hides either way.
        if (testManager.loadSpecificLevel == true)
        {
            TimeScaleManager.Instance.StopTimeAnimation();
            TimeScaleManager.Instance.RestoreTimeScale();
            this.gameManager.ReloadGame();
        }
        Hide();
    }

    public void PressCohortButton()
    {
        VoodooSauce.ShowCohortDebugMenu();
    }

    /// <summary>
    /// Clears tutorial, difficulty, level, achievement and incremental upgrade progress; coins and
    /// skins are cleared only when TestManager.Instance enables them. Stored settings are then
    /// reset, the game resumed with normal time, and the scene at build index 0 loaded.
    /// </summary>
    public void PressResetProgressButton()
    {
        TutorialController.SetHasCompletedTutorial(false);
        this.gameManager.ResetDynamicDifficulty();
        this.gameManager.levelManager.Reset();
        this.gameManager.achievementManager.ResetProgress();
        this.gameManager.upgradeManager.incUpgradeManager.Reset();
        if (TestManager.Instance.resetAffectCoins)
        {
            CoinManager.SetCoins(0);
        }
        if (TestManager.Instance.resetAffectSkins)
        {
            this.gameManager.skinManager.ResetProgress();
        }
        PersistenceHelper.Reset();
        this.gameManager.ResumeGame();
        TimeScaleManager.Instance.StopTimeAnimation();
        TimeScaleManager.Instance.RestoreTimeScale();
        SceneManager.LoadScene(0);
    }

    /// <summary>
    /// Runs while typing: parses the text, raises values below 1 to 1 and stores the result, e.g.
    /// "12" stores 12 and "0" or "-4" store 1. Non-numeric or out-of-range text makes
    /// Convert.ToInt32 throw, so only a log line is printed and the previous level stays. The field
    /// text is not rewritten here.
    /// </summary>
    public void EditedLevelInputText()
    {
        try
        {
            string levelText = this.levelInputText.text;
            int level = System.Convert.ToInt32(levelText);
            if (level < 1)
                level = 1;
            this.testManager.specificLevel = level;
            PersistenceHelper.SetInt(PersistenceKey.SpecificLevel, level);
        }
        catch
        {
            print("Invalid level");
        }
    }

    /// <summary>
    /// On finishing an edit only bad input is corrected: values below 1 or unparseable text store
    /// level 1, while a valid level is left as the typing handler already saved it.
    /// </summary>
    public void EndedEditingLevelInputText()
    {
        try
        {
            string levelText = this.levelInputText.text;
            int level = System.Convert.ToInt32(levelText);
            if (level < 1)
            {
                level = 1;
                PersistenceHelper.SetInt(PersistenceKey.SpecificLevel, level);
                this.testManager.specificLevel = level;
            }
        }
        catch
        {
            int level = 1;
            PersistenceHelper.SetInt(PersistenceKey.SpecificLevel, level);
            this.testManager.specificLevel = level;
        }
    }

    public void ChangedLevelToggle()
    {
        // Both loadSpecificLevel and keepLoadingSpecificLevel follow the toggle.
        this.testManager.loadSpecificLevel = this.levelToggle.isOn;
        this.testManager.keepLoadingSpecificLevel = this.levelToggle.isOn;
        PersistenceHelper.SetBool(PersistenceKey.LoadSpecificLevel, this.levelToggle.isOn);

        // Turning it on normalises the field: empty, non-numeric or below-1 text becomes "1" in
        // the field and in storage.
        if (this.levelToggle.isOn == true)
        {
            try
            {
                string levelText = this.levelInputText.text;
                int level = System.Convert.ToInt32(levelText);
                if (level < 1)
                {
                    this.levelInputText.text = "1";
                    PersistenceHelper.SetInt(PersistenceKey.SpecificLevel, 1);
                }
            }
            catch
            {
                this.levelInputText.text = "1";
                PersistenceHelper.SetInt(PersistenceKey.SpecificLevel, 1);
            }
        }
    }

    public void ChangedDisableBGParticlesToggle()
    {
        bool isActive = this.disableBGParticlesToggle.isOn;
        PersistenceHelper.SetBool(PersistenceKey.DisableBGParticles, isActive);
        
        // The toggle means disable, so the particle manager gets the inverse: checked turns
        // particles off.
        this.gameManager.bgParticleManager.UpdateBGParticlesOn(!isActive);
    }

    public void ChangedOverrideBGColorToggle()
    {
        bool isActive = this.overrideBGColorToggle.isOn;
        PersistenceHelper.SetBool(PersistenceKey.OverrideBGColor, isActive);

        // Turning the override on reapplies the color currently in the field; turning it off
        // restores the default background color.
        if (isActive == true)
            EditedColorBGInputText();
        else
            this.camera.backgroundColor = ColorHelper.BackgroundColor;
    }

    /// <summary>
    /// Accepts any string ColorUtility.TryParseHtmlString understands, e.g. "#FF0000" or "red". A
    /// valid color updates the preview, is stored as typed and reaches the camera only while the
    /// override is on; invalid text clears the preview to transparent and leaves storage and camera
    /// unchanged.
    /// </summary>
    public void EditedColorBGInputText()
    {
        if (ColorUtility.TryParseHtmlString(this.bgColorInputField.text, out Color result))
        {
            this.bgColorImage.color = result;
            PersistenceHelper.SetString(PersistenceKey.BackgroundColor, this.bgColorInputField.text);
            
            if (this.overrideBGColorToggle.isOn == true)
               this.camera.backgroundColor = result;
        }
        else
        {
            this.bgColorImage.color = Color.clear;
        }
    }

    public void ChangedAccessToAllSkinsToggle()
    {
        bool allowAccess = this.accessToAllSkinsToggle.isOn;
        PersistenceHelper.SetBool(PersistenceKey.AccessToAllSkins, allowAccess);

        this.testManager.accessToAllSkins = allowAccess;
    }

    public void ChangedHideUIMessagesToggle()
    {
        bool hideMessages = this.hideUIMessagesToggle.isOn;
        PersistenceHelper.SetBool(PersistenceKey.HideUIMessages, hideMessages);
        // As with the particle toggle, hide is inverted into show for the main UI.
        this.gameManager.mainUI.UpdateMessageObjects(!hideMessages);
    }

    public void ChangedHideMaxMessageToggle()
    {
        bool hideMessage = this.hideMaxMessageToggle.isOn;
        PersistenceHelper.SetBool(PersistenceKey.HideMaxMessage, hideMessage);
        this.gameManager.mainUI.UpdateMaxMessageObject(!hideMessage);
    }

    public void ChangedEnableThumbTrackingToggle()
    {
        bool isEnabled = this.enableThumbTrackingToggle.isOn;
        PersistenceHelper.SetBool(PersistenceKey.EnableThumbTracking, isEnabled);

        this.testManager.enableThumbTracking = isEnabled;
    }

    public void ChangedReplacePlayerToggle()
    {
        bool replace = this.replacePlayerToggle.isOn;
        PersistenceHelper.SetBool(PersistenceKey.ReplacePlayer, replace);
        // Player and enemy take the flag directly, while the ball flag goes through TestManager
        // and then UpdateBallTracker.
        this.gameManager.player.UpdateTrackerStatus(replace);
    }

    public void ChangedReplaceEnemyToggle()
    {
        bool replace = this.replaceEnemyToggle.isOn;
        PersistenceHelper.SetBool(PersistenceKey.ReplaceEnemy, replace);
        this.gameManager.enemy.UpdateTrackerStatus(replace);
    }

    public void ChangedReplaceBallToggle()
    {
        bool replace = this.replaceBallToggle.isOn;
        PersistenceHelper.SetBool(PersistenceKey.ReplaceBall, replace);

        this.testManager.replaceBall = replace;

        this.testManager.UpdateBallTracker();
    }

    public void ChangedBallTrailParticlesToggle()
    {
        bool disable = this.disableBallTrailParticlesToggle.isOn;
        PersistenceHelper.SetBool(PersistenceKey.DisableBallTrailParticles, disable);
        this.testManager.disableBallTrailParticles = disable;
    }

	public void ChangedBallDeathParticlesToggle()
    {
        bool disable = this.disableBallDeathParticlesToggle.isOn;
        PersistenceHelper.SetBool(PersistenceKey.DisableBallDeathParticles, disable);
        this.testManager.disableBallDeathParticles = disable;
    }

    public void ChangedGodModeToggle()
    {
        bool isOn = this.godModeToggle.isOn;
        PersistenceHelper.SetBool(PersistenceKey.GodMode, isOn);
        this.testManager.godMode = isOn;
    }

    public void ChangedDisableSlowMotionToggle()
    {
        bool isOn = this.disableSlowMotionToggle.isOn;
        PersistenceHelper.SetBool(PersistenceKey.DisableSlowMotion, isOn);
        this.testManager.disableSlowMotion = isOn;
    }

    public void ChangedBallSpeedToggle()
    {
        bool isOn = this.ballSpeedToggle.isOn;
        PersistenceHelper.SetBool(PersistenceKey.OverrideBallSpeed, isOn);

        this.testManager.overrideBallSpeed = isOn;

        // GameManager recomputes the velocity multiplier after the flag change; the slider handler
        // does the same after a value change.
        this.gameManager.UpdateVelocityMultiplier();
    }

    /// <summary>
    /// Stores and applies the slider value even while the override toggle is off, and the label
    /// follows it.
    /// </summary>
    public void ChangedBallSpeedSliderValue()
    {
        float speed = this.ballSpeedSlider.value;
        PersistenceHelper.SetFloat(PersistenceKey.BallSpeedMultiplier, speed);

        this.testManager.ballSpeedMultiplier = speed;

        UpdateBallSpeedText(speed);
        this.gameManager.UpdateVelocityMultiplier();
    }

    /// <summary>
    /// Builds the label from the float's default string form, e.g. 1.5 gives "OVERRIDE BALL SPEED
    /// (1.5)"; the decimal separator follows the current culture.
    /// </summary>
    public void UpdateBallSpeedText(float speedMultiplier)
    {
        this.ballSpeedText.text = "OVERRIDE BALL SPEED (" + speedMultiplier + ")";
    }
}
