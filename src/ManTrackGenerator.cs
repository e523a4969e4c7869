/*
 * Builds the run's course ahead of the cart: background tiles and platforms are spawned in front
 * of the cart's x position while the game is playing, and the oldest are recycled. Tiles are
 * grouped by area at Start, and the current area changes at random as tiles spawn. Platforms are
 * filtered by that area and by the matching table against the previous prefab. Random choices go
 * through SeedRandom keyed on the spawn counters. Reset returns counters and area to their
 * starting values and recycles everything spawned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

using Object = UnityEngine.Object;
public class ManTrackGenerator : Singleton.Manager<ManTrackGenerator>
{
	/// <summary>
	/// Used as bit flags: a platform qualifies when its SpawnAreas mask shares a bit with the
	/// current area.
	/// </summary>
	[System.Flags]
	public enum Area
	{
		Cave = 1,
		Open = 2,
	}
	[SerializeField] List<Tile> m_Tiles;

	[SerializeField] List<Platform> m_AvailablePlatforms;
	public List<Platform> AvailablePlatforms => m_AvailablePlatforms;
	[SerializeField] List<IPickup> m_AvailablePickups;
	[SerializeField] float m_InitialSpeed;
	[SerializeField] int m_TilesSpawnedAtOnce;
	/// <summary>
	/// Compared against a SeedRandom value once for each new tile.
	/// </summary>
	[SerializeField] float m_AreaChangeChance = 0.2f;
	[SerializeField] float m_ChanceToOffsetNextPlatform;

	public float ChanceToOffsetNextPlatform => m_ChanceToOffsetNextPlatform;

	[SerializeField] MatchingAreasTable m_MatchingAreasTable;

	private Platform m_LastSpawnedPrefab;
	
	private List<Tile> m_SpawnedTiles = new List<Tile>();

	/// <summary>
	/// Filled in Start; an Area with no tile in m_Tiles has no entry.
	/// </summary>
	Dictionary<Area, List<Tile>> m_TilesPerArea = new Dictionary<Area, List<Tile>>();

	List<Platform> m_SpawnedPlatforms = new List<Platform>();

	Area m_CurrentAreaType = Area.Cave;

	private float m_DistTraveled;
	private float m_Timer;

	private int m_TilesSpawnedCount;

	public int PlatformsSpawnedCount => m_PlatformsSpawnedCount;

	private int m_PlatformsSpawnedCount;

	private Transform m_TilesHolder;
	private Transform m_PlatformsHolder;
	
	
	
	private void Start()
	{
		m_TilesHolder = new GameObject("Tiles Holder").transform;
		m_PlatformsHolder = new GameObject("Platforms Holder").transform;
		m_DistTraveled = 0;
		foreach (var tile in m_Tiles)
		{
			if (!m_TilesPerArea.ContainsKey(tile.AreaType))
			{
				m_TilesPerArea.Add(tile.AreaType, new List<Tile>());
			}
			m_TilesPerArea[tile.AreaType].Add(tile);
		}
		
		
	}

	/// <summary>
	/// Distance is the cart's x position, read only while the game state is Playing.
	/// </summary>
	private void Update(){
		if (Singleton.Manager<ManGame>.inst.State == ManGame.GameState.Playing)
		{
			m_DistTraveled = Singleton.Manager<ManGame>.inst.CurrentCart.Trans.position.x;
			UpdateBackgroundTiles();
			UpdatePlatforms();
		}
	}
	
	
	
	private void UpdatePlatforms()
	{
		
		// Spawns until the last platform lies more than 30 units ahead of the cart. With the cart
		// at 100 and the last platform at 125, another is spawned.
		while (m_SpawnedPlatforms.Count == 0 || m_DistTraveled + 30 > m_SpawnedPlatforms[m_SpawnedPlatforms.Count - 1].transform.position.x)
		{
			// Offset when the seeded roll is at or below the chance, or when the previous prefab
			// needs an offset after it.
			var offsetPlatform = SeedRandom.Random(m_PlatformsSpawnedCount * m_PlatformsSpawnedCount + 142)  <= ChanceToOffsetNextPlatform || (m_SpawnedPlatforms.Count > 0 && m_LastSpawnedPrefab.NeedsOffsetAfter);  
			Platform platform;
			// The first seven platforms (counts 0 to 6) are fixed and never offset. With
			// BoostAmount 3, count 0 uses index 0, counts 1 to 3 use index 8, and counts 4 to 6
			// use index 0.
			if (m_PlatformsSpawnedCount > 6)
			{


				// Candidates must share a bit with the current area and be allowed after the last
				// prefab by the matching table.
				var possiblePlatforms = AvailablePlatforms.Where(p => (m_CurrentAreaType & p.SpawnAreas) != 0)
						.Where(x => m_MatchingAreasTable.CanSpawnNext(m_LastSpawnedPrefab, x))
						.ToList();
				if (offsetPlatform)
				{
					platform = possiblePlatforms.GetRandomFromList(m_PlatformsSpawnedCount);
				}
				else
				{
					// Without an offset, platforms that need one are excluded.
					platform = possiblePlatforms.Where(x => !x.NeedsOffset).ToList().GetRandomFromList(m_PlatformsSpawnedCount);
				}
			}
			else
			{
				offsetPlatform = false;
				if (Singleton.Manager<ManSave>.inst.LastUsedProfile.m_BoostAmount > m_PlatformsSpawnedCount - 1 && m_PlatformsSpawnedCount != 0)
				{
					platform = AvailablePlatforms[8];
				}
				else
				{
					platform = AvailablePlatforms[0];
				}
			}

			
			

			m_LastSpawnedPrefab = platform;
			Platform newPlatform;
			if (m_SpawnedPlatforms.Count > 0)
			{
				// The gap is at least 2, and the height is at least the prefab's SpawnHeightMin.
				var offsetAmount = offsetPlatform ? Mathf.Max(2, SeedRandom.Random(m_PlatformsSpawnedCount * m_TilesSpawnedCount) * 6) : 0;
				var height = Mathf.Max(platform.SpawnHeightMin ,SeedRandom.Random(m_PlatformsSpawnedCount * m_TilesSpawnedCount) * platform.SpawnHeightMax);
				var last = m_SpawnedPlatforms.Last();
				// Placed after the previous platform: its offset position at y 0, plus its width,
				// minus the new prefab's OffsetX, plus the gap, raised by the height.
				newPlatform = platform.Spawn(last.PositionWithOffset().SetY(0) + new Vector3( last.Width- platform.OffsetX + offsetAmount, height));
			}
			else
			{
				newPlatform = platform.Spawn(new Vector3(-5, 0));
			}

			newPlatform.transform.parent = m_PlatformsHolder;
			// The first platform gets no pickups; every platform gets an obstacle call.
			if (m_PlatformsSpawnedCount > 0)
			{
				newPlatform.SpawnPickups(m_AvailablePickups[0]);
			}

			newPlatform.SpawnObstacle();
			m_SpawnedPlatforms.Add(newPlatform);
			m_PlatformsSpawnedCount++;
		}
		// Keeps at most five times m_TilesSpawnedAtOnce platforms, removing at most one per frame.
		if (m_SpawnedPlatforms.Count > m_TilesSpawnedAtOnce * 5)
		{
			m_SpawnedPlatforms[0].Clear();
			m_SpawnedPlatforms[0].Recycle(true);
			m_SpawnedPlatforms.RemoveAt(0);
		}
	}
	
	private void UpdateBackgroundTiles()
	{
		// At most one tile per frame, spawned once the next tile position is within 80 units of
		// the cart.
		if (m_SpawnedTiles.Count == 0 || m_DistTraveled + 80 > m_SpawnedTiles[m_SpawnedTiles.Count - 1].GetNextTilePos().x)
		{
			var changeArea = SeedRandom.Random(m_TilesSpawnedCount * 17) <= m_AreaChangeChance ;
			if (changeArea)
			{
				var values = (Area[])Enum.GetValues(typeof(Area));
				// The current area is removed first, so with two areas a change always switches to
				// the other one.
				values = values.Where(x => x != m_CurrentAreaType).ToArray();
				m_CurrentAreaType = values.GetRandomFromList(m_PlatformsSpawnedCount);
			}
			
			var newTilePrefab = m_TilesPerArea[m_CurrentAreaType].GetRandomFromList(m_TilesSpawnedCount);
			Tile newTile;
			if (m_SpawnedTiles.Count > 0)
			{
				newTile = newTilePrefab.Spawn(m_SpawnedTiles.Last().GetNextTilePos());
			}
			else
			{
				newTile = newTilePrefab.Spawn(Vector2.zero);
			}

			newTile.transform.parent = m_TilesHolder;
			m_SpawnedTiles.Add(newTile);
			m_TilesSpawnedCount++;
		}
		
		
		// Keeps m_TilesSpawnedAtOnce tiles; the oldest tile's platforms are cleared before it is
		// recycled.
		if (m_SpawnedTiles.Count > m_TilesSpawnedAtOnce)
		{
			m_SpawnedTiles[0].ClearPlatforms();
			m_SpawnedTiles[0].Recycle(true);
			m_SpawnedTiles.RemoveAt(0);
		}


	}
	/// <summary>
	/// Zeroing the counters also restarts the seeded random choices from their first values.
	/// </summary>
	public void Reset()
	{
		m_PlatformsSpawnedCount = 0;
		m_TilesSpawnedCount = 0;
		m_DistTraveled = 0;
		m_CurrentAreaType = Area.Cave;
		m_LastSpawnedPrefab = null;
		for (int i = m_SpawnedTiles.Count -1 ; i >= 0; i--)
		{
			m_SpawnedTiles[i].ClearPlatforms();
			m_SpawnedTiles[i].Recycle(true);
			m_SpawnedTiles.RemoveAt(i);
		}

		for (var i = m_SpawnedPlatforms.Count - 1; i >= 0; i--)
		{
			m_SpawnedPlatforms[i].Clear();
			m_SpawnedPlatforms[i].Recycle(true);
			m_SpawnedPlatforms.RemoveAt(i);
		}
	}
}
