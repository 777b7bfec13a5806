/*
 * Exercises the lobby, network synchronisation and level flow through the game's own entry points,
 * stepping the engine between actions and reading results from scene names, singletons and private
 * fields. LobbyTests reaches private UI fields by reflection to drive hosting and joining.
 * NetworkSyncTests checks that the seed, level, pose, lives and score values pass between network
 * objects and local components in the right direction. LevelFlowTests plays through level loading,
 * clearing, losing and the enemy indicator. Each test starts from the fresh game that GameTest's
 * constructor starts, so a test can load scenes or start sessions without resetting them
 * afterwards.
 */
using System;
using System.Linq;
using System.Reflection;
using TMPro;
using Unity.Netcode;
using Unity.Netcode.Transports.UNET;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace NetworkAndLevelTests;

public class LobbyTests : GameTest
{
    /// <summary>
    /// Reads a private instance field by name through reflection. A misspelt name makes GetField
    /// return null, so GetValue throws NullReferenceException. A wrong T throws
    /// InvalidCastException.
    /// </summary>
    private static T Field<T>(object target, string name) =>
        (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);

    private static T Lobby<T>() where T : Component
    {
        // Steps once after navigating so the multiplayer scene's components exist before
        // FindObjectOfType looks for T. If no T is found, the result is null.
        Object.FindObjectOfType<NetworkHUD>().NavigateToMultiplayer();
        Engine.Step();
        return Object.FindObjectOfType<T>();
    }

    private static HostLobby Host()
    {
        HostLobby lobby = Lobby<HostLobby>();
        // The port goes into the input field before HostGame. The first test checks that 7790
        // reaches both the listen port and the connect port.
        Field<TMP_InputField>(lobby, "portInput").text = "7790";
        lobby.HostGame();
        return lobby;
    }

    private static UNetTransport Transport => NetworkManager.Singleton.GetComponent<UNetTransport>();

    [Fact]
    public void HostingStartsAHostOnThePortCountsItselfAndFadesInTheStartButton()
    {
        HostLobby lobby = Host();
        Assert.Equal((7790, 7790), (Transport.ServerListenPort, Transport.ConnectPort));
        Assert.True(NetworkManager.Singleton.IsHost);
        Assert.Equal(1L, MultiplayerManager.Instance.ConnectedPlayerCount.Value);
        Image start = Field<Transform>(lobby, "startButton").GetComponent<Image>();
        Assert.True(start.gameObject.activeSelf);
        // After 3 steps the start button must be mid-fade, with alpha strictly between 0.1 and
        // 0.9. After 10 more steps it must be fully opaque.
        Engine.Step(3);
        Assert.InRange(start.color.a, 0.1f, 0.9f);
        Engine.Step(10);
        Assert.Equal(1f, start.color.a);
    }

    [Fact]
    public void JoiningSplitsTheJointAddressAndStartsAClientToIt()
    {
        JoinLobby join = Lobby<JoinLobby>();
        TMP_InputField joint = Field<TMP_InputField>(join, "jointAddress");
        joint.text = "127.0.0.2";
        // An address with no ":port" part makes FromJointAddress throw FormatException. "ip:port"
        // is split into the separate IP and port fields.
        Assert.Throws<FormatException>(() => join.FromJointAddress());
        joint.text = "127.0.0.2:7791";
        join.FromJointAddress();
        Assert.Equal(("127.0.0.2", "7791"), (Field<TMP_InputField>(join, "ipInput").text, Field<TMP_InputField>(join, "portInput").text));

        join.JoinGame();
        Assert.Equal(("127.0.0.2", 7791), (Transport.ConnectAddress, Transport.ConnectPort));
        // Joining makes a pure client: IsClient is true and IsServer is false. The join button is
        // hidden and the waiting text is shown.
        Assert.True(NetworkManager.Singleton.IsClient && !NetworkManager.Singleton.IsServer);
        Assert.False(Field<Transform>(join, "joinButton").gameObject.activeSelf);
        Assert.True(Field<Transform>(join, "waitingText").gameObject.activeSelf);
    }

