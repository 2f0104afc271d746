using System;
using System.Collections.Generic;
using LansaLix;
using UnityEngine;

/// <summary>
/// Every dialogue of the game: the story's steps in order, and the pools that optional dialogues
/// are rolled from for each moment they can appear.
/// </summary>
[CreateAssetMenu(fileName = "DialogueCollectionData", menuName = "Hades/DialogueCollectionData", order = 2513)]
public sealed class DialogueCollectionData : GameData
{
	[Serializable]
	public sealed class DialoguePool
	{
		[SerializeField]
		private DialogueTriggerType triggerType;

		[SerializeField]
		private List<DialogueData> dialogues = new List<DialogueData>();

		[SerializeField]
		[Tooltip("Dialogues rolled before any other of the pool.")]
		private List<DialogueData> priorityDialogues = new List<DialogueData>();

		public DialogueTriggerType GetTriggerType()
		{
			return triggerType;
		}

		/// <summary>
		/// A random dialogue not yet completed, from the priority ones first; priorityOnly rolls
		/// among those alone. Null when none is left.
		/// </summary>
		public DialogueData RollDialogue(SaveManager saveManager, bool priorityOnly)
		{
			DialogueData rolled = RollFrom(priorityDialogues, saveManager);
			if (rolled == null && !priorityOnly)
			{
				rolled = RollFrom(dialogues, saveManager);
			}
			return rolled;
		}

		private static DialogueData RollFrom(List<DialogueData> candidates, SaveManager saveManager)
		{
			List<DialogueData> open = new List<DialogueData>();
			foreach (DialogueData dialogue in candidates)
			{
				if (dialogue != null && !saveManager.GetMetagameSave().IsDialogueCompleted(dialogue.GetID()))
				{
					open.Add(dialogue);
				}
			}
			if (open.Count == 0)
			{
				return null;
			}
			return open[RandomManager.Range(0, open.Count, RngId.NonDeterministic)];
		}
	}

	[SerializeField]
	private List<StoryProgressionData> storyProgressionDatas = new List<StoryProgressionData>();

	[SerializeField]
	private List<DialoguePool> dialoguePools = new List<DialoguePool>();

	public List<StoryProgressionData> GetStoryProgressionDatas()
	{
		return storyProgressionDatas;
	}

	/// <summary>
	/// The step at the given index, or null past the end of the story.
	/// </summary>
	public StoryProgressionData GetStoryProgressionData(int index)
	{
		if (index < 0 || index >= storyProgressionDatas.Count)
		{
			return null;
		}
		return storyProgressionDatas[index];
	}

	public DialoguePool GetDialoguePool(DialogueTriggerType triggerType)
	{
		foreach (DialoguePool pool in dialoguePools)
		{
			if (pool.GetTriggerType() == triggerType)
			{
				return pool;
			}
		}
		return null;
	}
}
