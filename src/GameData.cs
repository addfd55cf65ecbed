/*
 * The game's data assets in their plainest working form, standing in for the asset files a scene
 * would reference: nine levels with their mook and boss classes, the mook pool, skins,
 * achievements, the incremental and tiered upgrades and the colour palettes.
 */
using UnityEngine;

/// <summary>
/// Each method builds new objects on every call, so two calls give separate instances that share
/// only what a caller passes in.
/// </summary>
public static class GameData
{
    /// <summary>
    /// This sets both the number of levels and the number of upgrade lists. UpgradeLists indexes
    /// its nine titles and casts to UpgradeType with the same counter, so the value must not exceed
    /// nine.
    /// </summary>
    public const int LevelCount = 9;

    /// <summary>
    /// Most fields get shared defaults; only name, title, boss flag, power, accuracy and scale
    /// vary. Bosses get trickiness 0.5 and a counter power bonus of 3, where mooks get 0.3 and 2.
    /// Both face sets hold no sprites.
    /// </summary>
    static EnemyClass NewEnemyClass(string name, string title, bool isBoss, int power, float accuracy, float scale) {
        EnemyClass enemyClass = ScriptableObject.CreateInstance<EnemyClass>();
        enemyClass.name = name;
        enemyClass.enemyName = name;
        enemyClass.enemyTitle = title;
        enemyClass.defeatMessages = new string[] { "击败了 " + name + "!" };
        enemyClass.isBoss = isBoss;
        enemyClass.faceSpriteSets = new FaceSpriteSet[] { new FaceSpriteSet() };
        enemyClass.extraLifeFaceSpriteSet = new FaceSpriteSet();
        enemyClass.colliderType = EnemyColliderType.Circle;
        enemyClass.lefthandedness = 0.5f;
        enemyClass.minThinkDuration = 0.3f;
        enemyClass.maxThinkDuration = 0.5f;
        enemyClass.restlessness = 0.3f;
        enemyClass.cowardice = 0.3f;
        enemyClass.trickiness = isBoss ? 0.5f : 0.3f;
        enemyClass.tendencyToRicochet = 0.3f;
        enemyClass.tendencyToCurve = 0.4f;
        enemyClass.tendencyToAccelerate = 0.3f;
        enemyClass.movementAccuracy = 0.8f;
        enemyClass.xSmoothTime = 0.1f;
        enemyClass.power = power;
        enemyClass.counterPowerBonus = isBoss ? 3 : 2;
        enemyClass.powerVolatility = 2;
        enemyClass.accuracy = accuracy;
        enemyClass.missFactor = 1;
        enemyClass.bodyTargetingPreference = 0.33f;
        enemyClass.scale = scale;
        enemyClass.verticalMovementMode = VerticalMovementMode.Stationary;
        enemyClass.yForwardLimit = 0.5f;
        enemyClass.yBackwardLimit = 0.5f;
        enemyClass.yIncrement = 0.25f;
        enemyClass.yIncrementDuration = 0.1f;
        return enemyClass;
    }

    /// <summary>
    /// The order is fixed: SceneBuilder passes the first entry to Levels, where it becomes the mook
    /// of every level after the first.
    /// </summary>
    public static EnemyClass[] MookClasses() {
        return new EnemyClass[] {
            NewEnemyClass("小兵", "", false, 10, 0.8f, 0.75f),
            NewEnemyClass("快手", "", false, 12, 0.7f, 0.7f),
            NewEnemyClass("大块头", "", false, 11, 0.85f, 0.85f),
        };
    }

    public static Level[] Levels(EnemyClass firstMookClass) {
        Level[] levels = new Level[LevelCount];
        for (int i = 0; i < LevelCount; i++) {
            levels[i] = ScriptableObject.CreateInstance<Level>();
            // Level 1 (i = 0) gets its own weaker mook, with power 8 and accuracy 0.6. Levels 2 to
            // 9 all hold the same passed-in instance, so a change to it shows in each of them.
            levels[i].mookClass = i == 0 ? NewEnemyClass("新手", "", false, 8, 0.6f, 0.75f) : firstMookClass;
            // Boss power rises by one per level, from 12 on level 1 to 20 on level 9. The second
            // boss starts four higher and runs from 16 to 24.
            EnemyClass boss = NewEnemyClass("首领 " + (i + 1), "第 " + (i + 1) + " 关的首领", true, 12 + i, 0.85f, 0.9f);
            // i % 3 == 2 picks levels 3, 6 and 9, whose first boss gets an extra life and a
            // cheat-death message.
            if (i % 3 == 2) {
                boss.hasAnExtraLife = true;
                boss.cheatDeathMessage = "还没完呢!";
            }
            // i % 3 == 1 picks levels 2, 5 and 8, whose first boss gets the square collider and
            // looping vertical movement. The first boss on other levels keeps the circle and stays
            // still.
            if (i % 3 == 1) {
                boss.colliderType = EnemyColliderType.Square;
                boss.verticalMovementMode = VerticalMovementMode.Loop;
            }
            EnemyClass secondBoss = NewEnemyClass("大首领 " + (i + 1), "第 " + (i + 1) + " 关的大首领", true, 16 + i, 0.9f, 1f);
            secondBoss.colliderType = EnemyColliderType.Triangle;
            levels[i].bossClasses = new EnemyClass[] { boss, secondBoss };
        }
        return levels;
    }

