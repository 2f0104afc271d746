using System;

/// <summary>
/// A good bought from a merchant: a card, a relic or an enhancer, and the hash of its ID.
/// </summary>
[Serializable]
public sealed class ReplayEntryMerchantBuy : ReplayEntry
{
	public ReplayEntryType entryType;
	public byte rewardDataIdHash;

	public ReplayEntryMerchantBuy(GrantableRewardData reward)
	{
		entryType = reward is EnhancerRewardData ? ReplayEntryType.MerchantButtonBuyEnhancer : reward is RelicRewardData ? ReplayEntryType.MerchantButtonBuyRelic : ReplayEntryType.MerchantButtonBuyCard;
		rewardDataIdHash = ReplayManager.HashString(reward.GetReplayDataID());
	}

	public override ReplayEntryType GetEntryType()
	{
		return entryType;
	}
}
