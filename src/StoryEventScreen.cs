using System.Collections.Generic;
using Ink.Runtime;
using LansaLix;
using LansaLix.Logging;
using TMPro;
using UnityEngine;

/// <summary>
/// A story event of the map: plays the event's knot of the game's story, showing its lines with
/// their speaker up to the choices it offers, one button each (named after the choice's text). At
/// the story's end the event is done in the run (a follow-up leaves the run's queue), and
/// leaveButton goes back to the map. A line's tags act on the run: "fight_true_final_boss" is the
/// choice to face the true final boss, "reward:NAME" grants the reward of that name.
/// </summary>
public class StoryEventScreen : UIScreen
{
	private const string SpeakerTagPrefix = CharacterDialogueScreen.CommandSpeaker + ":";
	private const string RewardTagPrefix = "reward:";
	private const string FightTrueFinalBossTag = "fight_true_final_boss";

	[SerializeField]
	private TextMeshProUGUI speakerLabel;

	[SerializeField]
	private TextMeshProUGUI storyLabel;

	[SerializeField]
	private Transform choiceList;

	[SerializeField]
	private GameUISelectableButton choiceButtonPrefab;

	[SerializeField]
	private GameUISelectableButton leaveButton;

	private readonly Dictionary<GameUISelectableButton, Choice> choiceButtons = new Dictionary<GameUISelectableButton, Choice>();
	private StoryEventState storyEventState;

	private Story Story => allGameManagers.GetStoryManager().Story;

	public override ScreenName GetScreenName()
	{
		return ScreenName.StoryEvent;
	}

	public override Hud.State GetHudState()
	{
		return Hud.State.Visible;
	}

	/// <summary>
	/// The event's assets are loaded first; its story starts once they are.
	/// </summary>
	public void ShowStoryEvent(StoryEventState eventState)
	{
		storyEventState = eventState;
		speakerLabel.SetTextSafe(string.Empty);
		storyLabel.SetTextSafe(string.Empty);
		leaveButton.gameObject.SetActive(false);
		ShowChoices(new List<Choice>());
		assetLoadingManager.LoadStoryEvent(eventState.StoryEventData, delegate
		{
			Log.Info(LogGroups.Ink, $"StoryEventScreen: play {eventState.StoryEventData.name} from {eventState.StoryEventData.KnotName}");
			Story.ChoosePathString(eventState.StoryEventData.KnotName);
			ContinueStory();
		});
	}

	/// <summary>
	/// Shows the lines up to the next choices; where none come, the story has ended.
	/// </summary>
	private void ContinueStory()
	{
		List<string> lines = new List<string>();
		string speaker = string.Empty;
		while (Story.canContinue)
		{
			lines.Add(Story.Continue().Trim());
			string speakerTag = Story.currentTags.Find(tag => tag.StartsWith(SpeakerTagPrefix));
			speaker = speakerTag != null ? speakerTag.Substring(SpeakerTagPrefix.Length).Trim() : speaker;
			ApplyTags();
		}
		storyLabel.SetTextSafe(string.Join("\n", lines));
		speakerLabel.SetTextSafe(speaker);
		ShowChoices(Story.currentChoices);
		if (choiceButtons.Count == 0)
		{
			FinishStoryEvent();
		}
	}

	private void ApplyTags()
	{
		SaveManager saveManager = allGameManagers.GetSaveManager();
		foreach (string tag in Story.currentTags)
		{
			if (tag == FightTrueFinalBossTag)
			{
				Log.Info(LogGroups.Ink, "StoryEventScreen: chosen to fight the true final boss");
				saveManager.SetChosenToFightTfb();
			}
			else if (tag.StartsWith(RewardTagPrefix))
			{
				GrantReward(saveManager, saveManager.GetAllGameData().FindGrantableRewardData(tag.Substring(RewardTagPrefix.Length).Trim()));
			}
		}
	}

	private void GrantReward(SaveManager saveManager, GrantableRewardData reward)
	{
		Log.Info(LogGroups.Ink, $"StoryEventScreen: grant {reward.name}");
		int distance = saveManager.GetCurrentDistance();
		reward.SetSaveManager(saveManager);
		reward.GrantReward(new GrantableRewardData.GrantParams
		{
			coreGameManagers = allGameManagers.GetCoreManagers(),
			systemManagers = allGameManagers.GetSystemManagers(),
			source = GrantableRewardData.Source.Event,
			correspondingReward = new RewardState(reward, new RewardState.Location(distance, Mathf.Max(0, saveManager.GetRunState().GetChosenBranchAtDistance(distance)), 0)),
		});
	}

	private void ShowChoices(List<Choice> choices)
	{
		foreach (GameUISelectableButton button in choiceButtons.Keys)
		{
			Destroy(button.gameObject);
		}
		choiceButtons.Clear();
		foreach (Choice choice in choices)
		{
			GameUISelectableButton button = Instantiate(choiceButtonPrefab, choiceList);
			button.name = choice.text;
			button.gameObject.SetActive(true);
			choiceButtons[button] = choice;
		}
	}

	private void FinishStoryEvent()
	{
		SaveManager saveManager = allGameManagers.GetSaveManager();
		Log.Info(LogGroups.Ink, $"StoryEventScreen: {storyEventState.StoryEventData.name} done");
		storyEventState.MarkCompleted();
		saveManager.ActiveSaveData.RemoveFollowupEvent(storyEventState.StoryEventData);
		saveManager.QueueFollowupEvents(storyEventState.StoryEventData);
		allGameManagers.GetStoryManager().InkWriter.SaveCurrentStory();
		saveManager.Save();
		leaveButton.gameObject.SetActive(true);
	}

	public override bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
	{
		if (leaveButton.TryTrigger(mapping, triggeredUI, triggeredMappingID))
		{
			assetLoadingManager.UnloadStoryEvent();
			Close();
			return true;
		}
		foreach (KeyValuePair<GameUISelectableButton, Choice> choiceButton in choiceButtons)
		{
			if (choiceButton.Key.TryTrigger(mapping, triggeredUI, triggeredMappingID))
			{
				Choose(choiceButton.Value);
				return true;
			}
		}
		return false;
	}

	private void Choose(Choice choice)
	{
		Log.Info(LogGroups.Ink, $"StoryEventScreen: choose {choice.text}");
		allGameManagers.GetSaveManager().GetMetagameSave().SetStoryChoiceSeen(choice);
		allGameManagers.GetReplayManager().RecordEntry(new ReplayEntryStoryChoiceButton(choice.index));
		Story.ChooseChoiceIndex(choice.index);
		ContinueStory();
	}
}
