using System;
using System.Collections.Generic;
using LansaLix;
using UnityEngine;

/// <summary>
/// Draws the rarities of a clan's card drafts from the run's rarity buckets, one bucket used up
/// before the next, so the run gets the authored mix; once all are empty they are filled again.
/// The rarities are copied in, so the saved bucket needs no data to load.
/// </summary>
[Serializable]
public sealed class CardDraftRarityBucket : IBucket<CardDraftRarityBucketData, CollectableRarity>
{
	[Serializable]
	private sealed class RarityBucketState
	{
		public List<CollectableRarity> all = new List<CollectableRarity>();
		public List<CollectableRarity> remaining = new List<CollectableRarity>();
	}

	[SerializeField] private List<RarityBucketState> buckets = new List<RarityBucketState>();

	public bool AllBucketsEmpty
	{
		get
		{
			foreach (RarityBucketState bucket in buckets)
			{
				if (bucket.remaining.Count > 0)
				{
					return false;
				}
			}
			return true;
		}
	}

	public void AddBucketData(List<CardDraftRarityBucketData> bucketData)
	{
		foreach (CardDraftRarityBucketData data in bucketData)
		{
			RarityBucketState bucket = new RarityBucketState();
			bucket.all.AddRange(data.GetRarities());
			bucket.remaining.AddRange(bucket.all);
			buckets.Add(bucket);
		}
	}

	/// <summary>
	/// With no buckets at all, every draft is common.
	/// </summary>
	public CollectableRarity Pop()
	{
		if (AllBucketsEmpty)
		{
			CleanStates();
		}
		foreach (RarityBucketState bucket in buckets)
		{
			if (bucket.remaining.Count > 0)
			{
				int index = RandomManager.Range(0, bucket.remaining.Count, RngId.Rewards);
				CollectableRarity rarity = bucket.remaining[index];
				bucket.remaining.RemoveAt(index);
				return rarity;
			}
		}
		return CollectableRarity.Common;
	}

	public void CleanStates()
	{
		foreach (RarityBucketState bucket in buckets)
		{
			bucket.remaining.Clear();
			bucket.remaining.AddRange(bucket.all);
		}
	}
}
