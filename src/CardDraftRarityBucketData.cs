using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One bucket of card draft rarities: the drafts of a run draw these rarities, in a random order,
/// before moving on to the next bucket.
/// </summary>
[Serializable]
public sealed class CardDraftRarityBucketData : IBucketNode<CollectableRarity>
{
	[SerializeField]
	private List<CollectableRarity> rarities = new List<CollectableRarity>();

	public List<CollectableRarity> GetRarities()
	{
		return rarities;
	}
}
