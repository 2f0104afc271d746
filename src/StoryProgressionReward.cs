using System;
using UnityEngine;

/// <summary>
/// What finishing a story step grants; the room is the cosmetic for UnlockCosmetic.
/// </summary>
[Serializable]
public sealed class StoryProgressionReward
{
	[SerializeField] private StoryProgressionRewardType rewardType;
	[SerializeField] private RoomData paramRoom;

	public StoryProgressionRewardType GetRewardType()
	{
		return rewardType;
	}

	public RoomData GetParamRoom()
	{
		return paramRoom;
	}
}
