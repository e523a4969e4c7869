using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A derived class holding a table with platform matches - for each two given platform types, whether a platform can follow a previous one.
/// As Unity can't serialize dictionaries, the platform matches are serialized as two separate lists with platforms and booleans that are combined later.
/// </summary>
public class MatchingAreasTable : ScriptableObject, ISerializationCallbackReceiver
{
	/// <summary>
	/// A struct for the platform match. Contains two platforms.
	/// </summary>
	public struct PlatformMatch
	{
		/// <summary>
		/// The first platform to use for matching.
		/// </summary>
		public Platform m_PlatformOne;

		/// <summary>
		/// The second platform to use for matching.
		/// </summary>
    public Platform m_PlatfornTwo;

    /// <summary>
    /// Creates a match from two platforms.
    /// </summary>
    /// <param name="mPlatformOne"> The first platform. </param>
    /// <param name="mPlatfornTwo"> The second platform. </param>
    public PlatformMatch(Platform mPlatformOne, Platform mPlatfornTwo)
    {
      // Both fields must be set before the struct constructor returns, so each is assigned here.
      m_PlatformOne = mPlatformOne;
      m_PlatfornTwo = mPlatfornTwo;
    }

    /// <summary>
    /// Overriden equality check. Returns whether both platforms match in the same order.
    /// </summary>
    /// <param name="obj"> The object to compare with. </param>
    /// <returns> True if the platforms match, false otherwise. </returns>
    public override bool Equals(object obj)
    {
      if(obj is PlatformMatch)
      {
        PlatformMatch other = (PlatformMatch)obj;
        return m_PlatformOne == other.m_PlatformOne && m_PlatfornTwo == other.m_PlatfornTwo;
      }

      return false;
    }

    /// <summary>
    /// Override GetHashCode to combine the platform's hashes.
    /// </summary>
    /// <returns> Combined has of the instances. </returns>
    public override int GetHashCode()
    {
      // A swapped pair gives the same hash, since & ignores order. Equals still tells the two
      // orders apart.
      return m_PlatformOne.GetHashCode() & m_PlatfornTwo.GetHashCode();
    }
  }

  /// <summary>
  /// The platform matches, not serialized as it's a dictionary.
  /// </summary>
  public Dictionary<PlatformMatch, bool> m_PlatformMatches = new Dictionary<PlatformMatch, bool>();

  /// <summary>
  /// The platforms to serialize.
  /// </summary>
  [HideInInspector]
  public List<Platform> m_Platforms;

  /// <summary>
  /// The matches to serialize.
  /// </summary>
  [HideInInspector]
  public List<bool> m_Matches;

  /// <summary>
  /// Called when Unity serializes asset - converts the dictionary to two lists.
  /// </summary>
  public void OnBeforeSerialize()
  {
    // Fresh lists each time, so data from an earlier save never lingers.
    m_Platforms = new List<Platform>();
    m_Matches = new List<bool>();

    // Each key writes two platforms and one flag. Pair n sits at m_Platforms[2n] and [2n+1], and
    // its flag at m_Matches[n].
    foreach(var platformMatch in m_PlatformMatches.Keys)
    {
      m_Platforms.Add(platformMatch.m_PlatformOne);
      m_Platforms.Add(platformMatch.m_PlatfornTwo);

      m_Matches.Add(m_PlatformMatches[platformMatch]);
    }
  }

  /// <summary>
  /// Called when Unity deserializes asset - reconstructs the dictionary from lists.
  /// </summary>
  public void OnAfterDeserialize()
  {
    // Cleared first, because Add throws on a key that is already present.
    m_PlatformMatches.Clear();

    // The Count - 1 bound stops at the last whole pair. With 5 platforms, i runs 0 and 2, and the
    // odd one is dropped.
    for(int i = 0; i < m_Platforms.Count - 1; i += 2)
    {
      // i / 2 turns a platform index into a flag index: i = 4 reads m_Matches[2].
      m_PlatformMatches.Add(new PlatformMatch { m_PlatformOne = m_Platforms[i], m_PlatfornTwo = m_Platforms[i + 1] }, m_Matches[i / 2]);
    }
  }

  /// <summary>
  /// Gets whether two platforms match.
  /// </summary>
  /// <param name="current"> The current platform. </param>
  /// <param name="next"> The next platform. </param>
  /// <returns> Whether the platforms can follow. </returns>
  public bool CanSpawnNext(Platform current, Platform next)
  {
    // The indexer throws KeyNotFoundException for a pair that was never stored. It does not
    // default to false.
    return m_PlatformMatches[new PlatformMatch(current, next)];
  }
}
