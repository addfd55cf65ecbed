/*
 * Builds the game's scene, standing in for the scene file: the camera, the managers, the player
 * and the enemy with their hands, the walls, every UI controller and the prefabs, with their tags,
 * colliders, data and the references between the project's own components. Engine objects the
 * builder leaves unset are blank placeholders filled in when the scene loads.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Build creates every object, records the top-level ones, and sets directly the references it
/// wants fixed. It then leaves every other unset component reference to Wire, which it calls last.
/// </summary>
public static class SceneBuilder
{
    // The inspector box TestManager.isInTestMode, ticked by the start's --test-mode.
    public static bool testMode;

    /// <summary>
    /// Holds the top-level objects of the current build; their children are reached through them.
    /// Build clears the list first, so it only holds the latest build's roots.
    /// </summary>
    static readonly List<GameObject> roots = new List<GameObject>();

    /// <summary>
    /// An object given a parent is not recorded, because Wire reaches it through its root.
    /// SetParent with false keeps the new object's default local position, so it sits at its
    /// parent's origin.
    /// </summary>
    static T Create<T>(string name, Transform parent = null) where T : Component {
        GameObject gameObject = new GameObject(name);
        if (parent) {
            gameObject.transform.SetParent(parent, false);
        } else {
            roots.Add(gameObject);
        }
        return gameObject.AddComponent<T>();
    }

    /// <summary>
    /// Gravity is off on every body built here, so no body falls under gravity.
    /// </summary>
    static Rigidbody2D AddBody(GameObject gameObject, RigidbodyType2D bodyType) {
        Rigidbody2D body = gameObject.AddComponent<Rigidbody2D>();
        body.bodyType = bodyType;
        body.gravityScale = 0;
        return body;
    }

    /// <summary>
    /// Returns the collider; setting its tag tags the whole wall object. For example,
    /// Wall("PlayerWall", ..., (0, -6), (8, 1)) spans x from -4 to 4 and y from -6.5 to -5.5.
    /// </summary>
    static BoxCollider2D Wall(string name, string tag, Vector2 position, Vector2 size) {
        BoxCollider2D wall = Create<SpriteRenderer>(name).gameObject.AddComponent<BoxCollider2D>();
        wall.tag = tag;
        wall.transform.position = position;
        wall.size = size;
        return wall;
    }

    public static void Build() {
        // Clearing first means Wire only searches the objects of this build.
        roots.Clear();

        Camera camera = Create<Camera>("Main Camera");
        // Camera.main finds the camera by the MainCamera tag, and CameraShake uses Camera.main.
        camera.tag = "MainCamera";
        camera.orthographic = true;
        camera.transform.position = new Vector3(0, 0, -10);
        camera.gameObject.AddComponent<CameraResizer>();
        camera.gameObject.AddComponent<FPSFix>();

        TestManager testManager = Create<TestManager>("TestManager");
        testManager.isInTestMode = testMode;
        GameManager gameManager = Create<GameManager>("GameManager");
        AchievementManager achievementManager = Create<AchievementManager>("AchievementManager");
        achievementManager.achievements = GameData.Achievements();
        LevelManager levelManager = Create<LevelManager>("LevelManager");
        levelManager.mookClasses = GameData.MookClasses();
        levelManager.levels = GameData.Levels(levelManager.mookClasses[0]);
        IncUpgradeManager incUpgradeManager = Create<IncUpgradeManager>("IncUpgradeManager");
        incUpgradeManager.offenseUpgrades = GameData.IncUpgrades("进攻", 21);
        incUpgradeManager.offenseAlternateUpgrades = GameData.IncUpgrades("进攻", 21);
        incUpgradeManager.defenseUpgrades = GameData.IncUpgrades("防守", 10);
        incUpgradeManager.specialUpgrades = GameData.IncUpgrades("特殊", 14);
        UpgradeManager upgradeManager = Create<UpgradeManager>("UpgradeManager");
        // MaxTier is read from the newly created manager, so UpgradeManager itself decides how
        // many tiers each list gets.
        upgradeManager.upgradeLists = GameData.UpgradeLists(upgradeManager.MaxTier);
        SkinManager skinManager = Create<SkinManager>("SkinManager");
        skinManager.skins = GameData.Skins();
        // The free default skin, first in GameData.Skins, starts as the current skin.
        skinManager.currentSkin = skinManager.skins[0];
        ColorManager colorManager = Create<ColorManager>("ColorManager");
        GameData.SetPalettes(colorManager);
        colorManager.camera = camera;
        BGParticleManager bgParticleManager = Create<BGParticleManager>("BGParticleManager");
        // Four systems are created under the manager. Indexes 0 to 3 are current player, current
        // enemy, next player and next enemy. The chained assignments below give ColorManager and
        // BGParticleManager the same instances.
        ParticleSystem[] bgParticles = new ParticleSystem[4];
        for (int i = 0; i < bgParticles.Length; i++) {
            bgParticles[i] = Create<ParticleSystem>("BackgroundParticles" + i, bgParticleManager.transform);
            bgParticles[i].gameObject.AddComponent<ParticleSystemRenderer>();
        }
        colorManager.currentPlayerBackgroundParticles = bgParticleManager.currentPlayerParticles = bgParticles[0];
        colorManager.currentEnemyBackgroundParticles = bgParticleManager.currentEnemyParticles = bgParticles[1];
        colorManager.nextPlayerBackgroundParticles = bgParticleManager.nextPlayerParticles = bgParticles[2];
        colorManager.nextEnemyBackgroundParticles = bgParticleManager.nextEnemyParticles = bgParticles[3];
        CoinManager coinManager = Create<CoinManager>("CoinManager");
        TutorialController tutorialController = Create<TutorialController>("TutorialController");
        Create<SpecialShotController>("SpecialShotController");
        Create<AdManager>("AdManager");
        Create<AudioManager>("AudioManager");
        Create<SocialController>("SocialController");
        Create<PurchaseController>("PurchaseController");
        Create<TimeScaleManager>("TimeScaleManager");
        Create<EventSystem>("EventSystem");

        // the table: the player below, the enemy above, goal walls behind each, side walls the ball bounces off
        Player player = BuildActor<Player>("Player", "PlayerHand");
        Enemy enemy = BuildActor<Enemy>("Enemy", "EnemyHand");
        enemy.transform.parent.rotation = Quaternion.Euler(0, 0, 180); // the enemy faces the player: its forward steps and held ball point down
        player.opponent = enemy.transform;
        enemy.opponent = player.transform;
        enemy.player = player;
        // The body collider from BuildActor doubles as the circle shape, so the enemy ends up with
        // three colliders: the circle, a default-sized box and the triangle.
        enemy.circleCollider = enemy.actorCollider;
        enemy.squareCollider = enemy.gameObject.AddComponent<BoxCollider2D>();
        PolygonCollider2D triangleCollider = enemy.gameObject.AddComponent<PolygonCollider2D>();
        // In the enemy's local space the base lies at y = -0.45 and the apex at (0, 0.6). The
        // root's 180° turn points the apex toward the player in world space.
        triangleCollider.points = new Vector2[] { new Vector2(-0.55f, -0.45f), new Vector2(0.55f, -0.45f), new Vector2(0, 0.6f) };
        enemy.triangleCollider = triangleCollider;

        // Goal walls sit at y = -6 and 6 and are 8 wide, so their inner faces are at ±5.5 and they
        // cover the ends of the side walls.
        gameManager.playerWall = Wall("PlayerWall", "PlayerWall", new Vector2(0, -6), new Vector2(8, 1)).gameObject.AddComponent<GoalWall>();
        gameManager.enemyWall = Wall("EnemyWall", "EnemyWall", new Vector2(0, 6), new Vector2(8, 1)).gameObject.AddComponent<GoalWall>();
        // Side walls at x = ±3.25, each 0.5 thick, leave a lane from x = -3 to 3. Their Untagged
        // tag sets them apart from the goal walls.
        Wall("LeftWall", "Untagged", new Vector2(-3.25f, 0), new Vector2(0.5f, 14));
        Wall("RightWall", "Untagged", new Vector2(3.25f, 0), new Vector2(0.5f, 14));

        HDeltaInputController inputController = Create<HDeltaInputController>("InputController");
        // mainCamera is not public, so it is set through reflection. If the field is renamed,
        // GetField returns null and Build throws at SetValue.
        typeof(HDeltaInputController).GetField("mainCamera", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(inputController, camera);
        inputController.playerTransform = player.transform;
        Create<ThrowInputController>("ThrowInputController");
        Create<SpriteRenderer>("Crosshair").gameObject.AddComponent<Crosshair>();

        // UI
        Canvas canvas = Create<Canvas>("Canvas");
        MainUI mainUI = Create<MainUI>("MainUI", canvas.transform);
        mainUI.powerUpMessageText = Create<Text>("powerUpMessageText", mainUI.transform);
        mainUI.powerUpMessageText.text = "能量提升!"; // the message's text, which the code never sets
        // the messages shown in play, each text with its canvas group on one object, which "hide UI messages" hides
        mainUI.messageText = Create<Text>("messageText", mainUI.transform);
        mainUI.messageTextCG = mainUI.messageText.gameObject.AddComponent<CanvasGroup>();
        mainUI.powerUpMessageTextCG = mainUI.powerUpMessageText.gameObject.AddComponent<CanvasGroup>();
        mainUI.bossMessageCG = Create<CanvasGroup>("bossMessageCG", mainUI.transform);
        mainUI.actionMessageText = Create<Text>("actionMessageText", mainUI.transform);
        mainUI.actionMessageCanvasGroup = mainUI.actionMessageText.gameObject.AddComponent<CanvasGroup>();
        mainUI.swipeMessageText = Create<Text>("swipeMessageText", mainUI.transform);
        mainUI.swipeMessageCanvasGroup = mainUI.swipeMessageText.gameObject.AddComponent<CanvasGroup>();
        mainUI.swipeResultMessageText = Create<Text>("swipeResultMessageText", mainUI.transform);
        mainUI.swipeResultMessageCanvasGroup = mainUI.swipeResultMessageText.gameObject.AddComponent<CanvasGroup>();
        // The six message objects are collected in this order. Each canvas group shares an object
        // with its text, so listing the texts covers both; bossMessageCG has an object of its own.
        mainUI.messageObjects = new Component[] { mainUI.messageText, mainUI.powerUpMessageText, mainUI.bossMessageCG,
            mainUI.actionMessageText, mainUI.swipeMessageText, mainUI.swipeResultMessageText }.Select(message => message.gameObject).ToArray();
        Create<PauseUI>("PauseUI", canvas.transform);
        AdminUI adminUI = Create<AdminUI>("AdminUI", canvas.transform);
        adminUI.camera = camera;
        adminUI.ballSpeedSlider = Create<Slider>("ballSpeedSlider", adminUI.transform);
        adminUI.ballSpeedSlider.minValue = 0.1f; // the slider's range: slower or faster than normal
        adminUI.ballSpeedSlider.maxValue = 3;
        Create<DialogUI>("DialogUI", canvas.transform);
        Create<GameOverUI>("GameOverUI", canvas.transform);
        Create<LevelCompleteUI>("LevelCompleteUI", canvas.transform);
        ReviveUI reviveUI = Create<ReviveUI>("ReviveUI", canvas.transform);
        reviveUI.timerImage = Create<Image>("timerImage", reviveUI.transform);
        reviveUI.timerImage.gameObject.AddComponent<CanvasGroup>();
        SkinsUI skinsUI = Create<SkinsUI>("SkinsUI", canvas.transform);
        UpgradesUI upgradesUI = Create<UpgradesUI>("UpgradesUI", canvas.transform);
        Create<IncUpgradeUI>("IncUpgradeUI", canvas.transform);
        Create<LoadingUI>("LoadingUI", canvas.transform);
        Create<TutorialUI>("TutorialUI", canvas.transform);
        ThrowUI throwUI = Create<ThrowUI>("ThrowUI", canvas.transform);
        throwUI.gameObject.AddComponent<CanvasGroup>();
        throwUI.maxPowerText = Create<Text>("maxPowerText", throwUI.transform);
        mainUI.maxMessageObject = throwUI.maxPowerText.gameObject; // what "hide max message" hides
        // Ten sections, named chargeBarSection0 to chargeBarSection9 in array order.
        throwUI.chargeBarSections = new Image[10];
        for (int i = 0; i < throwUI.chargeBarSections.Length; i++) {
            throwUI.chargeBarSections[i] = Create<Image>("chargeBarSection" + i, throwUI.transform);
        }

        // prefabs: kept under an inactive root, so only their copies take part in the game
        GameObject prefabs = new GameObject("Prefabs");
        // The root is deactivated before any prefab is added. It is recorded as a root so that
        // Wire, which includes inactive objects, still wires the prefab components.
        prefabs.SetActive(false);
        roots.Add(prefabs);

        Ball ball = Create<Ball>("Ball", prefabs.transform);
        ball.gameObject.AddComponent<SpriteRenderer>();
        ball.gameObject.AddComponent<CircleCollider2D>().radius = 0.5f;
        Rigidbody2D ballBody = AddBody(ball.gameObject, RigidbodyType2D.Dynamic);
        // Bounciness 1 makes each bounce fully elastic along the surface normal.
        ballBody.sharedMaterial = new PhysicsMaterial2D { bounciness = 1 };
        gameManager.ballPrefab = ball.gameObject;

        Coin coin = Create<Coin>("Coin", prefabs.transform);
        // Trigger radii are 0.35 for the coin, 0.4 for the charge-up and 0.5 for the tutorial
        // target, against 0.5 for the ball.
        Trigger(coin.gameObject, 0.35f);
        coinManager.coinPrefab = coin.gameObject;

        SpecialShotChargeUp chargeUp = Create<SpecialShotChargeUp>("SpecialShotChargeUp", prefabs.transform);
        Trigger(chargeUp.gameObject, 0.4f);
        gameManager.specialShotChargeUpPrefab = chargeUp.gameObject;

        TutorialTarget tutorialTarget = Create<TutorialTarget>("TutorialTarget", prefabs.transform);
        Trigger(tutorialTarget.gameObject, 0.5f);
        tutorialController.tutorialTargetPrefab = tutorialTarget.gameObject;

        // Cell prefabs are UI objects, so RectTransform is the component created.
        skinsUI.skinCellPrefab = Create<RectTransform>("SkinCell", prefabs.transform).gameObject;
        skinsUI.skinCellPrefab.AddComponent<SkinCell>();
        upgradesUI.upgradeCellPrefab = Create<RectTransform>("UpgradeCell", prefabs.transform).gameObject;
        upgradesUI.upgradeCellPrefab.AddComponent<UpgradeCell>();

        // Wire runs last so that every component and prefab exists before references are matched.
        Wire();
    }

    // a trigger collider on a kinematic body, so the pickup meets the walls and the player while it moves
    static void Trigger(GameObject gameObject, float radius) {
        CircleCollider2D collider = gameObject.AddComponent<CircleCollider2D>();
        collider.isTrigger = true;
        collider.radius = radius;
        AddBody(gameObject, RigidbodyType2D.Kinematic);
    }

    /// <summary>
    /// The actor sits under its own root object, which a caller can turn, as the enemy's is. tag
    /// and handTag also serve as object names.
    /// </summary>
    static T BuildActor<T>(string tag, string handTag) where T : Actor {
        GameObject root = new GameObject(tag + "Root");
        roots.Add(root);
        T actor = Create<T>(tag, root.transform);
        actor.tag = tag;
        actor.actorRigidBody = AddBody(actor.gameObject, RigidbodyType2D.Dynamic);
        // Freezing y and rotation leaves each actor free to move only along x.
        actor.actorRigidBody.constraints = RigidbodyConstraints2D.FreezePositionY | RigidbodyConstraints2D.FreezeRotation;
        CircleCollider2D bodyCollider = actor.gameObject.AddComponent<CircleCollider2D>();
        bodyCollider.radius = 0.5f;
        actor.actorCollider = bodyCollider;
        // The right hand is built first. Both hands share the one hand tag and get objects named
        // RightHand and LeftHand from the enum.
        actor.rightHand = BuildHand(actor, HandSide.Right, handTag);
        actor.leftHand = BuildHand(actor, HandSide.Left, handTag);
        return actor;
    }

    static Hand BuildHand(Actor owner, HandSide handSide, string tag) {
        Hand hand = Create<Hand>(handSide + "Hand", owner.transform);
        hand.tag = tag;
        hand.owner = owner;
        hand.handSide = handSide;
        hand.handCollider = hand.gameObject.AddComponent<CircleCollider2D>();
        hand.handCollider.isTrigger = true;
        // The collision controller is given its hand directly, because the scene holds four Hand
        // components and Wire would leave the field unset.
        hand.gameObject.AddComponent<HandCollisionController>().hand = hand;
        return hand;
    }

    // Points every unset reference to one of the project's own components at the only component
    // of that type in the scene; the ambiguous ones are set above.
    static void Wire() {
        // Passing true to GetComponentsInChildren includes inactive objects, so prefab components
        // are wired as well.
        List<MonoBehaviour> components = roots.SelectMany(root => root.GetComponentsInChildren<MonoBehaviour>(true)).ToList();
        foreach (MonoBehaviour component in components) {
            foreach (FieldInfo field in component.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance)) {
                // A field is skipped unless its type is declared in this program and is a
                // MonoBehaviour, it is not marked NonSerialized, and it is still null. Only public
                // instance fields are scanned. The cast to UnityEngine.Object makes a destroyed
                // component count as null.
                if (field.FieldType.Assembly != typeof(SceneBuilder).Assembly || field.IsDefined(typeof(System.NonSerializedAttribute))
                    || !typeof(MonoBehaviour).IsAssignableFrom(field.FieldType) || (Object)field.GetValue(component) != null) {
                    continue;
                }
                // IsInstanceOfType also matches subclasses, so a field typed as a base class such
                // as Actor finds both Player and Enemy.
                List<MonoBehaviour> candidates = components.Where(field.FieldType.IsInstanceOfType).ToList();
                // With zero or several candidates the field is left as it is, and no error is
                // raised.
                if (candidates.Count == 1) {
                    field.SetValue(component, candidates[0]);
                }
            }
        }
    }
}
