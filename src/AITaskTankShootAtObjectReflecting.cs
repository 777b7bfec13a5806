/*
 * Aims a tank's turret at a target held in the tree's shared data and fires shots chosen by
 * simulating bouncing trajectories. Evaluate fails when no target is stored and otherwise returns
 * Running. It alternates between waiting out the shoot delay and taking one shot. A shot finds the
 * first waypoint toward the target with A* pathfinding, or uses the target itself when no A*
 * instance is active. It then fans candidate directions around that waypoint, simulates each with
 * Trajectory, fires along the one passing closest to the target, and stores an aim point that
 * later Evaluate calls keep the turret facing.
 */
using System.Collections.Generic;
using System.Linq;
using Pathfinding;
using UnityEngine;
using UniRx;

public class AITaskTankShootAtObjectReflecting : AINode
{
    /// <summary>
    /// Shared-data key for the aim point written after each shot; Evaluate prefers it over the raw
    /// target so the turret holds the chosen direction until the next shot.
    /// </summary>
    public static string AimTargetTitle = "aimtarget";
    Tank _owner;
    float _lerpSpeed;
    Vector3 _targetPosition;

    float _turretRotationOffset = 10;
    int _turrentRotationSteps = 3;

    float _waitTimeSeconds = 1;
    float _waitCounter;
    bool _waiting;
    bool _shooting;

    public AITaskTankShootAtObjectReflecting(Tank owner, int turrentRotationSteps, float turretRotationOffset, float lerpSpeed, AITree tree) : base(tree)
    {
        _owner = owner;
        _turretRotationOffset = turretRotationOffset;
        _turrentRotationSteps = turrentRotationSteps;

        // Starts from the current delay; the subscription below keeps it in step with later
        // changes, and AddTo(tree) ends the subscription with the tree.
        _waitTimeSeconds = _owner.ActualShootDelay.Value;

        _lerpSpeed = lerpSpeed;
        _owner.ActualShootDelay.Subscribe(x =>
        {
            _waitTimeSeconds = x;
        }).AddTo(tree);
    }

    public override AINodeState Evaluate()
    {
        Transform target = GetData(AITaskCheckObjectInRadius.TargetTitle) as Transform;
        Vector3? aimTarget = GetData(AimTargetTitle) as Vector3?;

        if (target == null)
        {
            state = AINodeState.Failure;
            return state;
        }

        // Flattened to the owner's height so turret aiming and the fallback path stay on the
        // tank's horizontal plane.
        Vector3 targetPosition = new Vector3(target.position.x, _owner.transform.position.y, target.position.z);

        _targetPosition = aimTarget == null ? targetPosition : aimTarget.Value;
        _owner.TowerLookAt(_targetPosition);

        // Two-phase cycle: while waiting, frame time accumulates until the delay passes, and the
        // next frame starts a shot. For example, a 1 s delay at 0.02 s per frame waits 50 frames.
        // The shot resets the counter and sets waiting again.
        if (_waiting)
        {
            _waitCounter += Time.deltaTime;
            if (_waitCounter >= _waitTimeSeconds)
            {
                _waiting = false;
            }
        }
        else if (!_shooting)
        {
            _shooting = true;
            CalculatePathfoundDirection(targetPosition);
        }

        state = AINodeState.Running;
        return state;
    }

    void CalculatePathfoundDirection(Vector3 targetPos)
    {
        if (AstarPath.active == null)
        {
            CalculateBestDirection(targetPos, targetPos);
            return;
        }

        // The callback takes vectorPath[1], the first point after the start, as the direction to
        // aim around; a path with fewer than two points falls back to the target itself.
        ABPath p = ABPath.Construct(_owner.transform.position, targetPos, (path) =>
        {
            var pathRslt = path.vectorPath;

            Vector3 pathTarget = pathRslt.Count < 2 ? targetPos : pathRslt[1];
            CalculateBestDirection(pathTarget, targetPos);
        });
        AstarPath.StartPath(p);
        // Forces the path to finish now, so the callback fires the shot within this call and in
        // the same frame.
        AstarPath.BlockUntilCalculated(p);
    }

