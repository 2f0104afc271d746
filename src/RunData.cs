using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The shape of a run: what each distance holds, the random map nodes spread over the distances,
/// the rarities of the card drafts and the champion upgrades given at the start.
/// </summary>
[CreateAssetMenu(fileName = "RunData", menuName = "Hades/RunData", order = 2302)]
public sealed class RunData : GameData
{
	[SerializeField]
	private List<NodeDistanceData> distances = new List<NodeDistanceData>();

	[SerializeField]
	private List<MapNodeBucketContainer> randomMapNodeData = new List<MapNodeBucketContainer>();

	[SerializeField]
	private List<CardDraftRarityBucketData> cardDraftRarityData = new List<CardDraftRarityBucketData>();

	[SerializeField]
	private ChampionUpgradeRewardData startingChampionUpgradeRewardData;

	public int GetNumDistances()
	{
		return distances.Count;
	}

	public NodeDistanceData GetDistanceData(int distance)
	{
		return distances[distance];
	}

	/// <summary>
	/// A new list each call, since the run setup removes the containers it does not use.
	/// </summary>
	public List<MapNodeBucketContainer> GetRandomMapNodeData()
	{
		return new List<MapNodeBucketContainer>(randomMapNodeData);
	}

	public List<CardDraftRarityBucketData> GetCardDraftRarityData()
	{
		return cardDraftRarityData;
	}

	public ChampionUpgradeRewardData GetStartingChampionUpgradeRewardData()
	{
		return startingChampionUpgradeRewardData;
	}
}
