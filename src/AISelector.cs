using System.Collections.Generic;
using UnityEngine;

public class AISelector : AINode
{
    public AISelector(AITree tree) : base(tree) { }
    public AISelector(List<AINode> children, AITree tree) : base(children, tree) { }

    /**
     * Continue evaluating all nodes in order until one returns as either
     * Success or Running, then return that state. If all nodes return
     * Failure, return Failure too.
     */
    public override AINodeState Evaluate()
    {
        // Children run in list order, so list order sets priority; an empty selector returns
        // Failure.
        foreach (AINode node in children)
        {
            // Stops at the first child that succeeds or is running, so later children are skipped
            // that frame.
            switch (node.Evaluate())
            {
                case AINodeState.Success:
                    this.state = AINodeState.Success;
                    return this.state;
                case AINodeState.Running:
                    this.state = AINodeState.Running;
                    return this.state;
                default:
                    continue;
            }
        }
        this.state = AINodeState.Failure;
        return this.state;
    }
}
