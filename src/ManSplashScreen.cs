using UnityEngine;

/// <summary>
/// Shows the splash screens for a while, then raises OnDoneLoadingSplashes once.
/// </summary>
public class ManSplashScreen : Singleton.Manager<ManSplashScreen>
{
  public System.Action OnDoneLoadingSplashes;

  [SerializeField]
  private float m_SplashTime = 2f;

  private float m_Timer;
  private bool m_Done;

  private void Update()
  {
    if(m_Done)
      return;

    m_Timer += Time.deltaTime;
    if(m_Timer >= m_SplashTime)
    {
      m_Done = true;
      if(OnDoneLoadingSplashes != null)
        OnDoneLoadingSplashes();
    }
  }
}
