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
	private const int NumTrainFloors = 3;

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
	/// clans, covenant, pyre heart and so on): starting gold, the pyre at full health, the
	/// covenants of the chosen level and the mutators; SetupRun then builds the map and the
	/// start-of-run relics deal the starting deck.
	/// </summary>
	public void StartNewRun(RunType runType, string sharecode, StartingConditions startingConditions)
	{
		ResetSave(runType, sharecode);
		SaveData saveData = ActiveSaveData;
		if (saveData == null)
		{
			return;
		}
		if (startingConditions.Seed == 0)
		{
			startingConditions.SetSeed(RandomManager.Range(1, int.MaxValue, RngId.NonDeterministic));
		}
		for (int level = 1; level <= startingConditions.AscensionLevel; level++)
		{
			CovenantData covenantData = allGameData.GetAscensionCovenantForLevel(level);
			if (covenantData != null && !startingConditions.Covenants.Contains(covenantData.GetID()))
			{
				startingConditions.Covenants.Add(covenantData.GetID());
			}
		}
		saveData.Init(startingConditions, runType);
		if (platformServices != null)
		{
			saveData.SetPlayerIdentity(platformServices.GetPlayerUniquePlatformID(), platformServices.GetPlayerDisplayName(), AppManager.BuildVersion);
		}
		saveData.SetGold(GetBalanceData().GetStartingGold());
		RandomManager.Init(saveData.GetRandomState(), this);

		mutableRules = new MutableRules();
		LoadMutatorsFromFile();
		LoadCovenantsFromFile();
		SetActiveSavePyreCharacter(startingConditions.PyreCharacterId, startingConditions.IsRandomPyreHeart ? "random" : string.Empty);

		metagameSaveData.SetClassSelectState(startingConditions);
		SetupRun();
		SetGameSequence(SaveData.GameSequence.StartOfRun);
		RestartRunTimeAccumulator();
		Save();
		StartSavingMetagame();
	}
}
