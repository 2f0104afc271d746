using System;
using UnityEngine;

/// <summary>
/// The trial rolled for one battle of the run: which trial (empty for none) and which of its
/// rewards was picked.
/// </summary>
[Serializable]
public sealed class TrialInfo
{
	[SerializeField] private string trialDataId;
	[SerializeField] private int distance;
	[SerializeField] private int rewardIndex;

	public TrialInfo(string trialDataId, int distance, int rewardIndex)
	{
		this.trialDataId = trialDataId ?? string.Empty;
		this.distance = distance;
		this.rewardIndex = rewardIndex;
	}

	public string TrialDataId => trialDataId;

	public int Distance => distance;

	public int RewardIndex => rewardIndex;

	public bool HasTrial => !string.IsNullOrEmpty(trialDataId);
}
