using LansaLix;
using UnityEngine;

/// <summary>
/// The merchant beside a shop screen. It greets the player, reacts to a purchase and to being
/// clicked; there is nothing to draw nor play here.
/// </summary>
public class MerchantCharacterUI : MonoBehaviour
{
	public void Initialize(MerchantCharacterData characterData, BalanceData.AnimationTimingData animationTimingData, SaveManager setSaveManager)
	{
	}

	public void ShowGreeting()
	{
	}

	public void HandleGoodPurchased()
	{
	}

	/// <summary>
	/// The merchant's idle sounds wait on a timer; there is no sound to play here.
	/// </summary>
	public void UpdateSFXTimer()
	{
	}

	/// <summary>
	/// A click on the merchant pokes it.
	/// </summary>
	public bool HandleInput(CoreInputControlMapping mapping, InputManager.Controls triggeredMappingID)
	{
		if (!InputHelper.IsClickInput(triggeredMappingID, mapping))
		{
			return false;
		}
		return true;
	}
}
