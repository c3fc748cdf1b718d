using UnityEngine;

/// <summary>
/// A component of which the scene holds one, reachable as <c>Instance</c>. Awake registers the
/// component (the newest one wins) and OnDestroy clears it again; until Awake has run, Instance
/// finds the component in the loaded scenes. Persisting across scenes is the job of the
/// DontDestroyOnLoad component on the singletons' root, not of this class.
/// </summary>
public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T instance;

    /// <summary>
    /// The live component, or null when no scene holds one.
    /// </summary>
    public static T Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<T>();
            }
            return instance;
        }
    }

    public static bool HasInstance()
    {
        return Instance != null;
    }

    public virtual void Awake()
    {
        if (instance != null && instance != this)
        {
            Debug.LogWarning("A second " + typeof(T).Name + " replaces the first one as Singleton instance.");
        }
        instance = this as T;
    }

    public virtual void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }
}
