using System;
using UnityEngine;

/// <summary>
/// One slot of a merchant's stock: the reward (or reward pool) sold there, whether it can be
/// bought once per visit, and the mutator it needs, if any.
/// </summary>
[Serializable]
public sealed class MerchantRewardData
{
	[SerializeField]
	private GrantableRewardData rewardData;

	[SerializeField]
	private bool oncePerVisit;

	[SerializeField]
	private RelicData requiredMutator;

	public GrantableRewardData RewardData => rewardData;

	public bool OncePerVisit => oncePerVisit;

	public RelicData RequiredMutator => requiredMutator;
}
