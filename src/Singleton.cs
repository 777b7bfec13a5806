using UnityEngine;

/// <summary>
/// Keeps the first instance of T in Instance; a later duplicate destroys its GameObject.
/// </summary>
public class Singleton<T> : MonoBehaviour where T : Singleton<T>
{
    public static T Instance { get; private set; }

    protected void Awake()
    {
        if (Instance != null)
        {
            Destroy(gameObject);
            return;
        }
        Instance = (T)this;
        Initialization();
    }

    protected void OnDestroy()
    {
        if (Instance != this)
            return;
        Deinitialization();
        Instance = null;
    }

    protected virtual void Initialization() { }

    protected virtual void Deinitialization() { }
}
