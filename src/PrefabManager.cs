using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Loads the prefabs by their path under Resources and keeps each one once loaded.
/// </summary>
public class PrefabManager : MonoBehaviour
{
    private readonly Dictionary<string, GameObject> cache = new Dictionary<string, GameObject>();

    public GameObject GetGui(string path)
    {
        return Get(path);
    }

    public GameObject GetCommon(string path)
    {
        return Get(path);
    }

    public GameObject GetChest(string path)
    {
        return Get(path);
    }

    public GameObject GetCharAdd(string path)
    {
        return Get(path);
    }

    public GameObject GetEnemy(string path)
    {
        return Get(path);
    }

    public GameObject GetFiretrace(string path)
    {
        return Get(path);
    }

    public GameObject GetHero(string path)
    {
        return Get(path);
    }

    public GameObject GetSoldier(string path)
    {
        return Get(path);
    }

    public GameObject GetTower(string path)
    {
        return Get(path);
    }

    /// <summary>
    /// A missing prefab is logged and gives null; it is looked up again on the next call.
    /// </summary>
    private GameObject Get(string path)
    {
        GameObject prefab;
        if (cache.TryGetValue(path, out prefab))
            return prefab;

        prefab = Resources.Load<GameObject>(path);
        if (prefab == null)
        {
            Debug.LogErrorFormat("PrefabManager: no prefab {0}", path);
            return null;
        }
        cache.Add(path, prefab);
        return prefab;
    }
}
