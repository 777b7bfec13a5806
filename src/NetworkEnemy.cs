/*
 * Mirrors an enemy tank between server and clients. On the server it copies tower angle and lives
 * into network variables, and writes position and rotation on every physics step. It also spawns
 * bullets when the tank shoots and destroys the tank after the explosion duration once it is Dead.
 * Clients apply each incoming value to their local Tank, and bullet hits are resolved only on the
 * server.
 */
using Unity.Netcode.Components;
using Unity.Netcode;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.Serialization;

public class NetworkEnemy : NetworkBehaviour
{
    private Player _player;
    private Tank _tank;
    private NetworkTransform _transform;
    /// <summary>
    /// SpawnEnemy calls Spawn without a client, so the server owns the object and these
    /// owner-writable values are written there.
    /// </summary>
    public NetworkVariable<float> TowerAngle = new(0f, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Owner);
    public NetworkVariable<int> ActualLives = new(0, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Owner);
    public NetworkVariable<Vector3> TankPosition = new(readPerm: NetworkVariableReadPermission.Everyone, writePerm: NetworkVariableWritePermission.Server);
    public NetworkVariable<Vector3> TankRotation = new(readPerm: NetworkVariableReadPermission.Everyone, writePerm: NetworkVariableWritePermission.Server);

    public override void OnNetworkSpawn()
    {
        _player = GetComponent<Player>();
        _tank = GetComponent<Tank>();
        _transform = GetComponent<NetworkTransform>();

        if (IsServer)
        {
            _tank.TankShot.Subscribe(x => ShootServerRpc()).AddTo(this);
            _tank.TowerAngle.Subscribe(x => TowerAngle.Value = x).AddTo(this);
            _tank.FixedUpdateAsObservable().Subscribe(x =>
            {
                TankPosition.Value = _tank.transform.position;
                // Rotation travels as Euler angles, and clients rebuild it with Quaternion.Euler
                // and snap to each value.
                TankRotation.Value = _tank.transform.rotation.eulerAngles;
            }).AddTo(this);
            _tank.ActualLives.Subscribe(x => ActualLives.Value = x).AddTo(this);
            _tank.State.Where(x => x == Tank.TankState.Dead).Subscribe(x =>
            {
                Observable.Timer(System.TimeSpan.FromSeconds(Singleton<SettingsManager>.Instance.PrivateSettings.Value.explosionSettings.duration)).Subscribe(a => Object.Destroy(_tank.gameObject)).AddTo(this);
            }).AddTo(this);
        }
        else
        {
            TowerAngle.OnValueChanged += OnTowerAngleChanged;
            ActualLives.OnValueChanged += OnActualLivesChanged;
            TankPosition.OnValueChanged += OnPositionChanged;
            TankRotation.OnValueChanged += OnRotationChanged;
        }
        base.OnNetworkSpawn();
    }

    public override void OnNetworkDespawn()
    {
        base.OnNetworkDespawn();
        // The server never registered these handlers, so only clients remove them.
        if (IsServer)
            return;
        TowerAngle.OnValueChanged -= OnTowerAngleChanged;
        ActualLives.OnValueChanged -= OnActualLivesChanged;
        TankPosition.OnValueChanged -= OnPositionChanged;
        TankRotation.OnValueChanged -= OnRotationChanged;
    }

    private void OnTowerAngleChanged(float previous, float current)
    {
        if (_tank != null)
            _tank.TowerLookAt(current);
    }

    private void OnActualLivesChanged(int previous, int current)
    {
        if (_tank != null)
            _tank.ActualLives.Value = current;
    }

    private void OnPositionChanged(Vector3 previous, Vector3 current)
    {
        if (_tank != null)
            _tank.transform.position = current;
    }

    private void OnRotationChanged(Vector3 previous, Vector3 current)
    {
        if (_tank != null)
            _tank.transform.rotation = Quaternion.Euler(current);
    }

    [ServerRpc]
    private void ShootServerRpc()
    {
        // Runs on the server, and the bullet takes its prefab, muzzle position and direction from
        // this tank.
        MultiplayerManager.Instance.SpawnBullet(_tank);
    }

    private void OnTriggerEnter(Collider other)
    {
        if (!IsServer || other.gameObject.tag != "Bullet")
            return;

        Bullet bullet = other.GetComponent<Bullet>();
        // Hits from bullets with no owner, or from this tank's own bullets, are ignored.
        if (bullet.owner == null || bullet.owner == _tank)
            return;

        Player shooter = bullet.owner.GetComponent<Player>();
        if (shooter != null)
            shooter.Score.Value += bullet.GetNumReflections() + 1;
        Destroy(other.gameObject);
        _tank.Damage(1);
    }
}
