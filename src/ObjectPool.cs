using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Named pools of inactive copies of a prefab: Spawn hands one out (making a new copy when the
/// pool is empty), Recycle takes it back.
/// </summary>
public class ObjectPool : Singleton<ObjectPool>
{
    private class Pool
    {
        public GameObject prefab;
        public Stack<GameObject> available = new Stack<GameObject>();
        public List<GameObject> all = new List<GameObject>();
    }

    private readonly Dictionary<string, Pool> _pools = new Dictionary<string, Pool>();
    private readonly Dictionary<GameObject, string> _poolOfObject = new Dictionary<GameObject, string>();

    /// <summary>
    /// Creates a pool of prefab loaded from Resources at prefabPath, named identifier or, when
    /// that is null, the path.
    /// </summary>
    public void CreatePool(string prefabPath, string identifier, int count)
    {
        CreatePool(Resources.Load<GameObject>(prefabPath), identifier ?? prefabPath, count);
    }

    public void CreatePool(GameObject prefab, string identifier, int count)
    {
        if (_pools.ContainsKey(identifier))
        {
            return;
        }
        Pool pool = new Pool { prefab = prefab };
        _pools[identifier] = pool;
        for (int i = 0; i < count; i++)
        {
            GameObject obj = CreateObject(pool, identifier);
            pool.available.Push(obj);
        }
    }

    public bool PoolExists(string identifier)
    {
        return _pools.ContainsKey(identifier);
    }

    public int AvailablePoolObjects(string identifier)
    {
        Pool pool;
        return _pools.TryGetValue(identifier, out pool) ? pool.available.Count : 0;
    }

    /// <summary>
    /// An active object of the pool, detached from the pool's holder; null for an unknown pool.
    /// </summary>
    public GameObject Spawn(string identifier)
    {
        Pool pool;
        if (!_pools.TryGetValue(identifier, out pool))
        {
            Debug.LogWarning("ObjectPool: no pool named " + identifier);
            return null;
        }
        GameObject obj = null;
        // Objects destroyed from outside are skipped.
        while (obj == null && pool.available.Count > 0)
        {
            obj = pool.available.Pop();
        }
        if (obj == null)
        {
            obj = CreateObject(pool, identifier);
        }
        obj.transform.SetParent(null, false);
        obj.SetActive(true);
        return obj;
    }

    /// <summary>
    /// Returns obj to its pool, inactive and under the pool's holder. An object that belongs to no
    /// pool is destroyed.
    /// </summary>
    public void Recycle(GameObject obj)
    {
        string identifier;
        Pool pool;
        if (obj == null)
        {
            return;
        }
        if (!_poolOfObject.TryGetValue(obj, out identifier) || !_pools.TryGetValue(identifier, out pool))
        {
            Destroy(obj);
            return;
        }
        obj.SetActive(false);
        obj.transform.SetParent(transform, false);
        if (!pool.available.Contains(obj))
        {
            pool.available.Push(obj);
        }
    }

    /// <summary>
    /// Destroys every object of the pool, handed out or not, and forgets the pool.
    /// </summary>
    public void DestroyPool(string identifier)
    {
        Pool pool;
        if (!_pools.TryGetValue(identifier, out pool))
        {
            return;
        }
        _pools.Remove(identifier);
        for (int i = 0; i < pool.all.Count; i++)
        {
            _poolOfObject.Remove(pool.all[i]);
            if (pool.all[i] != null)
            {
                Destroy(pool.all[i]);
            }
        }
    }

    private GameObject CreateObject(Pool pool, string identifier)
    {
        GameObject obj = pool.prefab != null ? Instantiate(pool.prefab) : new GameObject(identifier);
        obj.SetActive(false);
        obj.transform.SetParent(transform, false);
        pool.all.Add(obj);
        _poolOfObject[obj] = identifier;
        return obj;
    }
}
