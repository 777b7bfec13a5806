using Unity.Netcode;
using Unity.Netcode.Components;
using UnityEngine;
using UniRx;
using UniRx.Triggers;

// This class holds the synchronization data and logic of a player/tank
public class NetworkPlayer : NetworkBehaviour
{
    // Synchronization variables (only the server can write to Score, the owner writes the others, everyone can read)
    public NetworkVariable<int> Score = new NetworkVariable<int>();
    /// <summary>
    /// Owner-write variables: each owner pushes its own tank's state, and every other peer only
    /// reads it.
    /// </summary>
    public NetworkVariable<float> TowerAngle = new NetworkVariable<float>(0.0f, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Owner);
    public NetworkVariable<int> ActualLives = new NetworkVariable<int>(0, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Owner);
    public NetworkVariable<Vector3> TankPosition = new NetworkVariable<Vector3>(Vector3.zero, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Owner);
    public NetworkVariable<Vector3> TankRotation = new NetworkVariable<Vector3>(Vector3.zero, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Owner);

    // These components are attached in the display prefab, they are retrieved on OnNetworkSpawn to prevent null reference issues
    private Player _player;
    private Tank _playerTank;
    private NetworkTransform _transform;
    private SimpleTowerControls _towerControls;
    private Rigidbody _rigidBody;

    // SerializeField allows us to set these in the Unity editor
    [SerializeField] private Texture2D _crossHair;
    [SerializeField] private LineRenderer _lineRenderer;

    // Tank object of this player
    public Tank Tank
    {
        // Null until OnNetworkSpawn has run.
        get
        {
            return _playerTank;
        }
    }

    // OnNetworkSpawn instead of Awake or Start because we're dealing with networking
    public override void OnNetworkSpawn()
    {
        // Get the components
        _player = GetComponent<Player>();
        _playerTank = GetComponent<Tank>();
        _transform = GetComponent<NetworkTransform>();
        _rigidBody = GetComponent<Rigidbody>();

        // Client
        if (IsClient)
        {
            // Owner, also client v
            if (IsOwner)
            {
                // Register as current player
                MultiplayerManager.Instance.CurrentPlayer = _playerTank;

                // Set the controls and give the player tank its camera
                PlayerControls controls = gameObject.AddComponent<PlayerControls>();
                controls.player = this;
                _playerTank.MovementRotateStep = 22.5f; // Discrete movement is best in multiplayer
                CameraFollow cameraFollow = Camera.main.GetComponent<CameraFollow>();
                // Without a CameraFollow on the main camera, the tank is simply not followed.
                if (cameraFollow != null) cameraFollow.target = gameObject;

                // Add tower controls (towers are in the component tank script so they can be used by enemy and player tanks)
                _towerControls = gameObject.AddComponent<SimpleTowerControls>();
                _towerControls.crossHair = _crossHair;
                _towerControls.lineRenderer = _lineRenderer;

                // UniRx allows us to observe the values easily by subscribing to them
                // When a new value is got from the observable the lambda function will be called
                // Otherwise they would have to be read every update which is a lot more boilerplate
                // .AddTo() automatically unsubscribes when the object is destroyed
                _playerTank.TankShot.Subscribe(x => ShootServerRpc()).AddTo(this);
                // Position and rotation are copied every physics step. This is what other peers
                // receive through the owner-write variables.
                _playerTank.FixedUpdateAsObservable().Subscribe(x =>
                {
                    TankPosition.Value = _playerTank.transform.position;
                    TankRotation.Value = _playerTank.transform.rotation.eulerAngles;
                }).AddTo(this);
                // Tower angle and lives are forwarded whenever the tank's reactive values change.
                _playerTank.TowerAngle.Subscribe(x => TowerAngle.Value = x).AddTo(this);
                _playerTank.ActualLives.Subscribe(x => ActualLives.Value = x).AddTo(this);
            }
            // Not owner, client v
            else
            {
                // Subscribe to a change
                TowerAngle.OnValueChanged += OnTowerAngleChanged;
                // Non-owners apply incoming values to their local copy of the tank. These handlers
                // are removed again in OnNetworkDespawn.
                ActualLives.OnValueChanged += OnActualLivesChanged;
                TankPosition.OnValueChanged += OnPositionChanged;
                TankRotation.OnValueChanged += OnRotationChanged;
            }
        }

        // Server
        if (IsServer)
        {
            // Server score is managed by score in normal Player script
            // Once player score is changed we move the information over to the network variable Score
            _player.Score.Subscribe(x => Score.Value = x).AddTo(this);

            // A tank owned by the server writes ActualLives itself. Lives of a remote player's
            // tank can only be written by its owner, so the server sends them by RPC.
            if (!IsOwner)
            {
                // Sync actual lives to client
                _playerTank.ActualLives.Subscribe(x =>
                {
                    // if the value differs from the client we write it to them
                    if (ActualLives.Value != x) SetPlayerLivesClientRpc(x);
                }).AddTo(this);
            }

            // We observe the tank state change events on the server so we can destroy the object after the explosion is over
            _playerTank.State.Where(x => x == Tank.TankState.Dead).Subscribe(x =>
            {
                // Destruction waits for the explosion duration. For example, a duration of 2
                // destroys the tank 2 s after it turns Dead.
                Observable.Timer(System.TimeSpan.FromSeconds(SettingsManager.Instance.PrivateSettings.Value.explosionSettings.duration))
                .Subscribe(a => Destroy(_playerTank.gameObject))
                .AddTo(this);
            }).AddTo(this);
        }
        else
        {
            // Respond to a change in Score on the client
            Score.OnValueChanged += OnScoreChanged;
        }

        // Base is called after the components and subscriptions are set up.
        base.OnNetworkSpawn();
    }

