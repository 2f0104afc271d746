using System;
using System.Collections.Generic;
using LansaLix;
using LansaLix.Logging;
using UnityEngine;

/// <summary>
/// One run in progress, written to disk as JSON: the deck, relics, gold, pyre health, the map and
/// where the player is on it, the rewards and events rolled for it, and its stats. Covenants and
/// mutators are saved by ID (in the starting conditions) and rebuilt on load.
/// </summary>
public sealed class SaveData : BaseSaveData
{
	/// <summary>
	/// Bump when the saved layout changes; saves of another version don't load.
	/// </summary>
	public const int CurrentVersion = 1;

	public enum GameSequence
	{
		None,
		StartOfRun,
		DestinationReached,
		InBattle,
		BattleRewards,
		TransitioningIntoSection,
		GameOver
	}

	public enum UpgradeResult
	{
		NoUpgradeNeeded,
		UpgradedSuccessfully,
		UpgradeFailed
	}

	/// <summary>
	/// How far the player was towards an unlock when the run began, so the game over screen can
	/// show what this run added.
	/// </summary>
	[Serializable]
	public struct UnlockProgress
	{
		public string dataId;
		public int progress;
		public MetagameSaveData.UnlockedFeature feature;

		public UnlockProgress(string dataId, int progress, MetagameSaveData.UnlockedFeature feature)
		{
			this.dataId = dataId;
			this.progress = progress;
			this.feature = feature;
		}
	}

	[Serializable]
	private sealed class GeneratedBoss
	{
		public int distance;
		public string characterDataId;
	}

	[SerializeField] private string gameSequence = GameSequence.None.ToString();
	[SerializeField] private bool isEndless;
	[SerializeField] private bool runStarted;
	[SerializeField] private bool endlessStartRunDraftCompleted;
	[SerializeField] private int gold;
	[SerializeField] private int towerHP;
	[SerializeField] private List<int> towerHPOverTime = new List<int>();
	[SerializeField] private int dragonsHoard;
	[SerializeField] private int dragonsHoardCap;
	[SerializeField] private int currentBranch;
	[SerializeField] public int currentScenarioIndex;
	[SerializeField] public BattleIndex currentBattleIndex;
	[SerializeField] private long runTimeTicks;
	[SerializeField] private string dailyChallengeStartDate = string.Empty;
	[SerializeField] private bool wasDevCheatUsed;

	[SerializeField] private List<CardState> deckState = new List<CardState>();
	[SerializeField] private List<CardState> cachedDeckState = new List<CardState>();
	[SerializeField] private List<CardState> mergedCardStates = new List<CardState>();
	[SerializeField] private List<CardState> graftedCardStates = new List<CardState>();
	[SerializeField] private List<CardState> boxedCardStates = new List<CardState>();
	[SerializeField] private CardState eventCachedCardState;
	[SerializeField] private bool hasEventCachedCardState;
	[SerializeField] private List<RelicState> blessings = new List<RelicState>();
	[SerializeField] private List<string> permanentlyDisabledAbilityIds = new List<string>();
	[SerializeField] private RelicPersistentState relicPersistentState = new RelicPersistentState();

	[SerializeField] private RunState runState = new RunState();
	[SerializeField] private RandomState randomState = new RandomState();
	[SerializeField] private ReplayData replayData = new ReplayData();
	[SerializeField] private RunStats runStats = new RunStats();

	[SerializeField] private List<StoryEventState> storyEvents = new List<StoryEventState>();
	[SerializeField] private List<FollowupEventState> followupEvents = new List<FollowupEventState>();
	[SerializeField] private List<MerchantGoodState> merchantGoods = new List<MerchantGoodState>();
	[SerializeField] private List<string> grantableCardRewards = new List<string>();
	[SerializeField] private List<string> grantableRelicRewards = new List<string>();
	[SerializeField] private List<string> grantableEnhancerRewards = new List<string>();
	[SerializeField] private List<string> obtainedUniqueEndlessRewards = new List<string>();

	[SerializeField] private List<TrialInfo> trials = new List<TrialInfo>();
	[SerializeField] private bool trialEnabled;
	[SerializeField] private bool titanTrialEnabled;
	[SerializeField] private List<GeneratedBoss> generatedBosses = new List<GeneratedBoss>();

	[SerializeField] private List<UnlockProgress> unlockProgressAtStartOfRun = new List<UnlockProgress>();

	[SerializeField] private int inscryptionPathFilters = -1;
	[SerializeField] private bool inscryptionEventSuccess;
	[SerializeField] private bool hasDestroyedGrosMichelRelic;

