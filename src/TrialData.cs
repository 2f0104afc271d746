using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A trial: the player may take on a sin for one battle in exchange for a reward. One reward of
/// the list is picked for each run.
/// </summary>
[CreateAssetMenu(fileName = "TrialData", menuName = "Hades/TrialData", order = 2215)]
public sealed class TrialData : GameData
{
	[SerializeField]
	private RelicData sin;

	[SerializeField]
	private List<GrantableRewardData> rewardList = new List<GrantableRewardData>();

	public RelicData Sin => sin;

	public List<GrantableRewardData> RewardList => rewardList;

	/// <summary>
	/// The reward picked for the trial, or null when the index is out of the list.
	/// </summary>
	public GrantableRewardData GetGrantableReward(TrialInfo trialInfo)
	{
		if (trialInfo == null || trialInfo.RewardIndex < 0 || trialInfo.RewardIndex >= rewardList.Count)
		{
			return null;
		}
		return rewardList[trialInfo.RewardIndex];
	}

	/// <summary>
	/// The picked reward, drawn through its pool when it is one; rewards already given are
	/// excluded from the draw.
	/// </summary>
	public GrantableRewardData GetReward(List<GrantableRewardData> previousRewards, SaveManager saveManager, TrialInfo trialInfo)
	{
		GrantableRewardData reward = GetGrantableReward(trialInfo);
		if (reward == null)
		{
			return null;
		}
		List<GrantableRewardData> gathered = new List<GrantableRewardData>();
		reward.GatherGrantableRewards(gathered, saveManager, default, previousRewards);
		return gathered.Count > 0 ? gathered[0] : null;
	}
}
