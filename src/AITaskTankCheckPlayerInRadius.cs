/*
 * Radius-only tank target check. To acquire, it takes a random collider on the given layers within
 * the detect radius whose Tank is Active and stores it on the tree head. A held target is kept
 * while its tank stays Active and its horizontal distance is below the forget radius.
 */
using System.Linq;
using UnityEngine;

public class AITaskTankCheckPlayerInRadius : AINode
{
    private Tank _owner;
    private float _detectRadius;
    private float _forgetRadius;
    private int _layers;

    public AITaskTankCheckPlayerInRadius(Tank owner, float detectRadius, float forgetRadius, int layers, AITree tree) : base(tree)
    {
        _owner = owner;
        _detectRadius = detectRadius;
        _layers = layers;
        _forgetRadius = forgetRadius;
    }

    public override AINodeState Evaluate()
    {
        Vector3 ownerPosition = _owner.transform.position;
        Transform target = GetData(AITaskCheckObjectInRadius.TargetTitle) as Transform;

        if (target == null)
        {
            Collider[] colliders = Physics.OverlapSphere(ownerPosition, _detectRadius, _layers);
            colliders = colliders.Where(x => x.GetComponent<Tank>()?.State.Value == Tank.TankState.Active).ToArray();
            if (colliders.Length > 0)
            {
                Head.SetData(AITaskCheckObjectInRadius.TargetTitle, colliders[UnityEngine.Random.Range(0, colliders.Length)].transform);
                state = AINodeState.Success;
                return state;
            }
            state = AINodeState.Failure;
            return state;
        }

        Tank targetTank = target.GetComponent<Tank>();
        if (targetTank?.State.Value != Tank.TankState.Active)
        {
            Head.SetData(AITaskCheckObjectInRadius.TargetTitle, null);
            state = AINodeState.Failure;
            return state;
        }
        Vector3 yDiffTargetPosition = new Vector3(target.position.x, ownerPosition.y, target.position.z);

        // The two radii give hysteresis. With detect 10 and forget 15, a tank 12 units away is not
        // picked up, but one already targeted at 12 is kept. Beyond 15 the key is cleared on the
        // head and the node fails.
        if (Vector3.Distance(ownerPosition, yDiffTargetPosition) < _forgetRadius)
        {
            state = AINodeState.Success;
            return state;
        }

        Head.SetData(AITaskCheckObjectInRadius.TargetTitle, null);
        state = AINodeState.Failure;
        return state;
    }
}