	[NonSerialized] private List<CovenantState> covenants = new List<CovenantState>();
	[NonSerialized] private List<MutatorState> mutators = new List<MutatorState>();
	[NonSerialized] private List<IDlcSaveData> dlcSaveDatas = new List<IDlcSaveData>();

	public int InscryptionPathFilters => inscryptionPathFilters;
	public bool InscryptionEventSuccess => inscryptionEventSuccess;
	public bool HasDestroyedGrosMichelRelic => hasDestroyedGrosMichelRelic;

	/// <summary>
	/// The trial rolled for the battle at the current distance; null when none was rolled.
	/// </summary>
	public TrialInfo CurrentTrialInfo => GetTrialInfo(runState.GetCurrentDistance());

	public void Init(StartingConditions startingConditions, RunType setRunType)
	{
		SetStartingConditions(startingConditions);
		SetRunType(setRunType);
		saveVersion = CurrentVersion;
		randomState.Reset(startingConditions.Seed);
	}

	public GameSequence GetGameSequence()
	{
		return Enum.TryParse(gameSequence, out GameSequence sequence) ? sequence : GameSequence.None;
	}

	public void SetGameSequence(GameSequence sequence)
	{
		gameSequence = sequence.ToString();
	}

	public bool IsEndless() => isEndless;

	/// <summary>
	/// Whether the run's starting gold, pyre health and covenants have been given out.
	/// </summary>
	public bool IsRunStarted() => runStarted;

	public void MarkRunStarted()
	{
		runStarted = true;
	}

	public void SetEndless()
	{
		isEndless = true;
	}

	public void SetEndlessStartRunDraftCompleted(bool completed)
	{
		endlessStartRunDraftCompleted = completed;
	}

	public UpgradeResult UpgradeToCurrentVersion(BalanceData balanceData)
	{
		if (saveVersion == CurrentVersion)
		{
			return UpgradeResult.NoUpgradeNeeded;
		}
		Log.Warning(LogGroups.Save, $"Save file version {saveVersion} can't be brought to version {CurrentVersion}.");
		return UpgradeResult.UpgradeFailed;
	}

	/// <summary>
	/// Drops what the game data no longer knows: cards with no data and gone generated rewards.
	/// Relics, covenants and mutators are checked as they load.
	/// </summary>
	public void Sanitize(AllGameData allGameData)
	{
		deckState.RemoveAll(cardState => cardState == null || allGameData.FindCardData(cardState.GetCardDataID()) == null);
		cachedDeckState.RemoveAll(cardState => cardState == null);
		blessings.RemoveAll(relicState => relicState == null || string.IsNullOrEmpty(relicState.GetRelicDataID()));
		grantableCardRewards.RemoveAll(string.IsNullOrEmpty);
		grantableRelicRewards.RemoveAll(string.IsNullOrEmpty);
		grantableEnhancerRewards.RemoveAll(string.IsNullOrEmpty);
		storyEvents.RemoveAll(eventState => eventState == null);
		followupEvents.RemoveAll(eventState => eventState == null);
		merchantGoods.RemoveAll(good => good == null);
	}

	// Gold, pyre and the dragon's hoard

	public int GetGold() => gold;

	public void SetGold(int setGold)
	{
		gold = Math.Max(0, setGold);
	}

	public int GetTowerHP() => towerHP;

	public void SetTowerHP(int setTowerHP)
	{
		towerHP = setTowerHP;
	}

	/// <summary>
	/// The pyre's health at the start of each battle, oldest first.
	/// </summary>
	public List<int> GetTowerHPOverTime() => towerHPOverTime;

	public void RecordTowerHP()
	{
		towerHPOverTime.Add(towerHP);
	}

	public int GetDragonsHoard() => dragonsHoard;

	public void SetDragonsHoard(int amount)
	{
		dragonsHoard = Math.Max(0, amount);
	}

	public void SetDragonsHoardCap(int cap)
	{
		dragonsHoardCap = cap;
	}

	// The map

	public RunState GetRunState() => runState;

	public void SetCurrentBranch(int branch)
	{
		currentBranch = branch;
	}

	public RandomState GetRandomState() => randomState;

	public ReplayData GetReplayData() => replayData;

	// Time

	public TimeSpan GetRunTime() => TimeSpan.FromTicks(runTimeTicks);

	public void UpdateRunTime(TimeSpan elapsed)
	{
		runTimeTicks += elapsed.Ticks;
	}

