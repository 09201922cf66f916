using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps track of every Singleton object so they can all be destroyed and then created anew.
/// </summary>
public static class SingletonManager
{
    private static readonly Dictionary<MonoBehaviour, Action> _singletons = new Dictionary<MonoBehaviour, Action>();

    public static void Register(MonoBehaviour singleton, Action clearInstance)
    {
        _singletons[singleton] = clearInstance;
    }

    public static void DestroyAllSingletons()
    {
        List<KeyValuePair<MonoBehaviour, Action>> singletons = new List<KeyValuePair<MonoBehaviour, Action>>(_singletons);
        _singletons.Clear();
        for (int i = 0; i < singletons.Count; i++)
        {
            // The instance is cleared and the object deactivated at once, so the next access
            // creates a fresh object even before the destroyed one is gone at the frame's end.
            singletons[i].Value();
            if (singletons[i].Key != null)
            {
                singletons[i].Key.gameObject.SetActive(false);
                UnityEngine.Object.Destroy(singletons[i].Key.gameObject);
            }
        }
    }
}
