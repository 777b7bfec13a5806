/*
 * Wraps the Netcode NetworkManager to start host, client and single-player sessions, to spawn
 * networked players, enemies, bullets and level data, and to drive scene changes. StartHost and
 * StartClient set transport ports, reset the level and connected-player count, then hook
 * OnLoadCompleted to scene-load events, and Disconnect unhooks it. When a level scene finishes
 * loading, each peer that gets the event generates the map. The server then spawns a tank per
 * client that finished loading and, after clientWaitDuration, staggers enemy spawns. Update
 * compares the active tanks in LevelManager's living lists and loads the game-over or score scene
 * once one side has none.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Netcode;
using Unity.Netcode.Transports.UNET;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;

public class MultiplayerManager : Singleton<MultiplayerManager>
{
    private NetworkManager _networkManager;
    private UNetTransport _transport;
    [SerializeField] private GameObject playerPrefab;
    [SerializeField] private GameObject levelDataPrefab;
    [SerializeField] private List<GameObject> enemyPrefabs;
    [SerializeField] private GameObject bulletPrefab;
    public float clientWaitDuration = 2.5f;
    public string MenuScene { get; set; } = "MenuScene";
    /// <summary>
    /// Goes up on each client-connect callback and down on each disconnect, and is reset to 0 on
    /// host or client start and on reaching the win scene.
    /// </summary>
    private LongReactiveProperty _connectedPlayerCount = new LongReactiveProperty();
    public ReactiveProperty<long> ConnectedPlayerCount => _connectedPlayerCount;
    private int _playerScore = 0;
    public int PlayerScore => _playerScore;
    private Tank _currentPlayer;

    public Tank CurrentPlayer
    {
      get
      {
        if (_currentPlayer != null)
        {
          // A cached tank that is disabled, inactive or no longer Active is dropped, so the getter
          // returns null from then on until a new tank is assigned.
          if (!_currentPlayer.enabled || !_currentPlayer.gameObject.activeSelf || _currentPlayer.State.Value != Tank.TankState.Active)
            _currentPlayer = null;
        }
        return _currentPlayer;
      }
      set
      {
        _currentPlayer = value;
        // Mirrors the new tank's Player score into PlayerScore, so a non-null tank must carry a
        // Player component.
        _currentPlayer?.GetComponent<Player>().Score.Subscribe(x => _playerScore = x);
      }
    }

    public bool IsServer => _networkManager != null && _networkManager.IsServer;
    public bool IsClient => _networkManager != null && _networkManager.IsClient;
    public bool IsActive => _networkManager != null && _networkManager.IsListening;
    private const int MaxEnemyCount = 50;
    private const double EnemySpawnDelay = 0.07;

    protected override void Initialization()
    {
        _networkManager = GetComponent<NetworkManager>();
        // With no NetworkManager on this object, setup stops here and IsServer, IsClient and
        // IsActive all read false.
        if (_networkManager == null)
            return;

        _transport = _networkManager.GetComponent<UNetTransport>();
        // Uses the same delay that StartGame, LoadNextLevel and enemy spawning wait on.
        _networkManager.NetworkConfig.SpawnTimeout = clientWaitDuration;
        _networkManager.OnClientDisconnectCallback += OnClientDisconnected;
        _networkManager.OnClientConnectedCallback += OnClientConnected;
    }

    protected override void Deinitialization()
    {
        if (_networkManager == null)
            return;

        _networkManager.OnClientConnectedCallback -= OnClientConnected;
        _networkManager.OnClientDisconnectCallback -= OnClientDisconnected;
    }

    public Tank SpawnPlayer(ulong clientId, int index)
    {
        Transform[] spawnLocations = Singleton<LevelManager>.Instance.CurrentLevelSettings.Value.playerSpawnLocations;
        GameObject obj = Instantiate(playerPrefab);
        // Spawn points are reused round-robin, so with 3 points index 4 lands on point 1.
        obj.transform.position = spawnLocations[index % spawnLocations.Length].position;
        obj.GetComponent<NetworkObject>().SpawnAsPlayerObject(clientId, destroyWithScene: true);
        obj.GetComponent<NetworkObject>().ChangeOwnership(clientId);
        Tank tank = obj.GetComponent<Tank>();
        // Registers the tank in the list that Update scans for a game-over check.
        Singleton<LevelManager>.Instance.livingPlayers.Add(tank);
        return tank;
    }

    public Tank SpawnEnemy(Vector3 enemyPosition, int type = 0)
    {
      // type indexes enemyPrefabs directly, so it must be below the list's count.
      GameObject obj = Instantiate(enemyPrefabs[type]);
      obj.transform.position = enemyPosition;
      obj.GetComponent<NetworkObject>().Spawn();
      Tank tank = obj.GetComponent<Tank>();
      Singleton<LevelManager>.Instance.livingEnemies.Add(tank);
      return tank;
    }

    /// <summary>
    /// Fires the tank's selected bullet type from the muzzle along the turret.
    /// </summary>
    public Bullet SpawnBullet(Tank tank)
    {
        GameObject obj = Instantiate(tank.BulletPrefabs[tank.SelectedBulletType.Value], tank.MuzzlePosition, Quaternion.LookRotation(tank.TowerForward));
        Bullet bullet = obj.GetComponent<Bullet>();
        // Set before Spawn, because NetworkEnemy.OnTriggerEnter uses owner to ignore a tank's own
        // bullets and to credit the shooter's score.
        bullet.owner = tank;
        obj.GetComponent<NetworkObject>().Spawn(destroyWithScene: true);
        return bullet;
    }

    public NetworkLevelData SpawnLevelData()
    {
        GameObject obj = Instantiate(levelDataPrefab);
        obj.GetComponent<NetworkObject>().Spawn();
        return obj.GetComponent<NetworkLevelData>();
    }

    public void StartGame()
    {
        Singleton<LevelManager>.Instance.ClearCurrentLevel();
        // The level data object is spawned now, and the first scene loads only after
        // clientWaitDuration.
        SpawnLevelData();
        // AddTo(this) disposes the pending timer if this component is destroyed before it fires.
        Observable.Timer(TimeSpan.FromSeconds(clientWaitDuration)).Subscribe(x => _networkManager.SceneManager.LoadScene(Singleton<LevelManager>.Instance.LevelNames[0], LoadSceneMode.Single)).AddTo(this);
    }

    public void LoadNextLevel()
    {
        Singleton<LevelManager>.Instance.ClearCurrentLevel();
        // The new seed is pushed before the delayed scene load so every peer generates the same
        // map; only clients hook its change, so the server seeds itself. Truncating Ticks to int
        // can give a negative value.
        NetworkLevelData levelData = FindObjectOfType<NetworkLevelData>();
        levelData.Seed.Value = (int) DateTime.Now.Ticks;
        UnityEngine.Random.InitState(levelData.Seed.Value);
        Observable.Timer(TimeSpan.FromSeconds(clientWaitDuration)).Subscribe(x =>
        {
            // The increment advances the level, and the check below reads the new value.
            // Reaching MaxLevel resets the level to 0 and shows the win scene. Otherwise the name
            // index wraps over LevelNames.
            Singleton<LevelManager>.Instance.CurrentLevel.Value++;
            if(Singleton<LevelManager>.Instance.CurrentLevel.Value >= Singleton<LevelManager>.Instance.MaxLevel)
            {
                Singleton<LevelManager>.Instance.CurrentLevel.Value = 0;
                ConnectedPlayerCount.Value = 0;
                _networkManager.SceneManager.LoadScene(Singleton<LevelManager>.Instance.GameWinLevel, LoadSceneMode.Single);
            }
            else
                _networkManager.SceneManager.LoadScene(Singleton<LevelManager>.Instance.LevelNames[Singleton<LevelManager>.Instance.CurrentLevel.Value % Singleton<LevelManager>.Instance.LevelNames.Length], LoadSceneMode.Single);
        }).AddTo(this);
    }

    public void Update()
    {
        // Skips the checks while either list is empty, such as before a level's tanks spawn or
        // after ClearCurrentLevel.
        if (Singleton<LevelManager>.Instance.livingPlayers.Count == 0 || Singleton<LevelManager>.Instance.livingEnemies.Count == 0)
            return;

        // Take caps both counts at MaxEnemyCount, and only zero versus non-zero matters below.
        int alivePlayerCount = Singleton<LevelManager>.Instance.livingPlayers.Where(x => x.State.Value == Tank.TankState.Active).Take(MaxEnemyCount).Count();
        int aliveEnemyCount = Singleton<LevelManager>.Instance.livingEnemies.Where(x => x.State.Value == Tank.TankState.Active).Take(MaxEnemyCount).Count();

        // Players are checked first, so if both sides run out on the same frame, game over wins
        // over the score scene.
        if (alivePlayerCount == 0)
        {
            // On the server, NetworkEnemy reacts to the Dead state by destroying the tank after
            // the explosion duration.
            foreach (Tank livingEnemy in Singleton<LevelManager>.Instance.livingEnemies)
                livingEnemy.State.Value = Tank.TankState.Dead;

            Singleton<LevelManager>.Instance.ClearCurrentLevel();
            _networkManager.SceneManager.LoadScene(Singleton<LevelManager>.Instance.GameOverLevel, LoadSceneMode.Single);
        }
        else if (aliveEnemyCount == 0)
        {
            Singleton<LevelManager>.Instance.ClearCurrentLevel();
            _networkManager.SceneManager.LoadScene(Singleton<LevelManager>.Instance.ScoreLevel, LoadSceneMode.Single);
        }
    }

    public void StartHost(int port)
    {
        // The host listens and connects on the same port.
        _transport.ServerListenPort = port;
        _transport.ConnectPort = port;
        Singleton<LevelManager>.Instance.CurrentLevel.Value = 0;
        ConnectedPlayerCount.Value = 0;

        _networkManager.StartHost();
        StartNetworking();
    }

    public void StartClient(string address, int port)
    {
        _transport.ConnectAddress = address;
        _transport.ServerListenPort = port;
        _transport.ConnectPort = port;
        Singleton<LevelManager>.Instance.CurrentLevel.Value = 0;
        ConnectedPlayerCount.Value = 0;

        _networkManager.StartClient();
        StartNetworking();
    }

    public void Disconnect()
    {
        StopNetworking();
        Singleton<LevelManager>.Instance.CurrentLevel.Value = 0;

        // A host or server disconnects every client except ServerClientId before shutting down.
        if(_networkManager.IsHost || _networkManager.IsServer)
            foreach (ulong key in _networkManager.ConnectedClients.Values.Select(x => x.ClientId).Except(new ulong[] { _transport.ServerClientId}).ToList())
                _networkManager.DisconnectClient(key);

        _networkManager.Shutdown();
    }

    public void StartSingleplayer()
    {
      // Unity's integer Range excludes the upper bound, so the port falls in 10000 to 49999.
      StartHost(UnityEngine.Random.Range(10000, 50000));
      StartGame();
    }

    private void StartNetworking()
    {
        _networkManager.SceneManager.OnLoadEventCompleted += OnLoadCompleted;
    }

    private void StopNetworking()
    {
        _networkManager.SceneManager.OnLoadEventCompleted -= OnLoadCompleted;
    }

    private void OnClientConnected(ulong id)
    {
        _connectedPlayerCount.Value++;
    }

    private void OnClientDisconnected(ulong id)
    {
        _connectedPlayerCount.Value--;
    }

    public void OnLoadCompleted(string sceneName, LoadSceneMode loadSceneMode, List<ulong> clientsCompleted, List<ulong> clientsTimedOut)
    {
        Debug.Log("Loading Scene " + sceneName);
        // Scenes not in LevelNames, such as menu or result scenes, skip map generation and
        // spawning.
        if (!Singleton<LevelManager>.Instance.LevelNames.Contains(sceneName))
            return;

        // Runs before the server check, so clients also build the map from the seed already
        // applied to Random.
        Singleton<LevelManager>.Instance.GetComponent<MapLoader>().GenerateLevel();

        if (!_networkManager.IsServer)
            return;
        Singleton<LevelManager>.Instance.LoadCurrentLevelSettings();
      Debug.Log($"Spawning {clientsCompleted.Count} players.");
        int index = 0;
        // Only clients that completed the load get a tank; timed-out clients get none.
        foreach (ulong clientID in clientsCompleted)
        {
          SpawnPlayer(clientID, index++);
        }
          Observable.Timer(TimeSpan.FromSeconds(clientWaitDuration)).Subscribe(x =>
          {
            List<Vector3> enemySpawnPositions = Singleton<LevelManager>.Instance.CurrentLevelSettings.Value.enemySpawnLocations.Select(a => a.position).ToList();
            List<int> enemyTypes = Singleton<LevelManager>.Instance.CurrentLevelSettings.Value.enemyTypes;
            Transform[] playerSpawnLocations = Singleton<LevelManager>.Instance.CurrentLevelSettings.Value.playerSpawnLocations;
            // Enemy spawn points are sorted by squared distance to the first player spawn, and at
            // most 50 are kept.
            List<Vector3> nearestEnemySpawnPositions = enemySpawnPositions.OrderBy(i => (i - playerSpawnLocations[0].position).sqrMagnitude).Take(MaxEnemyCount).ToList();
            for (int i = 0; i < nearestEnemySpawnPositions.Count; i++)
            {
              Vector3 position = nearestEnemySpawnPositions[i];
              // enemyTypes is indexed in step with the sorted positions, so it needs at least as
              // many entries as positions used.
              int type = enemyTypes[i];
              // Each enemy waits another 0.07 s. For example, i = 9 spawns 0.63 s after this inner
              // timer starts, which is itself clientWaitDuration after the load.
              Observable.Timer(TimeSpan.FromSeconds(EnemySpawnDelay*i)).Subscribe(p => SpawnEnemy(position, type)).AddTo(this);
            }
          }).AddTo(this);
    }
}
