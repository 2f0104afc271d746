using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A map node that hands out rewards, some of them only in some runs.
/// </summary>
[CreateAssetMenu(fileName = "RewardNodeData", menuName = "Hades/RewardNodeData", order = 2104)]
public sealed class RewardNodeData : MapNodeData
{
	[Serializable]
	public sealed class RewardEntry
	{
		public GrantableRewardData reward;

		public bool excludeFromEndlessRun;

		[Tooltip("Given only when the run has an allied champion.")]
		public bool requiresAlliedChampion;
	}

	[SerializeField]
	private List<RewardEntry> rewards = new List<RewardEntry>();

	/// <summary>
	/// The rewards this run gets here, each ready to grant.
	/// </summary>
	public List<GrantableRewardData> GetGrantableRewards(SaveManager saveManager, bool isEndlessRun, bool hasAlliedChampion)
	{
		List<GrantableRewardData> granted = new List<GrantableRewardData>();
		foreach (RewardEntry entry in rewards)
		{
			if (entry.reward == null || (isEndlessRun && entry.excludeFromEndlessRun) || (entry.requiresAlliedChampion && !hasAlliedChampion))
			{
				continue;
			}
			entry.reward.SetSaveManager(saveManager);
			granted.Add(entry.reward);
		}
		return granted;
	}
}
