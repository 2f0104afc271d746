using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A merchant on the map: the slots of its stock.
/// </summary>
[CreateAssetMenu(fileName = "MerchantData", menuName = "Hades/MerchantData", order = 2105)]
public sealed class MerchantData : MapNodeData
{
	public enum Currency
	{
		Gold
	}

	[SerializeField]
	private List<MerchantRewardData> rewards = new List<MerchantRewardData>();

	public int GetNumRewards()
	{
		return rewards.Count;
	}

	public MerchantRewardData GetReward(int index)
	{
		return rewards[index];
	}
}
