using UnityEngine;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Minecart script. Contains minecart functionality like death, boosting, vacuuming, obstacle collisions, etc.
/// </summary>
public class Minecart : MonoBehaviour
{
  /// <summary>
  /// A wrapper for storing a wheel with particle spawn point and initial motor speed.
  /// </summary>
  public class WheelWithLastTorque
  {
    public WheelJoint2D m_Wheel;
    public Transform m_ParticleSpawnPoint;
    public float m_InitialMotorSpeed;
  }

  /// <summary>
  /// A wrapper for storing initial rotation to reset after ded.
  /// </summary>
  private class TransWithInitRota
  {
    public Transform m_Trans;
    public Quaternion m_Rotation;

    public TransWithInitRota(Transform t)
    {
      m_Trans = t;
      m_Rotation = t.rotation;
    }

    public void Reset()
    {
      m_Trans.rotation = m_Rotation;
    }
  }

  /// <summary>
  /// The strength of the jump.
  /// </summary>
  [SerializeField]
  private float m_JumpStrenght = 4.0f;

  /// <summary>
  /// The chance to spawn jump sparks.
  /// </summary>
  [SerializeField]
  private float m_ChanceToSpawnSparks = 0.1f;

  /// <summary>
  /// The jump timeout - to ensure the player isn't jump sparking into the sky.
  /// </summary>
  [SerializeField]
  private float m_JumpTimeout = 0.1f;

  /// <summary>
  /// The hit sparks particle prefab, used for jumping.
  /// </summary>
  [SerializeField]
  private Transform m_HitSparks;

  /// <summary>
  /// The particle spawning points. Used for positioning the particles.
  /// </summary>
  [SerializeField]
  private Transform[] m_ParticleSpawnPoints;

  /// <summary>
  /// The vacuum gameobject.
  /// </summary>
  [SerializeField]
  private GameObject m_Vacuum;

  /// <summary>
  /// The animator controlling the minecart anims.
  /// </summary>
  [SerializeField]
  private Animator m_Animator;

  /// <summary>
  /// Various private members for jump handling, wheels, transforms, etc.
  /// </summary>
  private float m_JumpTimer;
  private bool m_BoostEnabled;
  private List<WheelWithLastTorque> m_Wheels = new List<WheelWithLastTorque>();
  private List<TransWithInitRota> m_InnerTransforms = new List<TransWithInitRota>();
  private Rigidbody2D m_Rbody;
  private Transform m_Trans;
  private bool m_Dead = false;

  /// <summary>
  /// Cached transform.
  /// </summary>
  public Transform Trans
  {
    get
    {
      if(m_Trans == null)
        m_Trans = transform;
      return m_Trans;
    }
  }

  /// <summary>
  /// Cached rigidbody.
  /// </summary>
  public Rigidbody2D Rbody { get { return m_Rbody; } }

  private void Awake()
  {
    m_Rbody = GetComponent<Rigidbody2D>();

    WheelJoint2D[] wheels = GetComponents<WheelJoint2D>();
    for(int i = 0; i < wheels.Length; i++)
    {
      // Spawn points pair with wheel joints by index, so there must be at least as many spawn
      // points as joints. The base speed is kept so boosting can return to it.
      m_Wheels.Add(new WheelWithLastTorque { m_Wheel = wheels[i], m_ParticleSpawnPoint = m_ParticleSpawnPoints[i], m_InitialMotorSpeed = wheels[i].motor.motorSpeed });
    }

    // Includes inactive children and the cart's own transform. These rotations are what death
    // restores.
    foreach(Transform t in GetComponentsInChildren<Transform>(true))
    {
      m_InnerTransforms.Add(new TransWithInitRota(t));
    }
  }

