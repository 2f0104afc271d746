/// <summary>
/// Try pattern: true when the reward is swapped for the out replacement.
/// </summary>
public interface IMerchantReplacementRelicEffect : IRelicEffect
{
	bool TryGetReplacement(GrantableRewardData rewardData, out GrantableRewardData replacement);
}
