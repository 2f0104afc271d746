using System;
using System.Collections;
using System.Collections.Generic;
using LansaLix;
using LansaLix.Loading;
using LansaLix.Logging;
using UnityEngine;

/// <summary>
/// Opens, stacks and completes the UI screens by name. Screens register themselves once they can
/// run; a screen asked for before that opens as soon as it registers. The stack is kept in order
/// of priority, then of opening, and input goes to its top first.
/// </summary>
public sealed class ScreenManager : MonoBehaviour, IProvider, IClient
{
	public enum ScreenPriority
	{
		Bottom,
		Default,
		Hud,
		AboveHud,
		Dialog
	}

	/// <summary>
	/// Screens that hold the player's attention, so a tutorial dialog waits until they close, as it
	/// waits for loading.
	/// </summary>
	private static readonly ScreenName[] ScreensThatDelayFtue =
	{
		ScreenName.Loading,
		ScreenName.Dialog,
		ScreenName.Unlock,
		ScreenName.Settings,
		ScreenName.CharacterDialogue,
		ScreenName.IntroFmv,
		ScreenName.DialogueFmv,
		ScreenName.RunOpening,
		ScreenName.FeedbackReply,
		ScreenName.FirstTimeSettings,
	};

	/// <summary>
	/// Screens of a run in progress.
	/// </summary>
	private static readonly ScreenName[] GameplayScreens =
	{
		ScreenName.Game,
		ScreenName.Map,
		ScreenName.Hud,
	};

	[SerializeField]
	private TooltipManager tooltipManager;

	private readonly Dictionary<ScreenName, UIScreen> screens = new Dictionary<ScreenName, UIScreen>();
	private readonly List<UIScreen> activeScreens = new List<UIScreen>();
	private readonly Dictionary<ScreenName, List<Action<IScreen>>> pendingActivations = new Dictionary<ScreenName, List<Action<IScreen>>>();
	private readonly Dictionary<ScreenName, List<Action<IScreen>>> activatedCallbacks = new Dictionary<ScreenName, List<Action<IScreen>>>();
	private readonly Dictionary<ScreenName, List<Action<IScreen>>> completedCallbacks = new Dictionary<ScreenName, List<Action<IScreen>>>();

	private SaveManager saveManager;
	private AllGameManagers allGameManagers;
	private AssetLoadingManager assetLoadingManager;

	public Signal screenChangedSignal = new Signal();

	public TooltipManager TooltipManager => tooltipManager;

	private void Start()
	{
		DepInjector.AddProvider(this);
	}

	private void OnDestroy()
	{
		DepInjector.Remove<ScreenManager>(this);
	}

	public void NewProviderAvailable(IProvider newProvider)
	{
		DepInjector.MapProvider(newProvider, ref saveManager);
		DepInjector.MapProvider(newProvider, ref allGameManagers);
		DepInjector.MapProvider(newProvider, ref assetLoadingManager);
	}

	public void NewProviderFullyInstalled(IProvider newProvider)
	{
	}

	public void ProviderRemoved(IProvider removeProvider)
	{
		DepInjector.UnmapProvider(removeProvider, ref saveManager);
		DepInjector.UnmapProvider(removeProvider, ref allGameManagers);
		DepInjector.UnmapProvider(removeProvider, ref assetLoadingManager);
	}

	#region Registration

	/// <summary>
	/// A screen is known by its name from here on; a pending request to open it is carried out now.
	/// </summary>
	public void RegisterScreen(UIScreen screen)
	{
		ScreenName screenName = screen.GetScreenName();
		screens[screenName] = screen;
		Log.Info(LogGroups.UI, $"ScreenManager: registered {screenName}");

		if (pendingActivations.TryGetValue(screenName, out List<Action<IScreen>> callbacks))
		{
			pendingActivations.Remove(screenName);
			Activate(screen, callbacks);
		}
	}

