using System.Collections.Generic;
using LansaLix;
using LansaLix.Logging;

/// <summary>
/// The player's progress kept across runs, as the run sees it: clan levels and XP, tracked values,
/// one-time messages, room cosmetics, and starting a run.
/// </summary>
public sealed partial class SaveManager
{
	/// <summary>
	/// The train's floors below the pyre room, each of which can wear a room cosmetic.
	/// </summary>
	public const int NumTrainFloors = 3;

	public int GetTrackedValue(MetagameSaveData.TrackedValue trackedValue)
	{
		return metagameSaveData.GetTrackedValue(trackedValue);
	}

	public bool HasSeenOneTimeMessage(OneTimeMessage message)
	{
		return metagameSaveData.HasSeenOneTimeMessage(message);
	}

	public bool MarkOneTimeMessageComplete(OneTimeMessage message)
	{
		bool changed = metagameSaveData.MarkOneTimeMessageComplete(message);
		if (changed)
		{
			StartSavingMetagame();
		}
		return changed;
	}

	public bool GetHasSeenFtueScenario()
	{
		return metagameSaveData.GetHasSeenFtueScenario();
	}

	/// <summary>
	/// The tutorial counts as seen once the player got past its first battle, or (when the run
	/// is over) whenever a tutorial run ends.
	/// </summary>
	public void SetFtueScenarioSeenIfAdvanced(bool requireBattleWon)
	{
		if (!IsFtueRun || metagameSaveData.GetHasSeenFtueScenario())
		{
			return;
		}
		if (!requireBattleWon || GetNumBattlesWon() > 0)
		{
			metagameSaveData.SetHasSeenFtueScenario();
			StartSavingMetagame();
		}
	}

	// Clan levels

	public bool AllowXpGain()
	{
		return GetRunType().AllowXPGain() && !IsFtueRun;
	}

	public int GetClassLevelInMetagame(string classId)
	{
		return metagameSaveData.GetLevel(classId);
	}

	public int GetClassXP(string classId)
	{
		return metagameSaveData.GetXP(classId);
	}

	public int GetMainClassLevelInMetagame()
	{
		return GetClassLevelInMetagame(ActiveSaveData?.GetMainClassID());
	}

	public int GetSubClassLevelInMetagame()
	{
		return GetClassLevelInMetagame(ActiveSaveData?.GetSubClassID());
	}

	public int GetMainClassXP()
	{
		return GetClassXP(ActiveSaveData?.GetMainClassID());
	}

	public int GetSubClassXP()
	{
		return GetClassXP(ActiveSaveData?.GetSubClassID());
	}

	/// <summary>
	/// With checkForMasterUpgrade the clan must also have reached its highest level.
	/// </summary>
	public bool IsClassUnlockedInMetagame(ClassData classData, bool checkForMasterUpgrade = false)
	{
		if (classData == null || !metagameSaveData.IsClassUnlocked(classData, this))
		{
			return false;
		}
		return !checkForMasterUpgrade || metagameSaveData.GetLevel(classData.GetID()) >= GetBalanceData().GetMaximumClassLevel();
	}

	/// <summary>
	/// A clan earns the run's score as XP, scaled by whether it was the main clan; each level
	/// reached is announced.
	/// </summary>
	private void AddXPToClass(string classId, int xp, bool isMainClass)
	{
		if (string.IsNullOrEmpty(classId))
		{
			return;
		}
		ClassData classData = FindClassData(classId);
		if (classData == null || !metagameSaveData.IsClassUnlocked(classData, this))
		{
			return;
		}
		int level = metagameSaveData.GetLevel(classId);
		int prevLevel = level;
		int classXp = metagameSaveData.GetXP(classId) + UnityEngine.Mathf.RoundToInt(xp * GetBalanceData().GetClanXpFactor(isMainClass));
		GetBalanceData().ApplyClassXP(ref level, ref classXp);
		metagameSaveData.SetLevelAndXP(classId, level, classXp);
		if (level > prevLevel)
		{
			metagameSaveData.AddChecklistChange(new ChecklistChangeData
			{
				feature = ChecklistFeature.ClassLevel,
				mainClassId = classId,
				oldValue = prevLevel,
				newValue = level
			});
			AnalyticsTrackClassLevelUp(classId, level);
		}
		xpChangeSignal.Dispatch();
	}

	// Room cosmetics

	public RoomData GetDefaultRoomData()
	{
		foreach (RoomData roomData in allGameData.GetAllRoomData())
		{
			if (!roomData.GetIsPyreRoom() && roomData.GetUnlockCriteria().GetUnlockCondition() == MetagameSaveData.TrackedValue.None)
			{
				return roomData;
			}
		}
		return null;
	}

