/*
 * Drives the incremental-upgrade panel, which runs only when ABTestOptions.IncrementalUpgrades is
 * set; otherwise the object turns itself off in Awake. Each of the three tab handlers does the
 * same steps: recolor the shared graphics, set the title, hide the pressed tab's border, lower the
 * pressed tab by 10 units, then store the chosen IncUpgradeType and call UpdateTab. UpdateTab and
 * PressBuyUpgradeButton both read selectedUpgradeType, so a purchase applies to the tab pressed
 * last, or to the enum's default value if no tab has been pressed. A purchase checks coins, spends
 * them, has incUpgradeManager apply the upgrade, refreshes the panel and respawns the player.
 */
using UnityEngine;
using UnityEngine.UI;

public class IncUpgradeUI : MonoBehaviour
{
    // PUBLIC

    public IncUpgradeManager incUpgradeManager;
    public MainUI mainUI;
    public GameManager gameManager;
    
    [Space(10)]
    public GameObject[] conflictingGameObjects;

    public CanvasGroup incUpgradeCanvasGroup;
    public Color offenseTabColor;
    public Color defenseTabColor;
    public Color specialTabColor;

    public GameObject offenseTabBorder;
    public GameObject defenseTabBorder;
    public GameObject specialTabBorder;

    public RectTransform offenseTabButton;
    public RectTransform defenseTabButton;
    public RectTransform specialTabButton;

    public GameObject buyButton;
    public Graphic[] coloredGraphics;
    public Text titleText;
    public Text descriptionText;
    public Text costText;

    // PRIVATE VARIABLES

    private IncUpgradeType selectedUpgradeType;

    // UNITY FUNCTIONS

    void Awake()
    {
        // When the flag is on, the panel activates itself and deactivates every object in
        // conflictingGameObjects, so the two are never shown together.
        if (ABTestOptions.IncrementalUpgrades)
        {
            gameObject.SetActive(true);

            foreach (GameObject go in conflictingGameObjects)
            {
                go.SetActive(false);
            }

            // Fills the panel for the default selected type, so it has content before any tab is
            // pressed.
            UpdateTab();
        }
        else
        {
            gameObject.SetActive(false);
        }
    }

    // PUBLIC FUNCTIONS

    public void Show()
    {
        CanvasHelper.DoShow(incUpgradeCanvasGroup, 0.25f, 0);
    }

    public void Hide()
    {
        CanvasHelper.DoHide(incUpgradeCanvasGroup, 0.25f, 0);
    }

    // CONTROLLER FUNCTIONS

    public void PressOffenseTabButton()
    {
        AudioManager.Instance.PlayButton();

        UpdateGraphicsColor(offenseTabColor);

        titleText.text = "OFFENSE";

        offenseTabBorder.SetActive(false);
        defenseTabBorder.SetActive(true);
        specialTabBorder.SetActive(true);

        selectedUpgradeType = IncUpgradeType.Offense;
        UpdateTab();

        // The pressed tab moves to y -10 and the other two go back to 0, keeping their x
        // positions. The other two tab handlers follow the same pattern.
        offenseTabButton.anchoredPosition = new Vector2(offenseTabButton.anchoredPosition.x, -10);
        defenseTabButton.anchoredPosition = new Vector2(defenseTabButton.anchoredPosition.x, 0);
        specialTabButton.anchoredPosition = new Vector2(specialTabButton.anchoredPosition.x, 0);
    }

    public void PressDefenseTabButton()
    {
        AudioManager.Instance.PlayButton();

        UpdateGraphicsColor(defenseTabColor);

        titleText.text = "DEFENSE";

        offenseTabBorder.SetActive(true);
        defenseTabBorder.SetActive(false);
        specialTabBorder.SetActive(true);

        selectedUpgradeType = IncUpgradeType.Defense;
        UpdateTab();

        offenseTabButton.anchoredPosition = new Vector2(offenseTabButton.anchoredPosition.x, 0);
        defenseTabButton.anchoredPosition = new Vector2(defenseTabButton.anchoredPosition.x, -10);
        specialTabButton.anchoredPosition = new Vector2(specialTabButton.anchoredPosition.x, 0);
    }

    public void PressSpecialTabButton()
    {
        AudioManager.Instance.PlayButton();

        UpdateGraphicsColor(specialTabColor);

        titleText.text = "特殊的";

        offenseTabBorder.SetActive(true);
        defenseTabBorder.SetActive(true);
        specialTabBorder.SetActive(false);

        selectedUpgradeType = IncUpgradeType.Special;
        UpdateTab();

        offenseTabButton.anchoredPosition = new Vector2(offenseTabButton.anchoredPosition.x, 0);
        defenseTabButton.anchoredPosition = new Vector2(defenseTabButton.anchoredPosition.x, 0);
        specialTabButton.anchoredPosition = new Vector2(specialTabButton.anchoredPosition.x, -10);
    }

    private void UpdateTab()
    {
        // When no further upgrade exists for the type, the buy button is hidden and the
        // description is replaced by fixed text. costText keeps its last value.
        if (incUpgradeManager.CanUpgrade(selectedUpgradeType))
        {
            buyButton.SetActive(true);
            costText.text = incUpgradeManager.UpgradeCost(selectedUpgradeType).ToString();
            descriptionText.text = incUpgradeManager.UpgradeDescription(selectedUpgradeType);
        }
        else
        {
            buyButton.SetActive(false);
            descriptionText.text = "所有的升级已解锁";
        }
    }

    public void PressBuyUpgradeButton()
    {
        int cost = incUpgradeManager.UpgradeCost(selectedUpgradeType);

        // Without enough coins, the button sound plays with -4 instead of 4 and the method returns
        // before anything is spent or bought.
        if (CoinManager.GetCoins() < cost)
        {
            AudioManager.Instance.PlayButton(-4);
            return;
        }

        // Coins are spent before BuyUpgrade is called, and the main coin label is refreshed at
        // once.
        CoinManager.SpendCoins(cost);
        mainUI.UpdateCoinsText();

        incUpgradeManager.BuyUpgrade(selectedUpgradeType);
        // Runs after the purchase so the panel shows the next cost and description, or the
        // finished state.
        UpdateTab();

        // Show special shot charge bar as soon as special shot unlocked
        if (gameManager.upgradeManager.CanThrowSpecialShots)
        {
            mainUI.ShowSpecialShotChargeBar();
        }

        // The player is respawned after every successful purchase.
        gameManager.player.Respawn();

        AudioManager.Instance.PlayButton(4);
        AudioManager.Instance.PlayPositive(4);
    }

    private void UpdateGraphicsColor(Color color)
    {
        foreach (Graphic graphic in coloredGraphics)
        {
            graphic.color = color;
        }
    }
}
