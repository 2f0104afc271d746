using System;
using System.Collections.Generic;
using LansaLix;
using UnityEngine;

/// <summary>
/// Random map nodes for a range of distances: buckets of nodes drawn from one at a time, kept
/// only in runs with the DLCs, covenants and mutators it asks for and in the loops it covers.
/// </summary>
[Serializable]
public sealed class MapNodeBucketContainer
{
	[SerializeField]
	private int minDistance;

	[SerializeField]
	private int maxDistance;

	[SerializeField]
	[Tooltip("Endless loops the nodes appear in; a negative maximum has no upper bound.")]
	private int minLoop;

	[SerializeField]
	private int maxLoop = -1;

	[SerializeField]
	private List<DLC> requiredDlcs = new List<DLC>();

	[SerializeField]
	[Tooltip("One of these covenants or mutators must be active; none listed means no requirement.")]
	private List<RelicData> requiredCovenantsOrMutators = new List<RelicData>();

	[SerializeField]
	private List<RelicData> excludedCovenantsOrMutators = new List<RelicData>();

	[SerializeField]
	private List<MapNodeBucketData> buckets = new List<MapNodeBucketData>();

	[NonSerialized]
	private MapNodeBucket bucket;

	public MapNodeBucket Bucket => bucket;

	/// <summary>
	/// Fills a fresh bucket from the authored ones, before the first draw.
	/// </summary>
	public void Initialize()
	{
		bucket = new MapNodeBucket();
		bucket.AddBucketData(buckets);
	}

	public bool DistanceInRange(int distance)
	{
		return distance >= minDistance && distance <= maxDistance;
	}

	public bool IsLoopInRange(int loopIndex)
	{
		return loopIndex >= minLoop && (maxLoop < 0 || loopIndex <= maxLoop);
	}

	public bool HasRequiredDlcs(List<DLC> enabledDlcs)
	{
		foreach (DLC dlc in requiredDlcs)
		{
			if (dlc != DLC.None && (enabledDlcs == null || !enabledDlcs.Contains(dlc)))
			{
				return false;
			}
		}
		return true;
	}

	public bool HasRequiredCovenantOrMutator(List<RelicState> covenantsAndMutators)
	{
		if (requiredCovenantsOrMutators.Count == 0)
		{
			return true;
		}
		foreach (RelicData required in requiredCovenantsOrMutators)
		{
			if (IsActive(required, covenantsAndMutators))
			{
				return true;
			}
		}
		return false;
	}

	public bool HasExcludedCovenantOrMutator(List<RelicState> covenantsAndMutators)
	{
		foreach (RelicData excluded in excludedCovenantsOrMutators)
		{
			if (IsActive(excluded, covenantsAndMutators))
			{
				return true;
			}
		}
		return false;
	}

	private static bool IsActive(RelicData relicData, List<RelicState> covenantsAndMutators)
	{
		if (relicData == null || covenantsAndMutators == null)
		{
			return false;
		}
		foreach (RelicState relicState in covenantsAndMutators)
		{
			if (relicState.GetRelicDataID() == relicData.GetID())
			{
				return true;
			}
		}
		return false;
	}
}
