/*
 * Checks that the local profile and its online copy agree. Tests upload or overwrite the online
 * copy, relaunch, and see which profile wins the sync run by the first frame. Scores, leaderboards
 * and achievements that arrive before or during a failed request are held until that sync.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class SocialTests
{
  [Fact]
  public void TheFirstLaunchUploadsTheNewProfileAndAnEmptyOnlineCopyIsReplaced()
  {
    GameScene scene = Play.Launch();
    // The first frame syncs; with no online copy yet it logs a failure, uploads the new profile
    // and saves the session it gets back.
    string log = Play.Log(() => Play.Frames(1));
    PlayerProfile profile = scene.Save.LastUsedProfile;
    Assert.NotNull(profile.m_SessionClient);
    Assert.Contains(profile.m_CashedSession, Play.ReadSave());
    Assert.Contains("Failed to sync online user data", log);
    Assert.True(profile.m_LastProfileUploadSucessful);

    // An empty online copy counts as missing, so the next launch uploads again and sets the flag
    // back to true.
    scene.Social.SaveOnline("", "UserData", ManSocial.SaveDataType.PlayerProfile);
    profile.m_LastProfileUploadSucessful = false;
    scene = Play.Relaunch();
    Play.Frames(1);
    Assert.True(scene.Save.LastUsedProfile.m_LastProfileUploadSucessful);
  }

  [Fact]
  public void ANewerOnlineProfileReplacesTheLocalOne()
  {
    GameScene scene = Play.Launch();
    Play.Frames(1);
    // Quitting first keeps the boost change out of the local save, so only the online copy has it.
    Engine.Quit();
    PlayerProfile local = scene.Save.LastUsedProfile;
    local.m_BoostAmount = 2;
    scene.Social.UploadPlayerData();

    scene = Play.Launch(Application.persistentDataPath);
    string log = Play.Log(() => Play.Frames(1));
    Assert.Equal(2, scene.Save.LastUsedProfile.m_BoostAmount);
    // Adopting the online profile greets the player by name, logs it and writes it to the save.
    Assert.Equal("Welcome back " + local.m_PlayerName, scene.Game.GetComponentsInChildren<UnityEngine.UI.Text>()[0].text);
    Assert.Contains("Data sync complete, online user saved", log);
    Assert.Contains("\"m_BoostAmount\":2", Play.ReadSave());
  }

  [Fact]
  public void AnOlderOnlineProfileIsReplacedByTheLocalOne()
  {
    GameScene scene = Play.Launch();
    Play.Frames(1);
    scene.Social.UploadPlayerData();
    // Raising games played after the upload makes the local profile newer, so the sync pushes it
    // online.
    scene.Save.LastUsedProfile.m_GamesPlayed = 2;

    scene = Play.Relaunch();
    Play.Frames(1);
    PlayerProfile profile = scene.Save.LastUsedProfile;
    Assert.Equal(2, profile.m_GamesPlayed);
    string online = null;
    profile.m_SessionClient.StorageGet("UserData", data => online = data["_json"], (status, error) => { });
    Assert.Equal(2, StringCipher.Decrypt(online, "YOUR_PROFILE_CIPHER_KEY").DeserializeJson<PlayerProfile>().m_GamesPlayed);
  }

  [Fact]
  public void AScoreWaitsForTheSyncALowerOneIsIgnoredAndTheLeaderboardLoads()
  {
    GameScene scene = Play.Launch();
    Play.Frames(1);
    scene.Social.UploadPlayerData();
    scene = Play.Relaunch();
    PlayerProfile profile = scene.Save.LastUsedProfile;
    // Before the first frame the sync has not run, so the score is kept but not uploaded.
    scene.Social.PostScore(10);
    Assert.Equal((10, false), (profile.m_BestScore, profile.m_BestScoreSucessfullyUploaded));

    Play.Frames(1);
    // The sync uploads the pending 10, and the lower 5 leaves it unchanged.
    scene.Social.PostScore(5);
    Assert.Equal((10, true), (profile.m_BestScore, profile.m_BestScoreSucessfullyUploaded));
    var loaded = new List<bool>();
    scene.Social.OnLeaderboardLoaded += loaded.Add;
    scene.Social.GetLeaderboard();
    Assert.Equal(10, scene.Social.LastLoadedLeaderboard.Rank.Score);
    // Without an API key the next leaderboard request fails and reports false.
    GameUp.Client.ApiKey = null;
    scene.Social.GetLeaderboard();
    Assert.Equal(new[] { true, false }, loaded);
  }

  [Fact]
  public void AnAchievementUnlocksOnceAndARefusedOrEarlyUnlockIsSentAfterTheSync()
  {
    GameScene scene = Play.Launch();
    Play.Frames(1);
    scene.Social.UploadPlayerData();
    List<AchievementHandlers.Achievement> achievements = scene.Social.m_AchievementTable.m_Achievements;
    string log = Play.Log(() => { achievements[0].UnlockAchievement(); achievements[0].UnlockAchievement(); });
    Assert.Contains("Achievement unlocked: FirstRide", log);
    Assert.Contains("Achievement already unlocked: FirstRide", log);
    // Without an API key the unlock is refused and its id is queued for later.
    GameUp.Client.ApiKey = null;
    achievements[1].UnlockAchievement();
    Assert.Equal(new[] { "LongRide" }, scene.Save.LastUsedProfile.m_AchievementsFailedToUpdate);

    scene = Play.Relaunch();
    achievements = scene.Social.m_AchievementTable.m_Achievements;
    // After the relaunch the first frame's sync sends the queued unlock and empties the queue.
    log = Play.Log(() => { achievements[0].UnlockAchievement(); Play.Frames(1); });
    Assert.Contains("Achievement already unlocked: FirstRide", log);
    Assert.Empty(scene.Save.LastUsedProfile.m_AchievementsFailedToUpdate);
    GameUp.AchievementList list = null;
    scene.Social.FetchAchievements(fetched => list = fetched);
    Assert.Equal(new[] { "first-ride", "long-ride" }, list.Select(a => a.Id).Order());
  }
}
