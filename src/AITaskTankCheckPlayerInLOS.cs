/*
 * Line-of-sight target check for a tank. With no shared target, it gathers colliders on the player
 * layers within the detect radius and keeps those with an Active Tank and an unobstructed ray. It
 * stores a random survivor's transform on the tree head. A held target is kept while its tank is
 * Active, its horizontal distance is below the forget radius and the ray is still clear. Otherwise
 * the key is cleared on the head and the node fails.
 */
using System.Linq;
using UnityEngine;

public class AITaskTankCheckPlayerInLOS : AINode
{
    private Tank _owner;
    private float _detectRadius;
    private float _forgetRadius;
    private int _layersPlayers;
    private int _layersScenery;

    public AITaskTankCheckPlayerInLOS(Tank owner, float detectRadius, float forgetRadius, int layersPlayers, int layersScenery, AITree tree) : base(tree)
    {
        _owner = owner;
        _detectRadius = detectRadius;
        _layersPlayers = layersPlayers;
        _layersScenery = layersScenery;
        _forgetRadius = forgetRadius;
    }

    public override AINodeState Evaluate()
    {
        // Both ends of every ray are lifted 0.05 above the transforms. When a target is being
        // kept, the end point uses this same height.
        Vector3 ownerPosition = _owner.transform.position + Vector3.up * 0.05f;
        Transform target = GetData(AITaskCheckObjectInRadius.TargetTitle) as Transform;

        if (target == null)
        {
            Collider[] colliders = Physics.OverlapSphere(ownerPosition, _detectRadius, _layersPlayers);
            colliders = colliders.Where(x => x.GetComponent<Tank>()?.State.Value == Tank.TankState.Active && Raycast(ownerPosition, x.transform.position + Vector3.up * 0.05f)).ToArray();
            if (colliders.Length > 0)
            {
                Collider target_ = colliders[UnityEngine.Random.Range(0, colliders.Length)];
                Head.SetData(AITaskCheckObjectInRadius.TargetTitle, target_.transform);
                Debug.Log("Found player " + target_.gameObject.name);
                state = AINodeState.Success;
                return state;
            }
            state = AINodeState.Failure;
            return state;
        }

        Tank targetTank = target.GetComponent<Tank>();
        // The null-conditional makes a transform without a Tank compare as not Active, so that
        // target is dropped.
        if (targetTank?.State.Value != Tank.TankState.Active)
        {
            Head.SetData(AITaskCheckObjectInRadius.TargetTitle, null);
            state = AINodeState.Failure;
            return state;
        }

        Vector3 yDiffTargetPosition = new Vector3(target.position.x, ownerPosition.y, target.position.z);

        if (Vector3.Distance(ownerPosition, yDiffTargetPosition) < _forgetRadius && Raycast(ownerPosition, yDiffTargetPosition))
        {
            state = AINodeState.Success;
            return state;
        }

        Head.SetData(AITaskCheckObjectInRadius.TargetTitle, null);
        state = AINodeState.Failure;
        return state;
    }

    /**
     * Returns 'true' | No obstructions between Tank and Player, otherwise 'false'.
     */
    private bool Raycast(Vector3 ownerPosition, Vector3 targetPosition)
    {
        Vector3 direction = targetPosition - ownerPosition;

        // The ray reaches the target, so any scenery in between blocks sight.
        bool hit = Physics.Raycast(ownerPosition, direction.normalized, out _, direction.magnitude, _layersScenery);
        return !hit;
    }
}
