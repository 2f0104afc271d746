/*
 * Opening the dialog resets the clan choice to the first unlocked clan, and shows the continue
 * button only when a class run is saved. The clan button steps an index that wraps modulo the
 * count of unlocked clans, read again on each use; start builds the starting conditions from it,
 * closes the dialog, then starts the run. Close drops the stored callback before invoking it, so a
 * callback that reopens the dialog keeps the new one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LansaLix;
using TMPro;
using UnityEngine;

/// <summary>
/// The dialog that starts a run from the main menu: the player picks the main clan (the support clan
/// is the next unlocked one), then starts a new run, or goes on with the saved one.
/// </summary>
public class GameModeOptionsDialog : FocusableNavigationLayer
{
	[SerializeField]
	private GameUISelectableButton clanButton;

	[SerializeField]
	private TextMeshProUGUI clanLabel;

	[SerializeField]
	private GameUISelectableButton startButton;

	[SerializeField]
	private GameUISelectableButton continueButton;

	[SerializeField]
	private GameUISelectableButton closeButton;

	private GameStateManager gameStateManager;
	private SaveManager saveManager;
	private Action onClosed;
	private int clanIndex;

	public bool IsOpen { get; private set; }

	private void Awake()
	{
		// Hidden until Open; Initialize keeps only the game state and save managers.
		gameObject.SetActive(false);
	}

	public void Initialize(ScreenManager setScreenManager, GameStateManager setGameStateManager, SaveManager setSaveManager, SoundManager setSoundManager)
	{
		gameStateManager = setGameStateManager;
		saveManager = setSaveManager;
	}

	public void Open(Action setOnClosed)
	{
		onClosed = setOnClosed;
		IsOpen = true;
		gameObject.SetActive(true);
		clanIndex = 0;
		continueButton.gameObject.SetActive(saveManager.HasRun(RunType.Class));
		RefreshClan();
		SetDefaultGameSelectable(startButton);
	}

	public void Close()
	{
		IsOpen = false;
		gameObject.SetActive(false);
		// With onClosed cleared first, a second Close runs no callback.
		Action closed = onClosed;
		onClosed = null;
		closed?.Invoke();
	}

	public bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
	{
		if (clanButton.TryTrigger(mapping, triggeredUI, triggeredMappingID))
		{
			clanIndex++;
			RefreshClan();
		}
		else if (startButton.TryTrigger(mapping, triggeredUI, triggeredMappingID))
		{
			// Example: three unlocked clans and clanIndex 4 give main clan 4 % 3 = 1 and support
			// clan 5 % 3 = 2.
			List<ClassData> clans = GetUnlockedClans();
			StartingConditions startingConditions = default;
			startingConditions.SetMainClass(clans[clanIndex % clans.Count].GetID(), 0);
			// With one unlocked clan no support clan is set, since the next index would wrap back
			// to the main one.
			if (clans.Count > 1)
			{
				startingConditions.SetSubClass(clans[(clanIndex + 1) % clans.Count].GetID(), 0);
			}
			// The closed callback runs before the run is started.
			Close();
			gameStateManager.StartRun(RunType.Class, string.Empty, startingConditions, false);
		}
		else if (continueButton.TryTrigger(mapping, triggeredUI, triggeredMappingID))
		{
			Close();
			gameStateManager.ContinueRun(RunType.Class, string.Empty, null);
		}
		else if (closeButton.TryTrigger(mapping, triggeredUI, triggeredMappingID) || triggeredMappingID.IsCloseInput())
		{
			Close();
		}
		else
		{
			return false;
		}
		return true;
	}

	private List<ClassData> GetUnlockedClans()
	{
		return saveManager.GetBalanceData().GetClassDatas().Where(c => saveManager.GetMetagameSave().IsClassUnlocked(c, saveManager)).ToList();
	}

	private void RefreshClan()
	{
		List<ClassData> clans = GetUnlockedClans();
		// With no unlocked clan, start can't be pressed and the label is blank.
		startButton.interactable = clans.Count > 0;
		clanLabel.SetTextSafe(clans.Count > 0 ? clans[clanIndex % clans.Count].GetTitle() : string.Empty);
	}
}
