using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A story event node of the map: one of its events is placed there when the run is set up.
/// </summary>
[CreateAssetMenu(fileName = "StoryEventPoolData", menuName = "Hades/StoryEventPoolData", order = 2108)]
public sealed class StoryEventPoolData : MapNodeData
{
	[SerializeField]
	private List<StoryEventData> storyEvents = new List<StoryEventData>();

	public List<StoryEventData> GetStoryEvents()
	{
		return storyEvents;
	}
}
