/*
 * Tank state, stats and damage are reactive values, driving physics movement, turret aiming and
 * shooting events. In Awake each Base value is copied into its Actual counterpart and pushed there
 * again on every later change. Damage feeds TankDamaged, which lowers ActualLives; dropping to
 * zero or below triggers Kill, which hands the parts to physics and explodes them a frame later.
 * Every public action returns early unless State is Active, so a dead tank ignores input.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UniRx;

public class Tank : MonoBehaviour
{
    public enum TankState
    {
        Reserved,
        Active,
        Dead,
    }
    /// <summary>
    /// Starts as Active; Kill is the shown code's only writer and sets Dead.
    /// </summary>
    public ReactiveProperty<TankState> State { get; } = new ReactiveProperty<TankState>(TankState.Active);

    [SerializeField] private List<GameObject> parts = null;
    [SerializeField] private List<GameObject> bulletPrefabs = null;
    [SerializeField] private Transform tower = null;
    [SerializeField] private Transform muzzle = null;
    [SerializeField] private Transform trajectoryOrigin = null;

    [SerializeField] private FloatReactiveProperty rotateSpeed = new FloatReactiveProperty(50f);
    private FloatReactiveProperty towerAngle = new FloatReactiveProperty();
    [SerializeField] private FloatReactiveProperty baseShootDelay = new FloatReactiveProperty(2f);
    private FloatReactiveProperty actualShootDelay = new FloatReactiveProperty();
    /// <summary>
    /// Snapping step in degrees for ConvertStepInput; 45 gives eight allowed driving directions.
    /// </summary>
    [SerializeField] private float movementRotateStep = 45f;
    [SerializeField] private FloatReactiveProperty baseSpeed = new FloatReactiveProperty(10f);
    private FloatReactiveProperty actualSpeed = new FloatReactiveProperty();
    [SerializeField] private IntReactiveProperty baseLives = new IntReactiveProperty(1);
    private IntReactiveProperty actualLives = new IntReactiveProperty();
    /// <summary>
    /// Damage pushes amounts here and the subscription in Awake turns them into lost lives.
    /// </summary>
    private Subject<int> tankDamaged = new Subject<int>();
    /// <summary>
    /// Emits on each accepted TowerShoot; subscribers do the actual firing.
    /// </summary>
    private Subject<Unit> tankShot = new Subject<Unit>();
    [SerializeField] private IntReactiveProperty selectedBulletType = new IntReactiveProperty();
    [SerializeField] private IntReactiveProperty maxReflections = new IntReactiveProperty(2);
    [SerializeField] private FloatReactiveProperty maxShotDistance = new FloatReactiveProperty(30f);
    [SerializeField] private FloatReactiveProperty bulletSpeed = new FloatReactiveProperty(6f);

    private Rigidbody rb;

    public IList<GameObject> BulletPrefabs { get { return bulletPrefabs; } }
    public Vector3 MuzzlePosition { get { return muzzle.position; } }
    public Vector3 trajectoryOriginPosition { get { return trajectoryOrigin.position; } }
    public Vector3 TowerForward { get { return muzzle.forward; } }
    public Vector3 TowerRight { get { return muzzle.right; } }
    public IObservable<float> TowerAngle { get { return towerAngle; } }
    public ReactiveProperty<float> RotateSpeed { get { return rotateSpeed; } }
    public ReactiveProperty<float> BaseShootDelay { get { return baseShootDelay; } }
    public ReactiveProperty<float> ActualShootDelay { get { return actualShootDelay; } }
    public float MovementRotateStep
    {
        get { return movementRotateStep; }
        set { movementRotateStep = value; }
    }
    public ReactiveProperty<float> BaseSpeed { get { return baseSpeed; } }
    public ReactiveProperty<float> ActualSpeed { get { return actualSpeed; } }
    public ReactiveProperty<int> BaseLives { get { return baseLives; } }
    public ReactiveProperty<int> ActualLives { get { return actualLives; } }
    public IObservable<int> TankDamaged { get { return tankDamaged; } }
    public ReactiveProperty<int> SelectedBulletType { get { return selectedBulletType; } }
    public ReactiveProperty<int> MaxReflections { get { return maxReflections; } }
    public ReactiveProperty<float> MaxShotDistance { get { return maxShotDistance; } }
    public ReactiveProperty<float> BulletSpeed { get { return bulletSpeed; } }
    public IObservable<Unit> TankShot { get { return tankShot; } }


    void Awake()
    {
        rb = GetComponent<Rigidbody>();

        // The turret starts aimed at the hull's yaw minus 90 degrees.
        TowerLookAt(transform.rotation.eulerAngles.y - 90f);

        ActualLives.Value = BaseLives.Value;
        ActualShootDelay.Value = BaseShootDelay.Value;
        ActualSpeed.Value = BaseSpeed.Value;

        BaseLives.Subscribe(x =>
        {
            ActualLives.Value = x;
        }).AddTo(this);
        BaseShootDelay.Subscribe(x =>
        {
            ActualShootDelay.Value = x;
        }).AddTo(this);
        BaseSpeed.Subscribe(x =>
        {
            ActualSpeed.Value = x;
        }).AddTo(this);

        // Lives are only reduced while above zero, so further hits on a dead tank change nothing
        // and the log repeats the unchanged value.
        TankDamaged.Subscribe(x =>
        {
            int actualLives = ActualLives.Value;

            if (actualLives > 0)
            {
                actualLives -= x;
                ActualLives.Value = actualLives;
            }

            Debug.Log($"Tank {name} damaged by {x}. Current life is {actualLives}.");

        }).AddTo(this);

        // A ReactiveProperty subscription fires at once with the current value, so a tank whose
        // base lives are zero or less is killed during Awake.
        ActualLives.Subscribe(x =>
        {
            if (x <= 0)
            {
                Kill();
            }
        }).AddTo(this);

        State.Subscribe(x =>
        {
            Debug.Log($"Tank {name} state updated to {x}");
        }).AddTo(this);
    }

    public void TowerShoot()
    {
        if (State.Value != TankState.Active)
        {
            return;
        }

        tankShot.OnNext(new Unit());
    }

    /// <param name="target">in world space</param>
    public void TowerLookAt(Vector3 target)
    {
        if (State.Value != TankState.Active)
        {
            return;
        }

        // The target is flattened to the tower's height so the turret only yaws.
        target = new Vector3(target.x, tower.position.y, target.z);
        target = target - tower.position;

        // A target at the tower's own position gives a zero vector, which LookRotation cannot use,
        // so the turret is left as it is.
        if (target.sqrMagnitude > 0.0001f)
        {
            TowerLookAt(Quaternion.LookRotation(target.normalized, Vector3.up));
        }
    }

    public void TowerLookAt(float angle)
    {
        if (State.Value != TankState.Active)
        {
            return;
        }

        TowerLookAt(Quaternion.AngleAxis(angle, Vector3.up));
    }

    public void MoveInDirection(Vector2 direction)
    {
        // Movement scales by Time.fixedDeltaTime, so each call covers one physics step.
        if (direction == Vector2.zero || rb == null || State.Value != TankState.Active)
        {
            return;
        }

        Debug.DrawLine(tower.transform.position, tower.transform.position + new Vector3(direction.x, 0, direction.y), Color.blue);

        float rotateSpeed = RotateSpeed.Value;

        direction = ConvertStepInput(direction);

        Debug.DrawLine(tower.transform.position, tower.transform.position + new Vector3(direction.x, 0, direction.y), Color.red);

        var directionVector3 = new Vector3(direction.x, 0f, direction.y);

        // A direction more than 90 degrees off the nose is reached by facing away from it and
        // driving in reverse instead of turning around.
        if (Vector3.Angle(transform.forward, directionVector3) > 90)
        {
            // With rotateSpeed 50 and a 0.02 s fixed step the hull turns at most 1 degree per
            // call.
            rb.MoveRotation(Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(-directionVector3), rotateSpeed * Time.fixedDeltaTime));
        }
        else
        {
            rb.MoveRotation(Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(directionVector3), rotateSpeed * Time.fixedDeltaTime));
        }

        // The tank only translates once within 5 degrees of the direction, forward or reversed, so
        // it turns in place first.
        if (Vector3.Angle(transform.forward, directionVector3) <= 5 ||
            Vector3.Angle(transform.forward, directionVector3) >= 175)
        {
            // The magnitude of the snapped direction, at most 1, scales the speed, so a partial
            // stick gives partial speed.
            rb.MovePosition(transform.position + (directionVector3) * Time.fixedDeltaTime * ActualSpeed.Value);
        }

        Debug.DrawRay(transform.position, directionVector3, Color.magenta);
    }

    private void TowerLookAt(Quaternion rotation)
    {
        if (State.Value != TankState.Active)
        {
            return;
        }

        tower.rotation = rotation;

        // The reported angle is read before the extra model rotation below, so TowerAngle is the
        // look yaw rather than the final transform's yaw.
        var angle = rotation.eulerAngles.y;
        towerAngle.Value = angle;

        tower.transform.Rotate(new Vector3(0f, 90f, 180f));
    }

    private void Kill()
    {
        // The hull's own body goes first so only the parts react to the explosion.
        Destroy(rb);

        foreach (var part in parts)
        {
            if (part.GetComponent<Rigidbody>() == null)
            {
                part.AddComponent<Rigidbody>();
                // Parts that already have a Rigidbody keep their collider settings unchanged.
                part.GetComponent<Collider>().isTrigger = false;
            }
        }

        State.Value = TankState.Dead;

        gameObject.GetComponent<Collider>().enabled = false;

        // The explosion waits one frame after the parts get their new Rigidbody components.
        Observable.NextFrame(FrameCountType.Update).Subscribe(_ =>
        {
            Explode();
        }).AddTo(this);
    }

    private void Explode()
    {
        var origin = transform.position;
        var explosionSettings = Singleton<SettingsManager>.Instance.PrivateSettings.Value.explosionSettings;
        foreach (var part in parts)
        {
            var rb = part.GetComponent<Rigidbody>();
            if (rb == null)
            {
                Debug.LogError($"Part {part.name} doesn't have a rigid body.");
            }

            rb.AddExplosionForce(explosionSettings.force, origin, explosionSettings.radius, explosionSettings.upMultiplier, ForceMode.Impulse);
        }
    }

    /// <summary>
    /// Snaps a stick direction to the nearest multiple of MovementRotateStep around +Z, clockwise
    /// seen from above, and clamps its length to 1.
    /// </summary>
    private Vector2 ConvertStepInput(Vector2 vector)
    {
        float magnitude = vector.magnitude;

        vector.Normalize();

        var vector3 = new Vector3(vector.x, 0f, vector.y);
        float angle = Vector3.SignedAngle(Vector3.forward, vector3, Vector3.up);
        int totalStepCount = (int)(360f / MovementRotateStep);

        // With step 45, eight steps: angle 45 gives 1.25, rounds to 1, so 45 degrees; angle -170
        // gives -3.53, rounds to -4, and (-4+8)%8 = 4 gives 180. The +0.25 shifts each boundary by
        // a quarter step, so 12 degrees already snaps to 45.
        vector3 = Quaternion.AngleAxis((Mathf.RoundToInt(angle / MovementRotateStep + 0.25f) + totalStepCount) % totalStepCount * MovementRotateStep, Vector3.up) * Vector3.forward * Mathf.Min(magnitude, 1f);

        return new Vector2(vector3.x, vector3.z);
    }

    public void Damage(int power)
    {
        tankDamaged.OnNext(power);
    }
}
