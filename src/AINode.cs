/*
 * Base behaviour-tree node. The composite constructor sets each child's parent to this node, and
 * Evaluate fails unless a subclass overrides it. Each node has its own key/value store, and reads
 * and clears fall back to ancestors, so data written on the root (see Head) is seen by every node
 * below it.
 */
using System.Collections.Generic;
using UnityEngine;

public class AINode
{
    protected AINodeState state;
    protected AITree tree;

    public AINode parent;
    protected List<AINode> children = new List<AINode>();

    private Dictionary<string, object> _dataContext = new Dictionary<string, object>();

    public AINode(AITree tree)
    {
        this.parent = null;
        this.tree = tree;
    }

    public AINode(List<AINode> children, AITree tree) : this(tree)
    {
        foreach (AINode child in children)
        {
            this.Attach(child);
        }
    }

    /// <summary>
    /// Follows parent links until a node has no parent. A node that was never attached is its own
    /// head.
    /// </summary>
    protected AINode Head
    {
        get
        {
            AINode node = this;
            while (node.parent != null)
                node = node.parent;
            return node;
        }
    }

    private void Attach(AINode node)
    {
        node.parent = this;
        this.children.Add(node);
    }

    public virtual AINodeState Evaluate() => AINodeState.Failure;

    public void SetData(string key, object value)
    {
        _dataContext[key] = value;
    }

    /// <summary>
    /// Checks this node's own entry first, then ancestors from nearest to farthest. A key stored
    /// with a null value counts as absent, so the search keeps climbing and may end in null.
    /// </summary>
    public object GetData(string key)
    {
        object value = null;
        if (_dataContext.TryGetValue(key, out value))
            return value;

        AINode node = parent;
        while (node != null)
        {
            value = node.GetData(key);
            if (value != null)
                return value;
            node = node.parent;
        }
        return null;
    }

    /// <summary>
    /// Removes only the nearest entry for the key, so any ancestor's value for it becomes visible
    /// again. Returns false when no node on the chain holds the key.
    /// </summary>
    public bool ClearData(string key)
    {
        if (_dataContext.ContainsKey(key))
        {
            _dataContext.Remove(key);
            return true;
        }

        AINode node = this.parent;
        while (node != null)
        {
            bool cleared = node.ClearData(key);
            if (cleared)
                return true;
            node = node.parent;
        }
        return false;
    }
}
