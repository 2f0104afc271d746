using System;
using UnityEngine;

/// <summary>
/// A story event that an earlier event queued to come later in the run, with the distance at which
/// it was queued (its conditions count from there).
/// </summary>
[Serializable]
public sealed class FollowupEventState
{
	[SerializeField] private FollowupEventData followupEventData;
	[SerializeField] private string storyEventDataId;
	[SerializeField] private int distanceQueued;

	public FollowupEventState(FollowupEventData followupEventData, int distanceQueued)
	{
		this.followupEventData = followupEventData;
		storyEventDataId = followupEventData.StoryEvent != null ? followupEventData.StoryEvent.GetID() : string.Empty;
		this.distanceQueued = distanceQueued;
	}

	public StoryEventData StoryEvent => followupEventData.StoryEvent;

	public string StoryEventDataId => storyEventDataId;

	public bool CanShowAfterVictory => followupEventData.CanShowAfterVictory;

	public bool CanShow(SaveManager saveManager)
	{
		return StoryEvent != null && followupEventData.AreConditionsMet(saveManager, distanceQueued);
	}

	public bool LoadFromFile(AllGameData allGameData)
	{
		StoryEventData storyEventData = allGameData.FindStoryEventData(storyEventDataId);
		if (storyEventData == null)
		{
			return false;
		}
		followupEventData.SetStoryEvent(storyEventData);
		return true;
	}
}
