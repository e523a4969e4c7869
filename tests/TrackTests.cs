/*
 * Checks the track generator by teleporting the cart: Drive starts a round, then moves the cart to
 * x 0, 5, 10 and so on up to the given distance at y 100, one frame per step. It returns the
 * generator's private platform list, which the tests inspect for spacing, order, pooling and
 * repeatability.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class TrackTests
{
  static List<Platform> Drive(GameScene scene, int distance)
  {
    Minecart cart = Play.StartRound(scene);
    for (int x = 0; x <= distance; x += 5)
    {
      cart.Trans.position = new Vector3(x, 100f);
      Play.Frames(1);
    }
    // The live list is read by reflection, so later frames change it.
    return Play.Field<List<Platform>>(scene.Track, "m_SpawnedPlatforms");
  }

  [Fact]
  public void TheTrackStaysAheadOfTheCartAndRepeatsAfterReset()
  {
    GameScene scene = Play.Launch();
    List<Platform> platforms = Drive(scene, 300);
    List<Tile> tiles = Play.Field<List<Tile>>(scene.Track, "m_SpawnedTiles");
    // With the cart at 300, platforms reach past 330 and tiles past 380, with five tiles live.
    Assert.True(platforms.Last().transform.position.x > 330f);
    Assert.True(tiles.Last().GetNextTilePos().x > 380f);
    Assert.Equal(5, tiles.Count);
    IPickup gem = Play.Field<List<IPickup>>(scene.Track, "m_AvailablePickups")[0];
    // At most 25 platforms stay live, while recycled platforms, gems and obstacles wait in their
    // pools.
    Assert.True(platforms.Count <= 25 && scene.Platforms.Sum(p => ObjectPoolExtensions.Count(p)) > 0 && ObjectPoolExtensions.Count(gem) > 0
      && ObjectPoolExtensions.Count(scene.Obstacle) > 0);
    for (int i = 1; i < platforms.Count; i++)
      Assert.True(platforms[i].PositionWithOffset().x >= platforms[i - 1].PositionWithOffset().x + platforms[i - 1].Width);

    var first = platforms.Select(p => (p.name, p.transform.position)).ToList();
    // A new round restarts the track near the origin, and a second drive to 300 repeats every name
    // and position.
    scene.Game.CurrentCart.KilledCollide();
    Assert.True(Drive(scene, 0).Last().transform.position.x < 40f);
    scene.Game.CurrentCart.KilledCollide();
    Assert.Equal(first, Drive(scene, 300).Select(p => (p.name, p.transform.position)));
  }

  [Fact]
  public void TheFirstSevenAreFixedAndLaterOnesFollowTheAreaAndTheTable()
  {
    GameScene scene = Play.Launch();
    Play.Frames(1);
    scene.Save.LastUsedProfile.m_BoostAmount = 3;
    // A negative change chance keeps the track in its first area, which the loop shows to be Cave.
    GameScene.Set(scene.Track, ("m_AreaChangeChance", -1f));
    List<string> names = Drive(scene, 150).Select(p => p.name).ToList();

    // The first seven platforms are always this fixed sequence.
    Assert.Equal(new[] { 0, 8, 8, 8, 0, 0, 0 }.Select(i => "Platform " + i), names.Take(7));
    Assert.True(names.Count > 10 && names.Skip(7).Distinct().Count() > 2);
    for (int i = 7; i < names.Count; i++)
    {
      // Later platforms never repeat back to back.
      Assert.NotEqual(names[i - 1], names[i]);
      Assert.True((scene.Platforms.Find(p => p.name == names[i]).SpawnAreas & ManTrackGenerator.Area.Cave) != 0);
    }
  }

  [Fact]
  public void TheMatchingTableSurvivesItsSerialisationAndAMissingPairThrows()
  {
    GameScene scene = Play.Launch();
    // OnBeforeSerialize flattens the table into m_Platforms and m_Matches, and a fresh copy
    // rebuilt from them must give the same answers.
    scene.Table.OnBeforeSerialize();
    var copy = ScriptableObject.CreateInstance<MatchingAreasTable>();
    copy.m_Platforms = scene.Table.m_Platforms;
    copy.m_Matches = scene.Table.m_Matches;
    copy.OnAfterDeserialize();

    Platform[] platforms = scene.Platforms.ToArray();
    Assert.True(copy.CanSpawnNext(platforms[0], platforms[1]));
    Assert.False(copy.CanSpawnNext(platforms[1], platforms[1]));
    // A platform absent from the table throws on lookup.
    Assert.Throws<KeyNotFoundException>(() => copy.CanSpawnNext(platforms[0], new GameObject().AddComponent<Platform>()));
  }

  [Fact]
  public void FinishedSparksReturnToTheirPoolAndAreSpawnedAgain()
  {
    GameScene scene = Play.Launch();
    Transform spark = scene.Sparks.Spawn(Vector3.zero);
    // A spark is still alive after 5 frames and back in its pool by frame 11.
    Play.Frames(5);
    Assert.True(spark.gameObject.activeSelf);
    Play.Frames(6);
    Assert.False(spark.gameObject.activeSelf);
    Assert.Equal(1, ObjectPoolExtensions.Count(scene.Sparks));
    Assert.Same(spark, scene.Sparks.Spawn(Vector3.zero));
    Assert.Equal(0, ObjectPoolExtensions.Count(scene.Sparks));

    Transform unpooled = new GameObject().transform;
    // A transform with no pool is destroyed by Recycle instead of pooled.
    unpooled.Recycle();
    Assert.True(unpooled == null);
  }
}
