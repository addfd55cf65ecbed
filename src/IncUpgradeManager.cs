using UnityEngine;

[System.Serializable]
public class IncUpgrade : ScriptableObject
{
    public string description;
}

public class IncUpgradeManager : MonoBehaviour
{
    public IncUpgrade[] offenseUpgrades;
    public IncUpgrade[] defenseUpgrades;
    public IncUpgrade[] specialUpgrades;

    public IncUpgrade[] offenseAlternateUpgrades;

    private int offenseUpgradeLevel;
    private int defenseUpgradeLevel;
    private int specialUpgradeLevel;

    private readonly string offenseLevelKey = "OFFENSE_LEVEL_KEY";
    private readonly string defenseLevelKey = "DEFENSE_LEVEL_KEY";
    private readonly string specialLevelKey = "SPECIAL_LEVEL_KEY";

    void Awake()
    {
        offenseUpgradeLevel = LoadUpgradeLevel(IncUpgradeType.Offense);
        defenseUpgradeLevel = LoadUpgradeLevel(IncUpgradeType.Defense);
        specialUpgradeLevel = LoadUpgradeLevel(IncUpgradeType.Special);
    }

    public int UpgradeCost(IncUpgradeType type)
    {
        int level = UpgradeLevel(type);
        return level * level + 5;
    }

    public string UpgradeDescription(IncUpgradeType type)
    {
        IncUpgrade nextUpgrade = Upgrades(type)[UpgradeLevel(type)];

        return nextUpgrade.description;
    }

    public int UpgradeLevel(IncUpgradeType type)
    {
        switch (type)
        {
            case IncUpgradeType.Offense:
            default:
                return offenseUpgradeLevel;

            case IncUpgradeType.Defense:
                return defenseUpgradeLevel;

            case IncUpgradeType.Special:
                return specialUpgradeLevel;
        }
    }

    public int TotalUpgradeLevel => offenseUpgradeLevel + defenseUpgradeLevel + specialUpgradeLevel;

    public void BuyUpgrade(IncUpgradeType type)
    {
        switch (type)
        {
            case IncUpgradeType.Offense:
            default:
                offenseUpgradeLevel += 1;
                SaveUpgradeLevel(type, offenseUpgradeLevel);
                break;

            case IncUpgradeType.Defense:
                defenseUpgradeLevel += 1;
                SaveUpgradeLevel(type, defenseUpgradeLevel);
                break;

            case IncUpgradeType.Special:
                specialUpgradeLevel += 1;
                SaveUpgradeLevel(type, specialUpgradeLevel);
                break;
        }
    }

    public bool CanUpgrade(IncUpgradeType type)
    {
        int level = UpgradeLevel(type);
        IncUpgrade[] upgrades = Upgrades(type);

        return level < upgrades.Length;
    }

    private IncUpgrade[] Upgrades(IncUpgradeType type)
    {
        switch (type)
        {
            case IncUpgradeType.Offense:
            default:
                return ABTestOptions.AlternateUpgrades ? offenseAlternateUpgrades : offenseUpgrades;

            case IncUpgradeType.Defense:
                return defenseUpgrades;

            case IncUpgradeType.Special:
                return specialUpgrades;
        }
    }

    private string KeyForUpgradeType(IncUpgradeType type)
    {
        switch (type)
        {
            case IncUpgradeType.Offense:
            default:
                return offenseLevelKey;

            case IncUpgradeType.Defense:
                return defenseLevelKey;

            case IncUpgradeType.Special:
                return specialLevelKey;
        }
    }

    public void Reset()
    {
        offenseUpgradeLevel = defenseUpgradeLevel = specialUpgradeLevel = 0;
        SaveUpgradeLevel(IncUpgradeType.Offense, 0);
        SaveUpgradeLevel(IncUpgradeType.Defense, 0);
        SaveUpgradeLevel(IncUpgradeType.Special, 0);
    }

    private void SaveUpgradeLevel(IncUpgradeType type, int upgradeLevel)
    {
        string key = KeyForUpgradeType(type);
        PlayerPrefs.SetInt(key, upgradeLevel);
        PlayerPrefs.Save();
    }

    private int LoadUpgradeLevel(IncUpgradeType type)
    {
        string key = KeyForUpgradeType(type);
        return PlayerPrefs.GetInt(key);
    }
}
