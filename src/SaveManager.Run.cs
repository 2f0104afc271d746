using System;
using System.Collections.Generic;
using LansaLix;
using LansaLix.Logging;
using UnityEngine;

/// <summary>
/// The run in progress as the rest of the game sees it: the clans, the map position, gold and the
/// pyre (each change announced on its signal), the deck and the relics.
/// </summary>
public sealed partial class SaveManager
{
	// Game flow

	public SaveData.GameSequence GetGameSequence()
	{
		return ActiveSaveData?.GetGameSequence() ?? SaveData.GameSequence.None;
	}

	/// <summary>
	/// Listeners are handed the sequence the run was in before.
	/// </summary>
	public void SetGameSequence(SaveData.GameSequence gameSequence)
	{
		if (ActiveSaveData == null)
		{
			return;
		}
		SaveData.GameSequence previous = ActiveSaveData.GetGameSequence();
		ActiveSaveData.SetGameSequence(gameSequence);
		if (gameSequence == SaveData.GameSequence.InBattle && previous != SaveData.GameSequence.InBattle)
		{
			ActiveSaveData.RecordTowerHP();
		}
		gameSequenceChangedSignal?.Dispatch(previous);
	}

	public bool IsInBattle()
	{
		return GetGameSequence() == SaveData.GameSequence.InBattle;
	}

	public bool IsInTutorialBattle()
	{
		return IsFtueRun && IsInBattle();
	}

	public GameSpeed GetActiveGameSpeed()
	{
		if (IsInUndoMode || IsInRestartBattleMode)
		{
			return GameSpeed.Instant;
		}
		return preferencesManager != null ? preferencesManager.GetGameSpeed() : GameSpeed.Normal;
	}

	public BalanceData.TimingData GetActiveTiming()
	{
		return GetBalanceData().GetTimingData(activeTimingLudacrisMode || GetActiveGameSpeed() != GameSpeed.Normal);
	}

	public void SetActiveTimingLudacrisMode(bool ludacrisMode)
	{
		activeTimingLudacrisMode = ludacrisMode;
	}

	/// <summary>
	/// Starts an undo: the run in memory is put back to the one last written to disk (the state
	/// the turn is replayed from), so nothing the abandoned turn changed can be saved over it. The
	/// undo mode lasts until the replay reports it has finished.
	/// </summary>
	private void UndoTransientSaveData()
	{
		UndoMode = UndoMode.Undo;
		pendingAddedCards.Clear();
		SaveRunTypeData saveRunTypeData = ActiveSaveRunTypeData;
		if (saveRunTypeData == null)
		{
			return;
		}
		string json = SaveDataIO.FileExists(ActiveSavePath).GetAwaiter().GetResult() ? SaveDataIO.ReadAllText(ActiveSavePath).GetAwaiter().GetResult() : saveRunTypeData.LastSavedJson.Json;
		if (!string.IsNullOrEmpty(json))
		{
			SaveData saved = ScriptableObject.CreateInstance<SaveData>();
			JsonUtility.FromJsonOverwrite(json, saved);
			saveRunTypeData.SetSaveData(saved);
		}
	}

	// Clans and champions

	public bool HasMainClass()
	{
		return GetMainClass() != null;
	}

	public ClassData GetMainClass()
	{
		return FindClassData(ActiveSaveData?.GetMainClassID());
	}

	public ClassData GetSubClass()
	{
		return FindClassData(ActiveSaveData?.GetSubClassID());
	}

	private ClassData FindClassData(string classId)
	{
		if (string.IsNullOrEmpty(classId))
		{
			return null;
		}
		foreach (ClassData classData in GetBalanceData().GetClassDatas())
		{
			if (classData.GetID() == classId)
			{
				return classData;
			}
		}
		return null;
	}

	public int GetMainChampionIndex()
	{
		return ActiveSaveData?.GetMainChampionIndex() ?? 0;
	}

	public int GetSubChampionIndex()
	{
		return ActiveSaveData?.GetSubChampionIndex() ?? 0;
	}

	public ChampionData GetMainChampionData()
	{
		return GetMainClass()?.GetChampionData(GetMainChampionIndex());
	}

	public int GetMainClassLevelInRun()
	{
		return ActiveSaveData?.GetStartingConditionsMainClassLevel() ?? MetagameSaveData.INITIAL_CLASS_LEVEL;
	}

	public int GetSubClassLevelInRun()
	{
		return ActiveSaveData?.GetStartingConditionsSubClassLevel() ?? MetagameSaveData.INITIAL_CLASS_LEVEL;
	}