    public override void OnNetworkDespawn()
    {
        base.OnNetworkDespawn();

        // Unregister player
        if (IsOwner) MultiplayerManager.Instance.CurrentPlayer = null;

        // Mirrors OnNetworkSpawn, where only a non-server peer adds OnScoreChanged.
        if (!IsServer)
        {
            // Unbind value change
            Score.OnValueChanged -= OnScoreChanged;
        }

        // Same condition under which these handlers were added, so each added handler is removed
        // exactly once.
        if (IsClient && !IsOwner)
        {
            TowerAngle.OnValueChanged -= OnTowerAngleChanged;
            ActualLives.OnValueChanged -= OnActualLivesChanged;
            TankPosition.OnValueChanged -= OnPositionChanged;
            TankRotation.OnValueChanged -= OnRotationChanged;
        }
    }

    // Client RPCs are called from the server and executed on the client(s) that the server chooses
    [ClientRpc]
    private void SetPlayerLivesClientRpc(int value)
    {
        // Client part of execution
        // Skip everything if we're not listening
        if (NetworkManager == null || !NetworkManager.IsListening) return;

        // Skip if we're not the owner
        if (!IsOwner) return;

        // Actual execution of the function (set lives)
        _playerTank.ActualLives.Value = value;
    }

    // Callback bound to a value change event above
    private void OnScoreChanged(int previous, int current)
    {
        // _player is assigned in OnNetworkSpawn. The check skips the update when no Player
        // component was found.
        if (_player != null)
        {
            _player.Score.Value = current;
        }
    }

    // Callback bound to a value change event above
    private void OnTowerAngleChanged(float previous, float current)
    {
        if (_playerTank != null)
        {
            _playerTank.TowerLookAt(current);
        }
    }

    // Callback bound to a value change event above
    private void OnActualLivesChanged(int previous, int current)
    {
        if (_playerTank != null)
        {
            // Writing the local tank's value lets its own subscribers react as they would on the
            // owner.
            _playerTank.ActualLives.Value = current;
        }
    }

    // Callback bound to a value change event above
    private void OnPositionChanged(Vector3 previous, Vector3 current)
    {
        if (_playerTank != null)
        {
            // The position is set directly with no interpolation, so the tank jumps to each
            // received value.
            _playerTank.transform.position = current;
        }
    }

    // Callback bound to a value change event above
    private void OnRotationChanged(Vector3 previous, Vector3 current)
    {
        if (_playerTank != null)
        {
            // Rotation travels as Euler angles and is rebuilt here as a quaternion.
            _playerTank.transform.rotation = Quaternion.Euler(current);
        }
    }

    // The other kind of server RPCs which is called from the client and executed on the server
    [ServerRpc]
    private void ShootServerRpc()
    {
        // Server part of execution
        // Skip everything if we're not listening
        if (NetworkManager == null || !NetworkManager.IsListening) return;

        // Actual execution of the function (shooting)
        MultiplayerManager.Instance.SpawnBullet(_playerTank);
    }

    // This is executed by the physics engine (OnTriggerEnter) and handled only on the server
    private void OnTriggerEnter(Collider other)
    {
        // Only the server applies bullet hits, so each hit is counted once.
        if (IsServer)
        {
            // Check if collider of something entering our collider is a bullet
            if (other.gameObject.tag == "Bullet")
            {
                // Bullet script has reference to the tank that shot it allowing us to avoid self harm
                Bullet bullet = other.GetComponent<Bullet>();
                // Bullets with no owner, or fired by this tank, neither damage it nor get
                // destroyed.
                if (bullet.owner != null && bullet.owner != _playerTank)
                {
                    // Destroy the bullet
                    Destroy(other.gameObject);

                    // Damage the tank
                    _playerTank.Damage(1);
                }
            }
        }
    }

    // Our tank would still lose velocity and angular velocity upon collisions unless we negate it.
    private void FixedUpdate()
    {
        // _rigidBody is set in OnNetworkSpawn, and FixedUpdate can run before that.
        if (_rigidBody != null)
        {
            _rigidBody.angularVelocity = Vector3.zero;
            _rigidBody.velocity = Vector3.zero;
        }
    }
}
