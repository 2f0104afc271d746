using System;
using UnityEngine;

/// <summary>
/// A good a merchant offers, kept in the run so a shop shows the same goods when it is visited
/// again; the location is where it is on sale now.
/// </summary>
[Serializable]
public sealed class MerchantGoodState
{
	[SerializeField] private string rewardDataId;
	[SerializeField] private bool oncePerVisit;
	[SerializeField] private string replacerRelicId;
	[SerializeField] private int distance = -1;
	[SerializeField] private int branch;
	[SerializeField] private int index;

	[NonSerialized] private GrantableRewardData rewardData;

	/// <summary>
	/// replacerRelicId names the relic that swapped this good in, when that relic shows
	/// notifications; it is empty otherwise.
	/// </summary>
	public MerchantGoodState(GrantableRewardData rewardData, SaveManager saveManager, bool oncePerVisit, string replacerRelicId)
	{
		this.rewardData = rewardData;
		rewardDataId = rewardData.GetID();
		this.oncePerVisit = oncePerVisit;
		this.replacerRelicId = replacerRelicId ?? string.Empty;
		rewardData.SetSaveManager(saveManager);
	}

	public GrantableRewardData RewardData => rewardData;

	public string RewardDataId => rewardDataId;

	public bool OncePerVisit => oncePerVisit;

	public void SetActive(int setDistance, int setBranch, int setIndex)
	{
		distance = setDistance;
		branch = setBranch;
		index = setIndex;
	}

	public bool IsOnSaleAt(RewardState.Location location)
	{
		return distance == location.distance && branch == location.branch && index == location.index;
	}

	public bool IsSameGood(MerchantGoodState other)
	{
		return other != null && other.rewardDataId == rewardDataId && other.replacerRelicId == replacerRelicId;
	}

	public bool LoadFromFile(AllGameData allGameData, SaveManager saveManager)
	{
		rewardData = allGameData.FindGrantableRewardData(rewardDataId);
		if (rewardData == null)
		{
			return false;
		}
		rewardData.SetSaveManager(saveManager);
		return true;
	}
}
