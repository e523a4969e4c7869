using UnityEngine;

/// <summary>
/// Simple obstacle script.
/// </summary>
public class Obstacle : MonoBehaviour
{
  /// <summary>
  /// Whether the obstacle can slow down time when hit, i.e. add force to the car.
  /// </summary>
  private bool m_CanSlowTime = true;

  /// <summary>
  /// Enable the can slow down flag whenever disabled.
  /// </summary>
  private void OnDisable()
  {
    // Re-armed on disable, so the obstacle can trigger again when next enabled.
    m_CanSlowTime = true;
  }

  /// <summary>
  /// Called when the player hits the obstacle - notifies ManGame, makes the player move up a bit and makes the obstacle inactive (until disabled).
  /// </summary>
  /// <param name="col"> The collision object. </param>
  private void OnCollisionEnter2D(Collision2D col)
  {
    // Only the first player hit per enable counts; later contacts are ignored.
    if(!m_CanSlowTime)
      return;

    if(col.collider.tag == "Player")
    {
      Singleton.Manager<ManGame>.inst.ObstacleHit(col.contacts[0].point);
      // An impulse of (-80, 480) at the contact point pushes back and up, and spins the cart
      // because it is off centre.
      Singleton.Manager<ManGame>.inst.CurrentCart.Rbody.AddForceAtPosition(new Vector2(-1, 6) * 80, col.contacts[0].point, ForceMode2D.Impulse);

      m_CanSlowTime = false;
    }
  }
}
