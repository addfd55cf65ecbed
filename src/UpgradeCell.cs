/*
 * Fills one row of the upgrades list for an UpgradeType. It asks UpgradeManager for the current
 * tier and that tier's Upgrade data, then colors the row with the enemy color for the type's
 * index. Row i requires level i + 1, and a lock message is shown while its tier is 0.
 */
using UnityEngine;
using UnityEngine.UI;

public class UpgradeCell : MonoBehaviour
{
    public Image upgradeIcon;
    public Text upgradeTitleText;
    public Text upgradeDescriptionText;

    public Image progressFillImage;
    public Text progressText;

    public GameObject levelRequirementView;
    public Image levelRequirementBG;
    public Text levelRequirementText;

    private void Start() {
        upgradeDescriptionText.color = ColorHelper.ForegroundColor;
    }

    public void SetUpgradeType(UpgradeType upgradeType, bool levelComplete = false)
    {
        GameManager gameManager = GameManager.Instance;
        UpgradeManager upgradeManager = gameManager.upgradeManager;

        // Level complete screen, we show the next upgrade upon level completion
        int i = (int) upgradeType;
        // The required level is the enum value plus one, so type 0 needs level 1.
        int levelRequirement = i + 1;

        int tier = upgradeManager.GetCurrentUpgradeTier(upgradeType);

        // On the level-complete screen, the row whose required level equals levelNo modulo the
        // level count shows one tier ahead. Example: with levelNo 3 and 20 levels, the type with
        // value 2 is bumped.
        if (levelRequirement == gameManager.levelManager.levelNo % gameManager.levelManager.levels.Length && levelComplete)
        {
            tier++;
        }

        Upgrade upgrade = upgradeManager.GetCurrentUpgrade(upgradeType, tier);

        upgradeTitleText.text = upgrade.title;
        upgradeDescriptionText.text = upgrade.description;
        upgradeIcon.sprite = upgrade.icon;

        progressText.text = tier + " of " + upgradeManager.MaxTier;
        // The tier is cast to float before dividing, so tier 2 of MaxTier 4 gives a fill of 0.5.
        progressFillImage.fillAmount = (float) tier / upgradeManager.MaxTier;

        // Set colors
        Color color = ColorManager.Instance.GetEnemyColorForIndex(i);
        upgradeTitleText.color = color;
        upgradeIcon.color = color;
        progressFillImage.color = color;

        Color bgColor = ColorManager.Instance.backgroundColor;
        // Keeps the lock background's own alpha and takes only the RGB from the color manager.
        bgColor.a = levelRequirementBG.color.a;
        levelRequirementBG.color = bgColor;

        // Level requirement
        if (tier == 0)
        {
            levelRequirementText.text = "通过关卡 " + levelRequirement + " 来解锁";
            levelRequirementText.color = color;
            levelRequirementView.SetActive(true);
        }
        else
        {
            levelRequirementView.SetActive(false);
        }
    }
}
