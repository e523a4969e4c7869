using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps recycled copies of prefabs for reuse.
/// </summary>
public static class ObjectPool
{
  private static Dictionary<Component, List<Component>> s_Pooled = new Dictionary<Component, List<Component>>();
  private static Dictionary<Component, Component> s_SpawnedFrom = new Dictionary<Component, Component>();

  public static void CreatePool<T>(T prefab) where T : Component
  {
    if(!s_Pooled.ContainsKey(prefab))
      s_Pooled.Add(prefab, new List<Component>());
  }

  /// <summary>
  /// A recycled copy, or a new one when none waits, active at the position.
  /// </summary>
  public static T Spawn<T>(T prefab, Vector3 position, Quaternion rotation) where T : Component
  {
    CreatePool(prefab);
    List<Component> pooled = s_Pooled[prefab];
    pooled.RemoveAll(x => x == null);

    T obj;
    if(pooled.Count > 0)
    {
      obj = (T)pooled[0];
      pooled.RemoveAt(0);
    }
    else
      obj = Object.Instantiate(prefab);

    obj.transform.position = position;
    obj.transform.rotation = rotation;
    obj.gameObject.SetActive(true);
    s_SpawnedFrom[obj] = prefab;
    return obj;
  }

  /// <summary>
  /// Deactivates a spawned copy and keeps it for reuse. What no pool spawned is destroyed.
  /// </summary>
  public static void Recycle<T>(T obj, bool worldPositionStays) where T : Component
  {
    if(s_SpawnedFrom.TryGetValue(obj, out Component prefab))
    {
      s_SpawnedFrom.Remove(obj);
      obj.transform.SetParent(null, worldPositionStays);
      obj.gameObject.SetActive(false);
      s_Pooled[prefab].Add(obj);
    }
    else
      Object.Destroy(obj.gameObject);
  }

  /// <summary>
  /// How many recycled copies of the prefab wait.
  /// </summary>
  public static int Count<T>(T prefab) where T : Component
  {
    return s_Pooled.TryGetValue(prefab, out List<Component> pooled) ? pooled.Count : 0;
  }
}
