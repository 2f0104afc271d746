/*
 * Holds the SaveManager's state and decides which run save is active. The pair activeRunType and
 * activeSharecode picks a SaveRunTypeData slot through GetSaveRunTypeData, and ActiveSaveData and
 * ActiveSavePath are worked out from that pair on every read, so changing the pair switches every
 * later read and write. Start hooks the manager to the platform's user-ID events and the
 * dependency injector, and OnDestroy unhooks both. LateUpdate writes changed metagame progress.
 * ResetSave swaps one slot's save for a freshly seeded one, while ResetAllAsync flushes pending
 * cached writes through SaveDataIO, deletes the files and then resets the slots.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using LansaLix;
using LansaLix.Loading;
using LansaLix.Logging;
using LansaLix.Platform;
using UnityEngine;

/// <summary>
/// The save manager's fields, its place among the managers, and the files: which run save is
/// active, where saves live, and starting over (reset).
/// </summary>
public sealed partial class SaveManager
{
	/// <summary>
	/// Mirrors SaveData.CurrentVersion so callers can read the save format version from the
	/// manager.
	/// </summary>
	public const int SaveVersion = SaveData.CurrentVersion;
	private const string MetagameSaveFileName = "metagameSave";
	private const int MetagameArchiveCount = 3;
	private const string FileIOErrorLocKey = "Error_SaveFileIO";
	private const string AutoRunscriptFileName = "autorun.txt";

	public enum GameSpeed
	{
		Normal,
		Fast,
		Ultra,
		Instant
	}

	[SerializeField] private AllGameData allGameData = null;

	private IPlatformServices platformServices;
	private PreferencesManager preferencesManager;
	private RelicManager relicManager;
	private StoryManager storyManager;
	private RunHistoryManager runHistoryManager;
	private RoomManager roomManager;
	private PlayerManager playerManager;
	private GameStateManager gameStateManager;
	private CardManager cardManager;
	private CardStatistics cardStatistics;
	private CombatManager combatManager;
	private ScreenManager screenManager;
	private AllGameManagers allGameManagers;
	private FileCacheManager fileCacheManager;
	private CheatScreen cheatScreen;

	private MetagameSaveData metagameSaveData;
	private MutableRules mutableRules;
	/// <summary>
	/// Created here so GetRelicModifiedRules has a value before the first ResetSave, which replaces
	/// it with a new instance.
	/// </summary>
	private RelicModifiedRules relicModifiedRules = new RelicModifiedRules();
	private List<RelicState> pyreArtifactStates;
	private string pyreArtifactsCharacterId;
	private SaveData pyreArtifactsSave;
	/// <summary>
	/// This field and the next are set together in ResetSave, and both are cleared at the start of
	/// every ResetSave call.
	/// </summary>
	private SaveData potentialEndlessSaveData;
	private MutableRules potentialEndlessMutableRules;
	private bool hasLoadedMetagame;
	private bool activeTimingLudacrisMode;
	private int numSpellsCastThisTurn;
	private int turnsLasted;
	private int totalWaves;
	private float battleStartTimeSeconds;
	private CoroutineController restartBattleCoroutine;
	private ScenarioData testScenario;

	public Signal saveGameResetSignal;
	public Signal saveGameChangedSignal;
	public Signal<SaveData.GameSequence> gameSequenceChangedSignal;
	public Signal gameSpeedChangedSignal;
	public Signal manualRichPresenceUpdateSignal;
	public Signal<ClassData> unlockClassSignal;
	public Signal<CharacterData> unlockPyreHeartSignal;
	public Signal<SpChallengeData> unlockChallengeSignal;
	public Signal<SpChallengeData> lockChallengeSignal;

	/// <summary>
	/// Starts as NoUser, and ResetSave writes to disk only once this changes, so resets made before
	/// a user is known stay in memory.
	/// </summary>
	public SaveManagerUserState UserState { get; private set; } = SaveManagerUserState.NoUser;

	/// <summary>
	/// Set while the game plays out a battle to preview it; nothing it does is kept.
	/// </summary>
	public bool PreviewMode { get; set; }

	public UndoMode UndoMode { get; set; } = UndoMode.None;

	public bool IsInUndoMode => UndoMode == UndoMode.Undo;

	public bool IsInRestartBattleMode { get; private set; }

	public bool WasDevCheatUsed { get; set; }

	public bool NeedToShowRunOpeningInfo { get; set; }

	public bool NeedToShowRunOpeningDrafts { get; set; }

	public bool NeedToShowOffMutators { get; set; }

	public Cheats Cheats { get; } = new Cheats();

	public StoryManager StoryManager => storyManager;

	/// <summary>
	/// Computed again on each read, and for Share runs this means a search of sharecodeSaves.
	/// </summary>
	private SaveRunTypeData ActiveSaveRunTypeData => GetSaveRunTypeData(activeRunType, activeSharecode);

	public SaveData ActiveSaveData => ActiveSaveRunTypeData?.SaveData;

	/// <summary>
	/// Falls back to RunTypeUtil's file name when no slot exists, so a Share run that has no slot
	/// yet still gets a path.
	/// </summary>
	private string ActiveSavePath => GetGameSavePath(ActiveSaveRunTypeData?.Filename ?? RunTypeUtil.GetFileName(activeRunType, activeSharecode));

	public bool IsEndlessRun => ActiveSaveData != null && ActiveSaveData.IsEndless();

	public bool IsFtueRun => ActiveSaveData != null && ActiveSaveData.GetStartingConditions().IsFtueRun;

	private void Start()
	{
		// Initialize runs before the listeners and the provider registration below.
		Initialize();
		undoFinishedSignal.AddListener(() => UndoMode = UndoMode.None);
		DepInjector.AddProvider(this);
		if (AppManager.PlatformServices != null)
		{
			AppManager.PlatformServices.PlayerIDChanged += HandleUserIdChanged;
			AppManager.PlatformServices.PlayerIDInitialized += HandleUserIdChanged;
		}
		// Called directly as well as subscribed, so the current user is handled even if the
		// platform raised its events before this subscription.
		HandleUserIdChanged();
	}

	/// <summary>
	/// Progress kept across runs is written once it has changed, outside battles (a battle changes
	/// it at every card played; its end writes it).
	/// </summary>
	private void LateUpdate()
	{
		// hasLoadedMetagame stops an in-memory metagame from being written before the one on disk
		// has been loaded. PreviewMode keeps preview battles from saving.
		if (metagameSaveData != null && metagameSaveData.Dirty && hasLoadedMetagame && !PreviewMode && !IsInBattle())
		{
			StartSavingMetagame();
		}
	}

	private void OnDestroy()
	{
		if (AppManager.PlatformServices != null)
		{
			AppManager.PlatformServices.PlayerIDChanged -= HandleUserIdChanged;
			AppManager.PlatformServices.PlayerIDInitialized -= HandleUserIdChanged;
		}
		DepInjector.Remove<SaveManager>(this);
	}

	public void NewProviderFullyInstalled(IProvider provider)
	{
		// The Contains check keeps each listener in the list once, even if its provider is
		// installed again.
		if (provider is IDeckNotifications listener && !deckNotifications.Contains(listener))
		{
			deckNotifications.Add(listener);
		}
	}

	public void ProviderRemoved(IProvider provider)
	{
		if (provider is IDeckNotifications listener)
		{
			deckNotifications.Remove(listener);
		}
		// Unhooks only when the removed instance is the one held here, so removing some other
		// CardManager leaves this subscription in place.
		if (provider is CardManager removedCardManager && removedCardManager == cardManager)
		{
			cardManager.OnCardPlayedCallback -= CheckPlayedCard;
			cardManager = null;
		}
		if (provider is CombatManager removedCombatManager && removedCombatManager == combatManager)
		{
			combatManager.characterRemovedSignal.RemoveListener(CheckRemovedCharacter);
			combatManager.combatPhaseSignal.RemoveListener(HandleCombatPhaseSignal);
			combatManager = null;
		}
		DepInjector.UnmapProvider(provider, ref preferencesManager);
		DepInjector.UnmapProvider(provider, ref relicManager);
		DepInjector.UnmapProvider(provider, ref storyManager);
		DepInjector.UnmapProvider(provider, ref runHistoryManager);
		DepInjector.UnmapProvider(provider, ref roomManager);
		DepInjector.UnmapProvider(provider, ref playerManager);
		DepInjector.UnmapProvider(provider, ref gameStateManager);
		DepInjector.UnmapProvider(provider, ref cardStatistics);
		DepInjector.UnmapProvider(provider, ref screenManager);
		DepInjector.UnmapProvider(provider, ref allGameManagers);
		DepInjector.UnmapProvider(provider, ref fileCacheManager);
		DepInjector.UnmapProvider(provider, ref cheatScreen);
	}

	public AllGameData GetAllGameData()
	{
		return allGameData;
	}

	public BalanceData GetBalanceData()
	{
		return allGameData.GetBalanceData();
	}

	public MetagameSaveData GetMetagameSave()
	{
		return metagameSaveData;
	}

	public RelicModifiedRules GetRelicModifiedRules()
	{
		return relicModifiedRules;
	}

	public RelicPersistentState GetRelicPersistentState()
	{
		return ActiveSaveData?.GetRelicPersistentState();
	}

	public string GetPlatformUserId()
	{
		// Returns an empty string both when there are no platform services and when the ID is
		// null.
		return platformServices?.GetPlayerUniquePlatformID() ?? string.Empty;
	}

	// Which save is active

	private SaveRunTypeData GetSaveRunTypeData(RunType runType, string sharecode)
	{
		switch (runType)
		{
			// Class and Custom share singlePlayerSave, so resetting either run type replaces the
			// same save.
			case RunType.Class:
			case RunType.Custom:
				return singlePlayerSave;
			case RunType.Daily:
				return dailyChallengeSave;
			case RunType.MalickaChallenge:
				return malickaChallengeSave;
			case RunType.EditorSaveGame:
				return editorLaunchSave;
			case RunType.Share:
				// Looks up the slot by the file name made from the sharecode, and gives null when
				// no slot has been created for that code.
				return sharecodeSaves.Find(save => save.Filename == GetShareRunFilename(sharecode));
			default:
				return null;
		}
	}

	private SaveData GetActiveSaveDataImpl(RunType runType, string sharecode)
	{
		return GetSaveRunTypeData(runType, sharecode)?.SaveData;
	}

	public SaveData GetMalickaChallengeSaveData()
	{
		return malickaChallengeSave.SaveData;
	}

	public SaveData GetPotentialEndlessSaveData()
	{
		return potentialEndlessSaveData;
	}

	/// <summary>
	/// RunType.None asks about the active run; a run counts while its save exists and isn't over.
	/// </summary>
	public bool HasRun(RunType runType, string sharecode = "")
	{
		SaveData saveData = runType == RunType.None ? ActiveSaveData : GetActiveSaveDataImpl(runType, sharecode);
		// Example: a set-up run whose sequence is GameOver counts as no run, so a won run that has
		// just ended returns false here.
		return saveData != null && saveData.GetRunState().IsSetUp() && saveData.GetGameSequence() != SaveData.GameSequence.GameOver;
	}

	public RunType GetRunType()
	{
		return activeRunType;
	}

	public string GetShareCode()
	{
		return activeSharecode;
	}

	public bool IsChallengeOrShare()
	{
		// Only Daily and Share count, so MalickaChallenge returns false.
		return activeRunType == RunType.Daily || activeRunType == RunType.Share;
	}

	public string GetChallengeOrShareId()
	{
		return ActiveSaveData?.GetChallengeOrShareId();
	}

	public bool IsMultiplayerRun()
	{
		return activeRunType.IsMultiplayer();
	}

	// Paths

	private static string GetGameSavePath(string filename)
	{
		// Every save, metagame included, is a .json file directly under SaveDir's game save
		// directory, named after the slot.
		return Path.Combine(SaveDir.GetGameSaveDirectory(), filename + ".json");
	}

	private static string GetGameSavePath(SaveRunTypeData saveRunTypeData)
	{
		return GetGameSavePath(saveRunTypeData.Filename);
	}

	private static string GetMetagameSavePath(string fileName)
	{
		return GetGameSavePath(fileName);
	}

	private static string GetShareRunFilename(string sharecode)
	{
		return RunTypeUtil.GetFileName(RunType.Share, sharecode);
	}

	// Errors

	private void LogFileIOError(Exception ex, string locKey, string path = "", bool allowErrors = true)
	{
		// The full exception text is logged; allowErrors picks only the log level, error or
		// warning.
		string message = $"Save file error ({locKey}) {path}: {ex}";
		if (allowErrors)
		{
			Log.Error(LogGroups.Save, message);
		}
		else
		{
			Log.Warning(LogGroups.Save, message);
		}
	}

	/// <summary>
	/// There's no feedback service to send to here, so the report goes to the log with the file
	/// it concerns.
	/// </summary>
	private void SendFeedback(string text, string attachedFilePath)
	{
		Log.Error(LogGroups.Save, $"Feedback: {text} (file: {attachedFilePath})");
	}

	// Starting over

	/// <summary>
	/// Replaces the run save of this type with a fresh, empty one and writes it. A finished run
	/// that was won is kept aside first, so the player may carry it on as an endless run; archive
	/// copies the old run to the developers' archive.
	/// </summary>
	public void ResetSave(RunType runType, string sharecode, bool keepPotentialEndless = false, bool archive = false)
	{
		RunType previousRunType = activeRunType;
		string previousSharecode = activeSharecode;
		// The active pair is switched first because ActiveSaveRunTypeData reads it, and it is
		// restored below if no slot exists.
		activeRunType = runType;
		activeSharecode = sharecode;

		SaveRunTypeData saveRunTypeData = ActiveSaveRunTypeData;
		if (saveRunTypeData == null && runType == RunType.Share)
		{
			// Share slots are created on demand, so resetting an unseen sharecode adds its slot to
			// sharecodeSaves.
			saveRunTypeData = new SaveRunTypeData(GetShareRunFilename(sharecode));
			sharecodeSaves.Add(saveRunTypeData);
		}
		if (saveRunTypeData == null)
		{
			Log.Error(LogGroups.Save, $"ResetSave: no save slot for run type {runType}");
			activeRunType = previousRunType;
			activeSharecode = previousSharecode;
			return;
		}

		if (archive)
		{
			// Runs while the active pair points at this slot and before its save is replaced.
			ArchiveActiveRun();
		}

		SaveData oldSave = saveRunTypeData.SaveData;
		// Cleared on every call, so a kept endless candidate lasts only until the next ResetSave.
		potentialEndlessSaveData = null;
		potentialEndlessMutableRules = null;
		// The old run is kept only if its run type allows endless play, it ended in some victory,
		// and that victory is not flagged as a TFB loss.
		if (keepPotentialEndless && oldSave != null && runType.AllowEndless() && oldSave.GetVictoryTypeAfterGameOver(GetBalanceData(), out bool isTfbLoss) > VictoryType.None && !isTfbLoss)
		{
			potentialEndlessSaveData = oldSave;
			// The old run's rules are taken here, before the assignment below replaces
			// mutableRules.
			potentialEndlessMutableRules = mutableRules;
		}

		SaveData saveData = ScriptableObject.CreateInstance<SaveData>();
		StartingConditions startingConditions = default;
		// The seed comes from the non-deterministic stream, so each fresh run differs.
		startingConditions.SetSeed(RandomManager.Range(0, int.MaxValue, RngId.NonDeterministic));
		saveData.Init(startingConditions, runType);
		if (platformServices != null)
		{
			saveData.SetPlayerIdentity(platformServices.GetPlayerUniquePlatformID(), platformServices.GetPlayerDisplayName(), AppManager.BuildVersion);
		}
		saveRunTypeData.SetSaveData(saveData);
		// RandomManager is re-initialised from the new save's random state only after the slot
		// holds that save.
		RandomManager.Init(saveData.GetRandomState(), this);

		mutableRules = new MutableRules();
		relicModifiedRules = new RelicModifiedRules();
		ResetRunTimeAccumulator();
		saveGameResetSignal?.Dispatch();

		if (UserState != SaveManagerUserState.NoUser)
		{
			Save();
		}
	}

	/// <summary>
	/// Deletes every run save (and the metagame too unless it is kept), then starts the user
	/// afresh.
	/// </summary>
	private async Task ResetAllAsync(SaveDataFileTaskBase loadingTask, bool keepMetagameSave)
	{
		// Stops if the signed-in platform user has changed since the task was made, so another
		// user's files are not deleted.
		if (!loadingTask.IsValidUser())
		{
			return;
		}
		List<string> paths = new List<string>
		{
			GetGameSavePath(singlePlayerSave),
			GetGameSavePath(dailyChallengeSave),
			GetGameSavePath(malickaChallengeSave)
		};
		foreach (SaveRunTypeData shareSave in sharecodeSaves)
		{
			paths.Add(GetGameSavePath(shareSave));
		}
		if (!keepMetagameSave)
		{
			paths.Add(GetMetagameSavePath(MetagameSaveFileName));
		}
		// Waits for writes already under way, so they finish before the existence checks and
		// deletions below.
		await SaveDataIO.FlushWriteCache();
		foreach (string path in paths)
		{
			// The existence check is needed because SaveDataIO.FileDelete throws
			// FileNotFoundException on a missing file.
			if (await SaveDataIO.FileExists(path))
			{
				await SaveDataIO.FileDelete(path);
			}
		}

		singlePlayerSave.SetSaveData(null);
		dailyChallengeSave.SetSaveData(null);
		malickaChallengeSave.SetSaveData(null);
		sharecodeSaves.Clear();
		if (!keepMetagameSave)
		{
			// The new metagame is marked loaded, so LateUpdate may save it later, and it is also
			// written straight away.
			metagameSaveData = new MetagameSaveData();
			metagameSaveData.Init(this);
			hasLoadedMetagame = true;
			StartSavingMetagame();
		}
		// Each ResetSave switches the active pair and writes a fresh file if a user is set. Share
		// slots are not reset because the list was cleared above.
		ResetSave(RunType.Class, string.Empty);
		ResetSave(RunType.Daily, string.Empty);
		ResetSave(RunType.MalickaChallenge, string.Empty);
		// With RunType.None no slot matches, so ActiveSaveData is null until a run type is chosen
		// again.
		activeRunType = RunType.None;
		activeSharecode = string.Empty;
	}

	public void ClearSharecodeSaveData(string sharecode)
	{
		SaveRunTypeData shareSave = GetSaveRunTypeData(RunType.Share, sharecode);
		if (shareSave != null)
		{
			shareSave.SetSaveData(null);
			sharecodeSaves.Remove(shareSave);
		}
	}

	/// <summary>
	/// Makes a save slot for a newly shared run and deletes the files of the share runs that fell
	/// off the recent list.
	/// </summary>
	public void StartCreatingAndDeletingShareSaveFiles(string sharecode, List<string> shareCodesToRemove)
	{
		foreach (string oldSharecode in shareCodesToRemove)
		{
			string oldCode = oldSharecode;
			// The slot is dropped first, so no later save targets it while its file is being
			// deleted.
			ClearSharecodeSaveData(oldCode);
			// The deletion is queued as a background task tied to the current platform user, and a
			// failure is only logged along with the path of that share file.
			LoadingScreen.AddTask(new SaveDataFileTask(loadingTask => DeleteShareFileAsync(RunType.Share, oldCode), LoadingScreen.DisplayStyle.Background, "DeleteShareFile-" + oldCode, AppManager.PlatformServices.GetPlayerUniquePlatformID(), fileReadWriteErrorCallback: ex => LogFileIOError(ex, saveErrorTextKey, GetGameSavePath(GetShareRunFilename(oldCode)))));
		}
		// A slot is added only if none exists, so repeated calls for the same code don't duplicate
		// it.
		if (GetSaveRunTypeData(RunType.Share, sharecode) == null)
		{
			sharecodeSaves.Add(new SaveRunTypeData(GetShareRunFilename(sharecode)));
		}
	}

	/// <summary>
	/// A save this game client asks for itself; the run is kept on this machine, so it is a full
	/// save written to the file.
	/// </summary>
	public void Save(bool isForClient)
	{
		// Forwards to the full save that writes to the file.
		Save(writeToFile: true, saveReplayOnly: false);
	}

	/// <summary>
	/// Makes sure every queued save write has reached the disk.
	/// </summary>
	public void ProcessSaveFileCache()
	{
		// Queues a flush as a task instead of waiting here.
		AddFlushPendingQueuedWritesTask();
	}

	/// <summary>
	/// For development: once the user has loaded, runs the console commands listed in autorun.txt
	/// in the save folder, one a line (lines starting with # are skipped).
	/// </summary>
	private IEnumerator TryAutoRunscriptAfterInitializationDelay()
	{
		yield return new WaitUntil(() => UserState == SaveManagerUserState.UserLoaded);
		// Read from Application.persistentDataPath rather than the game save directory.
		string path = Path.Combine(Application.persistentDataPath, AutoRunscriptFileName);
		if (!File.Exists(path))
		{
			yield break;
		}
		foreach (string line in File.ReadAllLines(path))
		{
			string command = line.Trim();
			// Example: a line of "  # note" trims to "# note" and is skipped, and blank lines trim
			// to nothing and are skipped too.
			if (command.Length > 0 && !command.StartsWith("#"))
			{
				CheatManager.SubmitCommand(command);
			}
		}
	}
}
