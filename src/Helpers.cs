using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Extension helpers shared by the scripts.
/// </summary>
public static class Helpers
{
  public static bool NullOrEmpty(this string s)
  {
    return string.IsNullOrEmpty(s);
  }

  public static string SerializeIntoJson(this object o)
  {
    return JsonConvert.SerializeObject(o);
  }

  public static T DeserializeJson<T>(this string json)
  {
    return JsonConvert.DeserializeObject<T>(json);
  }

  public static Vector3 SetY(this Vector3 v, float y)
  {
    v.y = y;
    return v;
  }

  /// <summary>
  /// Picks an item with SeedRandom, so the same seed picks the same item.
  /// </summary>
  public static T GetRandomFromList<T>(this IList<T> list, int seed)
  {
    return list[(int)(SeedRandom.Random(seed) * list.Count)];
  }
}

/// <summary>
/// Random numbers that depend on the seed alone.
/// </summary>
public static class SeedRandom
{
  /// <summary>
  /// A float in [0, 1).
  /// </summary>
  public static float Random(int seed)
  {
    return new System.Random(seed).NextSingle();
  }
}
