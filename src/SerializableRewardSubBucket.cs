using System;

/// <summary>
/// One entry of the run's reward sub-buckets, keyed by the reward's ID (the run can't save a
/// dictionary).
/// </summary>
[Serializable]
public sealed class SerializableRewardSubBucket
{
	public string rewardId;
	public MapNodeBucket bucket;

	public bool LoadFromFile(AllGameData allGameData, SaveManager saveManager)
	{
		return bucket != null && bucket.LoadFromFile(allGameData, saveManager);
	}
}
