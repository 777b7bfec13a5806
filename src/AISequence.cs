using System.Collections.Generic;
using UnityEngine;

public class AISequence : AINode
{
    public AISequence(AITree tree) : base(tree) { }
    public AISequence(List<AINode> children, AITree tree) : base(children, tree) { }

    /**
     * Continue evaluating all nodes in order until one returns Failure,
     * then return Failure. Otherwise return Running if any node was
     * Running, else Success.
     */
    public override AINodeState Evaluate()
    {
        // An empty sequence returns Success.
        bool running = false;
        foreach (AINode node in children)
        {
            // A Running child does not stop the sequence; later children still run in the same
            // frame.
            switch (node.Evaluate())
            {
                case AINodeState.Failure:
                    this.state = AINodeState.Failure;
                    return this.state;
                case AINodeState.Running:
                    running = true;
                    continue;
                case AINodeState.Success:
                    continue;
                default:
                    // This is reached only for a state that is not Failure, Running or Success,
                    // and it stops the sequence with Success.
                    this.state = AINodeState.Success;
                    return this.state;
            }
        }
        this.state = running ? AINodeState.Running : AINodeState.Success;
        return this.state;
    }
}