  private void Update()
  {
    if(Singleton.Manager<ManGame>.inst.State != ManGame.GameState.Playing)
      return;

    //Handle touch
    bool touching = false;
    foreach(WheelWithLastTorque wheel in m_Wheels)
    {
      // Probes 0.1 units straight down from each wheel, against the Platforms layer only. One
      // grounded wheel makes the cart count as touching.
      bool t = Physics2D.Raycast(wheel.m_ParticleSpawnPoint.position, new Vector2(0f, -1f), 0.1f,
                                              (1 << LayerMask.NameToLayer("Platforms"))).collider != null;

      touching = touching || t;

      // Rolled for every grounded wheel each frame. The spark is parented so it moves with the
      // wheel.
      if(Random.Range(0f, 1f) < m_ChanceToSpawnSparks && t)
      {
        Transform spark = m_HitSparks.Spawn(wheel.m_ParticleSpawnPoint.position + new Vector3(0f, 0f, -1f));
        spark.transform.parent = wheel.m_ParticleSpawnPoint;
      }
    }

    //Handle drag
    m_Rbody.drag = touching ? 1f : 1.5f;

    // A jump needs boost off, the timeout elapsed, input and ground contact. Resetting the timer
    // stops a second impulse while the wheels still touch just after takeoff.
    m_JumpTimer += Time.deltaTime;

    //Handle jump
    if(!m_BoostEnabled && m_JumpTimer >= m_JumpTimeout)
      if(Input.GetKeyDown(KeyCode.Space) || Input.touchCount > 0)
        if(touching)
        {
          m_Animator.SetTrigger("Jump");
          m_Rbody.AddForce(Vector2.up * m_JumpStrenght, ForceMode2D.Impulse);
          m_JumpTimer = 0.0f;
        }

    //Handle death
    if(Trans.position.y < 0 || (m_Rbody.velocity.x < 0 && Singleton.Manager<ManGame>.inst.CurrentRoundTime > 1f))
      if(gameObject.layer != LayerMask.NameToLayer("IgnoreAll"))
        KilledCollide();
  }

  /// <summary>
  /// This cart is dead. Call when the player collides into an obstacle.
  /// </summary>
  /// <param name="col"> The collision. Ignored. </param>
  private void OnCollisionEnter2D(Collision2D col)
  {
    KilledCollide();
  }

  /// <summary>
  /// Kills the cart - stops animation, shoots into the air.
  /// </summary>
  public void KilledCollide()
  {
    // Death checks and collisions can fire on many frames; only the first call gets through to
    // PlayerKilled.
    if(m_Dead)
      return;
    m_Dead = true;

    // Constraints are freed so the torque can spin the body.
    m_Rbody.constraints = RigidbodyConstraints2D.None;
    m_Rbody.AddTorque(100.0f, ForceMode2D.Impulse);

    // The lambda always returns true, so All never stops early and every collider is disabled.
    GetComponentsInChildren<Collider2D>().All(x => { x.enabled = false; return true; });

    foreach(WheelWithLastTorque wheel in m_Wheels)
    {
      wheel.m_Wheel.enabled = false;
    }

    foreach(TransWithInitRota t in m_InnerTransforms)
      t.Reset();

    Singleton.Manager<ManGame>.inst.PlayerKilled();
  }

  /// <summary>
  /// Enables minecart boosting - makes the wheels go faster.
  /// </summary>
  public void EnableBoost()
  {
    m_BoostEnabled = true;

    foreach(WheelWithLastTorque wheel in m_Wheels)
    {
      // Boost runs at 5x base speed, e.g. 200 becomes 1000, with the current max torque kept.
      wheel.m_Wheel.motor = new JointMotor2D { motorSpeed = wheel.m_InitialMotorSpeed * 5.0f, maxMotorTorque = wheel.m_Wheel.motor.maxMotorTorque };
    }
  }

  /// <summary>
  /// Disables minecart boosting - resets the wheel speed.
  /// </summary>
  public void DisableBoost()
  {
    // Without this guard, every call would cut velocity again.
    if(!m_BoostEnabled)
      return;

    m_BoostEnabled = false;

    foreach(WheelWithLastTorque wheel in m_Wheels)
    {
      wheel.m_Wheel.motor = new JointMotor2D { motorSpeed = wheel.m_InitialMotorSpeed, maxMotorTorque = wheel.m_Wheel.motor.maxMotorTorque };
    }

    // Leaving boost keeps 70% of velocity: 10 becomes 7.
    m_Rbody.velocity *= 0.7f;
  }

  /// <summary>
  /// Sets the vacuum state - on or off.
  /// </summary>
  /// <param name="active"> The argument to set the vacuum to. </param>
  public void SetVacuum(bool active)
  {
    m_Vacuum.SetActive(active);
  }
}
