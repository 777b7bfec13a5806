/*
 * Unity component that builds the node tree once in Start, then evaluates its root every frame
 * before OnUpdate.
 */
using UnityEngine;

public abstract class AITree : MonoBehaviour
{
    protected AINode _root;

    abstract protected AINode SetupTree();

    protected void Start()
    {
        _root = SetupTree();
    }

    private void Update()
    {
        if (_root != null)
            _root.Evaluate();
        OnUpdate();
    }

    protected virtual void OnUpdate() { }
}