	public void UnregisterScreen(UIScreen screen)
	{
		ScreenName screenName = screen.GetScreenName();
		if (screens.TryGetValue(screenName, out UIScreen registered) && registered == screen)
		{
			screens.Remove(screenName);
		}
		if (activeScreens.Remove(screen))
		{
			UpdateInteractable();
			screenChangedSignal.Dispatch();
		}
	}

	#endregion

	#region Opening and closing

	public UIScreen GetScreen(ScreenName screenName)
	{
		return screens.TryGetValue(screenName, out UIScreen screen) ? screen : null;
	}

	public bool GetScreenActive(ScreenName screenName)
	{
		return activeScreens.Exists(screen => screen.GetScreenName() == screenName);
	}

	public void ShowScreen(ScreenName screenName, Action<IScreen> callback)
	{
		SetScreenActive(screenName, true, callback);
	}

	public void ShowChallengeDetailsScreen(Action<IScreen> callback)
	{
		SetScreenActive(ScreenName.ChallengeDetails, true, callback);
	}

	/// <summary>
	/// Opening calls back with the screen once it is open, which may be later if it has not
	/// registered yet. Closing completes the screen: its completion callbacks run, then this one.
	/// </summary>
	public void SetScreenActive(ScreenName screenName, bool active = true, Action<IScreen> callback = null)
	{
		UIScreen screen = GetScreen(screenName);
		if (active)
		{
			if (screen == null)
			{
				Log.Info(LogGroups.UI, $"ScreenManager: {screenName} opens once it registers");
				AddCallback(pendingActivations, screenName, callback ?? (_ => { }));
				return;
			}
			Activate(screen, callback != null ? new List<Action<IScreen>> { callback } : null);
		}
		else
		{
			pendingActivations.Remove(screenName);
			if (screen == null || !activeScreens.Contains(screen))
			{
				return;
			}
			Deactivate(screen);
			callback?.Invoke(screen);
		}
	}

	private void Activate(UIScreen screen, List<Action<IScreen>> callbacks)
	{
		ScreenName screenName = screen.GetScreenName();
		if (!activeScreens.Contains(screen))
		{
			Log.Info(LogGroups.UI, $"ScreenManager: open {screenName}");
			int index = activeScreens.FindLastIndex(other => other.GetScreenPriority() <= screen.GetScreenPriority()) + 1;
			activeScreens.Insert(index, screen);
			screen.SetScreenActive(true);
			UpdateHud();
			UpdateInteractable();
			RunCallbacks(activatedCallbacks, screenName, screen);
			screenChangedSignal.Dispatch();
		}

		if (callbacks != null)
		{
			foreach (Action<IScreen> callback in callbacks)
			{
				callback?.Invoke(screen);
			}
		}
	}

	private void Deactivate(UIScreen screen)
	{
		ScreenName screenName = screen.GetScreenName();
		Log.Info(LogGroups.UI, $"ScreenManager: close {screenName}");
		activeScreens.Remove(screen);
		screen.SetScreenActive(false);
		UpdateHud();
		UpdateInteractable();
		RunCallbacks(completedCallbacks, screenName, screen);
		screenChangedSignal.Dispatch();
	}

	/// <summary>
	/// Called once, the next time the screen completes.
	/// </summary>
	public void OnScreenCompleted(ScreenName screenName, Action<IScreen> callback)
	{
		AddCallback(completedCallbacks, screenName, callback);
	}

	/// <summary>
	/// Called once, the next time the screen opens.
	/// </summary>
	public void OnScreenActivated(ScreenName screenName, Action<IScreen> callback)
	{
		AddCallback(activatedCallbacks, screenName, callback);
	}

	/// <summary>
	/// Closes every screen, top first, the main menu too, and opens the main menu anew.
	/// </summary>
	public void ReturnToMainMenu()
	{
		Log.Info(LogGroups.UI, "ScreenManager: return to main menu");
		pendingActivations.Clear();
		for (int i = activeScreens.Count - 1; i >= 0; --i)
		{
			if (i < activeScreens.Count)
			{
				Deactivate(activeScreens[i]);
			}
		}
		SetScreenActive(ScreenName.MainMenu);
	}

