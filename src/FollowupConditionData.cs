using System;
using UnityEngine;

/// <summary>
/// When a queued follow-up may show: once the run has gone at least minDistancesAfterQueued
/// distances past the one it was queued at.
/// </summary>
[Serializable]
public sealed class FollowupConditionData
{
	[SerializeField] private int minDistancesAfterQueued;

	public bool IsMet(SaveManager saveManager, int distanceQueued)
	{
		return saveManager.GetCurrentDistance() - distanceQueued >= minDistancesAfterQueued;
	}
}
