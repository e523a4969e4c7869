/*
 * Plays whole rounds by hand through the Play helpers. Each test launches a fresh scene, advances
 * frames, acts on the cart, an obstacle or the shop directly, then checks game state, profile
 * fields and the save text. Play.Launch resets the engine's static scene first, so each fact
 * starts from the menu. A round needs one plain frame before the Space frame, and Play.StartRound
 * supplies both.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class RoundTests
{
  [Fact]
  public void ARoundStartsOnSpaceAndEndsOnceWhenTheCartFalls()
  {
    GameScene scene = Play.Launch();
    Play.Frames(1);
    PlayerProfile profile = scene.Save.LastUsedProfile;
    // With the multiplier set before the round, the expected score is the cart's final x,
    // truncated, times 3.
    profile.m_Multiplier = 3;
    Assert.Equal(ManGame.GameState.Menu, scene.Game.State);
    Minecart cart = Play.StartRound(scene);
    Assert.Equal(ManGame.GameState.Playing, scene.Game.State);
    // The round spawns its own cart instead of moving the scene's template cart.
    Assert.NotSame(scene.Cart, cart);
    Assert.Equal("GameTheme", scene.Music.GetComponent<AudioSource>().clip.name);

    // Frames run until the cart falls and the state leaves Playing; the loop has no frame limit of
    // its own.
    while (scene.Game.State == ManGame.GameState.Playing)
      Play.Frames(1);
    // The cast applies to x alone, so a final x of 41.7 gives 41 * 3 = 123.
    int score = (int)cart.Trans.position.x * 3;
    Assert.True(score > 0 && scene.Game.CurrentRoundTime > 0f);
    Assert.Equal((ManGame.GameState.GameOver, 1, score, true),
      (scene.Game.State, profile.m_GamesPlayed, profile.m_BestScore, profile.m_BestScoreSucessfullyUploaded));
    // Game over leaves a second AudioSource on the music object beside the theme's source.
    Assert.Equal(2, scene.Music.GetComponents<AudioSource>().Length);
    Assert.Contains("\"m_GamesPlayed\":1", Play.ReadSave());
    // A late collision on the dead cart must not count a second game, so games played stays at 1.
    cart.gameObject.SendMessage("OnCollisionEnter2D", new Collision2D());
    Assert.Equal(1, profile.m_GamesPlayed);

    // Space during GameOver starts the next round; Unity's overloaded == reports the destroyed old
    // cart as null.
    Play.Frames(1, space: true);
    Assert.True(cart == null && scene.Game.CurrentCart != null);
  }

  [Fact]
  public void TheCartDiesRollingBackwardsOnlyAfterTheFirstSecondAndItsPartsAreRestored()
  {
    GameScene scene = Play.Launch();
    Minecart cart = Play.StartRound(scene);
    cart.Trans.position = new Vector3(0f, 50f);
    Transform wheel = cart.GetComponentsInChildren<Transform>()[1];
    // The wheel is tilted so the test can see death reset its rotation to identity.
    wheel.rotation = new Quaternion { z = 1f };
    cart.Rbody.velocity = new Vector2(-1f, 0f);
    // Rolling backwards on the first frame is ignored because the round is younger than one
    // second.
    Play.Frames(1);
    Assert.Equal(ManGame.GameState.Playing, scene.Game.State);
    cart.Rbody.velocity = new Vector2(1f, 0f);
    Play.Frames(30);
    Assert.Equal(ManGame.GameState.Playing, scene.Game.State);

    // After the 30 frames the round is past its first second, so one backward frame ends it.
    cart.Rbody.velocity = new Vector2(-1f, 0f);
    Play.Frames(1);
    Assert.Equal(ManGame.GameState.GameOver, scene.Game.State);
    Assert.Equal(Quaternion.identity, wheel.rotation);
    // Death disables every collider, inactive children included, and the wheel joints, then frees
    // the body and spins it.
    Assert.All(cart.GetComponentsInChildren<Collider2D>(true), c => Assert.False(c.enabled));
    Assert.All(cart.GetComponents<WheelJoint2D>(), w => Assert.False(w.enabled));
    Assert.Equal(RigidbodyConstraints2D.None, cart.Rbody.constraints);
    Assert.NotEqual(0f, cart.Rbody.angularVelocity);
  }

  [Fact]
  public void TheCartJumpsOnlyWhenTouchingNotBoostingAndAfterTheTimeout()
  {
    GameScene scene = Play.Launch();
    Minecart cart = Play.StartRound(scene);
    // A jump right after the start is refused by the timeout, so gravity keeps the velocity
    // falling.
    Play.Frames(1, space: true);
    Assert.True(cart.Rbody.velocity.y < 0f);
    Play.Frames(2);
    cart.EnableBoost();
    // Boost sets each wheel motor to 1000, and a jump while boosting is refused.
    Assert.All(cart.GetComponents<WheelJoint2D>(), w => Assert.Equal(1000f, w.motor.motorSpeed));
    Play.Frames(1, space: true);
    Assert.True(cart.Rbody.velocity.y < 0f);

    Vector2 velocity = cart.Rbody.velocity;
    cart.DisableBoost();
    // Ending the boost scales velocity by 0.7 and puts the motors back to 200.
    Assert.Equal(velocity * 0.7f, cart.Rbody.velocity);
    Assert.All(cart.GetComponents<WheelJoint2D>(), w => Assert.Equal(200f, w.motor.motorSpeed));
    Play.Frames(1, space: true);
    // Touching, not boosting and past the timeout, Space now jumps upward and fires the Animator's
    // Jump trigger.
    Assert.True(cart.Rbody.velocity.y > 0f);
    Assert.Contains("Jump", cart.GetComponent<Animator>().triggers);

    Play.Frames(4);
    // At y 10 the cart is off the ground, so Space does not jump and gravity lowers the vertical
    // speed.
    cart.Trans.position = new Vector3(0f, 10f);
    float rising = cart.Rbody.velocity.y;
    Play.Frames(1, space: true);
    Assert.True(cart.Rbody.velocity.y < rising);
    cart.SetVacuum(true);
    // m_Vacuum is private, so it is read by reflection.
    Assert.True(Play.Field<GameObject>(cart, "m_Vacuum").activeSelf);
  }

  [Fact]
  public void AnObstacleSlowsTimeAndPushesTheCartOnceUntilItIsDisabled()
  {
    GameScene scene = Play.Launch();
    Minecart cart = Play.StartRound(scene);
    Obstacle obstacle = scene.Obstacle.Spawn(new Vector3(2f, 0.5f));
    var hit = new Collision2D { collider = cart.GetComponent<Collider2D>(), contacts = new[] { new ContactPoint2D { point = new Vector2(2f, 0.5f) } } };
    float before = cart.Rbody.velocity.y;
    obstacle.gameObject.SendMessage("OnCollisionEnter2D", hit);
    // The second message in a row is ignored, so the cart is pushed once.
    obstacle.gameObject.SendMessage("OnCollisionEnter2D", hit);
    Assert.Equal(0.3f, Time.timeScale);
    // One push adds 480 to the vertical velocity, compared to three decimal places.
    Assert.Equal(480f, cart.Rbody.velocity.y - before, 3);

    obstacle.Recycle();
    // Recycle pools the obstacle, and Spawn hands back the same instance re-armed, so a new hit
    // adds another 480 for 960.
    Assert.Same(obstacle, scene.Obstacle.Spawn(Vector3.zero));
    obstacle.gameObject.SendMessage("OnCollisionEnter2D", hit);
    Assert.Equal(960f, cart.Rbody.velocity.y - before, 3);

    // Ending the round and starting the next puts the time scale back to 1.
    cart.KilledCollide();
    Play.Frames(1, space: true);
    Assert.Equal(1f, Time.timeScale);
  }

  [Fact]
  public void PurchasesRaiseTheMultiplierUntilAllIsBought()
  {
    GameScene scene = Play.Launch();
    Play.Frames(1);
    // Pausing shows the shop, whose label names the next multiplier.
    scene.Pause.Pause();
    Button button = scene.Shop.GetComponent<Button>();
    Text text = scene.Shop.GetComponent<Text>();
    Assert.Equal(("x2", true), (text.text, button.interactable));

    Click(scene.Shop);
    Assert.Equal((2, "x3", true), (scene.Save.LastUsedProfile.m_Multiplier, text.text, button.interactable));
    Assert.Contains("\"m_Multiplier\":2", Play.ReadSave());
    for (int i = 0; i < 3; i++)
      Click(scene.Shop);
    // Clicks two and three reach x4; the button then stops being interactable, so the fourth click
    // is not delivered.
    Assert.Equal((4, "x4", false, true), (scene.Save.LastUsedProfile.m_Multiplier, text.text, button.interactable, scene.Shop.Bought));
  }

  // The engine delivers a click only to an interactable button.
  static void Click(Powerup powerup)
  {
    // SendMessage calls the handler whatever the button's state, so this check keeps a disabled
    // button from buying.
    if (powerup.GetComponent<Button>().interactable)
      powerup.gameObject.SendMessage("OnButtonClicked");
  }

  [Fact]
  public void TheStartPlaysAWholeRound()
  {
    Engine.Reset();
    string folder = System.IO.Directory.CreateTempSubdirectory().FullName;
    // The program's entry point runs with the save folder as its only argument, and its console
    // output is captured to show a full round.
    string log = Play.Log(() => typeof(GameScene).Assembly.EntryPoint.Invoke(null, new object[] { new[] { folder } }));
    Assert.Contains("State: Playing", log);
    Assert.Contains("State: GameOver; distance", log);
    Assert.Contains("games played 1", log);
  }
}
