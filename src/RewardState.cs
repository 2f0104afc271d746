using System;
using UnityEngine;

/// <summary>
/// The run's record of one reward offered at a place on the map: how many uses it had, how many
/// are left and whether the player took it.
/// </summary>
[Serializable]
public sealed class RewardState
{
	[Serializable]
	public struct Location
	{
		public int distance;
		public int branch;
		public int index;

		public Location(int distance, int branch, int index)
		{
			this.distance = distance;
			this.branch = branch;
			this.index = index;
		}

		public override string ToString()
		{
			return $"(distance {distance}, branch {branch}, index {index})";
		}
	}

	[SerializeField] private string rewardDataId;
	[SerializeField] private Location location;
	[SerializeField] private int totalUses;
	[SerializeField] private int remainingUses;
	[SerializeField] private bool claimed;

	public RewardState(GrantableRewardData rewardData, Location location)
	{
		this.rewardDataId = rewardData != null ? rewardData.GetID() : string.Empty;
		this.location = location;
		totalUses = rewardData != null ? rewardData.NumUses : 1;
		remainingUses = totalUses;
	}

	public int TotalUses => totalUses;

	public int RemainingUses
	{
		get { return remainingUses; }
		set { remainingUses = Math.Max(0, value); }
	}

	public void ClaimReward()
	{
		claimed = true;
	}
}
