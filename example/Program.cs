using System;
using System.IO;
using System.Linq;
using UnityEngine;

// The start: does the engine's part (the scene, the frames, the keys) and prints what a player sees.
string folder = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "save");
Directory.CreateDirectory(folder);
GameScene scene = GameScene.Build(folder);

Frames(40); // the splash screens and the profile sync
Console.WriteLine("State: " + scene.Game.State);
Engine.Press(KeyCode.Space);
Engine.Frame();
Console.WriteLine("State: " + scene.Game.State);

for (int frame = 0; scene.Game.State == ManGame.GameState.Playing; frame++)
{
  if (frame < 45)
    Engine.Press(KeyCode.Space); // a jump whenever the wheels touch a platform
  Engine.Frame();
  if (frame % 10 == 0)
    Console.WriteLine($"Cart at {scene.Game.CurrentCart.Trans.position}, platforms spawned {scene.Track.PlatformsSpawnedCount}, " +
      $"platforms recycled {scene.Platforms.Sum(p => ObjectPoolExtensions.Count(p))}");
}

PlayerProfile profile = scene.Save.LastUsedProfile;
Console.WriteLine($"State: {scene.Game.State}; distance {(int)scene.Game.CurrentCart.Trans.position.x}, " +
  $"best score {profile.m_BestScore}, games played {profile.m_GamesPlayed}");
Frames(30);
Engine.Quit();

static void Frames(int count)
{
  for (int i = 0; i < count; i++)
    Engine.Frame();
}
