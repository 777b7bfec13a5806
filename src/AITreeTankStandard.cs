/*
 * Builds, for a Tank, a tree that acts only while the tank is alive and a player is within
 * activateRadius. While a player is within detect range it aims and fires reflecting shots;
 * otherwise it patrols waypoints using synchronous A* paths. Patrol speed follows ActualSpeed, and
 * gizmos draw the patrol's waypoint and path. On a networked client only a bare node is built.
 */
using System.Collections.Generic;
using Pathfinding;
using UniRx;
using UnityEngine;

[RequireComponent(typeof(Tank))]
public class AITreeTankStandard : AITree
{
    public float patrolRadius = 10f;
    public float detectRadius = 10f;
    public float forgetRadius = 20f;
    public float activateRadius = 25f;
    public int positionCount = 10;
    public float minPlayerDistance = 2f;
    public float towerLerpSpeed = 0.2f;
    public float towerRotationOffsetDegrees = 5f;
    public float minAllowedTravelledDistance = 1f;
    public float pathResetTime = 10f;
    public int turrentRotationSteps = 3;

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

        patrol = new AITaskTankPatrol(owner, (start, end, onComplete) =>
        {
            // Also refuses paths while the tank is not Active, so no route is planned for a tank
            // in any other state.
            if(AstarPath.active == null || owner.State.Value != Tank.TankState.Active)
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

        owner.ActualSpeed.Subscribe(x =>
        {
            patrol.speed = x;
        }).AddTo(this);

        // The selector tries the detect-and-shoot sequence first and uses patrol as its fallback.
        // Both sit behind the alive and proximity checks.
        AINode root = new AISequence(
            new List<AINode>
            {
                new AITaskTankAlive(owner, this),
                new AITaskTankNearPlayer(owner, activateRadius, (int)playerLayer, this),
                new AISelector(
                    new List<AINode>
                    {
                        new AISequence(
                            new List<AINode>
                            {
                                        new AITaskTankCheckPlayerInRadius(owner, detectRadius, forgetRadius, (int)playerLayer, this),
                                        new AITaskTankShootAtObjectReflecting(owner, turrentRotationSteps, towerRotationOffsetDegrees, towerLerpSpeed, this)
                            },
                            this
                        ),
                        patrol
                    },
                    this
                )
            },
            this);

        return root;
    }
}
