/*
 * Checks what persists across launches: the save file, the mute flag, music playback and pause.
 * Tests change a setting, quit through Play.Relaunch or Engine.Quit, launch again on the same
 * persistentDataPath, then read the gzip save text.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class SaveMusicPauseTests
{
  [Fact]
  public void DefaultsAreWrittenOnTheFirstLaunchAndOverACorruptSaveAndTheMuteFlagAndNameSurviveARestart()
  {
    GameScene scene = Play.Launch();
    // The first launch writes the defaults to disk before any frame runs.
    Assert.Contains("\"m_SoundsEnabled\":true", Play.ReadSave());
    Play.Frames(1);
    scene.Music.EnableMusic(false);
    Assert.Equal(0f, AudioListener.volume);
    scene.Save.LastUsedProfile.m_PlayerName = "Zoë";

    scene = Play.Relaunch();
    Play.Frames(1);
    Assert.False(scene.Save.m_SaveData.m_SoundsEnabled);
    Assert.Equal(0f, AudioListener.volume);
    Assert.Equal("Zoë", scene.Save.LastUsedProfile.m_PlayerName);

    Engine.Quit();
    string save = Path.Combine(Application.persistentDataPath, "data.sav");
    // Dropping the last 40 bytes truncates the gzip stream, so loading falls back to defaults and
    // writes them again.
    File.WriteAllBytes(save, File.ReadAllBytes(save)[..^40]);
    scene = Play.Launch(Application.persistentDataPath);
    Assert.True(scene.Save.m_SaveData.m_SoundsEnabled);
    Assert.Contains("\"m_SoundsEnabled\":true", Play.ReadSave());
  }

  [Fact]
  public void AnEncryptedSaveIsCipheredAndAPlainOneStillLoadsOnceEncryptionIsOn()
  {
    GameScene scene = Play.Launch();
    Play.Frames(1);
    string name = scene.Save.LastUsedProfile.m_PlayerName;

    // The first encrypted launch still reads the plain save; the second reads the ciphered one,
    // whose text no longer contains the name.
    scene = Play.Relaunch(encrypt: true);
    Assert.Equal(name, scene.Save.LastUsedProfile.m_PlayerName);
    scene = Play.Relaunch(encrypt: true);
    Assert.DoesNotContain(name, Play.ReadSave());
    Assert.Equal(name, scene.Save.LastUsedProfile.m_PlayerName);
  }

  [Fact]
  public void TheMenuThemePlaysAfterTheSplashAndFinishedOneShotSourcesAreReused()
  {
    GameScene scene = Play.Launch();
    AudioSource music = scene.Music.GetComponent<AudioSource>();
    // The menu theme starts after frame 29 and by frame 31.
    Play.Frames(29);
    Assert.Null(music.clip);
    Play.Frames(2);
    Assert.Equal("MenuTheme", music.clip.name);
    Assert.True(music.isPlaying && music.loop);
    scene.Music.PlayClip(ManMusic.ClipType.GameTheme);

    scene.Music.PlayOneShot(ManMusic.ClipType.GemPickup);
    scene.Music.PlayOneShot(ManMusic.ClipType.GemPickup);
    // Two overlapping one-shots each take a new source, making three with the music's own.
    Assert.Equal(3, scene.Music.GetComponents<AudioSource>().Length);
    // Once both one-shots have finished, the next reuses a source, so the count stays at three.
    Play.Frames(65);
    Assert.Equal("GameTheme", music.clip.name);
    scene.Music.PlayOneShot(ManMusic.ClipType.PlayerDead);
    Assert.Equal(3, scene.Music.GetComponents<AudioSource>().Length);
  }

  [Fact]
  public void PauseLeavesOnlyThePauseScreenOnceAndResumeRestoresTheGame()
  {
    GameScene scene = Play.Launch();
    Play.Frames(1);
    int paused = 0, resumed = 0;
    scene.Pause.OnPaused += () => paused++;
    scene.Pause.OnResume += () => resumed++;

    scene.Pause.Pause();
    // A second Pause is ignored, so OnPaused fires once; Resume behaves the same.
    scene.Pause.Pause();
    Assert.Equal((1, 0f, true, false), (paused, Time.timeScale, scene.PauseScreen.activeSelf, scene.GameScreen.activeSelf));
    scene.Pause.Resume();
    scene.Pause.Resume();
    Assert.Equal((1, 1f, false, true), (resumed, Time.timeScale, scene.PauseScreen.activeSelf, scene.GameScreen.activeSelf));
    // Locking the pause forbids any further pausing.
    scene.Pause.LockPause(true);
    Assert.False(scene.Pause.AllowPause);
  }
}
