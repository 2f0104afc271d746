using System;
using System.Collections.Generic;
using Ink.Runtime;
using UnityEngine;

/// <summary>
/// The story choices the player has seen, by their path in the story.
/// </summary>
[Serializable]
public class StoryChoiceRecord
{
	[SerializeField]
	private List<string> seenChoices = new List<string>();

	public bool GetStoryChoiceSeen(Choice choice)
	{
		return seenChoices.Contains(choice.pathStringOnChoice);
	}

	/// <summary>
	/// True when the choice was not seen before.
	/// </summary>
	public bool SetStoryChoiceSeen(Choice choice)
	{
		if (GetStoryChoiceSeen(choice))
		{
			return false;
		}
		seenChoices.Add(choice.pathStringOnChoice);
		return true;
	}
}
