using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A powerup on sale: its prices, the one on offer and the button that buys it.
/// </summary>
public abstract class Powerup : MonoBehaviour
{
  [SerializeField]
  private int[] m_Prices = new int[0];

  [SerializeField]
  private Button m_Button;

  public int[] Prices => m_Prices;
  public int CurrentPriceId { get; protected set; }
  public bool Bought { get; protected set; }

  private void OnEnable()
  {
    UpdateState();
    UpdateButton();
  }

  public abstract void UpdateState();

  /// <summary>
  /// The button is enabled while not all is bought and a price is left.
  /// </summary>
  public virtual void UpdateButton()
  {
    m_Button.interactable = !Bought && CurrentPriceId < Prices.Length;
  }

  public virtual void OnButtonClicked()
  {
    Singleton.Manager<ManSave>.inst.Save();
    UpdateState();
    UpdateButton();
  }
}
