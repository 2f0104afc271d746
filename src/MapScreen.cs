/*
 * Shows the run's place on the map and turns the player's presses into map actions. Each time the
 * screen becomes active, Refresh first moves the run on if the battle at the current distance is
 * already recorded. It then rebuilds three sets of buttons under one list: reward nodes, story
 * events and merchants, each set tracked in its own dictionary from button to data.
 * ApplyScreenInput checks the branch buttons, the fight button and then each set in turn, and acts
 * on the first button triggered. Node and merchant IDs stored in the run's node state keep reward
 * buttons disabled and lock the branch for that distance.
 */
using System.Collections.Generic;
using LansaLix;
using LansaLix.Logging;
using TMPro;
using UnityEngine;

/// <summary>
/// The run's map at the current distance: the player picks a branch where the path splits, takes
/// the reward nodes on it (one button each, named after the node), plays the story events placed
/// there (named after the event) and then goes to the battle that ends the section.
/// </summary>
public class MapScreen : UIScreen
{
	/// <summary>
	/// The values are compared with the run's chosen branch index and passed to SetCurrentBranch,
	/// so Left must stay 0 and Right 1.
	/// </summary>
	public enum BranchSelection
	{
		Left,
		Right,
	}

	[SerializeField]
	private TextMeshProUGUI distanceLabel;

	[SerializeField]
	private GameUISelectableButton leftBranchButton;

	[SerializeField]
	private GameUISelectableButton rightBranchButton;

	[SerializeField]
	private GameUISelectableButton fightButton;

	[SerializeField]
	private Transform nodeList;

	[SerializeField]
	private GameUISelectableButton nodeButtonPrefab;

	[SerializeField]
	private BossTargetUI bossTargetUI;

	/// <summary>
	/// Each spawned button maps to what it stands for, so that input can find the data and Refresh
	/// can destroy the old buttons.
	/// </summary>
	private readonly Dictionary<GameUISelectableButton, RewardNodeData> nodeButtons = new Dictionary<GameUISelectableButton, RewardNodeData>();
	private readonly Dictionary<GameUISelectableButton, StoryEventState> storyEventButtons = new Dictionary<GameUISelectableButton, StoryEventState>();

	private readonly Dictionary<GameUISelectableButton, MerchantData> merchantButtons = new Dictionary<GameUISelectableButton, MerchantData>();

	public override ScreenName GetScreenName()
	{
		return ScreenName.Map;
	}

	public override Hud.State GetHudState()
	{
		return Hud.State.Visible;
	}

	public override void SetScreenActive(bool active)
	{
		base.SetScreenActive(active);
		if (active)
		{
			Refresh();
		}
	}

	private void Refresh()
	{
		SaveManager saveManager = allGameManagers?.GetSaveManager();
		// Without a save manager or a run there is nothing to show, and the old buttons stay as
		// they were.
		if (saveManager?.GetRunState() == null)
		{
			return;
		}
		RunState runState = saveManager.GetRunState();
		// Advancing before the distance is read makes every value below come from the new section.
		// Example: a record for loop 0, battle 2 exists while the distance is 2, so the map opens
		// at distance 3.
		if (IsBattleAtCurrentDistanceFought(saveManager))
		{
			saveManager.AdvanceToNextDistance();
		}
		int distance = runState.GetCurrentDistance();
		// A distance with no node state yet counts as nothing taken.
		List<string> takenNodeIds = runState.GetNodeStateAtDistance(distance)?.takenNodeIds ?? new List<string>();
		int branches = runState.GetNumBranchesAtDistance(distance);
		// A negative chosen branch is clamped to 0, so the left branch's nodes show and its button
		// is drawn activated.
		int branch = Mathf.Max(0, runState.GetChosenBranchAtDistance(distance));
		// Both counts are shown one-based: distance 2 in a run of 8, branch 0 of 2, reads "3/8
		// branch 1/2".
		distanceLabel.SetTextSafe($"{distance + 1}/{saveManager.GetRunLength()} branch {branch + 1}/{branches}");
		// The target is the scenario at the last index of the run's length without the true final
		// boss.
		bossTargetUI.Set(saveManager.GetScenarioData(saveManager.GetRunLengthWithoutTrueFinalBoss() - 1));
		leftBranchButton.gameObject.SetActive(branches > 1);
		rightBranchButton.gameObject.SetActive(branches > 1);
		leftBranchButton.SetState(branch == (int)BranchSelection.Left ? GameUISelectableButton.State.Activated : GameUISelectableButton.State.Enabled);
		rightBranchButton.SetState(branch == (int)BranchSelection.Right ? GameUISelectableButton.State.Activated : GameUISelectableButton.State.Enabled);

		// The dictionary is cleared along with the destroy calls, so input no longer reaches the
		// old buttons.
		foreach (GameUISelectableButton button in nodeButtons.Keys)
		{
			Destroy(button.gameObject);
		}
		nodeButtons.Clear();
		foreach (RewardNodeData node in runState.RewardsAtDistance(distance, branch))
		{
			GameUISelectableButton button = Instantiate(nodeButtonPrefab, nodeList);
			button.name = node.name;
			button.gameObject.SetActive(true);
			// A node already taken at this distance gets a button that can't be pressed again.
			button.interactable = !takenNodeIds.Contains(node.GetID());
			nodeButtons[button] = node;
		}
		ShowStoryEvents(saveManager, distance, branch);
		RefreshMerchants(runState, distance, branch);
	}

