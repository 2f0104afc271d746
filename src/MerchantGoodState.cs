using System;
using UnityEngine;

/// <summary>
/// A good a merchant offers, kept in the run so a shop shows the same goods when it is visited
/// again. The location is where it is on sale now; a good bought once per visit is sold out until
/// the next visit.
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
	[SerializeField] private bool purchased;

	[NonSerialized] private GrantableRewardData rewardData;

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

	/// <summary>
	/// The relic that swapped this good in, when that relic shows notifications; empty otherwise.
	/// </summary>
	public string ReplacerRelicId => replacerRelicId;

	public int Distance => distance;

	public int Branch => branch;

	public int Index => index;

	public bool Purchased => purchased;

	public void SetActive(int setDistance, int setBranch, int setIndex)
	{
		if (setDistance != distance && oncePerVisit)
		{
			purchased = false;
		}
		distance = setDistance;
		branch = setBranch;
		index = setIndex;
	}

	public bool IsActiveAt(int atDistance, int atBranch, int atIndex)
	{
		return distance == atDistance && branch == atBranch && index == atIndex;
	}

	public void SetPurchased()
	{
		purchased = true;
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
