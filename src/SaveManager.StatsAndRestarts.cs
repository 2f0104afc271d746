/*
 * Part of the SaveManager component that keeps one save container per run type plus a growable
 * list for sharecode runs, and answers many questions by reading the active run's save data or the
 * metagame save. Analytics events all start from a common property block built from the active
 * save, so each tracking call reflects whatever run is active at that moment. Battle restart, undo
 * and replay-continue share one coroutine handle, so only one reload can be in flight. Each of
 * these reloads follows the same order: leave the game, reload the run through the game state
 * manager, adjust the replay counters, then wait for combat to move past its Start phase.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using UnityEngine;
using System.Text;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

using LansaLix;
using LansaLix.Analytics;
using LansaLix.Logging;

using AnalyticsEvent = LansaLix.Analytics.AnalyticsEvent;

public sealed partial class SaveManager : MonoBehaviour, IProvider, IClient
{
	#region Save Fields
	/// <summary>
	/// One container per run type, each built with the file name RunTypeUtil gives for that type;
	/// sharecode runs go in a list instead, whose 5 is only an initial capacity.
	/// </summary>
	private readonly SaveRunTypeData singlePlayerSave = new SaveRunTypeData(RunTypeUtil.GetFileName(RunType.Class));
	private readonly SaveRunTypeData dailyChallengeSave = new SaveRunTypeData(RunTypeUtil.GetFileName(RunType.Daily));
	private readonly SaveRunTypeData malickaChallengeSave = new SaveRunTypeData(RunTypeUtil.GetFileName(RunType.MalickaChallenge));
	private readonly List<SaveRunTypeData> sharecodeSaves = new List<SaveRunTypeData>(5);
	private readonly SaveRunTypeData editorLaunchSave = new SaveRunTypeData(RunTypeUtil.GetFileName(RunType.EditorSaveGame));
	private RunType activeRunType = RunType.None;
	private string activeSharecode = string.Empty;


	/// <summary>
	/// Pairs a run's live SaveData with its file name and a JSON snapshot taken whenever new data
	/// is set.
	/// </summary>
	private sealed class SaveRunTypeData
	{
		public SaveData SaveData => saveData;
		public string Filename => filename;
		public SaveDataJson LastSavedJson => lastSavedJson;
		/// <summary>
		/// Created once and refilled by Set on every SetSaveData call rather than replaced.
		/// </summary>
		private SaveDataJson lastSavedJson = new SaveDataJson();

		private SaveData saveData;
		private string filename;

		public SaveRunTypeData(string filename)
		{
			this.filename = filename;
		}

		/// <summary>
		/// Stores the new data and refreshes the JSON snapshot in the same step, so the two always
		/// match after this call.
		/// </summary>
		public void SetSaveData(SaveData saveDataNew)
		{
			saveData = saveDataNew;
			lastSavedJson.Set(saveDataNew);
		}
	}
	#endregion


    #region Dev and Editor
    /// <summary>
    /// The Conditional attribute removes every call to this method from builds that do not define
    /// LANSALIX_DEVELOPMENT.
    /// </summary>
    [Conditional("LANSALIX_DEVELOPMENT")]
    public void ArchiveActiveRun()
    {
        if (HasRun(RunType.None, string.Empty) == false)
		{
            return;
        }

        // Quits without writing when the archive directory cannot be resolved.
        if (TryGetArchivedRunsDir(out string archiveDir) == false)
		{
            return;
        }

        if (Directory.Exists(archiveDir) == false)
		{
            Directory.CreateDirectory(archiveDir);
        }
        
        // Excess JSON files are pruned, with a limit of 40, before the next name is picked.
        CoreUtil.DeleteExcessFilesInDir(archiveDir, "*.json", 40);

        DirectoryInfo directoryInfo = new DirectoryInfo(archiveDir);
        FileInfo[] files = directoryInfo.GetFiles("*.json");
        // The newest file by write time decides the next number, not the highest number on disk.
        FileInfo lastFileMade = files.OrderByDescending(fi => fi.LastWriteTime).FirstOrDefault();
        int nextOldFileNumber = -1;
        // Archived names look like oldNN-<save file>, so characters 3 and 4 hold NN; for example
        // old07-x.json parses as 7 and the next file becomes old08.
        if (lastFileMade != null && lastFileMade.Name.Length >= 5 && int.TryParse(lastFileMade.Name.Substring(3, 2), out int lastFileMadeNumber))
        {
            nextOldFileNumber = lastFileMadeNumber;
        }
        // With no parsable file the value is still -1, so the increment makes it 0; after 99 the
        // modulo wraps to 0, so the numbering starts again at old00.
        nextOldFileNumber++;
        nextOldFileNumber %= 100;

        string fileArchivePath = Path.Combine(archiveDir, $"old{nextOldFileNumber:D2}-{Path.GetFileName(this.ActiveSavePath)}");

        string json = JsonUtility.ToJson(this.ActiveSaveData);
        File.WriteAllText(fileArchivePath, json);
    }


    #endregion

    /// <summary>
    /// Any exception from the platform save directory lookup is caught and returns false, leaving
    /// the out value as an empty string.
    /// </summary>
    public bool TryGetArchivedRunsDir(out string archivedRunsDir)
	{
        archivedRunsDir = "";
        try
		{
            archivedRunsDir = this.platformServices.SaveDir.GetArchivedRunsDirectory();
            return true;
        }
        catch
		{
            return false;
        }
    }

	#region Analytics


	/// <summary>
	/// Each value read from the active save uses a null-conditional, so with no active save the IDs
	/// come out null and the champion indices and restart and undo counts fall back to 0.
	/// </summary>
	public LansaLix.Analytics.AnalyticsEvent.CommonRunProperties GetCommonAnalyticsRunProperties()
	{
		LansaLix.Analytics.AnalyticsEvent.CommonRunProperties commonRunProperties = default;
		commonRunProperties.runId = this.ActiveSaveData?.GetID();
		commonRunProperties.runType = this.ActiveSaveData?.GetRunType();
		commonRunProperties.mainClassId = GetMainClass()?.GetID();
		commonRunProperties.subClassId = GetSubClass()?.GetID();
		commonRunProperties.mainClassLevel = GetMainClassLevelInRun();
		commonRunProperties.subClassLevel = GetSubClassLevelInRun();
		commonRunProperties.mainChampionId = this.ActiveSaveData?.GetMainChampionIndex() ?? 0;
		commonRunProperties.subChampionId = this.ActiveSaveData?.GetSubChampionIndex() ?? 0;
		commonRunProperties.battleIndex = GetNumBattlesWon();
		commonRunProperties.ascensionLevel = GetAscensionLevel();
		commonRunProperties.isEndless = IsEndlessRun;
		commonRunProperties.pyreHeartId = this.ActiveSaveData?.GetPyreCharacterId();
		commonRunProperties.numRestartsUsedThisRun = this.ActiveSaveData?.GetReplayData()?.GetNumRestartsUsedThisRun() ?? 0;
		commonRunProperties.numUndosUsedThisRun = this.ActiveSaveData?.GetReplayData()?.GetNumUndosUsedThisRun() ?? 0;

		return commonRunProperties;
	}


	public void AnalyticsTrackBattleStart()
	{
		// bool1 is true if either the normal trial or the titan trial is enabled; missing
		// scenario, boss or trial names are sent as "None".
		Analytics.Track(new LansaLix.Analytics.AnalyticsEvent.BattleStartEvent(this.GetCommonAnalyticsRunProperties())
		{
			int1 = GetTowerHP(),

			string1 = GetCurrentScenarioData()?.name ?? "None",
			string2 = GetGeneratedBoss()?.name ?? "None",
			string3 = GetTrialData(false)?.name ?? "None",
			bool1 = GetTrialEnabled() || IsTitanTrialEnabled()
		});
	}


	/// <summary>
	/// Records Time.time in seconds; AnalyticsTrackBattleEnd subtracts this value to get the battle
	/// length.
	/// </summary>
	public void AnalyticsSetBattleStartTime() { battleStartTimeSeconds = Time.time; }


	public void AnalyticsTrackBattleEnd(bool victory)
	{
		// bool1 here reports only GetTrialEnabled, unlike the battle start event.
		Analytics.Track(new LansaLix.Analytics.AnalyticsEvent.BattleEndEvent(this.GetCommonAnalyticsRunProperties())
		{
			int1 = GetTowerHP(),

			string1 = victory ? "Won" : "Lost",
			string2 = GetCurrentScenarioData()?.name ?? "None",
			string3 = GetGeneratedBoss()?.name ?? "None",
			string4 = GetTrialData(false)?.name ?? "None",
			bool1 = GetTrialEnabled(),
			int2 = (int)(Time.time - battleStartTimeSeconds)
		});
	}


	public void AnalyticsTrackRunEnd(bool victory, bool inBattle)
	{
		// The pooled list is used only inside this block, and its contents are copied with ToArray
		// before the block ends.
		using (GenericPools.GetList(out List<string> cardUpgradeIDs))
		{
			string[] deckArray = null;
			// If the deck state is null, deckArray stays null and the event carries a null array.
			if (this.ActiveSaveData.GetDeckState() != null)
			{
				deckArray = new string[this.ActiveSaveData.GetDeckState().Count];
				for (int i = 0; i < this.ActiveSaveData.GetDeckState().Count; i++)
				{
					deckArray[i] = this.ActiveSaveData.GetDeckState()[i].GetID();
					// Upgrades on champion cards are kept only if their ID matches an upgrade in
					// the main champion's upgrade trees; the ID is added once for each matching
					// pair found.
					if (this.ActiveSaveData.GetDeckState()[i].IsChampionCard())
					{
						foreach (var upgradeTree in GetMainChampionData().upgradeTree.GetUpgradeTrees())
						{
							foreach (var cud in upgradeTree.GetCardUpgrades())
							{
								foreach (var t in this.ActiveSaveData.GetDeckState()[i].GetCardStateModifiers().GetCardUpgrades())
								{
									if (cud.GetID() == t.GetCardUpgradeDataId())
									{
										cardUpgradeIDs.Add(t.GetCardUpgradeDataId());
									}
								}
							}
						}
					}
				}
			}

			string[] blessingsArray = null;
			if (this.ActiveSaveData.GetBlessings() != null)
			{
				blessingsArray = new string[this.ActiveSaveData.GetBlessings().Count];
				for (int i = 0; i < this.ActiveSaveData.GetBlessings().Count; i++)
				{
					blessingsArray[i] = this.ActiveSaveData.GetBlessings()[i].GetRelicDataID();
				}
			}

			Analytics.Track(new LansaLix.Analytics.AnalyticsEvent.RunEndEvent(this.GetCommonAnalyticsRunProperties())
				{
					int1 = GetTowerHP(),
					int2 = GetScore(),

					string1 = victory ? "Won" : GetTowerHP() <= 0 ? "Lost" : "Abandoned",
					string2 = GetCurrentScenarioData()?.name ?? "None",
					int3 = (int)ActiveSaveData.GetRunTime().TotalSeconds,
					bool1 = inBattle,

					stringArray1 = deckArray,
					stringArray2 = blessingsArray,
					stringArray3 = cardUpgradeIDs.ToArray()
				}
			);
		}
	}


	public void AnalyticsTrackCovenantUnlock(int newLevel)
	{
		Analytics.Track(new LansaLix.Analytics.AnalyticsEvent.CovenantUnlockEvent(this.GetCommonAnalyticsRunProperties())
		{
			int1 = newLevel,
			int2 = this.GetMetagameSave().GetTrackedValue(MetagameSaveData.TrackedValue.StartedRuns)
		});
	}
	public void AnalyticsTrackClassUnlock(string classIdUnlocked)
	{
		Analytics.Track(new LansaLix.Analytics.AnalyticsEvent.ClassUnlockEvent(this.GetCommonAnalyticsRunProperties())
		{
			string1 = classIdUnlocked,
			int2 = this.GetMetagameSave().GetTrackedValue(MetagameSaveData.TrackedValue.StartedRuns)
		});
	}
	public void AnalyticsTrackPyreHeartUnlock(string pyreHeartIdUnlocked)
	{
		Analytics.Track(new LansaLix.Analytics.AnalyticsEvent.PyreHeartUnlockEvent(this.GetCommonAnalyticsRunProperties())
		{
			string1 = pyreHeartIdUnlocked,
			int2 = this.GetMetagameSave().GetTrackedValue(MetagameSaveData.TrackedValue.StartedRuns)
		});
	}
	public void AnalyticsTrackClassLevelUp(string classIdLeveled, int newLevel)
	{
		// Null or empty class IDs send no event.
		if (string.IsNullOrEmpty(classIdLeveled))
		{
			return;
		}

		Analytics.Track(new LansaLix.Analytics.AnalyticsEvent.ClassLevelUpEvent(this.GetCommonAnalyticsRunProperties())
		{
			string1 = classIdLeveled,
			int1 = newLevel,
		});
	}

	#endregion Analytics
	#region Logging


	/// <summary>
	/// A single shared builder, reused by determinism logging so each log line does not allocate a
	/// new one.
	/// </summary>
	public static class DeterminsimLog
	{
		public static StringBuilder stringBuilder = new StringBuilder(64);
	}

	public void DeterminismLogRunStart()
	{
		string challenge = GetChallengeOrShareId() ?? "None";
		string user = ActiveSaveData.GetPlatformUserDisplayName();
		string runId = ActiveSaveData.GetID();
		string version = ActiveSaveData.GetBuildVersion()?.number ?? string.Empty;

		int runSeed = ActiveSaveData.GetSeed();

		Log.Info(LogGroups.Determinism, $"Start ChallengeId [{challenge}] UserId [{user}] RunId [{runId}] Version [{version}] seed [{runSeed}]");
	}

	public void DeterminismLogSetupCards()
	{
		// Clears the shared builder before filling it, so its text is valid only until the next
		// call that clears it.
		StringBuilder cardsDescBuilder = DeterminismLogSetupCards_GetCardsDesc(DeterminsimLog.stringBuilder, clearSb: true, cards: GetDeckState());
		Log.Info(LogGroups.Determinism, $"SetupCards Deck [{cardsDescBuilder}] Gold [{GetGold()}] TowerHP [{GetTowerHP()}]");
	}

	/// <summary>
	/// Appends each card's asset name followed by a space, so cards A and B give "A B " with a
	/// trailing space; with clearSb false the text is added after what the builder already holds.
	/// </summary>
	public static StringBuilder DeterminismLogSetupCards_GetCardsDesc(StringBuilder sb, bool clearSb, List<CardState> cards)
	{
		if (clearSb)
		{
			sb.Clear();
		}

		foreach (CardState card in cards)
		{
			sb.Append(card.GetAssetName());
			sb.Append(" ");
		}

		return sb;
	}

	/// <summary>
	/// desc must not be null because IndexOf is called on it directly.
	/// </summary>
	internal static bool DescriptionHasCheatCommand(string desc)
	{
		// Only the text before the first "last recorded" is searched, so "x last recorded
		// CheatCommand" returns false.
		int logEndIndex = desc.IndexOf("last recorded");
		if (logEndIndex >= 0)
		{
			desc = desc.Substring(0, logEndIndex);
		}

		return desc.Contains("CheatCommand");
	}

	#endregion Logging


	#region Metagame
	/// <summary>
	/// These stat methods forward straight to the active save and assume one is loaded.
	/// </summary>
	public void IncrementRunStat(RunStat.StatType statType, int value = 1, string subType = null)
	{
		ActiveSaveData.IncrementRunStat(statType, value, subType);
	}


	public void SetRunStat(RunStat.StatType statType, int value, string subType = null)
	{
		ActiveSaveData.SetRunStat(statType, value, subType);
	}


	public int GetRunStat(RunStat.StatType statType, string subType = null)
	{
		return ActiveSaveData.GetRunStat(statType, subType);
	}


	public List<RunStat> GetRunStatsChanging()
	{
		// With no active save, null run stats are passed; the endless flag chooses which set of
		// lifetime stats the run is compared against.
		return metagameSaveData.GetRunStatsThatAreNewOrChanging(ActiveSaveData?.GetRunStats(), IsEndlessRun);
	}


	public void UpdateLifetimeRunStats()
	{
		// Merges this run's new or changed stats into the lifetime metagame stats, again split by
		// the endless flag.
		metagameSaveData.UpdateRunStats(GetRunStatsChanging(), IsEndlessRun);
	}


	public IReadOnlyList<string> GetObtainedUniqueEndlessRewards()
	{
		return ActiveSaveData.GetObtainedUniqueEndlessRewards();
	}


	public void MarkEndlessRewardAsObtained(string rewardId)
	{
		ActiveSaveData.MarkEndlessRewardAsObtained(rewardId);
	}


	public List<IStatComparisonResult> GetStatsForComparison()
	{
		return metagameSaveData.GetStatsForComparison(ActiveSaveData?.GetRunStats(), IsEndlessRun);
	}


	public MetagameSaveData.LastStatHighlight GetLastStatHighlight()
	{
		return metagameSaveData.GetLastStatHighlight(IsEndlessRun);
	}


	public void SetLastStatHighlight(MetagameSaveData.LastStatHighlight statHighlight)
	{
		metagameSaveData.SetLastStatHighlight(statHighlight, IsEndlessRun);
	}


	public void SetDailyChallengeLastSeen()
	{
		metagameSaveData.SetDailyChallengeLastSeen();
	}
	
	public void SetCustomChallengesLastSeen()
    {
		metagameSaveData.SetCustomChallengesLastSeen();
    }


	public void UpdateUnlockedMasteryCriteria()
	{
		// Criteria are updated from the aggregated run data and the tracked-value targets before
		// frames are checked, so the check sees the updated unlock state.
		metagameSaveData.UpdateUnlockedMasteryCriteria(CreateRunAggregateData(), allGameData, trackedValueTargets);
		CheckForNewlyUnlockedMasteryFrames();


		void CheckForNewlyUnlockedMasteryFrames()
		{
			// Walks every value of the enum and skips frame types that are already unlocked, so
			// repeated calls never queue the same unlock twice.
			foreach (MasteryFrameType masteryFrameType in Enum.GetValues(typeof(MasteryFrameType)))
			{
				if (!metagameSaveData.HasUnlockedMasteryFrameType(masteryFrameType))
				{
					IUnlockedMasteryCriteria maybeUnlockedMasteryCriteria = metagameSaveData.GetCriteriaForMasteryFrameType(masteryFrameType);
					// A frame type with no criteria unlocks right away but queues no pending
					// unlock; one with met criteria also queues a pending unlock that carries the
					// frame type's integer value.
					if (maybeUnlockedMasteryCriteria == null || maybeUnlockedMasteryCriteria.IsUnlocked())
					{
						metagameSaveData.UnlockMasteryFrameType(masteryFrameType);
						if (maybeUnlockedMasteryCriteria != null)
						{
							AddPendingUnlock(MetagameSaveData.UnlockedFeature.MasteryCardFrame, null, (int)masteryFrameType);
						}
					}
				}
			}
		}
	}

	#endregion Metagame
	#region Dlc & Inscryption Event

	public T GetDlcSaveData<T>(DLC dlc) where T : class, IDlcSaveData
	{
		return ActiveSaveData.GetDlcSaveData<T>(dlc);
	}

	public void CompleteInscryptionEvent()
	{
		if (ActiveSaveData != null)
		{
			ActiveSaveData.CompleteInscryptionEvent();
		}
	}

	public bool GetInscryptionEventSuccessfullyCompleted()
	{
		if (ActiveSaveData == null)
		{
			return false;
		}

		return ActiveSaveData.InscryptionEventSuccess;
	}

	public bool GetHasDestroyedGrosMichelRelic()
	{
		if (ActiveSaveData == null)
		{
			return false;
		}

		return ActiveSaveData.HasDestroyedGrosMichelRelic;
	}

	/// <summary>
	/// Returns -1 when no save is active; -1 in the save itself means no path exists yet.
	/// </summary>
	public int GetInscryptionEventPath()
	{
		if (ActiveSaveData == null)
		{
			return -1;
		}

		// This can happen when starting an inscryption run for the first time or if the user loaded a save without an inscryption run in it
		if (ActiveSaveData.InscryptionPathFilters == -1)
		{
			// A path is generated and saved immediately, so later calls return the same stored
			// value.
			ActiveSaveData.GenerateInscryptionEventPath();
			Save(true, false);
		}

		return ActiveSaveData.InscryptionPathFilters;
	}

	#endregion Dlc & Inscryption Event

	/// <summary>
	/// Each trait of each deck card is told the deck changed and is passed its own card plus this
	/// manager.
	/// </summary>
	private void UpdateCardTraitsOnDeckChanged()
	{
		if (this.ActiveSaveData == null)
		{
			return;
		}

		foreach (CardState cardState in this.ActiveSaveData.GetDeckState())
		{
			foreach (var cardTraitState in cardState.GetTraitStates())
			{
				cardTraitState.UpdateTraitOnDeckChanged(cardState, this);
			}
		}
	}


	/// <summary>
	/// Some signals are plain fields and others are get-only properties, so only the fields can be
	/// reassigned.
	/// </summary>
	public LansaLix.Signal xpChangeSignal = new LansaLix.Signal();
	public LansaLix.Signal<SaveManager.GoldChangedSignalData> goldChangedSignal { get; } = new LansaLix.Signal<SaveManager.GoldChangedSignalData>();
	public LansaLix.Signal<SaveManager.PyreHPChangedSignalData> pyreHPChangedSignal { get; } = new LansaLix.Signal<SaveManager.PyreHPChangedSignalData>();
	public LansaLix.Signal pyreActivatedSignal { get; } = new LansaLix.Signal();
	public LansaLix.Signal<SaveManager.DragonsHoardChangedSignalData> dragonsHoardChangedSignal { get; } = new LansaLix.Signal<SaveManager.DragonsHoardChangedSignalData>();
	public LansaLix.Signal enabledDlcChangedSignal = new LansaLix.Signal();
	public LansaLix.Signal metagameSaveDataLoadedSignal = new LansaLix.Signal();
	public LansaLix.Signal<CardState> cardAddedSignal { get; } = new LansaLix.Signal<CardState>();
	public LansaLix.Signal<int, int> pyreAttackChangedSignal { get; } = new LansaLix.Signal<int, int>();
    public LansaLix.Signal<int> dragonsHoardAmountChangedSignal = new LansaLix.Signal<int>();
	public LansaLix.Signal<string> cardRemovedSignal = new LansaLix.Signal<string>();
	#region True Immunity
	public bool ShouldJumpToFtueRun()
    {
        // When the platform needs a player ID to play and none is present, the first-run shortcut
        // is refused before any save is read.
        if (AppManager.PlatformServices.HasPlayerID() == false && AppManager.PlatformServices.IsPlayerIDNeededForPlay())
        {
            return false;
        }

		// Only the Class run save is checked; a missing save or missing starting conditions gives
		// false.
		if (GetActiveSaveDataImpl(RunType.Class, string.Empty)?.GetStartingConditions().IsFtueRun ?? false)
        {
            return true;
        }

        return false;
    }

    public void JumpToFtueRun()
    {
		// The first time, a new Class run flagged as the first run is started; after the scenario
		// has been seen, the saved Class run is continued with replay instead.
		if (GetHasSeenFtueScenario() == false)
		{
			this.gameStateManager.StartNewRun(RunType.Class, string.Empty, startingDeckIndex: null, isFtueRun: true);
		}
		else
		{
			ContinueRunWithReplay(RunType.Class, string.Empty);
		}       
    }
	#endregion
	#region Undo/Restart
	[SerializeField, Space, LocalizedTextKey(false, true)] string saveErrorTextKey = string.Empty;

	[SerializeField] private List<CharacterData> trainStewards = new List<CharacterData>();

	public int GetNumUndosPerTurn()
    {
        // At ascension level 0 this returns -1 instead of the balance data value.
        if (this.GetAscensionLevel() == 0)
        {
            return -1;
        }
        return GetBalanceData().GetNumUndosPerTurn();
    }

    public int GetNumRestartsPerBattle()
    {
        // The first-run and run-type checks come before the ascension check, so those runs return
        // 0 even at ascension level 0.
        if (IsFtueRun)
        {
            return 0;
        }
        if (RunTypeUtil.AllowRestartBattle(GetRunType()) == false)
        {
            return 0;
        }
        if (this.GetAscensionLevel() == 0)
        {
            return -1;
        }
        return GetBalanceData().GetNumRestartsPerBattle();
    }

    public void RestartBattle()
    {
        // Don't allow 2 runs to start simultaneously, this can cause double-picked rewards and other issues
        if (restartBattleCoroutine != null && restartBattleCoroutine.IsRunning())
        {
            return;
        }

        if (IsInBattle() == false)
        {
            return;
        }

        restartBattleCoroutine = this.StartCoroutineController(RestartBattleCoroutine());
    }

    private System.Collections.IEnumerator RestartBattleCoroutine()
    {
        GameStateManager gameStateManager = allGameManagers.GetGameStateManager();
        CardStatistics cardStats = allGameManagers.GetCardStatistics();

        IsInRestartBattleMode = true;

        // Run type, sharecode and this battle's restart count are read before LeaveGame, so the
        // reload targets the same run and builds on the old count.
        RunType runType = GetRunType();
        string sharecode = GetShareCode();
        int numRestarts = GetReplayData().GetNumRestartsUsedThisBattle();

        gameStateManager.LeaveGame();
        this.screenManager.ReturnToMainMenu();

        cardStats.ResetAllStats();

        yield return new WaitUntil(() => this.screenManager.GetScreenActive(ScreenName.MainMenu));
        // Wait a few frames for MainMenu to activate enough where it is processing input and DOTween tweens
        yield return null;
        yield return null;
        yield return null;

        bool runLoaded = false;
        gameStateManager.ContinueRun(runType, sharecode, () => runLoaded = true);
        yield return new WaitUntil(() => runLoaded);
        // The counter is written after the reload finishes loading the save: one earlier restart
        // gives 2 here, then the run total is incremented and both are saved.
        this.ActiveSaveData.GetReplayData().SetRestartsUsedThisBattle(numRestarts + 1);
        this.ActiveSaveData.GetReplayData().IncrementRestartsUsedThisRun();
        Save(isForClient: true);

        // Restart mode stays on until a combat manager exists and has left the Start phase.
        while (this.combatManager == null || this.combatManager.GetCombatPhase() == CombatManager.Phase.Start)
        {
            yield return null;
        }

        IsInRestartBattleMode = false;
    }

    public void UndoTurn(bool visible = false)
    {
        if (restartBattleCoroutine != null && restartBattleCoroutine.IsRunning())
        {
            return;
        }

        if (IsInBattle() == false)
        {
            return;
        }

        // Runs the shared continue coroutine in undo mode with the current run's type and
        // sharecode.
        restartBattleCoroutine = this.StartCoroutineController(ContinueRunCoroutine(GetRunType(), GetShareCode(), null, true, visible));
    }
	#endregion
    public LansaLix.Signal undoCountSignal = new LansaLix.Signal();
    public LansaLix.Signal undoFinishedSignal = new LansaLix.Signal();
    public void ContinueRunWithReplay(RunType runType, string sharecode = "", System.Action onRunLoaded = null, bool visible = false)
    {
        // Don't allow 2 runs to start simultaneously, this can cause double-picked rewards and other issues
        if (restartBattleCoroutine != null && restartBattleCoroutine.IsRunning())
        {
            return;
        }

        // Not undo mode, so after loading this counts as a restart for the run.
        restartBattleCoroutine = this.StartCoroutineController(ContinueRunCoroutine(runType, sharecode, onRunLoaded, false, visible));
    }

    private IEnumerator ContinueRunCoroutine(RunType runType, string sharecode, System.Action onRunLoaded, bool undo, bool visible)
    {
        // if it's an undo that's shown and it is during cutscene, wait for the camera to try to look at the enemies
        if (undo && visible)
        {
            if (BattleRule.IsActive(BattleRuleType.Heist))
            {
                yield return new WaitUntil(() => allGameManagers.GetEnemyManager().GetAllEnemies().Count > 0);
                yield return new WaitUntil(() => allGameManagers.GetCameraController() != null);
                yield return new WaitUntil(() => this.combatManager.GetCombatPhase() != CombatManager.Phase.Start);
                yield return new WaitUntil(() => allGameManagers.GetCameraController().CheckFocusListEmpty());


            }
            else if (allGameManagers.GetEnemyManager().HasBossEnemy)
            {
                // if the enemy is a boss, we need to wait for the boss to intro-animate
                yield return new WaitUntil(() => allGameManagers.GetEnemyManager().GetAllEnemies().Count > 0);
                yield return new WaitUntil(() => allGameManagers.GetEnemyManager().GetAllEnemies()[0].GetHealthBar() != null);
                yield return new WaitUntil(() => allGameManagers.GetCameraController() != null);
                // waiting for the camera controller to be not null is not enough, we need to wait until the focuslist in cameracontroller is empty.
                yield return new WaitUntil(() => allGameManagers.GetCameraController().CheckFocusListEmpty());
            }
            else
            {
                // else if the enemies move onto the field by themselves
                yield return new WaitUntil(() => allGameManagers.GetEnemyManager().GetAllEnemies().Count > 0);
                yield return new WaitUntil(() => allGameManagers.GetEnemyManager().GetAllEnemies()[0].GetHealthBar() != null);
                yield return new WaitUntil(() => allGameManagers.GetCameraController() != null);
                yield return new WaitUntil(() => allGameManagers.GetEnemyManager().GetAllEnemies()[0].GetHealthBar().IsTweening() == false);
            }
        }

        GameStateManager gameStateManager = allGameManagers.GetGameStateManager();
        CardStatistics cardStats = allGameManagers.GetCardStatistics();

        if (undo)
        {
            // Undo reverts transient save data before leaving the game, then skips the main-menu
            // round trip and its waits.
            this.UndoTransientSaveData();
        }

        gameStateManager.LeaveGame();
        if (undo == false)
        {
            this.screenManager.ReturnToMainMenu();
        }

        cardStats.ResetAllStats();

        if (undo == false)
        {
            yield return new WaitUntil(() => this.screenManager.GetScreenActive(ScreenName.MainMenu));
            // Wait a few frames for MainMenu to activate enough where it is processing input and DOTween tweens
            yield return null;
            yield return null;
            yield return null;
        }

        bool runLoaded = false;
        gameStateManager.ContinueRun(runType, sharecode, () => runLoaded = true);
        yield return new WaitUntil(() => runLoaded);

        // A normal continue adds one restart to the run total; an undo instead calls
        // DecrementUndosUsedThisTurn and notifies undo-count listeners.
        if (undo == false)
        {
            this.ActiveSaveData.GetReplayData().IncrementRestartsUsedThisRun();
        }
        else
        {
            this.ActiveSaveData.GetReplayData().DecrementUndosUsedThisTurn();
            this.undoCountSignal.Dispatch();
        }

        // Visible replays use int.MaxValue as the skip index; otherwise replay skips to the
        // current action index, for example 37.
        this.ActiveSaveData.GetReplayData().SetSkipToActionIndex(visible ? int.MaxValue : this.ActiveSaveData.GetReplayData().GetActionIndex());
        // if the enemies are not generated by scenarios but are generated by roundactions, we should always show the whole battle, i.e., always regress to the beginning of the battle.
        if (this.ActiveSaveData.currentScenarioIndex == -1)
        {
            this.ActiveSaveData.GetReplayData().SetSkipToActionIndex(0);
        }
        // if it is dualventure and we are regressing to the beginning of city battle, we need to show the whole city battle
        if (this.ActiveSaveData.currentBattleIndex == BattleIndex.Double_City_Triple)
        {
            this.ActiveSaveData.GetReplayData().SetSkipToActionIndex(0);
        }

        while (this.combatManager == null || this.combatManager.GetCombatPhase() == CombatManager.Phase.Start)
        {
            yield return null;
        }

        // The caller's callback runs only after combat has left the Start phase.
        if (onRunLoaded != null)
        {
            onRunLoaded();
        }

        if (undo)
        {
            // Don't call restart battle coroutine when undoing if skipping to end of battle
            if (undo && visible == false)
            {
                // An invisible undo ends here without waiting for the undo-finished signal.
                yield break;
            }

            bool undoBattleFinished = false;
            // The listener flips a local flag that the WaitUntil below polls, so the coroutine
            // resumes once undoFinishedSignal is dispatched.
            var si = default(LansaLix.Signal.ListenerInfo);
            si.listener = (p) =>
            {
                undoBattleFinished = true;
                return false;
            };
            this.undoFinishedSignal.CallbackOnceIfNotProcessing(si);
            yield return new WaitUntil(() => undoBattleFinished);
        }

        // In this coroutine the restart-mode flag is changed only for tutorial battles.
        if (this.IsInTutorialBattle())
        {
            IsInRestartBattleMode = false;
            yield break;
        }
    }

    #region Card Growth
    public bool GetDeckHasDragonsHoardCardEffect()
    {
        ClassData mainClass = GetMainClass();
        ClassData subClass = GetSubClass();

        // Either class having the matching card style is enough, even if no card in the deck has
        // the effect; with a null deck only the class check can return true.
        if ((mainClass != null && mainClass.IsCardStyle(ClassCardStyle.Pyreborne)) || (subClass != null && subClass.IsCardStyle(ClassCardStyle.Pyreborne)))
            return true;

        List<CardState> deck = GetDeckState();
        if(deck != null)
        {
            foreach (CardState cardState in deck)
            {
                if (cardState.HasDragonsHoardCardEffect())
                    return true;
            }
        }

        return false;
    }

    public bool GetDeckHasMoonPhaseCardEffect()
    {
        ClassData mainClass = GetMainClass();
        ClassData subClass = GetSubClass();

        // Same rule as the check above, using the moon phase card style and card effect.
        if ((mainClass != null && mainClass.IsCardStyle(ClassCardStyle.LunaCoven)) || (subClass != null && subClass.IsCardStyle(ClassCardStyle.LunaCoven)))
            return true;

        List<CardState> deck = GetDeckState();
        if (deck != null)
        {
            foreach (CardState cardState in deck)
            {
                if (cardState.HasMoonPhaseCardEffect())
                    return true;
            }
        }

        return false;
    }
	#endregion

	#region Debug
	/// <summary>
	/// Builds a comma list of enabled cheats, for example "GodEmber, GodPyre", trimming the final
	/// ", "; nothing is logged when no cheat is on.
	/// </summary>
	public void DumpCheatState()
    {
        var sb = new StringBuilder();

        if (this.Cheats.UnlimitedEmber)
            sb.Append("GodEmber, ");

        if (this.Cheats.MonsterGodMode)
            sb.Append("GodMonsters, ");

        // HeroGodMode is logged under the label GodEnemies.
        if (this.Cheats.HeroGodMode)
            sb.Append("GodEnemies, ");

        if (this.Cheats.PyreGodMode)
            sb.Append("GodPyre, ");

        if (sb.Length >= 2)
            sb.Length -= 2;

        if (sb.Length > 0)
            Log.Info(LogGroups.Engine, $"Cheats on: {sb}");
    }
	#endregion

    private readonly List<CardState> tempMergedCardStates = new List<CardState>();
    private readonly List<CardState> tempGraftedCardStates = new List<CardState>();
    private readonly List<CardState> tempBoxedCardStates = new List<CardState>();

	private void SetMetagameForPaxDemo()
	{
        // Outside these builds the existing metagame save is left untouched.
        if (CoreUtil.IsPaxDemoBuild())
        {
			// Replaces the metagame save with a fresh one, marks the first-run scenario as seen,
			// and raises every non-crew class to the maximum level with 0 XP.
			metagameSaveData = new MetagameSaveData();
			metagameSaveData.Init(this);
			metagameSaveData.SetHasSeenFtueScenario();

			foreach (ClassData classData in GetBalanceData().GetClassDatas())
			{
				if (classData.IsCrew() == false)
				{
					metagameSaveData.UnlockClass(classData);
					metagameSaveData.SetLevelAndXP(classData.GetID(), GetBalanceData().GetMaximumClassLevel(), 0);
				}
			}

			metagameSaveData.SetCurrentAscensionLevel(1);
			// Fixed pyre heart IDs are unlocked as given.
			metagameSaveData.UnlockPyreHeart("707491d7-0dde-4670-b129-d0356c641829");
			metagameSaveData.UnlockPyreHeart("e713df73-c8e7-4866-87d5-6249a1f7fc26");
			metagameSaveData.UnlockPyreHeart("8ae001f4-bab2-4c48-b2fb-f0f656e2bae3");
			metagameSaveData.UnlockPyreHeart("59c7dc06-d355-47c6-b1f9-5a54341d54ee");
			metagameSaveData.UnlockPyreHeart("69d7a5ad-8d6e-4fa6-897f-e152931a009a");
			metagameSaveData.UnlockFeature(MetagameSaveData.UnlockedFeature.SpChallenges);
		}
	}

	/// <summary>
	/// Pairs a reward granted at run start with the relic effect that grants it.
	/// </summary>
	public struct StartOfRunReward
	{
		public GrantableRewardData rewardData;
		public IRelicEffect relicEffectSource;

		public StartOfRunReward(GrantableRewardData setRewardData, IRelicEffect setRelicEffectSource)
		{
			rewardData = setRewardData;
			relicEffectSource = setRelicEffectSource;
		}
	}
	private List<CardData> startOfRunShowcaseCards = new List<CardData>(5);
	private List<StartOfRunReward> startOfRunRewards = new List<StartOfRunReward>(5);

	private readonly List<CardState> pendingAddedCards = new List<CardState>();


	private readonly Stopwatch runTimeAccumulator = new Stopwatch();
	private TimeSpan runTimeSleepTimeToSubstract = TimeSpan.Zero;


    private readonly List<IDeckNotifications> deckNotifications = new List<IDeckNotifications>();

    /// <summary>
    /// Target counts per tracked value, passed to UpdateUnlockedMasteryCriteria when mastery
    /// criteria are updated.
    /// </summary>
    private readonly Dictionary<MetagameSaveData.TrackedValue, int> trackedValueTargets = new Dictionary<MetagameSaveData.TrackedValue, int>();
    private Dictionary<RandomMapDataContainer, List<MapNodeData>> toProcessRandomNodes = new Dictionary<RandomMapDataContainer, List<MapNodeData>>();
}
