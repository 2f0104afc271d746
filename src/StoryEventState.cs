using System;
using UnityEngine;

/// <summary>
/// A story event placed on the run's map, kept by ID so it survives a save.
/// </summary>
[Serializable]
public sealed class StoryEventState
{
	[SerializeField] private string storyEventDataId;
	[SerializeField] private int distance;
	[SerializeField] private int branch;
	[SerializeField] private bool completed;

	[NonSerialized] private StoryEventData storyEventData;

	public StoryEventState(StoryEventData storyEventData, int distance, int branch)
	{
		this.storyEventData = storyEventData;
		storyEventDataId = storyEventData.GetID();
		this.distance = distance;
		this.branch = branch;
	}

	public string StoryEventDataId => storyEventDataId;

	public StoryEventData StoryEventData => storyEventData;

	/// <summary>
	/// The player has played the event to its end; it no longer shows on the map.
	/// </summary>
	public bool Completed => completed;

	public void MarkCompleted()
	{
		completed = true;
	}

	public bool IsSameEvent(StoryEventState other)
	{
		return other != null && other.storyEventDataId == storyEventDataId && other.distance == distance && other.branch == branch;
	}

	public bool LoadFromFile(AllGameData allGameData)
	{
		storyEventData = allGameData.FindStoryEventData(storyEventDataId);
		return storyEventData != null;
	}
}
