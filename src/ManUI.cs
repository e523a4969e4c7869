using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows one screen at a time and the notifications, one after another.
/// </summary>
public class ManUI : Singleton.Manager<ManUI>
{
  public enum ScreenType
  {
    Pause,
    GameScreen,
  }

  [System.Serializable]
  public class Screen
  {
    public ScreenType m_Type;
    public GameObject m_Object;
  }

  [SerializeField]
  private List<Screen> m_Screens = new List<Screen>();

  [SerializeField]
  private Text m_NotificationText;

  private Queue<(string text, float seconds)> m_Notifications = new Queue<(string, float)>();
  private float m_NotificationTimer;

  public void GoToScreen(ScreenType type)
  {
    ExitAllScreens();
    m_Screens.Find(x => x.m_Type == type).m_Object.SetActive(true);
  }

  public void ExitAllScreens()
  {
    foreach(Screen screen in m_Screens)
      screen.m_Object.SetActive(false);
  }

  public void AddNotification(string text, float seconds)
  {
    Debug.Log(text);
    m_Notifications.Enqueue((text, seconds));
  }

  private void Update()
  {
    m_NotificationTimer -= Time.deltaTime;
    if(m_NotificationTimer > 0)
      return;

    if(m_Notifications.Count > 0)
    {
      var next = m_Notifications.Dequeue();
      m_NotificationText.text = next.text;
      m_NotificationTimer = next.seconds;
    }
    else
      m_NotificationText.text = "";
  }
}