	public void SetDailyChallengeStartDate(DateTime startDate)
	{
		dailyChallengeStartDate = startDate.ToUniversalTime().ToString("o");
	}

	public bool WasDevCheatUsed() => wasDevCheatUsed;

	public void SetWasDevCheatUsed(bool used)
	{
		wasDevCheatUsed = used;
	}

	// Cards

	public List<CardState> GetDeckState() => deckState;

	public List<CardState> GetCachedDeckState() => cachedDeckState;

	/// <summary>
	/// Keeps a copy of the deck as it is now (the deck the run ends with), for mastery after the
	/// deck itself has been cleared.
	/// </summary>
	public void CacheDeckState()
	{
		cachedDeckState.Clear();
		cachedDeckState.AddRange(deckState);
	}

	public List<CardState> GetMergedCardStates() => mergedCardStates;

	public List<CardState> GetGraftedCardStates() => graftedCardStates;

	public List<CardState> GetBoxedCardStates() => boxedCardStates;

	public CardState GetEventCachedCardState() => hasEventCachedCardState ? eventCachedCardState : null;

	public void SetEventCachedCardState(CardState cardState)
	{
		eventCachedCardState = cardState;
		hasEventCachedCardState = cardState != null;
	}

	public void SetAbilityPermanentlyDisabled(string abilityCardDataId)
	{
		if (!permanentlyDisabledAbilityIds.Contains(abilityCardDataId))
		{
			permanentlyDisabledAbilityIds.Add(abilityCardDataId);
		}
	}

	public bool HasAbilityBeenPermanentlyDisabled(string abilityCardDataId) => permanentlyDisabledAbilityIds.Contains(abilityCardDataId);

	public void ResetPermanentlyDisabledAbilities()
	{
		permanentlyDisabledAbilityIds.Clear();
	}

	// Relics, covenants and mutators

	public List<RelicState> GetBlessings() => blessings;

	public RelicPersistentState GetRelicPersistentState() => relicPersistentState;

	public List<CovenantState> GetCovenants() => covenants;

	public List<MutatorState> GetMutators() => mutators;

	public T GetDlcSaveData<T>(DLC dlc) where T : class, IDlcSaveData
	{
		foreach (IDlcSaveData dlcSaveData in dlcSaveDatas)
		{
			if (dlcSaveData.GetDlc() == dlc && dlcSaveData is T typed)
			{
				return typed;
			}
		}
		return null;
	}

	// Stats

	public RunStats GetRunStats() => runStats;

	public void IncrementRunStat(RunStat.StatType statType, int value, string subType)
	{
		runStats.Increment(statType, value, subType);
	}

	/// <summary>
	/// Records a best: the stored value only ever goes up.
	/// </summary>
	public void SetRunStat(RunStat.StatType statType, int value, string subType)
	{
		runStats.SetRunStatValue(statType, value, subType);
	}

	public int GetRunStat(RunStat.StatType statType, string subType)
	{
		return runStats.GetValue(statType, subType);
	}

	/// <summary>
	/// Sums the score of every battle fought; a run that isn't endless adds the gold bonus for the
	/// gold kept at the distance reached.
	/// </summary>
	public int GetScore(BalanceData balanceData, bool isEndlessRun)
	{
		ScoringData scoringData = balanceData.GetScoringData();
		int total = 0;
		foreach (CompletedBattleRecord record in completedBattles)
		{
			if (record.HasScoreEvent())
			{
				total += scoringData.GetScoreForEvent(record.scoreEvent);
			}
		}
		if (!isEndlessRun)
		{
			total += scoringData.GetScoreForGold(gold, runState.GetCurrentDistance());
		}
		return total;
	}

	/// <summary>
	/// How the run ended, read from the battles of the current loop: the last distance of the map
	/// is the true final boss's and the one before it the final boss's. Winning the final boss is
	/// a victory, winning the true final boss a true final boss victory, and losing to the true
	/// final boss still a victory, flagged as a true final boss loss.
	/// </summary>
	public SaveManager.VictoryType GetVictoryTypeAfterGameOver(BalanceData balanceData, out bool isTfbLoss)
	{
		isTfbLoss = false;
		int runLength = runState.GetRunLength();
		if (!IsTrueFinalBossDistance(balanceData, runLength - 1))
		{
			CompletedBattleRecord lastRecord = FindBattleRecord(runLength - 1);
			return lastRecord != null && lastRecord.WonBattle() ? SaveManager.VictoryType.Victory : SaveManager.VictoryType.None;
		}
		CompletedBattleRecord trueFinalBossRecord = FindBattleRecord(runLength - 1);
		if (trueFinalBossRecord != null && trueFinalBossRecord.HasScoreEvent())
		{
			if (trueFinalBossRecord.WonBattle())
			{
				return SaveManager.VictoryType.TrueFinalBoss;
			}
			isTfbLoss = true;
			return SaveManager.VictoryType.Victory;
		}
		CompletedBattleRecord finalBossRecord = FindBattleRecord(runLength - 2);
		return finalBossRecord != null && finalBossRecord.WonBattle() ? SaveManager.VictoryType.Victory : SaveManager.VictoryType.None;
	}