	/// <summary>
	/// Each story event node shows the event placed on it until the event is played to its end, and
	/// the next queued follow-up that can show is offered beside them.
	/// </summary>
	private void ShowStoryEvents(SaveManager saveManager, int distance, int branch)
	{
		foreach (GameUISelectableButton button in storyEventButtons.Keys)
		{
			Destroy(button.gameObject);
		}
		storyEventButtons.Clear();
		foreach (StoryEventPoolData pool in saveManager.GetRunState().EventsAtDistance(distance, branch))
		{
			foreach (StoryEventData storyEventData in pool.GetStoryEvents())
			{
				// The new state is only passed to the lookup; the button carries the saved state
				// it returns, and only while that one is not completed.
				if (saveManager.HasStoryEvent(new StoryEventState(storyEventData, distance, branch), out StoryEventState storyEvent) && !storyEvent.Completed)
				{
					AddStoryEventButton(storyEvent);
				}
			}
		}
		// At most one queued follow-up gets a button, given the current distance and branch.
		if (saveManager.TryGetNextQueuedEvent(out FollowupEventState followupEvent))
		{
			AddStoryEventButton(new StoryEventState(followupEvent.StoryEvent, distance, branch));
		}
	}

	private void AddStoryEventButton(StoryEventState storyEvent)
	{
		GameUISelectableButton button = Instantiate(nodeButtonPrefab, nodeList);
		button.name = storyEvent.StoryEventData.name;
		button.gameObject.SetActive(true);
		storyEventButtons[button] = storyEvent;
	}

	/// <summary>
	/// One button for each merchant of the branch, named after it; a shop can be visited again
	/// until the run moves on.
	/// </summary>
	private void RefreshMerchants(RunState runState, int distance, int branch)
	{
		// Merchant buttons share the prefab and list with the other buttons; only this dictionary
		// tells them apart.
		foreach (GameUISelectableButton button in merchantButtons.Keys)
		{
			Destroy(button.gameObject);
		}
		merchantButtons.Clear();
		foreach (MerchantData merchant in runState.MerchantsAtDistance(distance, branch, RunState.INVALID_INDEX))
		{
			GameUISelectableButton button = Instantiate(nodeButtonPrefab, nodeList);
			button.name = merchant.name;
			button.gameObject.SetActive(true);
			merchantButtons[button] = merchant;
		}
	}

	/// <summary>
	/// The map reopens after the battle that ends a section; the run then moves on to the next one.
	/// </summary>
	private static bool IsBattleAtCurrentDistanceFought(SaveManager saveManager)
	{
		RunState runState = saveManager.GetRunState();
		// Matching the loop index as well keeps a record from an earlier endless loop at the same
		// battle index from moving the run on.
		return saveManager.GetBattleRecords().Exists(record => record.loopIndex == runState.GetLoopIndex() && record.battleIndex == runState.GetCurrentDistance());
	}

	public override IGameUIComponent GetDefaultGameUISelectable()
	{
		return fightButton;
	}

