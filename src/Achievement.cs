using System.Collections.Generic;
using UnityEngine;

namespace AchievementHandlers
{
  /// <summary>
  /// An achievement: m_Id names it on the server, m_PublicId in the profile's list of unlocks to retry.
  /// </summary>
  [System.Serializable]
  public class Achievement
  {
    public string m_Id;
    public string m_PublicId;

    /// <summary>
    /// A refused unlock is kept in the profile, so ManSocial retries it after the next sync.
    /// </summary>
    public void UnlockAchievement()
    {
      Singleton.Manager<ManSocial>.inst.UnlockAchievement(this,
        () => Debug.Log("Achievement already unlocked: " + m_PublicId),
        achievement => Debug.Log("Achievement unlocked: " + m_PublicId),
        (status, error) => Singleton.Manager<ManSave>.inst.LastUsedProfile.m_AchievementsFailedToUpdate.Add(m_PublicId));
    }
  }
}

/// <summary>
/// The game's achievements.
/// </summary>
public class AchievementTable : ScriptableObject
{
  public List<AchievementHandlers.Achievement> m_Achievements = new List<AchievementHandlers.Achievement>();
}
