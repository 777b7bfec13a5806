/*
 * Builds, for a Tank, a tree that keeps shooting straight at a player found in line of sight,
 * using the player and scenery layers for detection. The component removes itself once the tank is
 * dead. On a networked client a bare node is used, so the decisions run only on the server or in
 * single-player.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Tank))]
public class AITreeTankLOS : AITree
{
    public float detectRadius = 10f;
    public float forgetRadius = 20f;
    public float activateRadius = 25f;
    public LayerMask playerLayer;
    public LayerMask sceneryLayer;

    Tank owner;

    void Awake()
    {
        owner = GetComponent<Tank>();
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();

        if(owner.State.Value == Tank.TankState.Dead)
        {
            // Removes only this AI component, so the dead tank's other components stay in place.
            Destroy(this);
        }
    }

    protected override AINode SetupTree()
    {
        // A client in an active multiplayer session gets a plain AINode, so it makes no decisions
        // of its own.
        if (!MultiplayerManager.Instance.IsServer && MultiplayerManager.Instance.IsActive)
        {
            return new AINode(this);
        }

        return new AISequence(
            new List<AINode>
            {
                new AITaskTankAlive(owner, this),
                new AISequence(
                    new List<AINode>
                    {
                        new AITaskTankCheckPlayerInLOS(owner, detectRadius, forgetRadius, (int)playerLayer, (int)sceneryLayer, this),
                        new AITaskTankShootAtObjectDirect(owner, this)
                    },
                    this),
            },
            this);
    }
}
