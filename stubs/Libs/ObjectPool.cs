// Stand-in for the community ObjectPool extensions: a pool per prefab of inactive instances.
// CreatePool fills it, Spawn takes an instance from it (or instantiates one) and activates it,
// Recycle deactivates an instance and gives it back to its prefab's pool.
using System.Collections.Generic;
using UnityEngine;

public static class ObjectPool
{
    static readonly Dictionary<GameObject, List<GameObject>> pooled = new Dictionary<GameObject, List<GameObject>>();
    static readonly Dictionary<GameObject, GameObject> spawned = new Dictionary<GameObject, GameObject>();

    // Makes the prefab's pool (once) and instantiates instances until it holds initialPoolSize.
    // The instances start inactive beside the prefab, under the prefab's parent.
    public static void CreatePool(this GameObject prefab, int initialPoolSize)
    {
        if (prefab == null) return;
        if (!pooled.TryGetValue(prefab, out var list)) pooled[prefab] = list = new List<GameObject>();
        list.RemoveAll(g => g == null);
        while (list.Count < initialPoolSize)
        {
            GameObject obj = Object.Instantiate(prefab);
            obj.SetActive(false);
            obj.transform.SetParent(prefab.transform.parent, false);
            list.Add(obj);
        }
    }

    // An active instance of the prefab: a pooled one when the pool has one, a new one otherwise.
    // A prefab without a pool is simply instantiated.
    public static GameObject Spawn(this GameObject prefab)
    {
        if (!pooled.TryGetValue(prefab, out var list)) return Object.Instantiate(prefab);
        GameObject obj = null;
        while (list.Count > 0 && obj == null)
        {
            obj = list[list.Count - 1];
            list.RemoveAt(list.Count - 1); // a pooled instance destroyed meanwhile is dropped
        }
        if (obj == null)
        {
            obj = Object.Instantiate(prefab);
            obj.transform.SetParent(prefab.transform.parent, false);
        }
        spawned[obj] = prefab;
        obj.SetActive(true);
        return obj;
    }

    // Deactivates a spawned instance and returns it to its prefab's pool (it keeps the parent the
    // caller gave it); an object that no pool spawned is destroyed.
    public static void Recycle(this GameObject obj)
    {
        if (obj == null) return;
        if (spawned.TryGetValue(obj, out var prefab))
        {
            spawned.Remove(obj);
            obj.SetActive(false);
            if (pooled.TryGetValue(prefab, out var list)) list.Add(obj);
        }
        else
        {
            Object.Destroy(obj);
        }
    }
}
