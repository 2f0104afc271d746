/// <summary>
/// The reward of the titan trial against the true final boss: its unlock relic.
/// </summary>
public sealed class TitanTrialRewardData : RelicRewardData
{
	public override RewardType DraftCostType => RewardType.TfbUnlock;

	public TfbUnlockRelicData GetTfbUnlockRelicData()
	{
		return GetRelicData() as TfbUnlockRelicData;
	}
}
