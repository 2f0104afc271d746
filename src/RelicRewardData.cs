using UnityEngine;

/// <summary>
/// A reward that hands out a relic. A relic carrying a card upgrade is applied to a card the
/// player picks on the deck screen; any other relic is added to the collection at once. Saved by
/// the relic's ID.
/// </summary>
public class RelicRewardData : GrantableRewardData, IGrantableDataFromFileLoadable
{
	[SerializeField]
	private RelicData relicData;

	[HideInInspector]
	[SerializeField]
	private string relicDataId;

	public virtual RelicData GetRelicData()
	{
		return relicData;
	}

	public override InteractionType interactionType => GetCardUpgrade() != null ? InteractionType.Targeted : InteractionType.Instant;

	public override void SetDataFromPool<T>(T poolData, Sprite poolSprite, int[] costsOverride)
	{
		base.SetDataFromPool(poolData, poolSprite, costsOverride);
		relicData = poolData as RelicData;
	}

	public override string GetPoolDataID()
	{
		return GetRelicData()?.GetID() ?? string.Empty;
	}

	public override string GetReplayDataID()
	{
		return GetPoolDataID();
	}

	public override string GetRngDeterminismID()
	{
		return GetPoolDataID();
	}

	public virtual bool LoadFromFile(AllGameData allGameData, SaveManager saveManager)
	{
		relicData = allGameData.FindCollectableRelicData(relicDataId);
		return relicData != null;
	}

	public virtual void SetIdFromData()
	{
		relicDataId = relicData.GetID();
	}

	public override void GrantReward(GrantParams grantParams)
	{
		RelicData grantedRelic = GetRelicData();
		CardUpgradeData cardUpgrade = GetCardUpgrade();
		if (cardUpgrade == null)
		{
			OnGrantRewardNoDeckScreen(grantParams, grantedRelic);
			return;
		}
		GrantResult result = new GrantResult(grantedRelic.GetID(), grantedRelic.GetAssetKey(), DraftCostType.ToString());
		DoUIScreenConfirmationFlow(ScreenName.Deck, grantParams, (IScreen screen, ScreenSetupConfirmationDelegate screenSetupConfirmation) =>
		{
			DeckScreen deckScreen = screen as DeckScreen;
			deckScreen.Setup(new DeckScreen.Params()
			{
				mode = DeckScreen.Mode.Default,
				showCancel = true,
				rewardSource = grantParams.source,
				cardUpgradeMaskData = cardUpgrade.GetFilters().Count > 0 ? cardUpgrade.GetFilters()[0] : null,
				totalUses = grantParams.correspondingReward?.TotalUses ?? 1,
				sourceRewardState = grantParams.correspondingReward,
				titleKey = _rewardTitleKey
			});
			deckScreen.AddDeckScreenCardStateChosenDelegate((CardState chosenCardState) =>
			{
				if (chosenCardState == null)
				{
					return;
				}
				if (CardUpgradeHelper.TryApplyUpgradeToCard(chosenCardState, cardUpgrade, false, false, grantParams.coreGameManagers, out CardUpgradeState _))
				{
					chosenCardState.UpdateCardBodyText();
				}
				OnDeckScreenCardChosen(grantParams, screenSetupConfirmation, grantedRelic, result);
			});
		}, RewardGrantedCallbackTiming.OnItemChosen);
	}

	/// <summary>
	/// Runs once the upgrade is on the chosen card: the relic joins the collection, the screen is
	/// confirmed and the reward claimed.
	/// </summary>
	protected virtual void OnDeckScreenCardChosen(GrantParams grantParams, ScreenSetupConfirmationDelegate screenSetupConfirmation, RelicData relicData, GrantResult returnGrantedResult)
	{
		grantParams.coreGameManagers.GetSaveManager().AddRelic(relicData);
		screenSetupConfirmation(returnGrantedResult);
		grantParams.correspondingReward?.ClaimReward();
	}

	/// <summary>
	/// Adds the relic and reports the grant and the end of the interaction straight away.
	/// </summary>
	protected virtual void OnGrantRewardNoDeckScreen(GrantParams grantParams, RelicData relicData)
	{
		grantParams.coreGameManagers.GetSaveManager().AddRelic(relicData);
		grantParams.rewardGrantedCallback?.Invoke(new GrantResult(relicData.GetID(), relicData.GetAssetKey(), DraftCostType.ToString()));
		grantParams.interactionCompleteCallback?.Invoke();
	}

	/// <summary>
	/// The card upgrade the relic puts on a card, taken from its first effect that names one.
	/// </summary>
	private CardUpgradeData GetCardUpgrade()
	{
		RelicData grantedRelic = GetRelicData();
		if (grantedRelic == null)
		{
			return null;
		}
		foreach (RelicEffectData effect in grantedRelic.GetEffects())
		{
			if (effect.GetParamCardUpgradeData() != null)
			{
				return effect.GetParamCardUpgradeData();
			}
		}
		return null;
	}
}
