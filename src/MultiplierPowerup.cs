using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Multiplier powerup, child class of Powerup.
/// </summary>
public class MultiplierPowerup : Powerup
{
  /// <summary>
  /// The text showing the current multiplier.
  /// </summary>
  [SerializeField]
  private Text m_MultiplierText;

  /// <summary>
  /// Finds and updates the state of the powerup from the save file.
  /// </summary>
  public override void UpdateState()
  {
    // A saved multiplier m selects price index m - 1. Once the index reaches Prices.Length,
    // everything is bought.
    CurrentPriceId = Singleton.Manager<ManSave>.inst.LastUsedProfile.m_Multiplier - 1;

    Bought = CurrentPriceId >= Prices.Length;
  }

  /// <summary>
  /// Updates the button UI - disables it if the price isn't available or the maximum mult was reached.
  /// Enables it otherwise. Also updates the current mult.
  /// </summary>
  public override void UpdateButton()
  {
    base.UpdateButton();

    // Shows the next multiplier on offer, capped at the top one. With 3 prices, m_Multiplier 2
    // shows x3 and m_Multiplier 4 shows x4.
    m_MultiplierText.text = "x" + Mathf.Min(Prices.Length + 1, CurrentPriceId + 2);
  }

  /// <summary>
  /// Called when the user clicks the button - saves the new mult value, applies it and updates button state.
  /// </summary>
  public override void OnButtonClicked()
  {
    // Raised before the base handler runs, so the profile already holds the new value.
    Singleton.Manager<ManSave>.inst.LastUsedProfile.m_Multiplier++;

    base.OnButtonClicked();
  }
}