    void CalculateBestDirection(Vector3 pathfoundPos, Vector3 targetPos)
    {
        Vector3 ownerPos = _owner.transform.position;
        Vector3 pathFoundNormalized = (targetPos - ownerPos).normalized;
        Vector3 nav = (pathfoundPos - ownerPos).normalized;
        // Each candidate holds a rotation, a unit direction, a distance to fill in later (MaxValue
        // until scored) and a label for the log.
        var checkDirections = new List<(Quaternion direction, Vector3 dirNorm, float distance, string title)>();
        var fwd = Quaternion.LookRotation(_owner.TowerForward, Vector3.up);
        var pathFoundDir = Quaternion.LookRotation(pathFoundNormalized, Vector3.up);
        var nvdir = Quaternion.LookRotation(nav, Vector3.up);
        
        // "Middle" points at the path's first waypoint and "Target" points straight at the target;
        // around an obstacle these differ.
        checkDirections.Add((nvdir, nav, float.MaxValue, "Middle"));
        checkDirections.Add((pathFoundDir, pathFoundNormalized, float.MaxValue, "Target"));

        // Gives nav in nvdir's local space, about (0,0,1), so each fan rotation below turns it
        // into a world direction offset from nav.
        Vector3 fwdInNavSpace = Quaternion.Inverse(nvdir) * nav;

        // Adds steps rotations on each side of nav. For example, 3 steps at a 5° offset give +5,
        // +10, +15 and −5, −10, −15 degrees, which makes 8 candidates together with the two above.
        for (int i = 1; i < _turrentRotationSteps + 1; ++i)
        {
            var qrt = nvdir * Quaternion.Euler(Vector3.up * _turretRotationOffset * i);
            var dir = qrt * fwdInNavSpace;
            checkDirections.Add((qrt, dir, float.MaxValue, i.ToString()));
        }

        for (int i = -1; i > -_turrentRotationSteps - 1; --i)
        {
            var qrt = nvdir * Quaternion.Euler(Vector3.up * _turretRotationOffset * i);
            var dir = qrt * fwdInNavSpace;
            checkDirections.Add((qrt, dir, float.MaxValue, i.ToString()));
        }

        Trajectory trajectory = new Trajectory();
        // The muzzle offset in turret-local space, so it can be rotated to each candidate heading
        // and each simulated shot starts from where the muzzle would be.
        Vector3 muzzleDelta = Quaternion.Inverse(fwd) * (_owner.MuzzlePosition - ownerPos);

        // Each candidate is simulated up to the tank's max shot distance and reflection count and
        // scored by the closest approach of its polyline to the target. OrderBy is stable, so on a
        // tie the earlier entry wins, with Middle first.
        var (chosenDirection, chosenDirNorm, chosenDistance, chosenTitle) = checkDirections
            .Select(x => {
                Vector3[] pathPositions = trajectory.CalculateTrajectory(ownerPos + (x.direction * muzzleDelta), x.dirNorm, _owner.MaxShotDistance.Value, _owner.MaxReflections.Value);
                float distance = MultilinePointDist(pathPositions, targetPos);

                return (x.direction, x.dirNorm, distance, x.title);
            })
            .OrderBy(x => x.distance)
            .First();

        // A point 5 units out along the chosen direction; only its direction matters for
        // TowerLookAt.
        Vector3 targetPosition = ownerPos + chosenDirNorm * 5;

        Debug.Log($"Shooting at {chosenTitle} with {chosenDistance}");

        SetData(AimTargetTitle, targetPosition);

        Debug.DrawLine(ownerPos, targetPosition, Color.green);

        _owner.TowerLookAt(targetPosition);
        _owner.TowerShoot();

        _waitCounter = 0f;
        _waiting = true;
        _shooting = false;
    }

    /// <summary>
    /// Shortest distance from pt to any segment of the polyline; with fewer than two points no
    /// segment exists and float.MaxValue is returned.
    /// </summary>
    static float MultilinePointDist(Vector3[] points, Vector3 pt)
    {
        float minDist = float.MaxValue;
        for (int i = 0; i < points.Length - 1; i++)
        {
            Vector3 st = points[i];
            Vector3 end = points[i + 1];

            float newDist = LinePointDist(st, end, pt);

            if (newDist < minDist)
            {
                minDist = newDist;
            }
        }

        return minDist;
    }

    /// <summary>
    /// Distance to the segment, not the infinite line: the projection is clamped to the ends. For
    /// example, st (0,0,0), end (10,0,0), pt (4,0,3) gives dot1 40, dot2 100, t 0.4, projection
    /// (4,0,0) and distance 3. A zero-length segment gives dot1 0, so it falls to st.
    /// </summary>
    static float LinePointDist(Vector3 st, Vector3 end, Vector3 pt)
    {
        Vector3 lineVector = end - st;
        Vector3 endSt = pt - st;

        float dot1 = Vector3.Dot(lineVector, endSt);
        float dot2 = Vector3.Dot(lineVector, lineVector);

        Vector3 projectPoint;
        if (dot1 <= 0)
        {
            projectPoint = st;
        } 
        else if (dot1 >= dot2)
        {
            projectPoint = st + lineVector;
        }
        else
        {
            var t = dot1 / dot2;
            var tVector = new Vector3(lineVector.x * t, lineVector.y * t, lineVector.z * t);
            projectPoint = st + tVector;
        }

        return (pt - projectPoint).magnitude;
    }
}
