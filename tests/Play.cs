using System;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using UnityEngine;
using Xunit;

// The engine stand-in keeps its scene in statics.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The host's part for the tests: launches the game as the start builds it, runs frames, quits.
/// </summary>
static class Play
{
  public static GameScene Launch(string folder = null, bool encrypt = false)
  {
    Engine.Reset();
    return GameScene.Build(folder ?? Directory.CreateTempSubdirectory().FullName, encrypt);
  }

  /// <summary> Quits and launches again on the same save folder. </summary>
  public static GameScene Relaunch(bool encrypt = false)
  {
    Engine.Quit();
    return Launch(Application.persistentDataPath, encrypt);
  }

  public static void Frames(int count, bool space = false)
  {
    for (int i = 0; i < count; i++)
    {
      if (space)
        Engine.Press(KeyCode.Space);
      Engine.Frame();
    }
  }

  /// <summary> Runs the first frame, then presses Space for a round. </summary>
  public static Minecart StartRound(GameScene scene)
  {
    Frames(1);
    Frames(1, space: true);
    return scene.Game.CurrentCart;
  }

  public static string ReadSave()
  {
    using var zip = new GZipStream(File.OpenRead(Path.Combine(Application.persistentDataPath, "data.sav")), CompressionMode.Decompress);
    return new StreamReader(zip).ReadToEnd();
  }

  public static string Log(Action action)
  {
    TextWriter console = Console.Out;
    var log = new StringWriter();
    Console.SetOut(log);
    try { action(); }
    finally { Console.SetOut(console); }
    return log.ToString();
  }

  public static T Field<T>(object target, string name) =>
    (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
}
