using LansaLix;
using UnityEngine;

/// <summary>
/// The merchant beside a shop screen. It greets the player, reacts to a purchase and to being
/// clicked; what it said last is kept, as there is nothing to draw nor play here.
/// </summary>
public class MerchantCharacterUI : MonoBehaviour
{
	public enum Reaction
	{
		None,
		Greeting,
		GoodPurchased,
		Poked,
	}

	private MerchantCharacterData merchantCharacterData;
	private BalanceData.AnimationTimingData timingData;
	private SaveManager saveManager;
	private Reaction lastReaction;

	public void Initialize(MerchantCharacterData characterData, BalanceData.AnimationTimingData animationTimingData, SaveManager setSaveManager)
	{
		merchantCharacterData = characterData;
		timingData = animationTimingData;
		saveManager = setSaveManager;
		lastReaction = Reaction.None;
	}

	public void ShowGreeting()
	{
		lastReaction = Reaction.Greeting;
	}

	public void HandleGoodPurchased()
	{
		lastReaction = Reaction.GoodPurchased;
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
		lastReaction = Reaction.Poked;
		return true;
	}
}
