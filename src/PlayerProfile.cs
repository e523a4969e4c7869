using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using GameUp;
using Newtonsoft.Json;

/// <summary>
/// The player's profile, kept in the save file and online as ciphered JSON.
/// </summary>
public class PlayerProfile
{
  /// <summary>
  /// Also the id that the profile signs in to GameUp with.
  /// </summary>
  public string m_PlayerName = "Player" + Guid.NewGuid().ToString("N").Substring(0, 8);
  public int m_GamesPlayed;
  public int m_BestScore;
  public int m_Multiplier = 1;
  public int m_BoostAmount;
  public DateTime m_LastSaveDate;
  public string m_CashedSession;
  public List<string> m_AchievementsFailedToUpdate = new List<string>();
  public bool m_BestScoreSucessfullyUploaded;
  public bool m_LastProfileUploadSucessful;

  [JsonIgnore]
  public SessionClient m_SessionClient;

  public event Action<bool, SessionClient> OnSessionIntialized;

  /// <summary>
  /// Signs in to GameUp, keeps the session and raises OnSessionIntialized with the result.
  /// </summary>
  public void Init()
  {
    Client.LoginAnonymous(m_PlayerName, session =>
    {
      m_SessionClient = session;
      m_CashedSession = session.Serialize();
      if(OnSessionIntialized != null)
        OnSessionIntialized(true, session);
    }, (status, reason) =>
    {
      if(OnSessionIntialized != null)
        OnSessionIntialized(false, null);
    });
  }

  /// <summary>
  /// Stamps the date each time the profile is written, locally or online.
  /// </summary>
  [OnSerializing]
  private void StampSaveDate(StreamingContext context)
  {
    m_LastSaveDate = DateTime.UtcNow;
  }
}