	/// <summary>
	/// Whether the battle at this distance of the run is a true final boss fight.
	/// </summary>
	public bool IsTrueFinalBossDistance(BalanceData balanceData, int distance)
	{
		int scenarioIndex = runState.GetScenarioIndex(distance);
		if (distance < 0 || scenarioIndex == RunState.INVALID_INDEX)
		{
			return false;
		}
		List<ScenarioData> scenarios = new List<ScenarioData>();
		balanceData.GetRunData().GetDistanceData(distance).GetAllScenarioDatas(scenarios);
		SpawnPatternData spawnPattern = scenarioIndex < scenarios.Count ? scenarios[scenarioIndex].GetSpawnPattern() : null;
		return spawnPattern != null && spawnPattern.GetBossType() == SpawnPatternData.BossType.TrueFinalBoss;
	}

	private CompletedBattleRecord FindBattleRecord(int battleIndex)
	{
		for (int i = completedBattles.Count - 1; i >= 0; i--)
		{
			CompletedBattleRecord record = completedBattles[i];
			if (record.battleIndex == battleIndex && record.loopIndex == runState.GetLoopIndex())
			{
				return record;
			}
		}
		return null;
	}

	// Rewards

	public List<string> GetGrantableCardRewards() => grantableCardRewards;

	public List<string> GetGrantableRelicRewards() => grantableRelicRewards;

	public List<string> GetGrantableEnhancerRewards() => grantableEnhancerRewards;

	/// <summary>
	/// Keeps a reward made during the run (drawn from a pool) as JSON, by the kind it is loaded
	/// back as.
	/// </summary>
	public void SaveGeneratedGrantableReward<T>(T data) where T : GrantableRewardData, IGrantableDataFromFileLoadable
	{
		data.SetIdFromData();
		string json = JsonUtility.ToJson(data);
		if (data is EnhancerRewardData)
		{
			grantableEnhancerRewards.Add(json);
		}
		else if (data is RelicRewardData)
		{
			grantableRelicRewards.Add(json);
		}
		else
		{
			grantableCardRewards.Add(json);
		}
	}

	public IReadOnlyList<string> GetObtainedUniqueEndlessRewards() => obtainedUniqueEndlessRewards;

	public void MarkEndlessRewardAsObtained(string rewardId)
	{
		if (!obtainedUniqueEndlessRewards.Contains(rewardId))
		{
			obtainedUniqueEndlessRewards.Add(rewardId);
		}
	}

	public bool HasMerchantGood(MerchantGoodState good, out MerchantGoodState existing)
	{
		existing = merchantGoods.Find(saved => saved.IsSameGood(good));
		return existing != null;
	}

	public List<MerchantGoodState> GetMerchantGoods(RewardState.Location location)
	{
		return merchantGoods.FindAll(good => good.IsOnSaleAt(location));
	}

	public void AddMerchantGood(MerchantGoodState good)
	{
		merchantGoods.Add(good);
	}

	public void LoadMerchantGoodsFromFile(SaveManager saveManager)
	{
		AllGameData allGameData = saveManager.GetAllGameData();
		for (int i = merchantGoods.Count - 1; i >= 0; i--)
		{
			if (!merchantGoods[i].LoadFromFile(allGameData, saveManager))
			{
				Log.Warning(LogGroups.Save, $"Failed to find merchant good {merchantGoods[i].RewardDataId} while loading save file.");
				merchantGoods.RemoveAt(i);
			}
		}
	}

	// Story events

	public bool HasStoryEvent(StoryEventData eventData)
	{
		return storyEvents.Exists(eventState => eventState.StoryEventDataId == eventData.GetID());
	}

	public bool HasStoryEvent(StoryEventState eventState, out StoryEventState savedEventState)
	{
		savedEventState = storyEvents.Find(saved => saved.IsSameEvent(eventState));
		return savedEventState != null;
	}

