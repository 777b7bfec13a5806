/*
 * Endless patrol among waypoints chosen once, in the constructor, at random within a radius of the
 * transform's starting position. Each Evaluate either counts down a one-second pause or moves
 * toward the current waypoint. On arrival it snaps there, starts the pause and advances the index
 * cyclically. It always reports Running.
 */
using UnityEngine;

public class AITaskPatrol : AINode
{
    private Transform _transform;
    private float _radius;
    private int _positions;
    public float speed;

    private Vector3[] _waypoints;
    private int _currentWaypointIndex;
    private float _waitTimeSeconds = 1f;
    private float _waitCounter;
    private bool _waiting;

    public AITaskPatrol(Transform transform, float radius, int positions, float speed, AITree tree) : base(tree)
    {
        _transform = transform;
        _radius = radius;
        this.speed = speed;
        _positions = positions;
        _waypoints = new Vector3[_positions];

        for (int position = 0; position < _positions; position++)
        {
            Vector2 randPos = Random.insideUnitCircle * _radius;
            // The circle sample maps onto x/z, and the waypoint keeps the starting height.
            _waypoints[position] = (_transform.position + new Vector3(randPos.x, 0, randPos.y));
        }
    } 

    public override AINodeState Evaluate()
    {
        if (_waiting)
        {
            _waitCounter += Time.deltaTime;
            if (_waitCounter >= _waitTimeSeconds)
            {
                _waiting = false;
            }
        }
        else
        {
            Vector3 currentWaypoint = _waypoints[_currentWaypointIndex];

            // Within 0.01 counts as arrival, and the snap makes the position exact. With 3
            // waypoints the index runs 0, 1, 2, 0.
            if (Vector3.Distance(_transform.position, currentWaypoint) < 0.01f)
            {
                _transform.position = currentWaypoint;
                _waitCounter = 0f;
                _waiting = true;
                _currentWaypointIndex = (_currentWaypointIndex+1) % _waypoints.Length;
            }
            else
            {
                _transform.position = Vector3.MoveTowards(_transform.position, currentWaypoint, speed * Time.deltaTime);
                _transform.LookAt(currentWaypoint);
            }
        }

        state = AINodeState.Running;
        return state;
    }
}
