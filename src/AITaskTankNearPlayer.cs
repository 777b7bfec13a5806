/*
 * Reports whether any player tank is within the detect radius, re-checking about once per second.
 * Between checks it returns the previous result unchanged. It uses the level's living-player list
 * when that list has entries, and falls back to a physics overlap filtered to Active tanks only
 * when the list is null or empty.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class AITaskTankNearPlayer : AINode
{
    private Tank _owner;
    private float _detectRadius;
    private int _layers;

    private float _waitTimeSeconds = 1f;
    private float _waitCounter;
    private bool _waiting;

    public AITaskTankNearPlayer(Tank owner, float detectRadius, int layers, AITree tree) : base(tree)
    {
        _owner = owner;
        _detectRadius = detectRadius;
        _layers = layers;
    }

    public override AINodeState Evaluate()
    {
        // wait a while before evaluating again since this is fairly expensive
        if (_waiting)
        {
            _waitCounter += Time.deltaTime;
            if (_waitCounter >= _waitTimeSeconds)
            {
                _waiting = false;
            }

            return state;
        }

        // The timer restarts before the check, so a check at t=0 is followed by the cached result
        // until roughly t=1.
        _waiting = true;
        _waitCounter = 0f;

        Vector3 ownerPosition = _owner.transform.position;
        bool foundPlayer = false;

        List<Tank> livingPlayers = LevelManager.Instance.livingPlayers;
        if (livingPlayers != null && livingPlayers.Count > 0)
        {
            foreach (Tank target in livingPlayers)
            {
                // Uses full 3D distance with an inclusive bound, unlike the x/z checks in the
                // other target nodes.
                if (target != null && Vector3.Distance(target.transform.position, ownerPosition) <= _detectRadius)
                {
                    foundPlayer = true;
                    break;
                }
            }
        }
        else
        {
            Collider[] colliders = Physics.OverlapSphere(ownerPosition, _detectRadius, _layers)
                .Where(x => x.GetComponent<Tank>()?.State.Value == Tank.TankState.Active).ToArray();
            foundPlayer = colliders.Length > 0;
        }

        if (foundPlayer)
        {
            this.state = AINodeState.Success;
            return this.state;
        }
        this.state = AINodeState.Failure;
        return this.state;
    }
}
