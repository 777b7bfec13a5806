/*
 * Builds, for a Tank, a tree that patrols waypoints while a player is within activateRadius. Path
 * requests go through A* and finish synchronously. Patrol speed follows the tank's ActualSpeed.
 * The patrol node is kept in a field so gizmos can draw its current waypoint and path. On a
 * networked client only a bare node is built.
 */
using System.Collections.Generic;
using Pathfinding;
using UniRx;
using UnityEngine;

[RequireComponent(typeof(Tank))]
public class AITreeTankMoving : AITree
{
    public float patrolRadius = 10f;
    public float activateRadius = 25f;
    public int positionCount = 10;
    public float minAllowedTravelledDistance = 1f;
    public float pathResetTime = 10f;
    public LayerMask playerLayer;

    Tank owner;
    AITaskTankPatrol patrol;

    void Awake()
    {
        owner = GetComponent<Tank>();
    }

    
    protected override void OnUpdate()
    {
        base.OnUpdate();

        if (owner.State.Value == Tank.TankState.Dead)
        {
            Destroy(this);
        }
    }

    /// <summary>
    /// Editor aid: a red vertical 5-unit marker at the current waypoint, plus the current path
    /// drawn as connected segments.
    /// </summary>
    void OnDrawGizmos()
    {
        if (patrol != null)
        {
            Gizmos.color = Color.red;
            Gizmos.DrawLine(patrol.Waypoints[patrol.CurrentWaypointIndex], patrol.Waypoints[patrol.CurrentWaypointIndex] + Vector3.up * 5);

            if (patrol.Path != null)
            {
                for (int i = 0; i < patrol.Path.Length - 1; ++i)
                {
                    Gizmos.DrawLine(patrol.Path[i], patrol.Path[i + 1]);
                }
            }
        }
    }

    protected override AINode SetupTree()
    {
        if (!MultiplayerManager.Instance.IsServer && MultiplayerManager.Instance.IsActive)
        {
            return new AINode(this);
        }

        // Path delegate for the patrol. With no A* instance it reports (false, null). Otherwise it
        // computes synchronously and reports success only when the path is done without error. The
        // point list is passed either way.
        patrol = new AITaskTankPatrol(owner, (start, end, onComplete) =>
        {
            if (AstarPath.active == null)
            {
                onComplete(false, null);
                return;
            }

            ABPath p = ABPath.Construct(start, end, (path) =>
            {
                bool finished = path.IsDone() && !path.error;

                onComplete(finished, path.vectorPath.ToArray());
            });
            AstarPath.StartPath(p);
            AstarPath.BlockUntilCalculated(p);
        }, minAllowedTravelledDistance, pathResetTime, patrolRadius, positionCount, owner.ActualSpeed.Value, this);

        // Keeps patrol speed tracking the tank's speed, such as after a speed powerup, for as long
        // as this component lives.
        owner.ActualSpeed.Subscribe(x =>
        {
            patrol.speed = x;
        }).AddTo(this);

        // Listed in the order the sequence visits them: alive check, player-proximity check, then
        // patrol.
        List<AINode> subTrees = new()
        {
            new AITaskTankAlive(owner, this),
            new AITaskTankNearPlayer(owner, activateRadius, (int)playerLayer, this),
            patrol,
        };

        return new AISequence(subTrees, this);
    }
}
