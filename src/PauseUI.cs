/*
 * Runs the pause menu. It shows and hides the menu, toggles sound and haptics, and opens the
 * skins, upgrades, admin and privacy screens. It also fills progress bars for owned skins and
 * finished levels. Start registers it with the skin manager, so UpdateSkin recolors its graphics
 * on every skin change. Each call to Show rebuilds the progress bars and toggle images from
 * current state and collapses the settings group, so settings always start hidden when the menu
 * opens. Show and Hide set the public isVisible flag for other code to read.
 */
using UnityEngine;
using UnityEngine.UI;

public class PauseUI : MonoBehaviour, ISkinChangeListener
{
    // PUBLIC VARIABLES - INSPECTOR
    
    [Header("Controllers")]
    public GameManager gameManager;
    public AudioManager audioManager;
    public SkinsUI skinsUI;
    public UpgradesUI upgradesUI;
    public MainUI mainUI;
    public AdminUI adminUI;

    [Header("UI Elements")]
    public CanvasGroup canvasGroup;
    public GameObject soundOnImage;
    public GameObject soundOffImage;
    public GameObject hapticOnImage;
    public GameObject hapticOffImage;
    public Text soundText;
    public GameObject adminMenuButton;
    public GameObject editPrivacyPolicyButton;

    [Space(10)]
    public Image upgradesProgressImage;
    public Text upgradesProgressText;
    public Image skinsProgressImage;
    public Text skinsProgressText;

    [Space(10)]
    public CanvasGroup[] elementCanvasGroups;
    public Graphic[] coloredGraphics;
    public Graphic[] enemyColoredGraphics;
    public Graphic[] alternateColoredGraphics;
    public CanvasGroup[] settingsCanvasGroups;

    // PRIVATE VARIABLES

    private bool isShowingSettings;
    /// <summary>
    /// Not serialized, so it starts false and is never stored with the scene.
    /// </summary>
    [System.NonSerialized] public bool isVisible;

    // UNITY FUNCTIONS

    void Start()
    {
        gameManager.skinManager.AddSkinChangeListener(this);

        CanvasHelper.Hide(canvasGroup);

        // The admin button appears only in test mode.
        adminMenuButton.SetActive(TestManager.Instance.isInTestMode);

        // GDPR
        editPrivacyPolicyButton.SetActive(false);
        // The privacy button is hidden first and stays hidden until this callback reports that the
        // rules apply, so it is never shown while the answer is pending.
        VoodooSauce.RequestGdprApplicability(isApplicable => {
            editPrivacyPolicyButton.SetActive(isApplicable);
        });
    }

    // PUBLIC FUNCTIONS

    public void Show()
    {
        UpdateButtonProgress();

        isShowingSettings = false;
        // Resets the toggle flag and collapses the settings groups together, so the next settings
        // press opens them.
        CanvasHelper.DoPop(settingsCanvasGroups, false);

        UpdateSoundButton(audioManager.soundOn);
        UpdateHapticButton(HapticFeedback.On);
        UpdateEnemyColoredGraphics();

        CanvasHelper.DoShow(canvasGroup, 0.5f);
        CanvasHelper.DoPop(elementCanvasGroups, true, 0.5f, 0.1f);

        isVisible = true;
    }

    public void Hide()
    {
        CanvasHelper.DoHide(canvasGroup, 0.25f);

        isVisible = false;
    }

    // CONTROLLER FUNCTIONS

    public void PressResumeButton()
    {
        Hide();
        gameManager.ResumeGame();

        audioManager.PlayButton(1);
    }

    public void PressSoundButton()
    {
        // The new state is the opposite of what the on image shows now, so the visible images
        // decide the toggle's current value.
        bool soundOn = !soundOnImage.activeSelf;
        audioManager.soundOn = soundOn;
        UpdateSoundButton(soundOn);

        // The click sound plays only when sound is being turned on.
        if (soundOn)
        {
            audioManager.PlayButton(1);
        }
    }

