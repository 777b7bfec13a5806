using UnityEngine;
using UnityEngine.InputSystem;

#if UNITY_EDITOR
[UnityEditor.InitializeOnLoad]
#endif
public class DivideVector2ByDeltaTimeProcessor : InputProcessor<Vector2>
{
    #if UNITY_EDITOR
    static DivideVector2ByDeltaTimeProcessor()
    {
        Initialize();
    }
    #endif

    [RuntimeInitializeOnLoadMethod]
    static void Initialize()
    {
        InputSystem.RegisterProcessor<DivideVector2ByDeltaTimeProcessor>();
    }

    // Process is called in various places at runtime to apply the processor.
    public override Vector2 Process(Vector2 value, InputControl control)
    {
        return value / Time.deltaTime;
    }
}
