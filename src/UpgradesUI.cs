/*
 * Runs the upgrades screen. Start builds nine UpgradeCell rows, one for each UpgradeType value
 * from 0 to 8, placed 650 units apart. Show refreshes every row with the level-complete flag
 * before fading the panel in. The screen also listens for skin changes to recolor its shared
 * graphics. Row index and UpgradeType value are the same number, so the list order follows the
 * enum.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UpgradesUI : MonoBehaviour, ISkinChangeListener
{
    // PUBLIC VARIABLES - INSPECTOR
    
    [Header("Controllers")]
    public GameManager gameManager;
    public AudioManager audioManager;
    public MainUI mainUI;
    public PauseUI pauseUI;

    [Header("UI Elements")]
    public CanvasGroup canvasGroup;

    [Space(10)]
    public RectTransform scrollViewContent;

    [Space(10)]
    public Graphic[] coloredGraphics;

    [Space(10)]
    public GameObject upgradeCellPrefab;

    // PRIVATE VARIABLES

    private List<UpgradeCell> upgradeCells;

    // UNITY FUNCTIONS

    void Start()
    {
        gameManager.skinManager.AddSkinChangeListener(this);

        CanvasHelper.Hide(canvasGroup);

        float cellHeight = 650;
        // Content height is 9 × 650 + 100 = 5950.
        scrollViewContent.sizeDelta = new Vector2(scrollViewContent.sizeDelta.x, cellHeight * 9 + 100);

        upgradeCells = new List<UpgradeCell>();

        for (int i = 0; i < 9; i++)
        {
            GameObject upgradeCellGO = Instantiate(upgradeCellPrefab, scrollViewContent);
            UpgradeCell upgradeCell = upgradeCellGO.GetComponent<UpgradeCell>();
            // Rows are set up here without the level-complete flag; Show applies that flag again
            // on each open.
            upgradeCell.SetUpgradeType((UpgradeType) i);

            RectTransform t = (RectTransform)upgradeCellGO.transform;
            t.anchoredPosition = new Vector2(0, i * -cellHeight);

            upgradeCells.Add(upgradeCell);
        }
    }

    // PUBLIC FUNCTIONS

    public void Show(bool levelComplete = false)
    {
        for (int i = 0; i < upgradeCells.Count; i++)
        {
            UpgradeCell upgradeCell = upgradeCells[i];
            upgradeCell.SetUpgradeType((UpgradeType) i, levelComplete);
        }

        CanvasHelper.DoShow(canvasGroup, 0.5f);
    }

    public void Hide()
    {
        CanvasHelper.DoHide(canvasGroup, 0.25f);
    }

    // CONTROLLER FUNCTIONS

    public void PressCloseButton()
    {
        Hide();

        audioManager.PlayButton(1);
    }

    public void UpdateSkin(Skin skin)
    {
        foreach (Graphic graphic in coloredGraphics)
        {
            graphic.color = skin.color;
        }
    }
}
