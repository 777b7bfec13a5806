using Unity.Netcode.Components;
using Unity.Netcode;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// Syncs an enemy tank. The server mirrors its local Tank into network variables, and clients apply
/// them back onto their copy.
/// </summary>
public class NetworkEnemy : NetworkBehaviour
{
    private Player _player;
    private Tank _playerTank;
    private NetworkTransform _transform;
    public NetworkVariable<float> TowerAngle = new(0f, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Owner);
    public NetworkVariable<int> ActualLives = new(0, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Owner);
    public NetworkVariable<Vector3> TankPosition = new(readPerm: NetworkVariableReadPermission.Everyone, writePerm: NetworkVariableWritePermission.Server);
    public NetworkVariable<Vector3> TankRotation = new(readPerm: NetworkVariableReadPermission.Everyone, writePerm: NetworkVariableWritePermission.Server);

    public override void OnNetworkSpawn()
    {
        _player = GetComponent<Player>();
        _playerTank = GetComponent<Tank>();
        _transform = GetComponent<NetworkTransform>();

        if (IsServer)
        {
            _playerTank.TankShot.Subscribe((x => ShootServerRpc())).AddTo(this);
            _playerTank.TowerAngle.Subscribe((x => TowerAngle.Value = x)).AddTo(this);
            // Position and rotation are sent every physics step. Rotation travels as Euler angles
            // and is rebuilt with Quaternion.Euler on clients.
            _playerTank.FixedUpdateAsObservable().Subscribe((x =>
            {
                TankPosition.Value = _playerTank.transform.position;
                TankRotation.Value = _playerTank.transform.rotation.eulerAngles;
            })).AddTo(this);
            _playerTank.ActualLives.Subscribe((x => ActualLives.Value = x)).AddTo(this);
            // On death, the object is destroyed only after the explosion duration, so the effect
            // can play.
            _playerTank.State.Where((x => x == Tank.TankState.Dead)).Subscribe((x =>
            {
                Observable.Timer(System.TimeSpan.FromSeconds(Singleton<SettingsManager>.Instance.PrivateSettings.Value.explosionSettings.duration)).Subscribe((a => Object.Destroy(_playerTank.gameObject))).AddTo(this);
            } )).AddTo(this);
        }
        else
        {
            // Clients only listen. OnNetworkDespawn removes these handlers under the same IsServer
            // check.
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
        if (IsServer)
            return;
        TowerAngle.OnValueChanged -= OnTowerAngleChanged;
        ActualLives.OnValueChanged -= OnActualLivesChanged;
        TankPosition.OnValueChanged -= OnPositionChanged;
        TankRotation.OnValueChanged -= OnRotationChanged;
    }

    private void OnTowerAngleChanged(float previous, float current)
    {
        if (_playerTank != null)
            _playerTank.TowerLookAt(current);
    }

    private void OnActualLivesChanged(int previous, int current)
    {
        if (_playerTank != null)
            _playerTank.ActualLives.Value = current;
    }

    private void OnPositionChanged(Vector3 previous, Vector3 current)
    {
        if (_playerTank != null)
            _playerTank.transform.position = current;
    }

    private void OnRotationChanged(Vector3 previous, Vector3 current)
    {
        if (_playerTank != null)
            _playerTank.transform.rotation = Quaternion.Euler(current);
    }

    [ServerRpc]
    private void ShootServerRpc()
    {
        MultiplayerManager.Instance.SpawnBullet(_playerTank);
    }

    /// <summary>
    /// Hits are resolved only on the server. Ownerless bullets and the tank's own bullets are
    /// ignored.
    /// </summary>
    private void OnTriggerEnter(Collider other)
    {
        if (!IsServer || other.gameObject.tag != "Bullet")
            return;

        Bullet component = other.GetComponent<Bullet>();
        if (component.owner == null || (Object) component.owner == (Object) _playerTank)
            return;

        Player component1 = component.owner.GetComponent<Player>();
        // A hit scores reflections plus one, so a bullet that bounced twice gives 3. A shooter
        // without a Player gets nothing.
        if (component1 != null)
            component1.Score.Value += component.GetNumReflections() + 1;
        Destroy(other.gameObject);
        _playerTank.Damage(1);
    }
}