	public override bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
	{
		SaveManager saveManager = allGameManagers.GetSaveManager();
		// The checks run in a fixed order, and each handler returns at once. SelectBranch, which
		// rebuilds the dictionaries, is reached before any loop over them begins.
		if (leftBranchButton.TryTrigger(mapping, triggeredUI, triggeredMappingID))
		{
			SelectBranch(saveManager, BranchSelection.Left);
			return true;
		}
		if (rightBranchButton.TryTrigger(mapping, triggeredUI, triggeredMappingID))
		{
			SelectBranch(saveManager, BranchSelection.Right);
			return true;
		}
		if (fightButton.TryTrigger(mapping, triggeredUI, triggeredMappingID))
		{
			Log.Info(LogGroups.Gameflow, $"MapScreen: to the battle at distance {saveManager.GetCurrentDistance()}");
			// The map is closed before the battle intro is shown; the distance moves on only when
			// Refresh later finds the battle's record.
			Close();
			screenManager.ShowScreen(ScreenName.BattleIntro, null);
			return true;
		}
		foreach (KeyValuePair<GameUISelectableButton, RewardNodeData> nodeButton in nodeButtons)
		{
			if (nodeButton.Key.TryTrigger(mapping, triggeredUI, triggeredMappingID))
			{
				TakeNode(saveManager, nodeButton.Key, nodeButton.Value);
				return true;
			}
		}
		foreach (KeyValuePair<GameUISelectableButton, StoryEventState> storyEventButton in storyEventButtons)
		{
			if (storyEventButton.Key.TryTrigger(mapping, triggeredUI, triggeredMappingID))
			{
				StoryEventState storyEvent = storyEventButton.Value;
				Log.Info(LogGroups.Gameflow, $"MapScreen: take {storyEvent.StoryEventData.name}");
				// The completion callback is registered before the screen is shown; it refreshes
				// the map, so an event played to its end loses its button.
				screenManager.OnScreenCompleted(ScreenName.StoryEvent, _ => Refresh());
				screenManager.ShowScreen(ScreenName.StoryEvent, screen => ((StoryEventScreen)screen).ShowStoryEvent(storyEvent));
				return true;
			}
		}
		foreach (KeyValuePair<GameUISelectableButton, MerchantData> merchantButton in merchantButtons)
		{
			if (merchantButton.Key.TryTrigger(mapping, triggeredUI, triggeredMappingID))
			{
				VisitMerchant(saveManager.GetRunState(), merchantButton.Value);
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// The branch is chosen once its nodes have been taken from; until then the player may switch.
	/// </summary>
	private void SelectBranch(SaveManager saveManager, BranchSelection branch)
	{
		RunState runState = saveManager.GetRunState();
		// Once any node or merchant at this distance is taken, the press is ignored. With no node
		// state the comparison is null > 0, which is false, so the switch goes ahead.
		if (runState.GetNodeStateAtDistance(runState.GetCurrentDistance())?.takenNodeIds.Count > 0)
		{
			return;
		}
		saveManager.SetCurrentBranch((int)branch);
		Refresh();
	}

	private void TakeNode(SaveManager saveManager, GameUISelectableButton button, RewardNodeData node)
	{
		// The button is disabled at once, and the recorded ID keeps it disabled after the next
		// Refresh.
		button.interactable = false;
		Log.Info(LogGroups.Gameflow, $"MapScreen: take {node.name}");
		RunState runState = saveManager.GetRunState();
		int distance = runState.GetCurrentDistance();
		// If the distance has no node state the ID is not recorded, and the node can be taken
		// again after the next Refresh.
		runState.GetNodeStateAtDistance(distance)?.takenNodeIds.Add(node.GetID());
		int branch = Mathf.Max(0, runState.GetChosenBranchAtDistance(distance));
		// index is the node's position in this branch's reward list. Example: the second reward of
		// the right branch at distance 3 is recorded at (3, 1, 1).
		int index = runState.RewardsAtDistance(distance, branch).IndexOf(node);
		foreach (GrantableRewardData reward in node.GetGrantableRewards(saveManager, saveManager.IsEndlessRun, saveManager.GetSubClass() != null))
		{
			reward.SetSaveManager(saveManager);
			reward.GrantReward(new GrantableRewardData.GrantParams
			{
				coreGameManagers = allGameManagers.GetCoreManagers(),
				systemManagers = allGameManagers.GetSystemManagers(),
				source = GrantableRewardData.Source.Event,
				correspondingReward = new RewardState(reward, new RewardState.Location(distance, branch, index)),
			});
		}
		// Save runs once, after every reward has been granted.
		saveManager.Save();
	}

	/// <summary>
	/// A visited merchant counts as a taken node, so the branch whose goods were on sale stays chosen.
	/// </summary>
	private void VisitMerchant(RunState runState, MerchantData merchant)
	{
		Log.Info(LogGroups.Gameflow, $"MapScreen: visit {merchant.name}");
		int distance = runState.GetCurrentDistance();
		List<string> takenNodeIds = runState.GetNodeStateAtDistance(distance)?.takenNodeIds;
		// The ID is added only once. With no node state, takenNodeIds is null, the comparison is
		// false and nothing is recorded.
		if (takenNodeIds?.Contains(merchant.GetID()) == false)
		{
			takenNodeIds.Add(merchant.GetID());
		}
		int branch = Mathf.Max(0, runState.GetChosenBranchAtDistance(distance));
		// The location's index is the merchant's position in the list RefreshMerchants builds,
		// fetched with the same arguments.
		RewardState.Location location = new RewardState.Location(distance, branch, runState.MerchantsAtDistance(distance, branch, RunState.INVALID_INDEX).IndexOf(merchant));
		screenManager.ShowScreen(ScreenName.Merchant, screen => (screen as MerchantScreen).Setup(location));
	}
}
