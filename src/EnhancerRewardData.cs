/*
 * Reward that wraps a single EnhancerData and reuses the relic reward flow of its base class. The
 * pool sets the data, SetIdFromData and LoadFromFile round-trip it through a stored ID, and
 * granting adds it to the save manager's enhancers.
 */
using UnityEngine;

public sealed class EnhancerRewardData : RelicRewardData
{
	[Header("Enhancer Reward Data - IGNORE THE ABOVE RELIC REWARD DATA")]
	[SerializeField]
	EnhancerData _enhancerData = null;
	
	[HideInInspector]
	[SerializeField]
	private string _enhancerDataId;

	public override RelicData GetRelicData()
	{
		return _enhancerData;
	}

	/// <summary>
	/// Enhancers that limit the cards shown on the upgrade screen switch to a draft-style
	/// interaction; all others keep the base relic interaction.
	/// </summary>
	public override GrantableRewardData.InteractionType interactionType
	{
		get
		{
			if (_enhancerData.LimitCardsShownInUpgradeScreen)
			{
				return GrantableRewardData.InteractionType.Draft;
			}

			return base.interactionType;
		}
	}

	public override bool IsCompendiumAccesible
	{
		get { return false; }
	}
	public override int NumUses
	{
		get { return 1; }
	}

	public override int[] Costs
	{
		get
		{
			// Service merchant rewards return the costs field directly instead of the base class
			// value.
			if (IsSerivceMerchantReward)
				return costs;
			else
				return base.Costs;
		}
	}

	public override void SetDataFromPool<T> (T poolData, Sprite poolSprite, int[] costsOverride) 
	{
		_enhancerData = poolData as EnhancerData;
	}

	/// <summary>
	/// Restores the enhancer from the ID stored by SetIdFromData; a false result means no matching
	/// enhancer was found.
	/// </summary>
	public override bool LoadFromFile(AllGameData allGameData, SaveManager saveManager)
	{
		_enhancerData = allGameData.FindEnhancerData(_enhancerDataId);
		return _enhancerData != null;
	}

	public override void SetIdFromData()
	{
		_enhancerDataId = _enhancerData.GetID();
	}
	public override RewardType DraftCostType
	{
		get { return RewardType.Enhancer; }
	}

	public override string GetReplayDataID()
	{
		return _enhancerDataId;
	}

	public override string GetRngDeterminismID()
	{
		return _enhancerDataId;
	}

	public override bool CanBeGranted(SaveManager saveManager)
	{
		return true;
	}

	/// <summary>
	/// Decrements the reward's remaining uses before adding the enhancer, then confirms the screen
	/// setup, and claims the reward last. Both reward updates are skipped when no corresponding
	/// reward exists.
	/// </summary>
	protected override void OnDeckScreenCardChosen(GrantParams grantParams, ScreenSetupConfirmationDelegate screenSetupConfirmation, RelicData relicData, GrantResult returnGrantedResult)
	{
		if (grantParams.correspondingReward != null)
		{
			grantParams.correspondingReward.RemainingUses -= 1;
		}

		grantParams.coreGameManagers.GetSaveManager().AddEnhancer(relicData);

		screenSetupConfirmation(returnGrantedResult);

		if (grantParams.correspondingReward != null)
		{
			grantParams.correspondingReward.ClaimReward();
		}
	}

	// Called in the place of deck screen choice
	protected override void OnGrantRewardNoDeckScreen(GrantParams grantParams, RelicData relicData)
	{
		grantParams.coreGameManagers.GetSaveManager().AddEnhancer(relicData);

		grantParams.rewardGrantedCallback?.Invoke(
			new GrantResult(GetRelicData().GetID(), GetRelicData().GetAssetKey(), "Enhancer"));

		grantParams.interactionCompleteCallback?.Invoke();
	}


	public override FloatingRewardUI.Data GetFloatingReward()
	{
		return null;
	}

	public override void MarkDiscoveredWhenVisible(MetagameSaveData metagameSave)
	{
		
	}

	public void SetEnhancerData(EnhancerData enhancerData)
	{
		_enhancerData=enhancerData;
	}

	/// <summary>
	/// Casts the relic data back to EnhancerData to read its rarity.
	/// </summary>
	public CollectableRarity GetRarity()
	{
		return (GetRelicData() as EnhancerData).GetRarity();
	}
}
