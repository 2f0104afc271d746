/*
 * Records the index of the story choice button pressed; no ID hash is kept.
 */
using System;

[Serializable]
public sealed class ReplayEntryStoryChoiceButton : ReplayEntry
{
	public int choiceIndex;

	public ReplayEntryStoryChoiceButton(int choiceIndex)
	{
		this.choiceIndex = choiceIndex;
	}

	public override ReplayEntryType GetEntryType()
	{
		return ReplayEntryType.StoryChoiceButton;
	}
}