    [Fact]
    public void DisconnectEndsTheSessionAndDestroysItsSpawnedObjects()
    {
        NetworkHUD hud = Host().GetComponent<NetworkHUD>();
        hud.StartGame();
        Engine.Step();
        Assert.NotNull(Object.FindObjectOfType<NetworkLevelData>());
        // One step after Disconnect, the session must be inactive and the level data spawned by
        // StartGame must be destroyed.
        hud.Disconnect();
        Engine.Step();
        Assert.False(MultiplayerManager.Instance.IsActive);
        Assert.Null(Object.FindObjectOfType<NetworkLevelData>());
    }

    [Fact]
    public void MenuButtonsLoadTheMultiplayerAndTutorialScenes()
    {
        Object.FindObjectOfType<MenuButtons>().HowToPlay();
        Engine.Step();
        Assert.Equal("TutorialScene", Engine.SceneName);
        // Restarts the game so the lobby is opened from the menu and not from the tutorial scene
        // now loaded.
        Game.Start();
        Lobby<HostLobby>();
        Assert.Equal("NetworkConnectScene", Engine.SceneName);
    }
}

public class NetworkSyncTests : GameTest
{
    [Fact]
    public void TheServerSeedsRandomWithTheLevelDataSeedAndPublishesTheLevel()
    {
        Object.FindObjectOfType<NetworkHUD>().StartSinglePlayer();
        NetworkLevelData data = Object.FindObjectOfType<NetworkLevelData>();
        // Two steps after single player starts, the level data holds a nonzero seed. Re-seeding
        // Random with it reproduces the two values just drawn, so Random was seeded from that seed
        // with nothing drawn in between.
        Engine.Step(2);
        Assert.NotEqual(0, data.Seed.Value);
        float[] drawn = { Random.value, Random.value };
        Random.InitState(data.Seed.Value);
        Assert.Equal(new[] { Random.value, Random.value }, drawn);
        // On the server, a level set on LevelManager is copied into the level data.
        LevelManager.Instance.CurrentLevel.Value = 2;
        Assert.Equal(2, data.CurrentLevel.Value);
    }

    [Fact]
    public void OnAClientLevelDataAndPlayersFollowTheServersValues()
    {
        // Runs as a client only and spawns the network objects locally. Values then flow
        // client-wards: the seed into Random, the level into LevelManager and the NetworkPlayer
        // score into Player.
        MultiplayerManager.Instance.StartClient("127.0.0.2", 7791);
        NetworkLevelData data = Spawn<NetworkLevelData>(Game.LevelDataPrefab, Vector3.zero);
        data.Seed.Value = 1234;
        float drawn = Random.value;
        Random.InitState(1234);
        Assert.Equal(Random.value, drawn);
        data.CurrentLevel.Value = 2;
        Assert.Equal(2, LevelManager.Instance.CurrentLevel.Value);

        NetworkPlayer player = Spawn<NetworkPlayer>(Game.PlayerPrefab, Vector3.zero, 1);
        player.Score.Value = 7;
        Assert.Equal(7, player.GetComponent<Player>().Score.Value);
    }

    [Fact]
    public void OnAHostAnotherClientsPlayerMirrorsItsOwnerAndPublishesItsScore()
    {
        // On a host, a player owned by client 1 is remote. Its network values drive the local
        // Tank's position, rotation, tower angle and lives, while the local Player score is
        // published back to NetworkPlayer.Score.
        MultiplayerManager.Instance.StartHost(7790);
        NetworkPlayer remote = Spawn<NetworkPlayer>(Game.PlayerPrefab, Vector3.zero, 1);
        remote.TankPosition.Value = new Vector3(3f, 0f, 4f);
        remote.TankRotation.Value = new Vector3(0f, 90f, 0f);
        remote.TowerAngle.Value = 45f;
        remote.ActualLives.Value = 2;
        Tank tank = remote.Tank;
        float angle = 0f;
        tank.TowerAngle.Subscribe(x => angle = x);
        Assert.Equal(new Vector3(3f, 0f, 4f), tank.transform.position);
        Assert.True(Quaternion.Euler(0f, 90f, 0f) == tank.transform.rotation);
        Assert.Equal(45f, angle, 3);
        Assert.Equal(2, tank.ActualLives.Value);

        remote.GetComponent<Player>().Score.Value = 5;
        Assert.Equal(5, remote.Score.Value);
    }
}

