using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Draws map nodes from a series of buckets, each used up before the next; once all are empty
/// they are filled again from their data, so a draw never runs dry.
/// </summary>
[Serializable]
public sealed class MapNodeBucket : IBucket<MapNodeBucketData, MapNodeData>, IFromFileLoadable
{
	[SerializeField] private List<MapNodeBucketData> bucketDatas = new List<MapNodeBucketData>();
	[SerializeField] private List<MapNodeBucketState> bucketStates = new List<MapNodeBucketState>();

	public bool AllBucketsEmpty
	{
		get
		{
			foreach (MapNodeBucketState state in bucketStates)
			{
				if (!state.IsEmpty)
				{
					return false;
				}
			}
			return true;
		}
	}

	public void AddBucketData(List<MapNodeBucketData> bucketData)
	{
		foreach (MapNodeBucketData data in bucketData)
		{
			bucketDatas.Add(data);
			bucketStates.Add(new MapNodeBucketState(data));
		}
	}

	public MapNodeData Pop()
	{
		if (AllBucketsEmpty)
		{
			CleanStates();
		}
		foreach (MapNodeBucketState state in bucketStates)
		{
			if (!state.IsEmpty)
			{
				return state.Pop();
			}
		}
		return null;
	}

	/// <summary>
	/// Refills every bucket from its data.
	/// </summary>
	public void CleanStates()
	{
		for (int i = 0; i < bucketStates.Count && i < bucketDatas.Count; i++)
		{
			bucketStates[i].Setup(bucketDatas[i]);
		}
	}

	public void RemoveSpecificNode(MapNodeData node)
	{
		foreach (MapNodeBucketState state in bucketStates)
		{
			state.RemoveSpecificNode(node);
		}
	}

	public bool LoadFromFile(AllGameData allGameData, SaveManager saveManager)
	{
		foreach (MapNodeBucketData data in bucketDatas)
		{
			if (!data.LoadFromFile(allGameData, saveManager))
			{
				return false;
			}
		}
		foreach (MapNodeBucketState state in bucketStates)
		{
			if (!state.LoadFromFile(allGameData, saveManager))
			{
				return false;
			}
		}
		return true;
	}
}
