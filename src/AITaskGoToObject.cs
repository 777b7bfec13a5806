/*
 * Moves the transform toward the shared target on the x/z plane and turns it to face the target.
 * It reports Running whenever a target exists, even once within the minimum distance, and fails
 * when there is none.
 */
using UnityEngine;

public class AITaskGoToObject : AINode
{
    private Transform _transform;
    private float _speed;
    private float _minDistance;

    public AITaskGoToObject(Transform transform, float speed, float minDistance, AITree tree) : base(tree)
    {
        _transform = transform;
        _speed = speed;
        _minDistance = minDistance;
    }

    public override AINodeState Evaluate()
    {
        Transform target = (Transform)GetData(AITaskCheckObjectInRadius.TargetTitle);

        if (target == null)
        {
            state = AINodeState.Failure;
            return state;
        }

        Vector3 yDiffTargetPosition = new Vector3(target.position.x, _transform.position.y, target.position.z);

        if (Vector3.Distance(_transform.position, yDiffTargetPosition) > _minDistance)
        {
            // The step is speed times frame time and never overshoots the point. For example,
            // speed 5 at 0.02 s moves 0.1 units.
            _transform.position = Vector3.MoveTowards(_transform.position, yDiffTargetPosition, _speed * Time.deltaTime);
            _transform.LookAt(yDiffTargetPosition);
        }
        state = AINodeState.Running;
        return state;
        
    }
}
