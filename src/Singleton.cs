using UnityEngine;

namespace Singleton
{
  /// <summary>
  /// Base of the managers. The instance is found in the scene when it is first asked for, or when
  /// the one found before was destroyed.
  /// </summary>
  public class Manager<T> : MonoBehaviour where T : MonoBehaviour
  {
    private static T s_Inst;

    public static T inst
    {
      get
      {
        if(s_Inst == null)
          s_Inst = FindObjectOfType<T>();
        return s_Inst;
      }
    }
  }
}
