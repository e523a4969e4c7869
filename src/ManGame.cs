using UnityEngine;

/// <summary>
/// Runs the rounds: Space or a touch starts one with a fresh cart, the cart's death ends it.
/// </summary>
public class ManGame : Singleton.Manager<ManGame>
{
  public enum GameState
  {
    Menu,
    Playing,
    GameOver,
  }

  [SerializeField]
  private Minecart m_CartPrefab;

  /// <summary>
  /// The time scale after an obstacle hit, until the next round.
  /// </summary>
  [SerializeField]
  private float m_ObstacleHitTimeScale = 0.3f;

  public GameState State { get; private set; }
  public float CurrentRoundTime { get; private set; }
  public Minecart CurrentCart { get; private set; }

  private void Update()
  {
    if(State == GameState.Playing)
      CurrentRoundTime += Time.deltaTime;
    else if(Input.GetKeyDown(KeyCode.Space) || Input.touchCount > 0)
      StartRound();
  }

  private void StartRound()
  {
    if(CurrentCart != null)
      Destroy(CurrentCart.gameObject);

    Time.timeScale = 1f;
    Singleton.Manager<ManTrackGenerator>.inst.Reset();
    CurrentCart = Instantiate(m_CartPrefab);
    CurrentCart.gameObject.SetActive(true);
    CurrentRoundTime = 0f;
    State = GameState.Playing;
    Singleton.Manager<ManMusic>.inst.PlayClip(ManMusic.ClipType.GameTheme);
  }

  /// <summary>
  /// Ends the round: counts the game, posts the distance times the multiplier and saves.
  /// </summary>
  public void PlayerKilled()
  {
    State = GameState.GameOver;
    PlayerProfile profile = Singleton.Manager<ManSave>.inst.LastUsedProfile;
    profile.m_GamesPlayed++;
    Singleton.Manager<ManSocial>.inst.PostScore((int)CurrentCart.Trans.position.x * profile.m_Multiplier);
    Singleton.Manager<ManMusic>.inst.PlayOneShot(ManMusic.ClipType.PlayerDead);
    Singleton.Manager<ManSave>.inst.Save(false);
  }

  public void ObstacleHit(Vector2 point)
  {
    Time.timeScale = m_ObstacleHitTimeScale;
  }
}