	/// <summary>
	/// A floor wearing a cosmetic the player no longer has (a DLC room, say) goes back to the
	/// default room.
	/// </summary>
	private void RefreshEquippedRoomCosmetics()
	{
		for (int floorIndex = 0; floorIndex < NumTrainFloors; floorIndex++)
		{
			string roomDataId = metagameSaveData.GetEquippedRoomCosmetic(floorIndex);
			if (!string.IsNullOrEmpty(roomDataId) && !metagameSaveData.HasUnlockedRoomCosmetic(roomDataId))
			{
				metagameSaveData.SetEquippedGlobalRoomCosmetic(floorIndex, string.Empty);
			}
		}
	}

	// Starting a run

	/// <summary>
	/// Replaces the save of this run type with a new run from the starting conditions (the run's
	/// clans, covenant, pyre heart and so on) and sets it up: its covenants and mutators, starting
	/// gold and full pyre health, then the map; the start-of-run relics deal the starting deck.
	/// </summary>
	public void StartNewRun(RunType runType, string sharecode, StartingConditions startingConditions)
	{
		ResetSave(runType, sharecode);
		if (ActiveSaveData == null)
		{
			return;
		}
		if (startingConditions.Seed == 0)
		{
			startingConditions.SetSeed(RandomManager.Range(1, int.MaxValue, RngId.NonDeterministic));
		}
		ActiveSaveData.Init(startingConditions, runType);
		if (!runType.DoesConsiderAllClansUnlocked())
		{
			// The run starts from the player's progress in the metagame.
			ActiveSaveData.SetClassLevelsAndUnlocks(CreateStartingConditionClassLevels(classData => GetClassLevelInMetagame(classData.GetID()),
				classData => IsClassUnlockedInMetagame(classData), metagameSaveData.IsFeatureUnlocked(MetagameSaveData.UnlockedFeature.TrueFinalBoss)));
		}
		if (platformServices != null)
		{
			ActiveSaveData.SetPlayerIdentity(platformServices.GetPlayerUniquePlatformID(), platformServices.GetPlayerDisplayName(), AppManager.BuildVersion);
		}
		RandomManager.Init(ActiveSaveData.GetRandomState(), this);
		InitializeNewRunState();
		DealStartingDeck();
		SetupRun();
		SetGameSequence(SaveData.GameSequence.StartOfRun);
		RestartRunTimeAccumulator();
		Save();
		StartSavingMetagame();
	}

	/// <summary>
	/// The deck the run starts from, before the start-of-run relics purge or add to it: the main
	/// clan's starter cards and chosen champion, then the allied clan's starter cards, each starter
	/// card upgraded by its clan's starter upgrade.
	/// </summary>
	private void DealStartingDeck()
	{
		ClassData mainClass = GetMainClass();
		if (mainClass == null)
		{
			return;
		}
		AddStarterCards(mainClass);
		AddCardToDeck(mainClass.GetChampionCard(GetMainChampionIndex()), showRewardAnimation: false);
		if (GetSubClass() != null)
		{
			AddStarterCards(GetSubClass());
		}
	}

	private void AddStarterCards(ClassData classData)
	{
		foreach (CardData card in classData.GetAllStarterCards())
		{
			CardStateModifiers modifiers = null;
			if (classData.GetStarterCardUpgrade() != null)
			{
				CardUpgradeState upgradeState = new CardUpgradeState();
				upgradeState.Setup(classData.GetStarterCardUpgrade());
				modifiers = new CardStateModifiers();
				modifiers.AddUpgrade(upgradeState, null);
			}
			AddCardToDeck(card, modifiers, showRewardAnimation: false);
		}
	}

	/// <summary>
	/// Gives a run that has just been made from its starting conditions what it starts with: the
	/// covenants up to its covenant level, its covenants and mutators in play, the starting gold
	/// (on top of any a start-of-run relic gave) and the pyre heart at full health. SetupNodes
	/// runs it too, so a run made by other means gets it as well; it happens once per run.
	/// </summary>
	private void InitializeNewRunState()
	{
		SaveData saveData = ActiveSaveData;
		if (saveData == null || saveData.IsRunStarted() || saveData.IsEndless())
		{
			return;
		}
		saveData.MarkRunStarted();

		List<string> covenantIds = saveData.GetCovenantIDs();
		for (int level = 1; level <= saveData.GetAscensionLevel(); level++)
		{
			CovenantData covenantData = allGameData.GetAscensionCovenantForLevel(level);
			if (covenantData != null && !covenantIds.Contains(covenantData.GetID()))
			{
				covenantIds.Add(covenantData.GetID());
			}
		}
		if (saveData.GetCovenants().Count == 0)
		{
			LoadCovenantsFromFile();
		}
		if (saveData.GetMutators().Count == 0)
		{
			LoadMutatorsFromFile();
		}

		saveData.SetGold(saveData.GetGold() + GetBalanceData().GetStartingGold());
		SetActiveSavePyreCharacter(saveData.GetPyreCharacterId(), saveData.GetStartingConditions().IsRandomPyreHeart ? "random" : string.Empty);
		metagameSaveData.SetClassSelectState(saveData.GetStartingConditionsCopy());
	}
}
