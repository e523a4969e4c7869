/*
 * Connects the local player profile to a GameUp online session and keeps the two in step. Start
 * picks the saved profile or creates one, subscribes a session handler and calls Init. Once the
 * session is ready, the stored "UserData" entry is fetched, and OnProfileDataDownloaded either
 * adopts the online copy or uploads the local one, then runs the queued post-load actions.
 * Leaderboard, score and achievement calls read the session from LastUsedProfile; while it is null
 * they queue themselves to run again after the sync. Upload results are recorded as flags on the
 * profile.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GameUp;
using UnityEngine;
using Object = UnityEngine.Object;

public class ManSocial : Singleton.Manager<ManSocial>
{
	public enum SaveDataType
	{
		PlayerProfile,
	}
	
	/// <summary>
	/// Set by OnLeadeabroardLoaded; null until the first successful leaderboard load.
	/// </summary>
	private LeaderboardAndRank m_LastLoadedLeaderboard;
	
	public LeaderboardAndRank LastLoadedLeaderboard => this.m_LastLoadedLeaderboard;

	public AchievementTable m_AchievementTable;

	private string m_LeaderboardId = "YOUR_LEADERBOARD_ID";
	/// <summary>
	/// Run in insertion order by PostLoadUserAction at the end of OnProfileDataDownloaded; Start
	/// adds the achievement retry first.
	/// </summary>
	private List<Action> PostUserLoadAction = new List<Action>();
	/// <summary>
	/// Invoked with true after a leaderboard loads and with false when loading fails.
	/// </summary>
	public Action<bool> OnLeaderboardLoaded;
	
	private void Start()
	{
		Client.ApiKey = "YOUR_GAMEUP_API_KEY";
		// The handler is subscribed before Init so the result of Init reaches it. A new profile is
		// put into save data first, because the handlers look the profile up through ManSave.
		PlayerProfile playerProfile = Singleton.Manager<ManSave>.inst.LastUsedProfile;
		if (playerProfile == null)
		{
			playerProfile = new PlayerProfile();
			playerProfile.OnSessionIntialized += OnProfileCreated;
			Singleton.Manager<ManSave>.inst.m_SaveData.m_LastUsedProfile = playerProfile;
		}
		else
		{
			playerProfile.OnSessionIntialized += OnSessionInitialized;
		}
		AddPostUserLoadAction(TryUploadAchievements);
		playerProfile.Init();
		// The single callback takes a status and reason and reports a failed ping through a
		// notification and the log.
		Client.Ping((status, reason) =>
		{
			Singleton.Manager<ManUI>.inst.AddNotification("Failed to ping api " + status + " " + reason, 8f);
			Debug.LogFormat("Could not connect to API got '{0}' with '{1}'.", status, reason);
		});
	}
	/// <summary>
	/// Runs as a coroutine so it can wait on the session ping across frames. Queued actions run
	/// once the sync ends. With no online copy, or an empty one, the local profile is uploaded. A
	/// null result also logs a warning.
	/// </summary>
	private IEnumerator OnProfileDataDownloaded(IDictionary<string, string> pData)
	{
		if (pData != null && pData.TryGetValue("_json", out string data))
		{
			if (!data.NullOrEmpty())
			{
				// Decrypted with the same key UploadPlayerData encrypts with, then parsed into a
				// PlayerProfile.
				PlayerProfile pp = StringCipher.Decrypt(data, "YOUR_PROFILE_CIPHER_KEY").DeserializeJson<PlayerProfile>();
				// The online copy wins if it was saved later or has more games played. For
				// example, 12 games online against 10 locally adopts the online copy even when its
				// save date is older.
				if (pp.m_LastSaveDate.CompareTo(Singleton.Manager<ManSave>.inst.LastUsedProfile.m_LastSaveDate) > 0 || pp.m_GamesPlayed > Singleton.Manager<ManSave>.inst.LastUsedProfile.m_GamesPlayed)
				{
					Singleton.Manager<ManSave>.inst.m_SaveData.m_LastUsedProfile = pp;
					// The session is rebuilt from the one cached in the downloaded profile, then
					// pinged. If the ping fails, the profile is re-initialised and its
					// OnSessionIntialized result sets one of the two flags.
					pp.m_SessionClient = SessionClient.Deserialize(pp.m_CashedSession);
					bool sessionRestored = false;
					bool failedToRestore = false;
					Action sesRestored = () =>
					{
						sessionRestored = true;
					};
					void onFail(int status, string error)
					{
						pp.OnSessionIntialized += (bool success, SessionClient sc) =>
						{
							if (success)
							{
								sesRestored();
							}
							else
							{
								failedToRestore = true;
							}
						};

						pp.Init();
					}
					pp.m_SessionClient.Ping(() => sesRestored(), onFail);
					// Yields one frame at a time until the ping or the re-Init reports back.
					while (!sessionRestored && !failedToRestore)
					{
						yield return null;
					}
					if (sessionRestored)
					{
						Singleton.Manager<ManUI>.inst.AddNotification("Welcome back " + pp.m_PlayerName, 5f);
					}
					Singleton.Manager<ManSave>.inst.Save(false);
					Debug.Log("Data sync complete, online user saved");
				}
				else
				{
					// The local profile is newer, so it is uploaded to bring the online copy up to
					// date.
					UploadPlayerData();
					Singleton.Manager<ManUI>.inst.AddNotification("Welcome back " + Singleton.Manager<ManSave>.inst.LastUsedProfile.m_PlayerName, 5f);
					Debug.Log("Data sync complete, local user kept");
				}
			}
			else
			{
				UploadPlayerData();
			}
		}
		else
		{
			// Also the answer for a new account, which has no profile online yet: the local one is
			// uploaded.
			Debug.LogWarning("Failed to sync online user data");
			UploadPlayerData();
		}
		PostLoadUserAction();
	}
	/// <summary>
	/// Retries achievements recorded as failed. It walks backwards so RemoveAt(i) does not shift
	/// entries not yet visited. Each id is removed whether or not the table has a match.
	/// </summary>
	private void TryUploadAchievements()
	{
		for (var i = Singleton.Manager<ManSave>.inst.LastUsedProfile.m_AchievementsFailedToUpdate.Count - 1; i >= 0; i--)
		{
			AchievementHandlers.Achievement foundAchievement = m_AchievementTable.m_Achievements.Find(x => x.m_PublicId == Singleton.Manager<ManSave>.inst.LastUsedProfile.m_AchievementsFailedToUpdate[i]);
			if (foundAchievement != null)
			{
				foundAchievement.UnlockAchievement();
			}
			Singleton.Manager<ManSave>.inst.LastUsedProfile.m_AchievementsFailedToUpdate.RemoveAt(i);
		}
	}
	/// <summary>
	/// Unsubscribes itself so it runs once. On success it saves and then follows the same path as
	/// an existing profile.
	/// </summary>
	private void OnProfileCreated(bool successful, SessionClient sc)
	{
		Singleton.Manager<ManSave>.inst.m_SaveData.m_LastUsedProfile.OnSessionIntialized -= OnProfileCreated;
		if (successful)
		{
			Singleton.Manager<ManSave>.inst.Save(true);
			OnSessionInitialized(true, sc);
		}
		else 
		{
			Singleton.Manager<ManUI>.inst.AddNotification("Failed to create user account, please check your internet connection and relunch the app", 5f);
		}
	}
	
	
	private void OnSessionInitialized(bool successful, SessionClient sc)
	{
		Singleton.Manager<ManSave>.inst.LastUsedProfile.OnSessionIntialized -= OnSessionInitialized;
		if (successful)
		{
			// On a storage failure GetFromOnline passes null, which the coroutine treats as a
			// failed sync and answers with an upload.
			this.GetFromOnline<PlayerProfile>("UserData", pData =>StartCoroutine( OnProfileDataDownloaded(pData)));
		}
		else
		{
			Singleton.Manager<ManUI>.inst.AddNotification("Failed to login user account, please check your internet connection", 5f);
		}
	}

	private void PostLoadUserAction()
	{
		foreach (var act in PostUserLoadAction)
		{
			act();
		}
	}

	private void AddPostUserLoadAction(Action act)
	{
		PostUserLoadAction.Add(act);
	}

	/// <summary>
	/// With no session yet, the request is queued and retried after the user data sync.
	/// </summary>
	public void GetLeaderboard()
	{
		var sesh = Singleton.Manager<ManSave>.inst.LastUsedProfile.m_SessionClient;
		if (sesh != null)
		{
			sesh.LeaderboardAndRank(m_LeaderboardId, OnLeadeabroardLoaded, OnLeaderboardLoadFail);
		}
		else
		{
			AddPostUserLoadAction(GetLeaderboard);
		}
	}
	

	/// <summary>
	/// Scores below the stored best are ignored, and an equal score is posted again. With a best of
	/// 50, a score of 40 returns here. The best score is stored locally before sending, so a queued
	/// retry of 60 finds 60 equal to the best and passes the check.
	/// </summary>
	public void PostScore(int score)
	{
		if (score < Singleton.Manager<ManSave>.inst.LastUsedProfile.m_BestScore)
		{
			return;
		}
		SessionClient sesh = Singleton.Manager<ManSave>.inst.LastUsedProfile.m_SessionClient;
		// Cleared before the request and set back to true only by OnLeadeabroardUpdated.
		Singleton.Manager<ManSave>.inst.LastUsedProfile.m_BestScoreSucessfullyUploaded = false;
		Singleton.Manager<ManSave>.inst.LastUsedProfile.m_BestScore = score;
		if (sesh != null)
		{
			sesh.UpdateLeaderboard(m_LeaderboardId, score, OnLeadeabroardUpdated, OnFailedUpdateLeaderboar);
		}
		else
		{
			AddPostUserLoadAction(() => PostScore(score));
		}
	}
	
	public void UploadPlayerData()
	{
		SaveOnline(StringCipher.Encrypt(Singleton.Manager<ManSave>.inst.LastUsedProfile.SerializeIntoJson(), "YOUR_PROFILE_CIPHER_KEY"), "UserData", SaveDataType.PlayerProfile );
	}

	/// <summary>
	/// With no session nothing is sent and no callback runs; unlike the leaderboard calls, this is
	/// not queued.
	/// </summary>
	public void SaveOnline<T>(T o, string keyName, SaveDataType dataType)
	{
		var sesh = Singleton.Manager<ManSave>.inst.LastUsedProfile.m_SessionClient;
		if (sesh != null)
		{
			sesh.StoragePut(keyName, o, () => OnSaveUpdated(dataType), (status, error) => OnFailedToUpdateSave(status, error, dataType));
		}
	}

	/// <summary>
	/// A storage failure calls Callback with null. With no session, Callback is never invoked.
	/// </summary>
	public void GetFromOnline<T>(string key, Action<IDictionary<string, string>> Callback)
	{
		var sesh = Singleton.Manager<ManSave>.inst.LastUsedProfile.m_SessionClient;
		if (sesh != null)
		{
			sesh.StorageGet(key, (value) =>
			{
				Callback.Invoke(value);
			}, (status, error) =>
			{
				Callback(null);
			});
		}
	}

	/// <summary>
	/// On failure the error is logged and Callback receives null.
	/// </summary>
	public void FetchAchievements(Action<AchievementList> Callback)
	{
		var sesh = Singleton.Manager<ManSave>.inst.LastUsedProfile.m_SessionClient;
		if (sesh != null)
		{
			sesh.Achievements(achievementList => { Callback(achievementList); },
				(status, reason) =>
				{
					Debug.LogErrorFormat("The request failed with '{0}' and '{1}'.", status, reason);
					Callback(null);
				});
		}
		else
		{
			AddPostUserLoadAction(() => FetchAchievements(Callback));
		}
	}

	/// <summary>
	/// unlockAch uses the session read at call time. The queued retry calls this method again, so
	/// it reads the session afresh.
	/// </summary>
	public void UnlockAchievement(AchievementHandlers.Achievement achievement, Action OnAchievementCallback, Action<Achievement> OnAchievementUnlocked, Action<int, string> OnFailedToUnlockAchievement)
	{
		var sesh = Singleton.Manager<ManSave>.inst.LastUsedProfile.m_SessionClient;
		void unlockAch()
		{
			sesh.Achievement(achievement.m_Id, () => OnAchievementCallback(), ach => OnAchievementUnlocked(ach), (status, error) => OnFailedToUnlockAchievement(status, error));
		}

		if (sesh != null)
		{
			unlockAch();
		}
		else
		{
			AddPostUserLoadAction(() => UnlockAchievement(achievement, OnAchievementCallback, OnAchievementUnlocked, OnFailedToUnlockAchievement));
		}
	}

	void OnSaveUpdated(SaveDataType dataType)
	{
		switch (dataType)
		{
			case SaveDataType.PlayerProfile:
				Singleton.Manager<ManSave>.inst.LastUsedProfile.m_LastProfileUploadSucessful = true;
				break;
		}
	}

	/// <summary>
	/// The failure flag is saved locally so it persists.
	/// </summary>
	void OnFailedToUpdateSave(int status, string error, SaveDataType dataType)
	{
		switch (dataType)
		{
			case SaveDataType.PlayerProfile:
				Singleton.Manager<ManSave>.inst.LastUsedProfile.m_LastProfileUploadSucessful = false;
				Singleton.Manager<ManSave>.inst.Save(false);
				break;
		}
	}

	/// <summary>
	/// OnLeaderboardLoaded is invoked only if something subscribes.
	/// </summary>
	void OnLeadeabroardLoaded(LeaderboardAndRank leaderboard)
	{
		m_LastLoadedLeaderboard  = leaderboard;
		if (OnLeaderboardLoaded != null)
		{
			OnLeaderboardLoaded(true);
		}
	}

	void OnLeadeabroardUpdated(Rank rank)
	{
		Singleton.Manager<ManSave>.inst.LastUsedProfile.m_BestScoreSucessfullyUploaded = true;
	}

	void OnFailedUpdateLeaderboar(int status, string error)
	{
		
	}

	void OnLeaderboardLoadFail(int status, string error)
	{
		if (OnLeaderboardLoaded != null)
		{
			OnLeaderboardLoaded.Invoke(false);
		}
	}
}