    public void PressHapticButton()
    {
        bool hapticOn = !hapticOnImage.activeSelf;
        HapticFeedback.On = hapticOn;
        UpdateHapticButton(hapticOn);

        // A success haptic plays only when haptics are being turned on, as confirmation.
        if (hapticOn)
        {
            HapticFeedback.Success();
        }
    }

    public void PressSkinsButton()
    {
        skinsUI.Show();
        audioManager.PlayButton(2);
    }

    public void PressUpgradesButton()
    {
        upgradesUI.Show();
        audioManager.PlayButton(2);
    }

    public void PressSettingsButton()
    {
        // Each press flips the flag, then pops the settings groups in or out to match it.
        isShowingSettings = !isShowingSettings;

        if (isShowingSettings)
        {
            CanvasHelper.DoPop(settingsCanvasGroups, true, 0.5f, 0.1f);
        }
        else
        {
            CanvasHelper.DoPop(settingsCanvasGroups, false, 0.5f, 0.1f);
        }
    }

    public void PressEditPrivacyPolicyButton()
    {
        VoodooSauce.ShowGDPRSettings(null);
    }

    public void PressAdminMenuButton()
    {
        adminUI.Show();
    }

    // PRIVATE FUNCTIONS

    private void UpdateButtonProgress()
    {
        // SKINS
        Skin[] skins = gameManager.skinManager.AllSkins;

        int ownedSkins = 0;
        int totalSkins = skins.Length;

        foreach (Skin skin in skins)
        {
            if (skin.IsOwned) ownedSkins++;
        }

        skinsProgressText.text = ownedSkins + " / " + totalSkins;

        // Example: 3 owned skins out of 12 give a fill of 0.25.
        float skinsProgress = (float) ownedSkins/totalSkins;

        skinsProgressImage.fillAmount = skinsProgress;

        // UPGRADES
        int maxUpgrades = 63;
        // Finished levels are LevelNo minus 1, capped at 63. At level 10 the text reads 9 / 63 and
        // the fill is about 0.14.
        int finishedLevels = Mathf.Min(gameManager.LevelNo - 1, maxUpgrades);

        upgradesProgressText.text = finishedLevels + " / " + maxUpgrades;

        float upgradesProgress = (float) finishedLevels/maxUpgrades;
        
        upgradesProgressImage.fillAmount = upgradesProgress;
    }

    /// <summary>
    /// Skin-change callback. Player-colored graphics take the skin color, and the enemy and
    /// alternate groups are recolored from ColorHelper in the same pass.
    /// </summary>
    public void UpdateSkin(Skin skin)
    {
        foreach (Graphic graphic in coloredGraphics)
        {
            graphic.color = skin.color;
        }

        UpdateEnemyColoredGraphics();
        UpdateAlternateColoredGraphics();
    }

    private void UpdateEnemyColoredGraphics()
    {
        Color c = ColorHelper.EnemyColor;

        foreach (Graphic graphic in enemyColoredGraphics)
        {
            graphic.color = c;
        }
    }

    private void UpdateAlternateColoredGraphics()
    {
        Color c = ColorHelper.AlternatePlayerColor;

        foreach (Graphic graphic in alternateColoredGraphics)
        {
            graphic.color = c;
        }
    }

    private void UpdateSoundButton(bool on)
    {
        if (on)
        {
            soundOnImage.SetActive(true);
            soundOffImage.SetActive(false);
        }
        else
        {
            soundOnImage.SetActive(false);
            soundOffImage.SetActive(true);
        }
    }

    private void UpdateHapticButton(bool on)
    {
        if (on)
        {
            hapticOnImage.SetActive(true);
            hapticOffImage.SetActive(false);
        }
        else
        {
            hapticOnImage.SetActive(false);
            hapticOffImage.SetActive(true);
        }
    }
}