	/// <summary>
	/// Challenge and shared runs count every clan as unlocked; other runs go by the clans unlocked
	/// when the run started.
	/// </summary>
	public bool IsClassUnlockedInRun(ClassData classData, bool checkDlc)
	{
		if (classData == null)
		{
			return false;
		}
		if (checkDlc && !IsDlcEnabledForCurrentRun(classData.GetRequiredDlc()))
		{
			return false;
		}
		if (GetRunType().DoesConsiderAllClansUnlocked() || classData.GetStartsUnlocked())
		{
			return true;
		}
		return ActiveSaveData != null && ActiveSaveData.IsClassUnlocked(classData.GetID());
	}

	/// <summary>
	/// The first champion of a clan is always there; the others come with the clan's level.
	/// Outside challenge runs (or with ignoreRunType) that is the level reached in the metagame.
	/// </summary>
	public bool IsChampionUnlockedWhenStartingRun(ClassData classData, int championIndex, bool ignoreRunType)
	{
		if (championIndex <= 0)
		{
			return true;
		}
		if (!ignoreRunType && GetRunType().DoesConsiderAllClansUnlocked())
		{
			return true;
		}
		return GetClassLevelInMetagame(classData.GetID()) >= GetBalanceData().GetChampionUnlockLevel(championIndex);
	}

	public static bool CheckIfCardShouldBeUpgradedByClassStarterUpgrade(CardData cardData, ClassData mainClass, ClassData subClass)
	{
		return (mainClass != null && mainClass.GetStarterCardUpgrade() != null && mainClass.GetAllStarterCards().Contains(cardData))
			|| (subClass != null && subClass.GetStarterCardUpgrade() != null && subClass.GetAllStarterCards().Contains(cardData));
	}

	/// <summary>
	/// Challenges are played with every clan unlocked at the highest level.
	/// </summary>
	public StartingConditions.UnlockInfo CreateStartingConditionClassLevelsForMalickaChallenge()
	{
		return CreateStartingConditionClassLevels(_ => GetBalanceData().GetMaximumClassLevel(), _ => true, false);
	}

	private StartingConditions.UnlockInfo CreateStartingConditionClassLevels(Func<ClassData, int> classLevel, Func<ClassData, bool> classUnlocked, bool trueFinalBossUnlocked)
	{
		StartingConditions.UnlockInfo unlockInfo = new StartingConditions.UnlockInfo
		{
			classIds = new List<string>(),
			classLevels = new List<int>(),
			unlockedClassIds = new List<string>(),
			trueFinalBossUnlocked = trueFinalBossUnlocked
		};
		foreach (ClassData classData in GetBalanceData().GetClassDatas())
		{
			unlockInfo.classIds.Add(classData.GetID());
			unlockInfo.classLevels.Add(classLevel(classData));
			if (classUnlocked(classData))
			{
				unlockInfo.unlockedClassIds.Add(classData.GetID());
			}
		}
		return unlockInfo;
	}

	public int GetAscensionLevel()
	{
		return ActiveSaveData?.GetAscensionLevel() ?? 0;
	}

	public string GetSpChallengeId()
	{
		return ActiveSaveData?.GetSpChallengeId();
	}

	public StartingConditions.IReadonly GetStartingConditions()
	{
		return ActiveSaveData?.GetStartingConditions();
	}

	// The map

	public RunState GetRunState()
	{
		return ActiveSaveData?.GetRunState();
	}

	public RunData GetRunData()
	{
		return GetBalanceData().GetRunData();
	}

	public int GetCurrentDistance()
	{
		return ActiveSaveData?.GetRunState().GetCurrentDistance() ?? 0;
	}

	public int GetRunLength()
	{
		return ActiveSaveData?.GetRunState().GetRunLength() ?? 0;
	}

	/// <summary>
	/// Leaves out the map's last distance when it is the true final boss's, fought only by those who qualify.
	/// </summary>
	public int GetRunLengthWithoutTrueFinalBoss()
	{
		int runLength = GetRunLength();
		return ActiveSaveData != null && ActiveSaveData.IsTrueFinalBossDistance(GetBalanceData(), runLength - 1) ? runLength - 1 : runLength;
	}

	/// <summary>
	/// The run reaches a branch of its distance as it starts, moves on or switches branch: the
	/// merchants there are stocked.
	/// </summary>
	public void SetCurrentBranch(int branch)
	{
		if (ActiveSaveData == null)
		{
			return;
		}
		ActiveSaveData.SetCurrentBranch(branch);
		ActiveSaveData.GetRunState().SetChosenBranchAtCurrentDistance(branch);
		GenerateMerchantGoodsAtDistance(GetCurrentDistance(), branch);
	}