    static Skin NewSkin(string id, SkinUnlockMethod unlockMethod, int price, Color color) {
        Skin skin = ScriptableObject.CreateInstance<Skin>();
        skin.ID = id;
        skin.SkinName = id;
        skin.unlockMethod = unlockMethod;
        skin.price = price;
        skin.color = color;
        return skin;
    }

    public static Skin[] Skins() {
        return new Skin[] {
            NewSkin("default", SkinUnlockMethod.Free, 0, new Color(0.2f, 0.4f, 0.95f)),
            NewSkin("red", SkinUnlockMethod.Coin, 50, new Color(0.95f, 0.25f, 0.2f)),
            NewSkin("green", SkinUnlockMethod.Coin, 100, new Color(0.25f, 0.85f, 0.3f)),
        };
    }

    /// <summary>
    /// The three arrays are parallel: entry i of types, targets and colors makes achievement i.
    /// types.Length sets the count, so all three must keep the same length and order.
    /// </summary>
    public static Achievement[] Achievements() {
        AchievementType[] types = {
            AchievementType.LevelCompletion, AchievementType.SpecialShot,
            AchievementType.MaxServe, AchievementType.ChargeUpCollection };
        int[] targets = { 3, 5, 3, 3 };
        Color[] colors = {
            new Color(1f, 0.85f, 0.2f), new Color(0.9f, 0.2f, 0.85f),
            new Color(0.2f, 0.85f, 0.85f), new Color(0.6f, 0.2f, 0.1f) };
        Achievement[] achievements = new Achievement[types.Length];
        for (int i = 0; i < types.Length; i++) {
            Achievement achievement = ScriptableObject.CreateInstance<Achievement>();
            achievement.type = types[i];
            achievement.intTarget = targets[i];
            // Each reward skin can only be unlocked by its achievement, and its ID comes from the
            // enum name, such as achievement_LevelCompletion. The next line links the skin back,
            // so the two reference each other.
            achievement.rewardSkin = NewSkin("achievement_" + types[i], SkinUnlockMethod.Achievement, 0, colors[i]);
            achievement.rewardSkin.achievement = achievement;
            achievements[i] = achievement;
        }
        return achievements;
    }

    /// <summary>
    /// Descriptions are numbered from 1: prefix P with count 2 gives "P 1" and "P 2". A count of 0
    /// gives an empty array.
    /// </summary>
    public static IncUpgrade[] IncUpgrades(string prefix, int count) {
        IncUpgrade[] upgrades = new IncUpgrade[count];
        for (int i = 0; i < count; i++) {
            upgrades[i] = ScriptableObject.CreateInstance<IncUpgrade>();
            upgrades[i].description = prefix + " " + (i + 1);
        }
        return upgrades;
    }

    /// <summary>
    /// One list is built per upgrade type, each holding maxTier upgrades whose tier field runs from
    /// 1 to maxTier.
    /// </summary>
    public static UpgradeList[] UpgradeLists(int maxTier) {
        string[] titles = { "力量", "反击", "瞄准", "慢动作", "死里逃生", "闪避", "特殊投掷", "技巧", "额外金币" };
        UpgradeList[] lists = new UpgradeList[LevelCount];
        for (int i = 0; i < LevelCount; i++) {
            lists[i] = new UpgradeList();
            lists[i].upgrades = new Upgrade[maxTier];
            for (int tier = 0; tier < maxTier; tier++) {
                Upgrade upgrade = ScriptableObject.CreateInstance<Upgrade>();
                upgrade.title = titles[i];
                upgrade.description = titles[i] + " " + (tier + 1);
                // Requirements interleave the lists: tier index t of type i needs level t * 9 + i
                // + 2. Strength (i = 0) unlocks at 2, 11, 20 and so on; ExtraCoin (i = 8) at 10,
                // 19 and so on. Each level from 2 to 9 * maxTier + 1 unlocks exactly one upgrade.
                upgrade.levelRequirement = tier * LevelCount + i + 2;
                // The cast ties list i to the i-th declared UpgradeType, and titles[i] must follow
                // the same order.
                upgrade.upgradeType = (UpgradeType)i;
                upgrade.tier = tier + 1;
                lists[i].upgrades[tier] = upgrade;
            }
        }
        return lists;
    }

    /// <summary>
    /// Red gets two shades; every other colour group gets one.
    /// </summary>
    public static void SetPalettes(ColorManager colorManager) {
        colorManager.redColors = new Color[] { new Color(0.9f, 0.2f, 0.2f), new Color(0.8f, 0.3f, 0.25f) };
        colorManager.yellowColors = new Color[] { new Color(1f, 0.85f, 0.2f) };
        colorManager.greenColors = new Color[] { new Color(0.2f, 0.8f, 0.3f) };
        colorManager.turquoiseColors = new Color[] { new Color(0.2f, 0.8f, 0.8f) };
        colorManager.blueColors = new Color[] { new Color(0.2f, 0.3f, 0.9f) };
        colorManager.magentaColors = new Color[] { new Color(0.85f, 0.2f, 0.8f) };
        colorManager.backgroundColor = new Color(0.1f, 0.1f, 0.15f);
        colorManager.foregroundColor = Color.white;
        colorManager.coinColor = new Color(1f, 0.8f, 0.1f);
        colorManager.alternateCoinColor = new Color(0.2f, 0.9f, 0.9f);
    }
}