	public bool IsScreenActiveThatCausesWaitBeforeShowingFtue()
	{
		foreach (ScreenName screenName in ScreensThatDelayFtue)
		{
			if (GetScreenActive(screenName))
			{
				return true;
			}
		}
		return LoadingScreen.IsWorking();
	}

	public bool IsGameplayScreenActive()
	{
		foreach (ScreenName screenName in GameplayScreens)
		{
			if (GetScreenActive(screenName))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// The settings control opens the settings, or closes them when they are open.
	/// </summary>
	public bool TryHandleSettingsInput(InputManager.Controls control)
	{
		if (control != InputManager.Controls.Settings)
		{
			return false;
		}

		SetScreenActive(ScreenName.Settings, !GetScreenActive(ScreenName.Settings));
		return true;
	}

	#endregion

	#region Dialogs

	/// <summary>
	/// Shows the dialog and waits until the player closes it.
	/// </summary>
	public IEnumerator WaitForDialog(Dialog.Data data, CutoutOverlay.Data cutoutData = null)
	{
		if (!IsScreenAvailable(ScreenName.Dialog))
		{
			yield break;
		}

		bool closed = false;
		OnScreenCompleted(ScreenName.Dialog, _ => closed = true);
		SetScreenActive(ScreenName.Dialog, true, screen => (screen as Dialog)?.Show(data, cutoutData));
		yield return new WaitUntil(() => closed);
	}

	public void ShowConfirmationDialog(string content, Action onConfirm)
	{
		Dialog.Data data = new Dialog.Data
		{
			content = content,
			button1Text = "Dialog_Confirm".Localize(),
			button2Text = "Dialog_Cancel".Localize(),
			callback1 = onConfirm,
			button2ControlMapping = InputManager.Controls.Cancel,
		};
		SetScreenActive(ScreenName.Dialog, true, screen => (screen as Dialog)?.Show(data, null));
	}

	/// <summary>
	/// Shows the dialogue rolled for this place in the outpost, if there is one left to see.
	/// </summary>
	public bool TryShowCharacterDialogueScreen(DialogueTriggerType triggerType, DialogueSlotType slotType)
	{
		if (!IsScreenAvailable(ScreenName.CharacterDialogue))
		{
			return false;
		}

		MetagameSaveData.RolledDialogue rolledDialogue = saveManager?.FindDialogueToShow(triggerType, slotType);
		DialogueData dialogueData = rolledDialogue != null ? saveManager.GetAllGameData().FindDialogueData(rolledDialogue.dialogueDataId) : null;
		if (dialogueData == null)
		{
			return false;
		}

		ShowCharacterDialogue(dialogueData, null);
		return true;
	}

	/// <summary>
	/// Plays the story's dialogues one after the other while the story has one ready.
	/// </summary>
	public IEnumerator TryShowStoryDialogueScreens()
	{
		while (saveManager != null && saveManager.HasStoryDialogueToDisplay() && IsScreenAvailable(ScreenName.CharacterDialogue))
		{
			StoryProgressionData progression = saveManager.GetCurrentStoryProgressionData();
			bool closed = false;
			OnScreenCompleted(ScreenName.CharacterDialogue, _ => closed = true);
			ShowCharacterDialogue(progression.GetDialogue(), progression.GetReward());
			yield return new WaitUntil(() => closed);

			// A dialogue left unfinished stays the current one, so it is not shown again now.
			if (!saveManager.TryToAdvanceStory())
			{
				yield break;
			}
		}
	}

	/// <summary>
	/// The dialogue's portraits and backgrounds are loaded first; the screen opens once they are.
	/// </summary>
	private void ShowCharacterDialogue(DialogueData dialogueData, StoryProgressionReward reward)
	{
		void Show()
		{
			SetScreenActive(ScreenName.CharacterDialogue, true, screen => (screen as CharacterDialogueScreen)?.ShowDialogue(dialogueData, reward, true));
		}

		if (assetLoadingManager != null)
		{
			assetLoadingManager.LoadCharacterDialogue(dialogueData, Show);
		}
		else
		{
			Show();
		}
	}

	#endregion

	#region Input and focus

	/// <summary>
	/// Hands the input to the open screens, top first, until one uses it. A screen that blocks
	/// interaction keeps it from the screens below.
	/// </summary>
	public bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls control)
	{
		for (int i = activeScreens.Count - 1; i >= 0; --i)
		{
			UIScreen screen = activeScreens[i];
			if (screen.ApplyScreenInput(mapping, triggeredUI, control))
			{
				return true;
			}
			if (screen.DoesBlockInteractions())
			{
				return false;
			}
		}
		return false;
	}

	/// <summary>
	/// Only the screens that no screen above them blocks can be used.
	/// </summary>
	public void UpdateInteractable()
	{
		bool blocked = false;
		for (int i = activeScreens.Count - 1; i >= 0; --i)
		{
			UIScreen screen = activeScreens[i];
			screen.SetScreenInteractable(!blocked);
			blocked |= screen.DoesBlockInteractions();
		}
	}

	/// <summary>
	/// Selects the default component of the top screen that can be used.
	/// keepCurrentSelection leaves a selection that is already made.
	/// </summary>
	public void SelectDefaultGameObject(bool keepCurrentSelection = false, bool includeBlockedScreens = false, bool playSound = false)
	{
		InputManager inputManager = InputManager.Inst;
		if (inputManager == null || (keepCurrentSelection && inputManager.GetSelectedGameUIComponent() != null))
		{
			return;
		}

		for (int i = activeScreens.Count - 1; i >= 0; --i)
		{
			IGameUIComponent selectable = activeScreens[i].GetDefaultGameUISelectable();
			if (selectable != null)
			{
				inputManager.SelectGameUIComponent(selectable, false, playSound);
				return;
			}
			if (!includeBlockedScreens && activeScreens[i].DoesBlockInteractions())
			{
				return;
			}
		}
	}

	/// <summary>
	/// The hud takes the state that the top open screen asks for.
	/// </summary>
	private void UpdateHud()
	{
		Hud hud = GetScreen(ScreenName.Hud) as Hud;
		if (hud == null)
		{
			return;
		}

		for (int i = activeScreens.Count - 1; i >= 0; --i)
		{
			if (activeScreens[i] != hud)
			{
				hud.SetHudState(activeScreens[i].GetHudState());
				return;
			}
		}
	}

	#endregion

	/// <summary>
	/// A wait on a screen that is not in the game would never end, so it is skipped with a warning.
	/// </summary>
	private bool IsScreenAvailable(ScreenName screenName)
	{
		if (GetScreen(screenName) != null)
		{
			return true;
		}
		Log.Warning(LogGroups.UI, $"ScreenManager: {screenName} is not in the game");
		return false;
	}

	private static void AddCallback(Dictionary<ScreenName, List<Action<IScreen>>> callbacks, ScreenName screenName, Action<IScreen> callback)
	{
		if (!callbacks.TryGetValue(screenName, out List<Action<IScreen>> list))
		{
			list = new List<Action<IScreen>>();
			callbacks[screenName] = list;
		}
		list.Add(callback);
	}

	private static void RunCallbacks(Dictionary<ScreenName, List<Action<IScreen>>> callbacks, ScreenName screenName, UIScreen screen)
	{
		if (callbacks.TryGetValue(screenName, out List<Action<IScreen>> list))
		{
			callbacks.Remove(screenName);
			foreach (Action<IScreen> callback in list)
			{
				callback?.Invoke(screen);
			}
		}
	}
}
