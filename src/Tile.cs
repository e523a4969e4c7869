using UnityEngine;

/// <summary>
/// A background tile of one area.
/// </summary>
public class Tile : MonoBehaviour
{
  [SerializeField]
  private ManTrackGenerator.Area m_AreaType = ManTrackGenerator.Area.Cave;

  [SerializeField]
  private float m_Width = 20f;

  public ManTrackGenerator.Area AreaType => m_AreaType;

  /// <summary>
  /// The tile's end, where the next tile starts.
  /// </summary>
  public Vector3 GetNextTilePos()
  {
    return transform.position + new Vector3(m_Width, 0f);
  }

  /// <summary>
  /// Recycles the platforms placed under this tile.
  /// </summary>
  public void ClearPlatforms()
  {
    foreach(Platform platform in GetComponentsInChildren<Platform>(true))
    {
      platform.Clear();
      platform.Recycle();
    }
  }
}
