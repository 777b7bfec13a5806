/*
 * Target check that keeps one Transform under the shared target key. With no target, it picks a
 * random collider on the given layers within the detect radius and stores its transform on the
 * tree head, where other nodes read it. With a target, it succeeds while the horizontal distance
 * stays under the forget radius; otherwise it clears the key and fails.
 */
using UnityEngine;

public class AITaskCheckObjectInRadius : AINode
{
    public static string TargetTitle = "target";

    private Transform _transform;
    private float _detectRadius;
    private float _forgetRadius;
    private int _layers;

    public AITaskCheckObjectInRadius(Transform transform, float detectRadius, float forgetRadius, int layers, AITree tree) : base(tree)
    {
        _transform = transform;
        _detectRadius = detectRadius;
        _layers = layers;
        _forgetRadius = forgetRadius;
    }

    public override AINodeState Evaluate()
    {
        Transform target = GetData(TargetTitle) as Transform;

        if (target == null)
        {
            Collider[] colliders = Physics.OverlapSphere(_transform.position, _detectRadius, _layers);
            if (colliders.Length > 0)
            {
                Head.SetData(TargetTitle, colliders[UnityEngine.Random.Range(0, colliders.Length)].transform);
                state = AINodeState.Success;
                return state;
            }
            state = AINodeState.Failure;
            return state;
        }

        // The target's height is replaced by the owner's, so only x/z distance counts.
        Vector3 yDiffTargetPosition = new Vector3(target.position.x, _transform.position.y, target.position.z);

        if (Vector3.Distance(_transform.position, yDiffTargetPosition) < _forgetRadius)
        {
            state = AINodeState.Success;
            return state;
        }
        Head.SetData(TargetTitle, null);
        state = AINodeState.Failure;
        return state;
    }
}
