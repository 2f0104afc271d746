using UnityEngine;

/// <summary>
/// One step of the story: the dialogue it shows once its condition is met, and its reward.
/// </summary>
public sealed class StoryProgressionData : GameData
{
	[SerializeField]
	private DialogueData dialogue;

	[SerializeField]
	private UnlockCriteria progressionCondition;

	[SerializeField]
	private StoryProgressionReward reward = new StoryProgressionReward();

	public DialogueData GetDialogue()
	{
		return dialogue;
	}

	public UnlockCriteria GetProgressionCondition()
	{
		return progressionCondition;
	}

	public StoryProgressionReward GetReward()
	{
		return reward;
	}
}
