/*
 * Setup stores the shop's map location, readies and greets the merchant, then Refresh builds one
 * button per good the save holds for that location, plus a label listing each good with its first
 * cost. ApplyScreenInput checks the leave button before the good buttons, and a triggered good
 * goes to Buy. Buy charges Costs[0] in gold, records a replay entry and grants the reward tied to
 * this location. It then takes a once-per-visit good off sale, saves and rebuilds the list.
 * Refresh reads location, so Setup must run before any input.
 */
using System.Collections.Generic;
using LansaLix;
using LansaLix.Logging;
using TMPro;
using UnityEngine;

/// <summary>
/// A merchant's shop, opened from its node on the map: the goods on sale there with their cost in
/// gold, one button each (named after the good). A good is bought when the gold covers its cost; one
/// sold once per visit then leaves the shop. leaveButton goes back to the map.
/// </summary>
public class MerchantScreen : UIScreen
{
	[SerializeField]
	private TextMeshProUGUI goodsLabel;

	[SerializeField]
	private GameUISelectableButton leaveButton;

	[SerializeField]
	private Transform goodList;

	[SerializeField]
	private GameUISelectableButton goodButtonPrefab;

	[SerializeField]
	private MerchantCharacterUI merchantCharacterUI;

	[SerializeField]
	private MerchantCharacterData merchantCharacterData;

	/// <summary>
	/// Each spawned button maps to its good; Refresh destroys and clears every entry before
	/// rebuilding, so the dictionary never holds buttons from an earlier listing.
	/// </summary>
	private readonly Dictionary<GameUISelectableButton, MerchantGoodState> goodButtons = new Dictionary<GameUISelectableButton, MerchantGoodState>();

	private RewardState.Location location;

	public override ScreenName GetScreenName()
	{
		return ScreenName.Merchant;
	}

	public override Hud.State GetHudState()
	{
		return Hud.State.Visible;
	}

	public void Setup(RewardState.Location merchantLocation)
	{
		location = merchantLocation;
		SaveManager saveManager = allGameManagers.GetSaveManager();
		merchantCharacterUI.Initialize(merchantCharacterData, saveManager.GetBalanceData().GetAnimationTimingData(), saveManager);
		merchantCharacterUI.ShowGreeting();
		Refresh(saveManager);
	}

	private void Refresh(SaveManager saveManager)
	{
		foreach (GameUISelectableButton button in goodButtons.Keys)
		{
			Destroy(button.gameObject);
		}
		goodButtons.Clear();
		List<string> lines = new List<string>();
		foreach (MerchantGoodState good in saveManager.ActiveSaveData.GetMerchantGoods(location))
		{
			GameUISelectableButton button = Instantiate(goodButtonPrefab, goodList);
			button.name = good.RewardData.name;
			button.gameObject.SetActive(true);
			goodButtons[button] = good;
			// The label and Buy both price a good at Costs[0], so every good on sale needs at
			// least one cost.
			lines.Add($"{good.RewardData.name}: {good.RewardData.Costs[0]} gold");
		}
		goodsLabel.SetTextSafe(string.Join("\n", lines));
	}

	public override IGameUIComponent GetDefaultGameUISelectable()
	{
		return leaveButton;
	}

	public override bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
	{
		if (leaveButton.TryTrigger(mapping, triggeredUI, triggeredMappingID))
		{
			Close();
			return true;
		}
		// Buy rebuilds goodButtons through Refresh; returning straight after it keeps this loop
		// from moving on over the changed dictionary.
		foreach (KeyValuePair<GameUISelectableButton, MerchantGoodState> goodButton in goodButtons)
		{
			if (goodButton.Key.TryTrigger(mapping, triggeredUI, triggeredMappingID))
			{
				Buy(allGameManagers.GetSaveManager(), goodButton.Value);
				return true;
			}
		}
		return false;
	}

	private void Buy(SaveManager saveManager, MerchantGoodState good)
	{
		GrantableRewardData reward = good.RewardData;
		int cost = reward.Costs[0];
		// With 40 gold and a cost of 50, the purchase is only logged and nothing is spent or
		// granted.
		if (saveManager.GetGold() < cost)
		{
			Log.Info(LogGroups.Gameplay, $"MerchantScreen: {reward.name} costs {cost} gold, {saveManager.GetGold()} held");
			return;
		}
		Log.Info(LogGroups.Gameplay, $"MerchantScreen: buy {reward.name} for {cost} gold");
		allGameManagers.GetReplayManager().RecordEntry(new ReplayEntryMerchantBuy(reward));
		saveManager.PurchaseReward(reward, cost, MerchantData.Currency.Gold);
		reward.GrantReward(new GrantableRewardData.GrantParams
		{
			coreGameManagers = allGameManagers.GetCoreManagers(),
			systemManagers = allGameManagers.GetSystemManagers(),
			source = GrantableRewardData.Source.Merchant,
			correspondingReward = new RewardState(reward, location),
			displayedCost = cost,
		});
		if (good.OncePerVisit)
		{
			// A distance of -1 takes the good off sale until a merchant stocks it again.
			good.SetActive(-1, location.branch, location.index);
		}
		merchantCharacterUI.HandleGoodPurchased();
		// Saving comes after the purchase, the grant and the off-sale change, so the stored run
		// holds all of them.
		saveManager.Save();
		Refresh(saveManager);
	}
}
