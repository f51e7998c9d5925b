using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A named pool of reusable instances of its prefabs. Objects handed back are kept inactive under the pool
/// and handed out again before any new instance is made.
/// </summary>
public class ObjectPool : MonoBehaviour
{
  private static readonly Dictionary<string, ObjectPool> s_pools = new Dictionary<string, ObjectPool>();

  public string Name;
  public GameObject[] Prefabs;

  private readonly Dictionary<string, GameObject> _prefabs = new Dictionary<string, GameObject>();
  private readonly Dictionary<string, Stack<GameObject>> _free = new Dictionary<string, Stack<GameObject>>();
  private readonly Dictionary<GameObject, string> _owned = new Dictionary<GameObject, string>();

  public static ObjectPool GetInstance(string name)
  {
    ObjectPool pool;
    s_pools.TryGetValue(name, out pool);
    return pool;
  }

  public void Awake()
  {
    s_pools[Name] = this;
    if (Prefabs != null)
    {
      foreach (GameObject prefab in Prefabs)
      {
        if (prefab != null)
        {
          _prefabs[prefab.name] = prefab;
        }
      }
    }
  }

  public void OnDestroy()
  {
    ObjectPool registered;
    if (s_pools.TryGetValue(Name, out registered) && registered == this)
    {
      s_pools.Remove(Name);
    }
  }

  public bool HasPrefab(string prefabName)
  {
    return _prefabs.ContainsKey(prefabName);
  }

  /// <summary>
  /// An instance of the named prefab under parent, or null if the pool has no such prefab.
  /// </summary>
  public GameObject Instantiate(string prefabName, Transform parent = null)
  {
    GameObject prefab;
    if (!_prefabs.TryGetValue(prefabName, out prefab))
    {
      return null;
    }

    GameObject go = null;
    Stack<GameObject> free;
    if (_free.TryGetValue(prefabName, out free))
    {
      while (go == null && free.Count > 0)
      {
        go = free.Pop();
      }
    }
    if (go == null)
    {
      go = (GameObject)Object.Instantiate(prefab);
      go.name = prefab.name;
      _owned[go] = prefabName;
    }

    go.transform.parent = parent;
    go.SetActive(true);
    return go;
  }

  public T Instantiate<T>(string prefabName, Transform parent = null) where T : Component
  {
    GameObject go = Instantiate(prefabName, parent);
    return go == null ? null : go.GetComponent<T>();
  }

  /// <summary>
  /// Takes back an object this pool made; false if it did not make it.
  /// </summary>
  public bool ReturnToPool(GameObject go)
  {
    string prefabName;
    if (go == null || !_owned.TryGetValue(go, out prefabName))
    {
      return false;
    }

    Stack<GameObject> free;
    if (!_free.TryGetValue(prefabName, out free))
    {
      free = new Stack<GameObject>();
      _free[prefabName] = free;
    }
    if (!free.Contains(go))
    {
      go.SetActive(false);
      go.transform.parent = transform;
      free.Push(go);
    }
    return true;
  }
}
