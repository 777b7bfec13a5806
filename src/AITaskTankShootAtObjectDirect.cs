/*
 * Keeps the tank tower on the shared target and fires on a cooldown that follows the tank's
 * reactive shoot delay. When the cooldown is over, it stores an aim point 5 units toward the
 * target under the aim key on this node, fires and restarts the cooldown. It fails only when no
 * target is shared; otherwise it reports Running.
 */
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;

public class AITaskTankShootAtObjectDirect : AINode
{
    public static string AimTargetTitle = "aimtarget";
    private Tank _owner;
    private Vector3 _targetPosition;

    private float _waitTimeSeconds = 1f;
    private float _waitCounter;
    private bool _waiting;
    private bool _shooting;

    public AITaskTankShootAtObjectDirect(Tank owner, AITree tree) : base(tree)
    {
        _owner = owner;
        _waitTimeSeconds = _owner.ActualShootDelay.Value;
        // Keeps the cooldown in step with later delay changes. The subscription is disposed
        // together with the tree's component.
        _owner.ActualShootDelay.Subscribe(x =>
        { 
            _waitTimeSeconds = x;
        }).AddTo(tree);
    }

    public override AINodeState Evaluate()
    {
        Transform target = GetData(AITaskCheckObjectInRadius.TargetTitle) as Transform;
        // The aim point lives in this node's own store, so it is found here first. Once set, it
        // takes priority over the live target for tower aiming.
        Vector3? aimTarget = GetData(AimTargetTitle) as Vector3?;

        if (target == null)
        {
            state = AINodeState.Failure;
            return state;
        }

        Vector3 yDiffTargetPosition = new Vector3(target.position.x, _owner.transform.position.y, target.position.z);
        _targetPosition = aimTarget ?? yDiffTargetPosition;
        _owner.TowerLookAt(_targetPosition);

        if (_waiting)
        {
            _waitCounter += Time.deltaTime;
            if (_waitCounter >= _waitTimeSeconds)
            {
                _waiting = false;
            }
        }
        else if (!_shooting)
        {
            _shooting = true;
            CalculateBestDirection(yDiffTargetPosition);
        }

        state = AINodeState.Running;
        return state;
    }

    private void CalculateBestDirection(Vector3 targetPos)
    {
        Vector3 targetPosition;
        Vector3 ownerPos = _owner.transform.position;
        Vector3 dir = (targetPos - ownerPos).normalized;

        // direct
        var direction = Quaternion.LookRotation(dir, Vector3.up);
        List<(Quaternion direction, Vector3 shootDirection, float distance, string targetName)> options = new() { (direction, dir, float.MaxValue, "Target") };

        (Quaternion direction, Vector3 shootDirection, float distance, string targetName) selected = options.First();

        // For example, a tank at (0,0,0) and a target at (10,0,0) give direction (1,0,0) and an
        // aim point of (5,0,0).
        targetPosition = ownerPos + selected.shootDirection * 5f;

        Debug.Log($"Shooting at {selected.targetName} with {selected.distance}");

        SetData(AimTargetTitle, targetPosition);
        Debug.DrawLine(ownerPos, targetPosition, Color.green);
        _owner.TowerLookAt(targetPosition);
        _owner.TowerShoot();

        _waitCounter = 0f;
        _waiting = true;
        _shooting = false;
    }
}
