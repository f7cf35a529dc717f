// The game's scene, as the editor would have saved it: every object the scripts in src/ use, with the fields
// their code reads set. Build starts a new scene with it; the host and the tests both use it.
using System.Collections.Generic;
using System.Linq;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GameScene
{
    public MyGameManager game;
    public SphereManager sphereManager;
    public UpgradeManager upgradeManager;
    public PlayerMovement player;
    public ObjectPooler pooler;
    public GameObject mainMenu, settingsMenu, overlay;
    public Powerup_Panel[] panels;
    public readonly Dictionary<string, GameObject> spherePrefabs = new Dictionary<string, GameObject>();

    /// <summary>The controls on screen: the object that must be active to use one, and what it calls with its value.</summary>
    public readonly Dictionary<string, (GameObject shown, System.Action<float> use)> controls = new Dictionary<string, (GameObject, System.Action<float>)>();

    static readonly (string name, float initialValue, float upgradeValue, string description)[] powerUps =
    {
        ("Blast Boost", 1, 1.2f, "Bombs blast farther."),
        ("Ricochet Rise", 3, 2, "Bullets bounce more often."),
        ("Bullet Blitz", 100, 1.2f, "Bullets fly faster."),
        ("Chain Chance+", 2, 1.5f, "Combos last longer."),
        ("Quickfire", 5, 1.2f, "Fire more bullets a second."),
        ("Precious Pop", 1, 1.2f, "Rare spheres grow faster."),
        ("Jetpack Jolt", 10, 1.2f, "A stronger jetpack."),
        ("Laser Burst", 1, 1.5f, "A longer laser."),
        ("Lucky Charm", 1, 1.2f, "Rarer spheres spawn more often."),
        ("Missile Moment", 5, 1.2f, "Missiles with a wider blast."),
        ("Mystery Gamble", 1, 1.2f, "Two power-ups at random."),
        ("Suppress Surge", 1, 0.9f, "Normal spheres grow slower."),
        ("Clock Boost", 3, 1.2f, "More time now, and more the next time."),
    };

    static readonly (string type, int points, float probability)[] sphereTypes =
    {
        ("NormalPoints", 100, 2), ("RarePoints", 1000, 0), ("Time", 0, 1), ("Power", 0, 0.8f), ("Bomb", 0, 1),
    };

    public static GameScene Build()
    {
        Engine.NewScene();
        var scene = new GameScene();
        Add<MMTimeManager>("TimeManager", null);

        var carrier = Make("Carrier", null, Vector3.zero, false);
        carrier.transform.localScale = Vector3.one * 0.3f;
        var collectionSphere = carrier.AddComponent<CollectionSphere>();
        (collectionSphere.collectionTag, collectionSphere.maxSpeed, collectionSphere.acceleration) = ("carrier", 50, 100);
        var pools = new List<ObjectPooler.Pool> { Pool("bullet", Body<BulletScript>("Bullet", 0.3f).gameObject, 20), Pool("carrier", carrier, 50) };
        foreach (var (type, points, probability) in sphereTypes)
        {
            var sphere = Body<SphereScript>(type, 1);
            (sphere.type, sphere.points, sphere.addTime, sphere.growthrate, sphere.boltzmannProbability) = (type, points, 2, 0.07f, probability);
            (sphere.bombRadius, sphere.explosionStrength, sphere.carrySpherePrefab) = (10, 500, carrier);
            scene.spherePrefabs[type] = sphere.gameObject;
            pools.Add(Pool(type, sphere.gameObject, 50));
        }
        scene.pooler = Add<ObjectPooler>("ObjectPooler", null);
        scene.pooler.pools = pools;

        var playerObject = Make("Player", null);
        var player = scene.player = playerObject.AddComponent<PlayerMovement>();
        player.playerRb = playerObject.AddComponent<Rigidbody>();
        playerObject.AddComponent<SphereCollider>();
        player.cam = Add<Camera>("Camera", playerObject.transform);
        player.crosshair = Make("Crosshair", playerObject.transform, Vector3.forward * 2);
        var playerModel = Make("PlayerModel", playerObject.transform);
        var receivers = new[] { "PointReciever", "TimeReciever", "UpgradeReciever" }
            .Select(name => Add<CollectionSphereReciever>(name, playerObject.transform, Vector3.forward)).ToArray();

        var box = Make("Box", null);
        box.transform.localScale = Vector3.one * 0.3f;
        for (int axis = 0; axis < 3; axis++)
        {
            foreach (int side in new[] { -1, 1 })
            {
                var unit = new Vector3(axis == 0 ? 1 : 0, axis == 1 ? 1 : 0, axis == 2 ? 1 : 0);
                Add<BoxCollider>("Wall", box.transform, unit * side * 60).size = Vector3.one * 140 - unit * 120;
            }
        }

        var ui = Make("UI", null).transform;
        scene.mainMenu = Make("MainMenu", ui);
        var highScoreText = Add<TextMeshProUGUI>("HighScore", scene.mainMenu.transform);
        scene.settingsMenu = Make("SettingsMenu", ui);
        scene.overlay = Make("Overlay", ui);
        var powerupBar = Make("PowerupBar", scene.overlay.transform);
        foreach (var powerUp in powerUps)
        {
            var icon = Make(powerUp.name, powerupBar.transform, Vector3.zero, false);
            Make("Icon", icon.transform, Vector3.zero, false);
            Add<TextMeshProUGUI>(powerUp.name + " count", icon.transform).gameObject.SetActive(false);
        }
        scene.panels = Enumerable.Range(1, 3).Select(i =>
        {
            var panel = Make("Powerup_Panel" + i, ui, Vector3.zero, false).AddComponent<Powerup_Panel>();
            panel.image = Add<Image>("Image", panel.transform);
            panel.nameUI = Add<TextMeshProUGUI>("Panel" + i + " name", panel.transform);
            panel.description = Add<TextMeshProUGUI>("Panel" + i + " description", panel.transform);
            Feedbacks(panel);
            return panel;
        }).ToArray();
        var combo = Make("Combo", null).transform;
        for (int i = 2; i <= 9; i++)
        {
            Add<AudioSource>("Combo x" + i, combo);
        }

        var game = scene.game = Add<MyGameManager>("GameManager", null);
        (game.Box, game.mainMenu, game.settingsMenu, game.Overlay, game.PlayerModel, game.Combo) = (box, scene.mainMenu, scene.settingsMenu, scene.overlay, playerModel, combo);
        game.mainMenuVirtualCamera = Make("MainMenuVirtualCamera", null);
        game.scoreText = Add<TextMeshProUGUI>("Score", scene.overlay.transform);
        game.timerText = Add<TextMeshProUGUI>("Timer", scene.overlay.transform);
        game.comboBar = Bar("ComboBar", scene.overlay.transform);
        game.comboBarTime = Bar("ComboBarTime", scene.overlay.transform);
        game.highScoreTextsUI.Add(highScoreText);
        game.highScoreTextsWorld.Add(Add<TextMeshPro>("HighScoreBoard", null));
        (game.pointReciever, game.timeReciever, game.upgradeReciever) = (receivers[0], receivers[1], receivers[2]);
        Feedbacks(game);

        scene.sphereManager = Add<SphereManager>("SphereManager", null);
        scene.sphereManager.SpherePrefabs = scene.spherePrefabs.Values.ToList();
        Feedbacks(scene.sphereManager);

        var upgrades = scene.upgradeManager = Add<UpgradeManager>("UpgradeManager", null);
        (upgrades.powerup_panel1, upgrades.powerup_panel2, upgrades.powerup_panel3, upgrades.powerupBar) = (scene.panels[0], scene.panels[1], scene.panels[2], powerupBar);
        upgrades.powerUps = powerUps.Select(p =>
        {
            var asset = ScriptableObject.CreateInstance<PowerUp>();
            (asset.name, asset.powerUpName, asset.description, asset.icon) = (p.name, p.name, p.description, new Sprite());
            (asset.initialValue, asset.upgradeValue, asset.currentValue) = (p.initialValue, p.upgradeValue, p.initialValue);
            return asset;
        }).ToList();
        Feedbacks(upgrades);

        scene.Control("play", scene.mainMenu, "Play", _ => game.NewGame());
        scene.Control("settings", scene.mainMenu, "Settings", _ => game.OpenSettings());
        scene.Control("quit", scene.mainMenu, "Quit", _ => game.QuitGame());
        scene.Control("back", scene.settingsMenu, "Back", _ => game.CloseSettings());
        scene.Control("sensitivity", scene.settingsMenu, "Sensitivity", player.ChangeSensitivity);
        scene.Control("invertx", scene.settingsMenu, "InvertX", value => player.ChangeInvertX(value != 0));
        scene.Control("inverty", scene.settingsMenu, "InvertY", value => player.ChangeInvertY(value != 0));
        for (int i = 0; i < 3; i++)
        {
            var panel = scene.panels[i];
            scene.controls["panel" + (i + 1)] = (panel.gameObject, _ => panel.ApplyPowerUp());
        }

        Engine.Play();
        return scene;
    }

    /// <summary>Uses a control as a click, slide or toggle would; false when it is not on screen.</summary>
    public bool Use(string control, float value = 0)
    {
        var (shown, use) = controls[control];
        if (!shown.activeInHierarchy)
        {
            return false;
        }
        use(value);
        return true;
    }

    void Control(string control, GameObject menu, string objectName, System.Action<float> use) =>
        controls[control] = (Make(objectName, menu.transform), use);

    static GameObject Make(string name, Transform parent, Vector3 localPosition = default, bool active = true)
    {
        var gameObject = new GameObject(name);
        gameObject.transform.parent = parent;
        gameObject.transform.localPosition = localPosition;
        gameObject.SetActive(active);
        return gameObject;
    }

    static T Add<T>(string name, Transform parent, Vector3 localPosition = default) where T : Component, new() =>
        Make(name, parent, localPosition).AddComponent<T>();

    /// <summary>An inactive prefab with a Rigidbody, a SphereCollider and its script.</summary>
    static T Body<T>(string name, float scale) where T : Component, new()
    {
        var prefab = Make(name, null, Vector3.zero, false);
        prefab.transform.localScale = Vector3.one * scale;
        prefab.AddComponent<Rigidbody>();
        prefab.AddComponent<SphereCollider>();
        return prefab.AddComponent<T>();
    }

    static ObjectPooler.Pool Pool(string tag, GameObject prefab, int initialSize) =>
        new ObjectPooler.Pool { tag = tag, prefab = prefab, initialSize = initialSize };

    static ValueBar Bar(string name, Transform parent)
    {
        var bar = Add<ValueBar>(name, parent);
        bar.Filler = Add<RectTransform>(name + " filler", bar.transform);
        bar.text = Add<TextMeshProUGUI>(name + " text", bar.transform);
        return bar;
    }

    /// <summary>Every feedback slot gets a player named after its field.</summary>
    static void Feedbacks(MonoBehaviour behaviour)
    {
        foreach (var field in behaviour.GetType().GetFields().Where(f => f.FieldType == typeof(MMF_Player)))
        {
            field.SetValue(behaviour, Add<MMF_Player>(field.Name, behaviour.transform));
        }
    }
}