public class LevelFlowTests : GameTest
{
    /// <summary>
    /// Collects every "Reflect" collider within 30 units of the origin, except the border. It
    /// returns their positions sorted by x, then z, so two maps can be compared element by element.
    /// </summary>
    private static Vector3[] Walls() => Physics.OverlapSphere(Vector3.zero, 30f).Where(c => c.CompareTag("Reflect") && c.name != "Border")
        .Select(c => c.transform.position).OrderBy(p => p.x).ThenBy(p => p.z).ToArray();

    // The walls MapLoader builds in a freshly loaded level from the given seed.
    private static Vector3[] MapFor(string level, int seed)
    {
        // Loads the scene afresh and seeds Random just before GenerateLevel, so the walls depend
        // on the seed and not on draws made while the scene loaded.
        SceneManager.LoadScene(level);
        Engine.Step();
        Random.InitState(seed);
        LevelManager.Instance.GetComponent<MapLoader>().GenerateLevel();
        return Walls();
    }

    private static void ClearLevel()
    {
        // Iterates a copy, so the loop does not rely on livingEnemies staying unchanged as each
        // enemy takes its one damage. Two steps later the score scene must be loaded.
        foreach (Tank enemy in LevelManager.Instance.livingEnemies.ToList()) enemy.Damage(1);
        Engine.Step(2);
        Assert.Equal("ScoreScene", Engine.SceneName);
    }

    [Fact]
    public void SinglePlayerLoadsTheFirstLevelWithSeededWallsThePlayerAndEnemiesNearestFirst()
    {
        Object.FindObjectOfType<NetworkHUD>().StartSinglePlayer();
        // The level load waits: the menu is still shown at 2.4 s and Level1 is loaded by 2.6 s.
        Engine.RunSeconds(2.4f);
        Assert.Equal("MenuScene", Engine.SceneName);
        Engine.RunSeconds(0.2f);
        Assert.Equal("Level1", Engine.SceneName);
        Vector3[] walls = Walls();
        Assert.NotEmpty(walls);
        LevelSettings settings = Object.FindObjectOfType<LevelSettings>();
        Vector3[] spawns = settings.playerSpawnLocations.Concat(settings.enemySpawnLocations).Select(x => x.position).ToArray();
        // No wall centre may lie within 3 units in both x and z of any player or enemy spawn
        // point.
        Assert.DoesNotContain(walls, w => spawns.Any(s => Mathf.Abs(s.x - w.x) < 3f && Mathf.Abs(s.z - w.z) < 3f));
        Assert.Equal(settings.playerSpawnLocations[0].position, MultiplayerManager.Instance.CurrentPlayer.transform.position);

        // Enemies arrive later: none are alive at 4.8 s, and three are alive by 5.3 s.
        Engine.RunSeconds(2.2f);
        Assert.Empty(LevelManager.Instance.livingEnemies);
        Engine.RunSeconds(0.5f);
        // Enemy points by distance to player spawn 0; enemyTypes is { 0, 1, 2 }.
        Vector3[] nearestFirst = { new Vector3(8f, 0f, -8f), new Vector3(-8f, 0f, 8f), new Vector3(8f, 0f, 8f) };
        var enemies = LevelManager.Instance.livingEnemies;
        Assert.Equal(3, enemies.Count);
        for (int i = 0; i < 3; i++)
        {
            // The i-th living enemy must be within 2 units of the i-th nearest point and have the
            // AI type of prefab enemyTypes[i]. This means enemies are spawned nearest-first, with
            // types in settings order.
            Assert.InRange(Vector3.Distance(enemies[i].transform.position, nearestFirst[i]), 0f, 2f);
            Assert.Equal(Game.EnemyPrefabs[settings.enemyTypes[i]].GetComponent<AITree>().GetType(), enemies[i].GetComponent<AITree>().GetType());
        }
        // Regenerating Level1 from the published seed must rebuild exactly the walls the game
        // built.
        Assert.Equal(MapFor("Level1", Object.FindObjectOfType<NetworkLevelData>().Seed.Value), walls);
    }

