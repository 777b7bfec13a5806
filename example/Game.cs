// The engine's part of the game: what the editor's project settings, scenes and prefabs hold,
// built in code on the engine stand-in. Art is a blank placeholder. Program.cs plays the game.
using System.Collections.Generic;
using Pathfinding;
using TMPro;
using Unity.Netcode;
using Unity.Netcode.Components;
using Unity.Netcode.Transports.UNET;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public static class Game
{
    /// <summary>
    /// Layer numbers 6, 7 and 8 are named "Player", "Enemy" and "Reflect" in Start. The mask
    /// lookups in Start, Trajectory and MapLoader go by these names, so a name and its number must
    /// stay in step.
    /// </summary>
    public const int PlayerLayer = 6, EnemyLayer = 7, ReflectLayer = 8;
    /// <summary>
    /// Each name here is registered as a scene built by BuildLevel and handed to
    /// LevelManager.LevelNames. Adding a name therefore adds both the scene and its place in the
    /// level order.
    /// </summary>
    public static readonly string[] Levels = { "Level1", "Level2" };

    /// <summary>
    /// Index 0 holds "Bullet" and index 1 holds "HeavyBullet". Every tank gets the whole list,
    /// while MultiplayerManager gets only index 0.
    /// </summary>
    public static List<GameObject> BulletPrefabs { get; private set; }
    public static GameObject PlayerPrefab { get; private set; }
    /// <summary>One enemy tank for each tank AI tree: standard, moving, line of sight.</summary>
    public static List<GameObject> EnemyPrefabs { get; private set; }
    /// <summary>
    /// A prefab that carries only NetworkObject and NetworkLevelData; MultiplayerManager receives
    /// it as levelDataPrefab.
    /// </summary>
    public static GameObject LevelDataPrefab { get; private set; }
    /// <summary>
    /// A 2 by 2 by 2 block on the Reflect layer. MapLoader places copies of it on its grid.
    /// </summary>
    public static GameObject WallPrefab { get; private set; }
    public static PowerUpSlot PowerUpSlotPrefab { get; private set; }

    /// <summary>Starts the engine with the project's layers, prefabs and scenes, and loads the menu.</summary>
    public static void Start()
    {
        // The layers are defined before any prefab is made, because the LayerMask.GetMask calls
        // below look the layers up by name.
        Engine.Start();
        LayerMask.Define(PlayerLayer, "Player");
        LayerMask.Define(EnemyLayer, "Enemy");
        LayerMask.Define(ReflectLayer, "Reflect");

        // The bullets must exist before TankPrefab runs, since each Tank is handed BulletPrefabs.
        // Building the tanks first would pass null.
        BulletPrefabs = new List<GameObject> { BulletPrefab("Bullet"), BulletPrefab("HeavyBullet") };
        PlayerPrefab = TankPrefab("PlayerTank", PlayerLayer, "Player");
        // Only the player prefab sets baseLives, to 3; enemy tanks keep whatever default Tank has.
        PlayerPrefab.GetComponent<Tank>().Set("baseLives", new IntReactiveProperty(3));
        PlayerPrefab.AddComponent<Player>();
        // The crosshair is a blank 32 by 32 texture. The aim line hangs from a child placed at the
        // tank's origin.
        PlayerPrefab.AddComponent<NetworkPlayer>().Set("_crossHair", new Texture2D(32, 32))
            .Set("_lineRenderer", Child(PlayerPrefab, "AimLine", Vector3.zero).AddComponent<LineRenderer>());

        // The list must exist before the first EnemyPrefab call, because EnemyPrefab appends to
        // it. Creating them as standard, moving, then LOS gives the indices 0, 1 and 2 that
        // BuildLevel's enemyTypes uses.
        EnemyPrefabs = new List<GameObject>();
        GameObject standard = EnemyPrefab("EnemyStandard");
        standard.AddComponent<AITreeTankStandard>().playerLayer = LayerMask.GetMask("Player");
        GameObject moving = EnemyPrefab("EnemyMoving");
        moving.AddComponent<AITreeTankMoving>().playerLayer = LayerMask.GetMask("Player");
        GameObject sight = EnemyPrefab("EnemyLOS");
        AITreeTankLOS los = sight.AddComponent<AITreeTankLOS>();
        los.playerLayer = LayerMask.GetMask("Player");
        // The LOS tree also gets the Reflect mask, which is the layer Block gives to walls and
        // borders.
        los.sceneryLayer = LayerMask.GetMask("Reflect");

        LevelDataPrefab = Engine.CreatePrefab("LevelData");
        LevelDataPrefab.AddComponent<NetworkObject>();
        LevelDataPrefab.AddComponent<NetworkLevelData>();

        WallPrefab = Engine.CreatePrefab("Wall");
        // A size of 2 matches MapLoader's default cellSize of 2, so walls on neighbouring cells
        // touch.
        Block(WallPrefab, new Vector3(2f, 2f, 2f));

        GameObject slot = Engine.CreatePrefab("PowerUpSlot");
        PowerUpSlotPrefab = slot.AddComponent<PowerUpSlot>();
        PowerUpSlotPrefab.iconImage = Child(slot, "Icon", Vector3.zero).AddComponent<Image>();
        PowerUpSlotPrefab.countdownImage = Child(slot, "Countdown", Vector3.zero).AddComponent<Image>();

        // Each scene name is tied to a builder. GameOverScene and GameWinScene share BuildEnd.
        Engine.RegisterScene("MenuScene", BuildMenu);
        Engine.RegisterScene("NetworkConnectScene", BuildConnect);
        Engine.RegisterScene("TutorialScene", BuildTutorial);
        foreach (string level in Levels) Engine.RegisterScene(level, BuildLevel);
        Engine.RegisterScene("ScoreScene", BuildScore);
        Engine.RegisterScene("GameOverScene", BuildEnd);
        Engine.RegisterScene("GameWinScene", BuildEnd);
        // Loading the menu runs BuildMenu, the only builder that creates the managers object.
        SceneManagerLoad("MenuScene");
    }

    private static void SceneManagerLoad(string scene)
    {
        UnityEngine.SceneManagement.SceneManager.LoadScene(scene);
        // Runs one engine step straight after the load request.
        Engine.Step();
    }

    private static GameObject BulletPrefab(string name)
    {
        GameObject bullet = Engine.CreatePrefab(name);
        bullet.tag = "Bullet";
        SphereCollider collider = bullet.AddComponent<SphereCollider>();
        // A trigger sphere with a 0.2 radius, so a bullet reports overlaps without physically
        // pushing anything.
        collider.radius = 0.2f;
        collider.isTrigger = true;
        bullet.AddComponent<MeshRenderer>();
        bullet.AddComponent<Bullet>();
        bullet.AddComponent<NetworkObject>();
        return bullet;
    }

    private static GameObject TankPrefab(string name, int layer, string tag)
    {
        GameObject tank = Engine.CreatePrefab(name);
        tank.layer = layer;
        tank.tag = tag;
        BoxCollider body = tank.AddComponent<BoxCollider>();
        // A centre of 0.5 with a height of 1 puts the box between y 0 and y 1, so it rests on the
        // ground. Its 1.5 by 1.5 footprint fits inside a 2-unit wall cell.
        body.center = new Vector3(0f, 0.5f, 0f);
        body.size = new Vector3(1.5f, 1f, 1.5f);
        tank.AddComponent<Rigidbody>();
        GameObject hull = Part(tank, "Hull", new Vector3(0f, 0.3f, 0f));
        GameObject tower = Part(tank, "Tower", new Vector3(0f, 0.6f, 0f));
        // The turret model is turned by (0, 90, 180); the muzzle undoes that, so it faces the aim.
        tower.transform.rotation = Quaternion.Euler(0f, 90f, 180f);
        Transform muzzle = Child(tower, "Muzzle", Vector3.zero).transform;
        // World values are set after parenting. With the prefab at the origin, the muzzle ends up
        // 1 unit ahead of the tower along +z, at turret height.
        muzzle.position = new Vector3(0f, 0.6f, 1f);
        muzzle.rotation = Quaternion.identity;
        // The muzzle also serves as trajectoryOrigin, so the predicted path starts where bullets
        // are fired from.
        tank.AddComponent<Tank>().Set("parts", new List<GameObject> { hull, tower }).Set("bulletPrefabs", BulletPrefabs)
            .Set("tower", tower.transform).Set("muzzle", muzzle).Set("trajectoryOrigin", muzzle);
        tank.AddComponent<NetworkObject>();
        tank.AddComponent<NetworkTransform>();
        return tank;
    }

    private static GameObject EnemyPrefab(string name)
    {
        // The enemy's baseSpeed is 3 and its rotateSpeed is 180; the player's stay at Tank's
        // defaults.
        GameObject enemy = TankPrefab(name, EnemyLayer, "Enemy");
        enemy.GetComponent<Tank>().Set("baseSpeed", new FloatReactiveProperty(3f)).Set("rotateSpeed", new FloatReactiveProperty(180f));
        enemy.AddComponent<NetworkEnemy>();
        // Appending here fixes each enemy's index in EnemyPrefabs to the order of the EnemyPrefab
        // calls.
        EnemyPrefabs.Add(enemy);
        return enemy;
    }

    private static GameObject Part(GameObject tank, string name, Vector3 position)
    {
        GameObject part = Child(tank, name, position);
        // The hull and tower boxes are triggers, so only the root BoxCollider collides physically.
        part.AddComponent<BoxCollider>().isTrigger = true;
        part.AddComponent<MeshRenderer>();
        return part;
    }

    public static GameObject Child(GameObject parent, string name, Vector3 localPosition)
    {
        var child = new GameObject(name);
        // Passing false for worldPositionStays keeps the given localPosition relative to the
        // parent rather than the world.
        child.transform.SetParent(parent.transform, false);
        child.transform.localPosition = localPosition;
        return child;
    }

    /// <summary>A scene object, inactive until its fields are set; Awake runs when it is activated.</summary>
    public static GameObject SceneObject(string name, Vector3 position)
    {
        // Every Build method adds its components and fields while the object is inactive, then
        // calls SetActive(true). Leaving out that last call leaves the object inert.
        var go = new GameObject(name);
        go.SetActive(false);
        go.transform.position = position;
        return go;
    }

    private static void Block(GameObject block, Vector3 size)
    {
        // Both the layer and the tag are set to Reflect. Trajectory's raycast filters by the
        // layer, so a block missing that layer will not bounce bullets.
        block.layer = ReflectLayer;
        block.tag = "Reflect";
        BoxCollider box = block.AddComponent<BoxCollider>();
        // The centre is at half the height, so the box sits on y 0. For example, a height of 2
        // gives a centre of 1 and a span from 0 to 2.
        box.center = new Vector3(0f, size.y / 2f, 0f);
        box.size = size;
        block.AddComponent<MeshRenderer>();
    }

    private static T Ui<T>(GameObject parent, string name) where T : Component => Child(parent, name, Vector3.zero).AddComponent<T>();

    private static void BuildManagers()
    {
        // Only the menu builds this object. Later scenes reach these managers through their static
        // instances, so they rely on the object surviving scene loads.
        GameObject managers = SceneObject("Managers", Vector3.zero);
        managers.AddComponent<NetworkManager>();
        managers.AddComponent<UNetTransport>();
        managers.AddComponent<LevelManager>().LevelNames = Levels;
        var settings = ScriptableObject.CreateInstance<PrivateSettingsModel>();
        settings.explosionSettings = new ExplosionSettingsModel { force = 6f, upMultiplier = 1f, radius = 4f, duration = 1f };
        managers.AddComponent<SettingsManager>().Set("defaultPrivateSettings", settings);
        managers.AddComponent<MapLoader>().Set("wallPrefab", WallPrefab);
        // The enemy prefabs go over as a list in index order, and only the plain Bullet goes as
        // bulletPrefab.
        managers.AddComponent<MultiplayerManager>().Set("playerPrefab", PlayerPrefab).Set("levelDataPrefab", LevelDataPrefab)
            .Set("enemyPrefabs", EnemyPrefabs).Set("bulletPrefab", BulletPrefabs[0]);
        managers.SetActive(true);
    }

    private static void BuildCamera()
    {
        // The camera sits 15 up and 10 back, pitched 56 degrees down over the arena. CameraFollow
        // moves it from there.
        GameObject camera = SceneObject("Main Camera", new Vector3(0f, 15f, -10f));
        camera.tag = "MainCamera";
        camera.transform.rotation = Quaternion.Euler(56f, 0f, 0f);
        camera.AddComponent<Camera>();
        CameraFollow follow = camera.AddComponent<CameraFollow>();
        follow.offsetScaleFactor = 0.01f;
        follow.transitionSpeed = 0.3f;
        camera.SetActive(true);
    }

    private static void BuildMenu()
    {
        BuildManagers();
        BuildCamera();
        GameObject menu = SceneObject("Menu", Vector3.zero);
        menu.AddComponent<NetworkHUD>().Set("portInput", Ui<TMP_InputField>(menu, "Port")).Set("addressInput", Ui<TMP_InputField>(menu, "Address"));
        menu.AddComponent<MenuButtons>();
        menu.SetActive(true);
    }

    private static void BuildConnect()
    {
        BuildCamera();
        GameObject lobby = SceneObject("Lobby", Vector3.zero);
        // One Animator, and the single JointAddress input made below, are shared by HostLobby and
        // JoinLobby.
        Animator animator = lobby.AddComponent<Animator>();
        TMP_InputField joint = Ui<TMP_InputField>(lobby, "JointAddress");
        GameObject start = Child(lobby, "StartButton", Vector3.zero);
        start.AddComponent<Image>();
        // The start button, client list and waiting text begin hidden. The lobby components are
        // given their transforms and can show them later.
        start.SetActive(false);
        GameObject clients = Child(lobby, "ConnectedClients", Vector3.zero);
        clients.SetActive(false);
        GameObject waiting = Child(lobby, "WaitingText", Vector3.zero);
        waiting.SetActive(false);
        lobby.AddComponent<HostLobby>().Set("ipLabel", Ui<TextMeshProUGUI>(lobby, "Ip")).Set("portInput", Ui<TMP_InputField>(lobby, "HostPort"))
            .Set("jointAddress", joint).Set("canvasAnimator", animator).Set("hostButton", Child(lobby, "HostButton", Vector3.zero).transform)
            .Set("connectedClients", clients.transform).Set("startButton", start.transform);
        lobby.AddComponent<JoinLobby>().Set("ipInput", Ui<TMP_InputField>(lobby, "JoinIp")).Set("portInput", Ui<TMP_InputField>(lobby, "JoinPort"))
            .Set("jointAddress", joint).Set("canvasAnimator", animator).Set("joinButton", Child(lobby, "JoinButton", Vector3.zero).transform)
            .Set("waitingText", waiting.transform);
        // This NetworkHUD gets no port or address inputs, unlike the menu's.
        lobby.AddComponent<NetworkHUD>();
        lobby.SetActive(true);
    }

    private static void BuildTutorial()
    {
        BuildCamera();
        BuildGround();
        for (int i = 0; i < 3; i++)
        {
            // Three targets at x -4, 0 and 4, 6 units ahead of the origin and 0.6 above the
            // ground.
            GameObject target = SceneObject("TrainingTarget" + i, new Vector3(-4f + 4f * i, 0.6f, 6f));
            target.AddComponent<SphereCollider>().isTrigger = true;
            target.AddComponent<MeshRenderer>();
            target.AddComponent<TrainingTarget>();
            target.SetActive(true);
        }
    }

    private static void BuildGround()
    {
        GameObject ground = SceneObject("Ground", new Vector3(0f, -1f, 0f));
        // The box is 2 high and centred at y -1, so its top face is at y 0, the level the blocks
        // and tanks stand on.
        ground.AddComponent<BoxCollider>().size = new Vector3(24f, 2f, 24f);
        ground.SetActive(true);
    }

    /// <summary>A walled 21 by 21 arena with its path graph, spawn points and HUD.</summary>
    private static void BuildLevel()
    {
        BuildCamera();
        BuildGround();
        // Border walls are 1 thick and centred at ±11.5, so their inner faces are at ±11. Their
        // 24-unit length matches the ground's 24 by 24.
        foreach (var (position, size) in new[] { (new Vector3(0f, 0f, 11.5f), new Vector3(24f, 2f, 1f)), (new Vector3(0f, 0f, -11.5f), new Vector3(24f, 2f, 1f)),
                     (new Vector3(11.5f, 0f, 0f), new Vector3(1f, 2f, 24f)), (new Vector3(-11.5f, 0f, 0f), new Vector3(1f, 2f, 24f)) })
        {
            GameObject border = SceneObject("Border", position);
            Block(border, size);
            border.SetActive(true);
        }

        GameObject level = SceneObject("Level", Vector3.zero);
        AstarPath graph = level.AddComponent<AstarPath>();
        // The path graph is set to 21 cells wide and 21 deep.
        graph.width = graph.depth = 21;
        LevelSettings settings = level.AddComponent<LevelSettings>();
        Vector3[] players = { new Vector3(-8f, 0f, -8f), new Vector3(-8f, 0f, -4f), new Vector3(-4f, 0f, -8f), new Vector3(-4f, 0f, -4f) };
        // Spawn points are written by index rather than added, so playerSpawnLocations must
        // already have at least four entries.
        for (int i = 0; i < players.Length; i++) settings.playerSpawnLocations[i] = Child(level, "PlayerSpawn" + i, players[i]).transform;
        // There are three enemy spawns, at corners 8 units out. MapLoader keeps walls more than
        // 1.5 cells from each player and enemy spawn.
        foreach (Vector3 enemy in new[] { new Vector3(8f, 0f, 8f), new Vector3(8f, 0f, -8f), new Vector3(-8f, 0f, 8f) })
            settings.enemySpawnLocations.Add(Child(level, "EnemySpawn", enemy).transform);
        // These numbers are indices into EnemyPrefabs: 0 is standard, 1 is moving and 2 is LOS.
        settings.enemyTypes.AddRange(new[] { 0, 1, 2 });

        GameObject hud = Child(level, "HUD", Vector3.zero);
        hud.AddComponent<PowerupHUD>().Set("powerUpSlotPrefab", PowerUpSlotPrefab);
        hud.AddComponent<ScoreHUD>().Set("scoreDisplay", Ui<TextMeshProUGUI>(hud, "Score"));
        EnemyIndicator indicator = hud.AddComponent<EnemyIndicator>();
        indicator.canves = hud;
        // A new Indicator prefab is made on each level load and handed to EnemyIndicator.
        indicator.indicatorPrefab = Engine.CreatePrefab("Indicator");
        indicator.indicatorPrefab.AddComponent<Image>();
        level.SetActive(true);
    }

    private static void BuildScore()
    {
        BuildCamera();
        GameObject score = SceneObject("LevelScore", Vector3.zero);
        // Four text panels are created, named Panel0 to Panel3.
        for (int i = 0; i < 4; i++) Ui<TextMeshProUGUI>(score, "Panel" + i);
        score.AddComponent<LevelScore>();
        score.AddComponent<NetworkHUD>();
        score.SetActive(true);
    }

    private static void BuildEnd()
    {
        BuildCamera();
        GameObject end = SceneObject("End", Vector3.zero);
        // The menu button returns to the scene named "MenuScene", which Start registers.
        end.AddComponent<GameOverSceneHUD>().Set("menuScene", "MenuScene").Set("menuButton", Child(end, "MenuButton", Vector3.zero));
        end.SetActive(true);
    }
}