	public ScenarioData GetScenarioData(int distance)
	{
		RunState runState = GetRunState();
		int scenarioIndex = runState?.GetScenarioIndex(distance) ?? RunState.INVALID_INDEX;
		if (scenarioIndex == RunState.INVALID_INDEX)
		{
			return null;
		}
		List<ScenarioData> scenarios = new List<ScenarioData>();
		GetRunData().GetDistanceData(distance).GetAllScenarioDatas(scenarios);
		return scenarioIndex < scenarios.Count ? scenarios[scenarioIndex] : null;
	}

	public ScenarioData GetCurrentScenarioData()
	{
		if (InTestScenario)
		{
			return testScenario;
		}
		return GetScenarioData(GetCurrentDistance());
	}

	public bool HasCurrentScenario()
	{
		return GetCurrentScenarioData() != null;
	}

	public bool GetSpecialCharacterEnabled(SpecialCharacterType specialCharacterType)
	{
		foreach (RelicState relicState in GetAllRelics())
		{
			if (relicState.GetRelicData() is MutatorData mutatorData && mutatorData.EnablesSpecialCharacter(specialCharacterType))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Places the run's trials and bosses on the map just built (giving a new run what it starts
	/// with first).
	/// </summary>
	private void SetupNodes()
	{
		InitializeNewRunState();
		GenerateTrials();
		GenerateBosses();
	}

	/// <summary>
	/// Places one story event on each story event node of the map, drawn from the node's pool
	/// among the events allowed at that distance.
	/// </summary>
	private void GenerateStartingStoryEvents()
	{
		RunState runState = GetRunState();
		for (int distance = 0; distance < runState.GetRunLength(); distance++)
		{
			for (int branch = 0; branch < runState.GetNumBranchesAtDistance(distance); branch++)
			{
				foreach (StoryEventPoolData pool in runState.EventsAtDistance(distance, branch))
				{
					List<StoryEventData> candidates = new List<StoryEventData>();
					foreach (StoryEventData storyEventData in pool.GetStoryEvents())
					{
						if (IsStoryEventValid(storyEventData, 1, distance))
						{
							candidates.Add(storyEventData);
						}
					}
					if (candidates.Count > 0)
					{
						StoryEventData chosen = candidates[RandomManager.Range(0, candidates.Count, RngId.SetupRun)];
						ActiveSaveData.AddStoryEvent(new StoryEventState(chosen, distance, branch));
					}
				}
			}
		}
	}

	public List<CompletedBattleRecord> GetBattleRecords()
	{
		return ActiveSaveData?.GetBattleRecords() ?? new List<CompletedBattleRecord>();
	}

	public int GetNumBattlesWon()
	{
		int won = 0;
		foreach (CompletedBattleRecord record in GetBattleRecords())
		{
			if (record.WonBattle())
			{
				won++;
			}
		}
		return won;
	}

	public int GetNumTitanTrialsWon()
	{
		int won = 0;
		foreach (CompletedBattleRecord record in GetBattleRecords())
		{
			if (record.WasTitanTrialEnabled() && record.WonBattle())
			{
				won++;
			}
		}
		return won;
	}

	/// <summary>
	/// Writes down the battle just fought at the current distance: waves lasted, pyre health lost,
	/// the trials taken on and the score it earns (by the scenario's difficulty, and whether the
	/// pyre was hit).
	/// </summary>
	public void RecordBattleResult(bool combatWon)
	{
		if (ActiveSaveData == null || PreviewMode)
		{
			return;
		}
		ScenarioData scenarioData = GetCurrentScenarioData();
		ScenarioDifficulty difficulty = scenarioData != null ? scenarioData.GetDifficulty() : ScenarioDifficulty.Normal;
		int healthLost = GetTowerHPLostInBattleSoFar();
		ScoreEvent scoreEvent;
		switch (difficulty)
		{
			case ScenarioDifficulty.Boss:
				scoreEvent = !combatWon ? ScoreEvent.BossBattleLoss : healthLost > 0 ? ScoreEvent.BossBattleWithDamage : ScoreEvent.BossBattleNoDamage;
				break;
			case ScenarioDifficulty.Hard:
				scoreEvent = !combatWon ? ScoreEvent.HardBattleLoss : healthLost > 0 ? ScoreEvent.HardBattleWithDamage : ScoreEvent.HardBattleNoDamage;
				break;
			default:
				scoreEvent = !combatWon ? ScoreEvent.NormalBattleLoss : healthLost > 0 ? ScoreEvent.NormalBattleWithDamage : ScoreEvent.NormalBattleNoDamage;
				break;
		}
		TrialData trialData = GetTrialData();
		ActiveSaveData.GetBattleRecords().Add(new CompletedBattleRecord
		{
			loopIndex = GetRunState().GetLoopIndex(),
			battleIndex = GetCurrentDistance(),
			scenarioIndex = GetRunState().GetScenarioIndexAtCurrentDistance(),
			turnsLasted = turnsLasted,
			totalTurns = totalWaves,
			healthLost = healthLost,
			trialID = trialData != null ? trialData.GetID() : string.Empty,
			titanTrial = IsTitanTrialEnabled(),
			scoreEvent = scoreEvent
		});
		if (combatWon && trialData != null)
		{
			IncrementTrackedValueForUnlocks(MetagameSaveData.TrackedValue.BattlesWonWithTrial);
		}
	}

	/// <summary>
	/// Moves the run on to the next distance, on branch 0, queues the true final boss's story event
	/// of that distance, and saves it.
	/// </summary>
	public void AdvanceToNextDistance()
	{
		if (ActiveSaveData == null)
		{
			return;
		}
		ActiveSaveData.GetRunState().IncrementDistance();
		RandomManager.AdvanceToNextNode();
		SetCurrentBranch(0);
		QueueTrueFinalBossStoryEvent();
		SetGameSequence(SaveData.GameSequence.DestinationReached);
		Save();
	}

	public ReplayData GetReplayData()
	{
		return ActiveSaveData?.GetReplayData();
	}

	public int GetScore()
	{
		return ActiveSaveData?.GetScore(GetBalanceData(), IsEndlessRun) ?? 0;
	}

	public VictoryType GetVictoryTypeAfterGameOver()
	{
		return ActiveSaveData?.GetVictoryTypeAfterGameOver(GetBalanceData(), out bool _) ?? VictoryType.None;
	}

	// Gold

	public int GetGold()
	{
		return ActiveSaveData?.GetGold() ?? 0;
	}

	/// <summary>
	/// Gold never goes below zero; gold spent counts towards the coins-spent unlocks.
	/// </summary>
	public void AdjustGold(int amount, bool isReward = false)
	{
		if (ActiveSaveData == null || PreviewMode || amount == 0)
		{
			return;
		}
		int prevGold = ActiveSaveData.GetGold();
		ActiveSaveData.SetGold(prevGold + amount);
		int newGold = ActiveSaveData.GetGold();
		if (newGold < prevGold)
		{
			IncrementTrackedValueForUnlocks(MetagameSaveData.TrackedValue.CoinsSpents, prevGold - newGold);
		}
		Log.Info(LogGroups.Gameplay, $"Gold {prevGold} -> {newGold}{(isReward ? " (reward)" : string.Empty)}");
		goldChangedSignal.Dispatch(new GoldChangedSignalData { prevGold = prevGold, newGold = newGold });
	}

	// The pyre

	public CharacterData GetDefaultPyreCharacterData()
	{
		IReadOnlyList<CharacterData> pyreHearts = GetBalanceData().GetPyreHeartCharacterDatas();
		return pyreHearts.Count > 0 ? pyreHearts[0] : null;
	}

	public CharacterData GetActiveSavePyreCharacterData()
	{
		string pyreCharacterId = ActiveSaveData?.GetPyreCharacterId();
		foreach (CharacterData pyreHeart in GetBalanceData().GetPyreHeartCharacterDatas())
		{
			if (pyreHeart.GetID() == pyreCharacterId)
			{
				return pyreHeart;
			}
		}
		return GetDefaultPyreCharacterData();
	}

	/// <summary>
	/// Sets the run's pyre heart ("random" as randomId marks a random pick). A run that has no
	/// pyre health yet starts at the heart's full health.
	/// </summary>
	private void SetActiveSavePyreCharacter(string pyreCharacterId, string randomId)
	{
		ActiveSaveData.SetPyreCharacterId(pyreCharacterId, randomId);
		if (ActiveSaveData.GetTowerHP() <= 0 && ActiveSaveData.GetGameSequence() != SaveData.GameSequence.GameOver)
		{
			ActiveSaveData.SetTowerHP(GetMaxTowerHP());
		}
	}

	/// <summary>
	/// The relics the pyre heart brings to the run, made once per run and pyre heart so every caller sees
	/// the same relic states.
	/// </summary>
	private List<RelicState> GetActiveSavePyreArtifactStates()
	{
		CharacterData pyreCharacterData = GetActiveSavePyreCharacterData();
		string pyreCharacterId = pyreCharacterData != null ? pyreCharacterData.GetID() : string.Empty;
		if (pyreArtifactStates == null || pyreArtifactsCharacterId != pyreCharacterId || pyreArtifactsSave != ActiveSaveData)
		{
			pyreArtifactStates = new List<RelicState>();
			pyreArtifactsCharacterId = pyreCharacterId;
			pyreArtifactsSave = ActiveSaveData;
			RelicData artifact = pyreCharacterData?.GetPyreHeartData()?.GetPyreArtifact();
			if (artifact != null)
			{
				pyreArtifactStates.Add(new RelicState(artifact, mutableRules));
			}
		}
		return pyreArtifactStates;
	}

	public int GetTowerHP()
	{
		return ActiveSaveData?.GetTowerHP() ?? 0;
	}

	public int GetMaxTowerHP()
	{
		return GetActiveSavePyreCharacterData()?.GetHealth() ?? 0;
	}

	/// <summary>
	/// Health is capped at the pyre's maximum; damage counts towards the pyre damage unlocks. The
	/// pyre god cheat ignores damage.
	/// </summary>
	public void AdjustTowerHP(int addHP)
	{
		if (ActiveSaveData == null || PreviewMode || addHP == 0)
		{
			return;
		}
		if (addHP < 0 && Cheats.PyreGodMode)
		{
			return;
		}
		int prevHP = ActiveSaveData.GetTowerHP();
		int newHP = Mathf.Min(prevHP + addHP, GetMaxTowerHP());
		ActiveSaveData.SetTowerHP(newHP);
		if (newHP < prevHP)
		{
			IncrementTrackedValueForUnlocks(MetagameSaveData.TrackedValue.PyreDamage, prevHP - newHP);
		}
		pyreHPChangedSignal.Dispatch(new PyreHPChangedSignalData { prevHP = prevHP, newHP = newHP });
	}

	public int GetBasePyreAttack(bool notifyRelicsTriggered = false)
	{
		return GetActiveSavePyreCharacterData()?.GetAttackDamage() ?? 0;
	}

	public int GetDisplayedPyreAttack()
	{
		return combatManager != null ? combatManager.GetModifiedPyreDamage() : GetBasePyreAttack();
	}

	public int GetDisplayedPyreNumAttacks()
	{
		CharacterState pyreHeart = roomManager?.GetPyreRoom()?.GetPyreHeart();
		return pyreHeart != null ? pyreHeart.GetNumAttacks() : 1;
	}

	// The dragon's hoard

	public void ResetDragonsHoard()
	{
		SetDragonsHoard(0);
	}

	public void ResetDragonsHoardCap()
	{
		ActiveSaveData?.SetDragonsHoardCap(0);
	}

	public int GetDragonsHoard()
	{
		return ActiveSaveData?.GetDragonsHoard() ?? 0;
	}

	public void SetDragonsHoard(int amount)
	{
		if (ActiveSaveData == null || PreviewMode)
		{
			return;
		}
		int prevAmount = ActiveSaveData.GetDragonsHoard();
		ActiveSaveData.SetDragonsHoard(amount);
		int newAmount = ActiveSaveData.GetDragonsHoard();
		if (newAmount != prevAmount)
		{
			dragonsHoardChangedSignal.Dispatch(new DragonsHoardChangedSignalData { prevAmount = prevAmount, newAmount = newAmount });
			dragonsHoardAmountChangedSignal.Dispatch(newAmount);
		}
	}

	// Battle setup

	public int GetStartOfTurnCards()
	{
		return GetBalanceData().GetStartOfTurnCards();
	}

	public int GetCharacterCapacityPerFloor()
	{
		return GetBalanceData().GetCharacterCapacityPerFloor();
	}

	public int GetNumSpawnPointsPerFloor(Team.Type team)
	{
		return GetBalanceData().GetNumSpawnPointsPerFloor(team);
	}

	public void SetAbilityPermanentlyDisabled(string abilityCardDataId)
	{
		ActiveSaveData?.SetAbilityPermanentlyDisabled(abilityCardDataId);
	}

	public bool HasAbilityBeenPermanentlyDisabled(string abilityCardDataId)
	{
		return ActiveSaveData != null && ActiveSaveData.HasAbilityBeenPermanentlyDisabled(abilityCardDataId);
	}

	public void ResetPermanentlyDisabledAbilities()
	{
		ActiveSaveData?.ResetPermanentlyDisabledAbilities();
	}
}
