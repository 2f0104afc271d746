/// <summary>
/// Try pattern: returns true with an extra merchant reward, else false.
/// </summary>
public interface IMerchantAddGoodsRelicEffect : IRelicEffect
{
	bool TryGetAdditionalRewardForMerchant(MerchantData merchantData, out MerchantRewardData additionalReward);
}
