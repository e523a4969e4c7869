/*
 * Lets a prefab or pooled component call the static ObjectPool directly as an extension method,
 * with each method forwarding its arguments. The shorter Spawn overloads fill in
 * Quaternion.identity when the rotation is omitted, and also Vector3.zero when the position is
 * omitted.
 */
using UnityEngine;

public static class ObjectPoolExtensions
{
  public static void CreatePool<T>(this T prefab) where T : Component
  {
    ObjectPool.CreatePool<T>(prefab);
  }

  public static T Spawn<T>(this T prefab, Vector3 position, Quaternion rotation) where T : Component
  {
    return ObjectPool.Spawn<T>(prefab, position, rotation);
  }

  public static T Spawn<T>(this T prefab, Vector3 position) where T : Component
  {
    return ObjectPool.Spawn<T>(prefab, position, Quaternion.identity);
  }

  public static T Spawn<T>(this T prefab) where T : Component
  {
    return ObjectPool.Spawn<T>(prefab, Vector3.zero, Quaternion.identity);
  }

  public static void Recycle<T>(this T obj, bool worldPositionStays = true) where T : Component
  {
    ObjectPool.Recycle<T>(obj,worldPositionStays);
  }

  public static int Count<T>(T prefab) where T : Component
  {
    return ObjectPool.Count(prefab);
  }
}