    [Fact]
    public void ClearingALevelShowsTheScoreAndContinueLoadsTheNextLevelOrTheWinScene()
    {
        StartSinglePlayer().GetComponent<Player>().Score.Value = 4;
        ClearLevel();
        // The score of 4 set before clearing must appear as the score scene's text.
        Assert.Equal("4", Object.FindObjectOfType<LevelScore>().GetComponentInChildren<TextMeshProUGUI>().text);
        Object.FindObjectOfType<NetworkHUD>().LoadNextLevel();
        Engine.RunSeconds(2.6f);
        // Continue loads Level2 with CurrentLevel 1, so the level value is the scene number minus
        // one.
        Assert.Equal(("Level2", 1), (Engine.SceneName, LevelManager.Instance.CurrentLevel.Value));
        // The seed and walls are captured now, before the later level changes, so they can be
        // compared with a fresh Level2 at the end.
        int seed = Object.FindObjectOfType<NetworkLevelData>().Seed.Value;
        Vector3[] walls = Walls();

        Engine.RunSeconds(3f);
        // Jumping to the last level index makes the next Continue load GameWinScene. That scene
        // resets the level and the connected player count to 0.
        LevelManager.Instance.CurrentLevel.Value = LevelManager.Instance.MaxLevel - 1;
        ClearLevel();
        Object.FindObjectOfType<NetworkHUD>().LoadNextLevel();
        Engine.RunSeconds(2.6f);
        Assert.Equal(("GameWinScene", 0, 0L), (Engine.SceneName, LevelManager.Instance.CurrentLevel.Value, MultiplayerManager.Instance.ConnectedPlayerCount.Value));
        // The host's next map must come from the seed Continue pushed to every peer.
        Assert.Equal(MapFor("Level2", seed), walls);
    }

    [Fact]
    public void LosingEveryPlayerEndsTheGameAndMenuResetsTheSession()
    {
        Tank player = StartSinglePlayer();
        var enemies = LevelManager.Instance.livingEnemies.ToList();
        // The level is set to 1 first, so the later return to the menu visibly resets it to 0.
        LevelManager.Instance.CurrentLevel.Value = 1;
        // Damage equal to all remaining lives kills the only player. One step later the game-over
        // scene must be loaded and every enemy must be dead.
        player.Damage(player.ActualLives.Value);
        Engine.Step();
        Assert.Equal("GameOverScene", Engine.SceneName);
        Assert.All(enemies, x => Assert.Equal(Tank.TankState.Dead, x.State.Value));

        Object.FindObjectOfType<GameOverSceneHUD>().ToMenu();
        Engine.Step();
        Assert.Equal(("MenuScene", 0, 0L, false), (Engine.SceneName, LevelManager.Instance.CurrentLevel.Value,
            MultiplayerManager.Instance.ConnectedPlayerCount.Value, MultiplayerManager.Instance.IsActive));
    }

    [Fact]
    public void EnemyIndicatorPinsAFarEnemyToTheScreenEdgeAndHidesANearOne()
    {
        StartSinglePlayer();
        // Enemy 0 is moved far off to (60, 0, 10). The test expects marker 0 to track it and
        // marker 1 to track a nearby enemy.
        LevelManager.Instance.livingEnemies[0].transform.position = new Vector3(60f, 0f, 10f);
        Engine.Step();
        var markers = Object.FindObjectOfType<EnemyIndicator>().indicatorPrefabs;
        Vector3 far = markers[0].transform.position, near = markers[1].transform.position;
        float right = Screen.width - 10f, top = Screen.height - 10f;
        Assert.InRange(far.x, 10f, right);
        Assert.InRange(far.y, 10f, top);
        // A pinned marker lies inside a 10-pixel screen margin and exactly on one of its four
        // edges. A near enemy's marker lies off-screen.
        Assert.True(far.x == 10f || far.x == right || far.y == 10f || far.y == top);
        Assert.False(near.x >= 0f && near.x < Screen.width && near.y >= 0f && near.y < Screen.height);
    }
}
