using UnityEngine;

/// <summary>
/// One live object of T for the whole game: found in the loaded objects or created on first use,
/// and kept across scene loads.
/// </summary>
public abstract class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T _instance;

    public static T instance
    {
        get
        {
            // Unity's fake null also covers an instance that was destroyed.
            if (_instance == null)
            {
                T found = FindObjectOfType<T>();
                if (found == null)
                {
                    found = new GameObject(typeof(T).Name).AddComponent<T>();
                }
                // Awake has usually registered it already; not when an override skips base.Awake.
                if (_instance == null)
                {
                    Register(found);
                }
            }
            return _instance;
        }
    }

    protected virtual void Awake()
    {
        if (_instance == null)
        {
            Register(this as T);
        }
    }

    private static void Register(T obj)
    {
        _instance = obj;
        if (obj.transform.parent == null)
        {
            DontDestroyOnLoad(obj.gameObject);
        }
        SingletonManager.Register(obj, () => _instance = null);
    }
}