	public void AddStoryEvent(StoryEventState eventState)
	{
		storyEvents.Add(eventState);
	}

	public bool HasFollowupEvent(StoryEventData eventData)
	{
		return followupEvents.Exists(eventState => eventState.StoryEventDataId == eventData.GetID());
	}

	public void AddFollowupEvent(FollowupEventState eventState)
	{
		followupEvents.Add(eventState);
	}

	public void RemoveFollowupEvent(StoryEventData eventData)
	{
		followupEvents.RemoveAll(eventState => eventState.StoryEventDataId == eventData.GetID());
	}

	/// <summary>
	/// The follow-ups queued in this run, in the order they were queued.
	/// </summary>
	public List<FollowupEventState> GetActiveFollowupEvents()
	{
		return followupEvents;
	}

	public void LoadStoryEventsFromFile(AllGameData allGameData, SaveManager saveManager)
	{
		for (int i = storyEvents.Count - 1; i >= 0; i--)
		{
			if (!storyEvents[i].LoadFromFile(allGameData))
			{
				Log.Warning(LogGroups.Save, $"Failed to find story event {storyEvents[i].StoryEventDataId} while loading save file.");
				storyEvents.RemoveAt(i);
			}
		}
		for (int i = followupEvents.Count - 1; i >= 0; i--)
		{
			if (!followupEvents[i].LoadFromFile(allGameData))
			{
				Log.Warning(LogGroups.Save, $"Failed to find follow-up event {followupEvents[i].StoryEventDataId} while loading save file.");
				followupEvents.RemoveAt(i);
			}
		}
	}

	// Trials and bosses

	public void SetupTrial(string trialDataId, int distance, int rewardIndex)
	{
		trials.RemoveAll(trial => trial.Distance == distance);
		trials.Add(new TrialInfo(trialDataId, distance, rewardIndex));
	}

	public TrialInfo GetTrialInfo(int distance)
	{
		return trials.Find(trial => trial.Distance == distance);
	}

	/// <summary>
	/// The trial of the current battle, or null when there is none, or (with onlyIfEnabled) when
	/// the player hasn't taken it on.
	/// </summary>
	public TrialData GetTrialData(AllGameData allGameData, bool onlyIfEnabled = true)
	{
		if (onlyIfEnabled && !trialEnabled)
		{
			return null;
		}
		TrialInfo trialInfo = CurrentTrialInfo;
		if (trialInfo == null || !trialInfo.HasTrial)
		{
			return null;
		}
		return allGameData.FindTrialData(trialInfo.TrialDataId);
	}

	public bool GetTrialEnabled() => trialEnabled;

	public void SetTrialEnabled(bool enabled)
	{
		trialEnabled = enabled;
	}

	public bool IsTitanTrialEnabled() => titanTrialEnabled;

	public void SetTitanTrialEnabled(bool enabled)
	{
		titanTrialEnabled = enabled;
	}

	/// <summary>
	/// Picks one trial of the list on the trial stream; null for an empty or missing list.
	/// </summary>
	public TrialData GetRandomTrialDataFromList(TrialDataList trialDataList, AllGameData allGameData)
	{
		IReadOnlyList<TrialData> trialDatas = trialDataList != null ? trialDataList.GetTrialDatas() : null;
		if (trialDatas == null || trialDatas.Count == 0)
		{
			return null;
		}
		return trialDatas[RandomManager.Range(0, trialDatas.Count, RngId.Trials)];
	}

	public void AddGeneratedBoss(string characterDataId, int distance)
	{
		generatedBosses.RemoveAll(boss => boss.distance == distance);
		generatedBosses.Add(new GeneratedBoss { distance = distance, characterDataId = characterDataId });
	}

	public string GetGeneratedBossId(int distance)
	{
		return generatedBosses.Find(boss => boss.distance == distance)?.characterDataId;
	}

	// Unlocks

	public IReadOnlyList<UnlockProgress> GetUnlockProgressAtStartOfRun() => unlockProgressAtStartOfRun;

	public void SetUnlockProgressAtStartOfRun(List<UnlockProgress> progress)
	{
		unlockProgressAtStartOfRun = new List<UnlockProgress>(progress);
	}

	// The crossover event

	/// <summary>
	/// Rolls which of the event's card filters this run uses.
	/// </summary>
	public void GenerateInscryptionEventPath()
	{
		inscryptionPathFilters = RandomManager.Range(0, 4, RngId.SetupRun);
	}

	public void CompleteInscryptionEvent()
	{
		inscryptionEventSuccess = true;
	}
}
