/*
 * Holds a queued story event, its flags and its conditions; AreConditionsMet asks each condition
 * with the distance the event was queued at.
 */
using System;
using UnityEngine;

/// <summary>
/// A story event that another event queues to come later in the run, once its conditions hold.
/// </summary>
[Serializable]
public sealed class FollowupEventData
{
	[SerializeField] private StoryEventData storyEvent;
	[SerializeField] private bool isFollowupNeeded;
	[SerializeField] private bool canShowAfterVictory;
	[SerializeField] private FollowupConditionData[] conditions = Array.Empty<FollowupConditionData>();

	public FollowupEventData(StoryEventData storyEvent, bool isFollowupNeeded, FollowupConditionData[] conditions)
	{
		this.storyEvent = storyEvent;
		this.isFollowupNeeded = isFollowupNeeded;
		// A null array becomes empty; canShowAfterVictory is not set here and keeps false.
		this.conditions = conditions ?? Array.Empty<FollowupConditionData>();
	}

	public StoryEventData StoryEvent => storyEvent;

	public bool CanShowAfterVictory => canShowAfterVictory;

	public void SetStoryEvent(StoryEventData setStoryEvent)
	{
		storyEvent = setStoryEvent;
	}

	public bool AreConditionsMet(SaveManager saveManager, int distanceQueued)
	{
		foreach (FollowupConditionData condition in conditions)
		{
			// Null entries are skipped, and the first unmet condition returns false, so an empty
			// list is always met.
			if (condition != null && !condition.IsMet(saveManager, distanceQueued))
			{
				return false;
			}
		}
		return true;
	}
}
