/*
 * Succeeds only while the owning tank exists and its reactive state is Active. A missing or
 * destroyed owner, or any other state, fails.
 */
using UnityEngine;

public class AITaskTankAlive : AINode
{
    public static string AliveTitle = "alive";
    private Tank _owner;

    public AITaskTankAlive(Tank owner, AITree tree) : base(tree)
    {
        _owner = owner;

    }

    public override AINodeState Evaluate()
    {
        if (_owner == null || _owner.State.Value != Tank.TankState.Active)
        {
            this.state = AINodeState.Failure;
        }
        else
        {
            this.state = AINodeState.Success;
        }

        return this.state;
    }
}
