/*
 * Tank patrol that follows paths from an external path calculator between random waypoints.
 * Evaluate pauses a second at each waypoint and requests a path when none is held. It steers the
 * tank node by node with MoveInDirection, aiming the tower at the waypoint, and moves to the next
 * waypoint on arrival. Paths arrive through a callback that may run later, so _path and
 * _isCalculatingPath are shared state between Evaluate and CalculatePath. A stall check skips to
 * the next waypoint when the tank covers too little ground. It always reports Running.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class AITaskTankPatrol : AINode
{
    private Tank _owner;
    private Transform _transform;
    private float _radius;
    private int _positions;
    public float speed;

    /// <summary>
    /// These getters return the arrays themselves, not copies.
    /// </summary>
    public Vector3[] Waypoints { get => _waypoints; }
    private Vector3[] _waypoints;

    public Vector3[] Path { get => _path; }
    private Vector3[] _path;
    
    /// <summary>
    /// True from a path request until its callback runs. While it is set and no path is held,
    /// Evaluate leaves the tank in place.
    /// </summary>
    private bool _isCalculatingPath = false;
    private CalculatePathDelegate _pathDelegate;

    public int CurrentWaypointIndex { get => _currentWaypointIndex; }
    private int _currentWaypointIndex;

    public int CurrentPathIndex { get => _currentPathIndex; }
    private int _currentPathIndex;

    /// <summary>
    /// Arrival tolerance in world units for waypoints and path nodes.
    /// </summary>
    private float epsilon = 0.1f;
    private float _waitTimeSeconds = 1f;
    private float _waitCounter;
    private bool _waiting;

    /// <summary>
    /// Stall detection state: the position at the previous movement frame, the distance summed
    /// since the last check, and the time since that check.
    /// </summary>
    private Vector3 _oldNavigationPosition;
    private float _deltaPosition = 0f;
    private float _positionDeltaTime = 0f;
    private float _minAllowedTravelledDistance;
    private float _pathResetTime;

    public AITaskTankPatrol(Tank owner, CalculatePathDelegate pathDelegate, float minAllowedTravelledDistance, float pathResetTime, float patrolRadius, int positionCount, float speed, AITree tree) : base(tree)
    {
        _owner = owner;
        _pathDelegate = pathDelegate;
        _minAllowedTravelledDistance = minAllowedTravelledDistance;
        _pathResetTime = pathResetTime;
        _transform = owner.transform;
        _radius = patrolRadius;
        this.speed = speed;
        _oldNavigationPosition = owner.transform.position;
        _deltaPosition = 0f;
        _positionDeltaTime = 0f;
        GenerateWaypoints(positionCount);
        
    }

    /// <summary>
    /// Replaces all waypoints with count new ones. Each candidate is a random point within the
    /// patrol radius of the tank's current position, truncated to whole x and z with y set to 0. It
    /// is kept only if a downward ray from 3 units above hits something neither on the Reflect
    /// layer nor tagged Reflect. Otherwise it draws again, until every slot passes.
    /// </summary>
    public void GenerateWaypoints(int count)
    {
        _positions = count;
        _waypoints = new Vector3[_positions];
        
        for (int position = 0; position < _positions; position++)
        {
            bool validWaypoint = false;
            do
            {
                Vector2 randPos = Random.insideUnitCircle * _radius;
                Vector3 waypoint = _transform.position + new Vector3(randPos.x, 0, randPos.y);
                // The casts truncate toward zero, so x 3.7 and z -2.4 become 3 and -2.
                waypoint = new Vector3((int)waypoint.x, 0, (int)waypoint.z);
                if (Physics.Raycast(waypoint + Vector3.up * 3f, -Vector3.up, out RaycastHit hit) && hit.transform.gameObject.layer != LayerMask.NameToLayer("Reflect") && hit.transform.gameObject.tag != "Reflect")
                {
                    validWaypoint = true;
                    _waypoints[position] = waypoint;
                }
            } while (!validWaypoint);
            
        }
    }

    public override AINodeState Evaluate()
    {
        // Heights are replaced by the tank's current y, so movement and arrival tests work on the
        // x/z plane.
        float y = _transform.position.y;
        if (_waiting)
        {
            _waitCounter += Time.fixedDeltaTime;
            if (_waitCounter >= _waitTimeSeconds)
            {
                _waiting = false;
            }
        }
        else if (_path == null && _isCalculatingPath)
        {
            // A request is pending and no path is held yet, so the tank does not move this frame.
            _waitCounter += Time.fixedDeltaTime;
        }
        else
        {
            Vector3 currentPosition = _transform.position;

            // Distance is summed frame by frame, so back-and-forth motion also adds to the total.
            _deltaPosition += (currentPosition - _oldNavigationPosition).magnitude;
            _oldNavigationPosition = currentPosition;

            _positionDeltaTime += Time.fixedDeltaTime;
            // Every _pathResetTime seconds the total is compared and reset. With reset time 2 and
            // minimum 1, a tank that moved only 0.6 units in 2 s counts as stuck: it pauses, skips
            // to the next waypoint and requests a path from where it stands.
            if (_positionDeltaTime >= _pathResetTime)
            {
                _positionDeltaTime = 0f;

                // check if owner had travelled a lot in target time
                if (_deltaPosition < _minAllowedTravelledDistance)
                {
                    _deltaPosition = 0f;
                    _waitCounter = 0f;
                    _waiting = true;
                    _currentWaypointIndex = (_currentWaypointIndex + 1) % _waypoints.Length;
                    _currentPathIndex = 0;

                    CalculatePath(currentPosition);
                    state = AINodeState.Running;
                    return state;
                }
                else
                {
                    _deltaPosition = 0f;
                }
            }

            Vector3 currentWaypoint = _waypoints[_currentWaypointIndex];
            currentWaypoint = new Vector3(currentWaypoint.x, y, currentWaypoint.z);

            // The path request may finish later or fail. While _path is still null after this
            // call, the tank stays where it is.
            if (_path == null)
            {
                // A callback that runs during this call fills _path before the check below, so
                // movement can start in the same frame.
                CalculatePath(currentPosition);
                if (_path == null)
                {
                    state = AINodeState.Running;
                    return state;
                }
            }

            Vector3 currentPath = _path[_currentPathIndex];
            currentPath = new Vector3(currentPath.x, y, currentPath.z);

            // Waypoint arrival is tested first, so reaching the waypoint ends the leg even if path
            // nodes remain. The next path then starts at the reached waypoint.
            if (Vector3.Distance(currentPosition, currentWaypoint) < epsilon)
            {
                _transform.position = currentWaypoint;
                _waitCounter = 0f;
                _waiting = true;
                _currentWaypointIndex = (_currentWaypointIndex + 1) % _waypoints.Length;
                _currentPathIndex = 0;
                CalculatePath(currentWaypoint);
            }
            else if ((currentPosition - currentPath).sqrMagnitude < epsilon * epsilon)
            {
                // On reaching a node, snap onto it and aim for the next one. Running past the last
                // node counts as arriving at the waypoint.
                _transform.position = currentPath;
                _currentPathIndex++;
                if (_currentPathIndex >= _path.Length)
                {
                    _transform.position = currentWaypoint;
                    _waitCounter = 0f;
                    _waiting = true;
                    _currentWaypointIndex = (_currentWaypointIndex + 1) % _waypoints.Length;
                    _currentPathIndex = 0;
                    CalculatePath(currentWaypoint);
                }
            }
            else
            {
                // Normalised x/z direction to the next path node; the tower stays aimed at the
                // waypoint rather than at the node.
                Vector2 dir = new Vector2(currentPath.x - currentPosition.x, currentPath.z - currentPosition.z);
                dir.Normalize();
                _owner.MoveInDirection(dir);
                _owner.TowerLookAt(currentWaypoint);
            }
        }

        state = AINodeState.Running;
        return state;
    }

    /// <summary>
    /// Sends a path request from start to the current waypoint, with both ends truncated to whole
    /// x/z at the tank's height. On success, the local callback modifies the array it receives:
    /// first and last entries become those exact endpoints, and every y becomes the tank's height
    /// at callback time. On failure it sets _path to null, so Evaluate requests again. Either way
    /// it clears the pending flag.
    /// </summary>
    private void CalculatePath(Vector3 start)
    {
        float y = _transform.position.y;
        start = new Vector3((int)start.x, y, (int)start.z);
        Vector3 end = _waypoints[_currentWaypointIndex];
        end = new Vector3((int)end.x, y, (int)end.z);

        _isCalculatingPath = true;

        _pathDelegate.Invoke(start, end, PathCalculated);

        void PathCalculated(bool success, Vector3[] path)
        {
            if (success)
            {
                float y = _transform.position.y;
                _path = path;
                _path[0] = start;
                _path[_path.Length - 1] = end;

                // make path relative to patrol bot y-position
                for (int i = 0; i < _path.Length; i++)
                {
                    _path[i] = new Vector3(_path[i].x, y, _path[i].z);
                }    
            }
            else
            {
                _path = null;
            }
            _isCalculatingPath = false;
        }
    }

    private Vector3[] SnapPath(Vector3[] input)
    {
        LinkedList<Vector3> result = new LinkedList<Vector3>();

        for (int i = 0; i < input.Length-1; i++)
        {
            Vector3 current = input[i];
            Vector3 next = input[i + 1];
            result.AddLast(current);

            float angle = Vector3.SignedAngle(Vector3.forward, next - current, Vector3.up);
            float steps = _owner.MovementRotateStep;
            if (Mathf.Abs(angle % steps) > epsilon)
            {
                int stepCount = (int)(360f / steps);
                angle = ((Mathf.RoundToInt(angle / steps + 0.5f)) + stepCount) % stepCount * steps;

                Vector3 correctionPoint = GetCorrectionPoint(current, next, angle);
                result.AddLast(correctionPoint);
            }
        }
        result.AddLast(input[input.Length - 1]);
        return result.ToArray();
    }

    private Vector3 GetCorrectionPoint(Vector3 start, Vector3 end, float angle)
    {
        Vector3 dir = Quaternion.AngleAxis(angle, Vector3.up) * Vector3.forward;
        float delta_x = end.x - start.x;
        float delta_z = end.z - start.z;

        if (Mathf.Abs(dir.x) < epsilon)
        {
            delta_x = Mathf.Abs(delta_x);
            delta_z = Mathf.Abs(delta_z);
            return start + dir * (delta_z - delta_x);
        }
        else if (Mathf.Abs(dir.z) < epsilon)
        {
            delta_x = Mathf.Abs(delta_x);
            delta_z = Mathf.Abs(delta_z);
            return start + dir * (delta_x - delta_z);
        }
        
        float d = Mathf.Sqrt(delta_x * delta_x + delta_z * delta_z);
        Vector2 dir2 = new Vector2(dir.x, dir.z);
        Vector2 unitDir = dir2 / d;
        dir2 *= d * 2;

        Vector2 v1 = new Vector2(0f, 0f);
        Vector2 v2 = new Vector2(0f, delta_z);
        Vector2 v3 = new Vector2(delta_x, delta_z);
        Vector2 v4 = new Vector2(delta_x, 0);

        Vector2 intersect = new Vector2();
        if (Intersects(unitDir, unitDir + dir2, v1, v2, out intersect))
        {
            return start + dir * intersect.magnitude;
        }
        else if (Intersects(unitDir, unitDir + dir2, v2, v3, out intersect))
        {
            return start + dir * intersect.magnitude;
        }
        else if (Intersects(unitDir, unitDir + dir2, v3, v4, out intersect))
        {
            return start + dir * intersect.magnitude;
        }
        else if (Intersects(unitDir, unitDir + dir2, v4, v1, out intersect))
        {
            return start + dir * intersect.magnitude;
        }

        return end;
    }

    private bool Intersects(Vector2 a1, Vector2 a2, Vector2 b1, Vector2 b2, out Vector2 intersection)
    {
        intersection = Vector2.zero;

        Vector2 v1 = a2 - a1;
        Vector2 v2 = b2 - b1;

        float denom = v1.x * v2.y - v1.y * v2.x;
        // check for parallel 
        if (Mathf.Abs(denom) < epsilon*epsilon)
        {
            return false;
        }


        Vector2 v3 = b1 - a1;
        float t = (v3.x * v2.y - v3.y * v2.x) / denom;

        if (t < -epsilon*epsilon || t > 1 + epsilon*epsilon)
            return false;

        float u = (v3.x * v1.y - v3.y * v1.x) / denom;

        if (u < -epsilon * epsilon || u > 1 + epsilon * epsilon)
            return false;

        intersection = a1 + t * v1;
        return true;
    }
}
