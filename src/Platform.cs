using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A track platform: the areas it spawns in, how it joins the last one, and the pickups and
/// obstacle it carries.
/// </summary>
public class Platform : MonoBehaviour
{
  [SerializeField]
  private ManTrackGenerator.Area m_SpawnAreas = ManTrackGenerator.Area.Cave | ManTrackGenerator.Area.Open;

  /// <summary>
  /// Spawned only after a gap.
  /// </summary>
  [SerializeField]
  private bool m_NeedsOffset;

  /// <summary>
  /// The next platform is spawned after a gap.
  /// </summary>
  [SerializeField]
  private bool m_NeedsOffsetAfter;

  [SerializeField]
  private float m_SpawnHeightMin;

  [SerializeField]
  private float m_SpawnHeightMax;

  [SerializeField]
  private float m_Width = 10f;

  /// <summary>
  /// From the platform's position to its left edge.
  /// </summary>
  [SerializeField]
  private float m_OffsetX;

  [SerializeField]
  private Transform[] m_PickupPoints = new Transform[0];

  [SerializeField]
  private Obstacle m_Obstacle;

  [SerializeField]
  private Transform m_ObstaclePoint;

  private List<Component> m_Spawned = new List<Component>();

  public ManTrackGenerator.Area SpawnAreas => m_SpawnAreas;
  public bool NeedsOffset => m_NeedsOffset;
  public bool NeedsOffsetAfter => m_NeedsOffsetAfter;
  public float SpawnHeightMin => m_SpawnHeightMin;
  public float SpawnHeightMax => m_SpawnHeightMax;
  public float Width => m_Width;
  public float OffsetX => m_OffsetX;

  /// <summary>
  /// The platform's left edge.
  /// </summary>
  public Vector3 PositionWithOffset()
  {
    return transform.position + new Vector3(m_OffsetX, 0f);
  }

  public void SpawnPickups(IPickup pickup)
  {
    foreach(Transform point in m_PickupPoints)
      m_Spawned.Add(pickup.Spawn(point.position));
  }

  public void SpawnObstacle()
  {
    if(m_Obstacle != null)
      m_Spawned.Add(m_Obstacle.Spawn(m_ObstaclePoint.position));
  }

  /// <summary>
  /// Recycles the pickups and the obstacle that this platform spawned.
  /// </summary>
  public void Clear()
  {
    foreach(Component spawned in m_Spawned)
      spawned.Recycle();
    m_Spawned.Clear();
  }
}
