/*
 * Tuning values kept in a Unity asset and read through getters, most of which return one field;
 * lists and nested setting classes are handed out as the stored objects, so a caller that changes
 * one changes the data every later caller reads. The methods with logic derive class levels from
 * classXpRequiredPerLevel: the cap is the initial level plus the list's length, and entry i holds
 * the XP for leaving level initial + i. HasNextClassLevel and GetXPRequiredForNextClassLevel rest
 * on that cap, and ApplyClassXP and GetXPRequiredForMaxClassLevel loop over them. Team-keyed
 * getters return the hero value for Heroes and the monster value otherwise.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's tuning numbers: energy, hand size, class levels, timings and the lists of content
/// that the rules treat specially.
/// </summary>
[CreateAssetMenu(fileName = "BalanceData", menuName = "Hades/BalanceData", order = 2502)]
public sealed class BalanceData : GameData
{
	/// <summary>
	/// Combat pauses and speeds in seconds; the save manager picks the normal or the fast set.
	/// </summary>
	[Serializable]
	public sealed class TimingData
	{
		/// <summary>
		/// Read as a set through GetTimingData, which returns the normal or the fast instance; a
		/// field left at 0 in the fast instance reads as 0 in fast mode, not as its normal value.
		/// </summary>
		public float PreBattlePause;
		public float BackgroundFadeTime;
		public float CharacterSpawnPause;
		public float CharacterTriggerPreFire;
		public float CharacterTriggerPostFire;
		public float HitReactTime;
		public float MonsterTeamBeginTurnTrigger;
		public float MonsterTeamTurnEnd;
		public float MovementTime;
		public float MultiAttackDelay;
		public float NoAttackPause;
		public float PyreProjectileSpeed;
		public float RelicEffectPreFire;
		public float RelicEffectPostFire;
		public float RelicEffectSpawnUnitStartOfCombatSuccessiveUnitsDelay;
		public float RoomActionPause;
		public float RoomCombatPause;
		public float StatusEffectTriggered;
		public float TeleportTime;
		public float UnitAttackDuration;
		public float UnitAttackWindUpDuration;
		public float UnitCombatDeathPause;
		public float UnitProjectileSpeed;
		public float HeroAscensionPause;
		public float BossDeathSlideDuration;
		public float CharacterDeathSlideDuration;
	}

	/// <summary>
	/// A single instance, returned by GetAnimationTimingData; unlike TimingData, these values have
	/// no fast variant.
	/// </summary>
	[Serializable]
	public sealed class AnimationTimingData
	{
		public bool allowDissolveDuringTfbDeath;
		public float bossKillDeathPause;
		public float cardDrawAnimationDelay;
		public float cardDrawAnimationDuration;
		public float cardFrozenAnimationDuration;
		public float cardSpawnAnimationDelay;
		public float cardTreasureDiscardDelayDuration;
		public float cardTriggerDiscardDelayDuration;
		public float characterDeathDissolveDuration;
		public int damageShakeSmallBucketMin;
		public int damageShakeMediumBucketMin;
		public int damageShakeLargeBucketMin;
		public float gameOverScoreTweenDuration;
		public float gameOverTimeBetweenTweens;
		public float gameOverXpTweenDuration;
		public float handDiscardAnimationDelay;
		public float killCamHoldDuration;
		public float killCamTrueFinalBossHoldDuration;
		public float pyrekillCamHoldDuration;
		public float mixDelayAfterEffect;
		public float preDiscardReservePause;
		public float postDiscardReservePause;
		public float postTfbDeathAnimationPause;
		public float relentlessEnemyRoomDestroyWindup;
		public float relentlessEnemyRoomDestroyAttackDuration;
	}

	/// <summary>
	/// Also a single instance, returned by GetCharacterAnimationData whatever the speed setting.
	/// </summary>
	[Serializable]
	public sealed class CharacterAnimationData
	{
		public float backgroundFadeAlpha;
		public float backgroundFadeDetailsAlpha;
		public float backgroundFadeDistZ;
		public float backgroundGrayscale;
		public float deathSlideDist;
		public float hitReactBackDist;
		public float hitReactBackTimePct;
		public float teleportBossWorldX;
		public float teleportTowerWorldX;
	}

	[Serializable]
	public sealed class ChecklistChangeAnimationTiming
	{
		public float changeAnimationSpacing;
	}

	/// <summary>
	/// Gold handed out for skipping a draft, by the kind of draft.
	/// </summary>
	[Serializable]
	public sealed class GoldForSkippingRewardsData
	{
		public int cardDraft;
	}

	/// <summary>
	/// From the given distance on, the true final boss may be faced; the story event offers the
	/// choice and the reward is what beating it grants.
	/// </summary>
	[Serializable]
	public sealed class TrueFinalBossUnlockInfo
	{
		/// <summary>
		/// Private serialized fields behind getter-only properties: the values come from the
		/// editor, and code can only read them.
		/// </summary>
		[SerializeField]
		private int distance;

		[SerializeField]
		private StoryEventData storyEvent;

		[SerializeField]
		private GrantableRewardData reward;

		[SerializeField]
		private int numTitanTrialsRequired;

		public int Distance => distance;

		public int NumTitanTrialsRequired => numTitanTrialsRequired;

		public StoryEventData StoryEvent => storyEvent;

		public GrantableRewardData Reward => reward;
	}

	/// <summary>
	/// Returned behind a read-only interface by GetClassDatas and counted by era in GetNumClasses.
	/// </summary>
	[SerializeField]
	private List<ClassData> classDatas = new List<ClassData>();

	[SerializeField]
	private List<CharacterData> pyreHeartCharacterDatas = new List<CharacterData>();

	[SerializeField]
	private List<SpChallengeData> spChallenges = new List<SpChallengeData>();

	[SerializeField]
	private RunData runData;

	[SerializeField]
	private ScoringData scoringData;

	[SerializeField]
	private StatusEffectsDisplayData statusEffectsDisplayData;

	[SerializeField]
	private ElixirConfigurationData elixirConfigurationData;

	[SerializeField]
	private RelicData endlessScalingSins;

	/// <summary>
	/// These initializers are only the values a newly created asset starts with; the values
	/// serialized in the asset replace them on load.
	/// </summary>
	[SerializeField]
	private int startOfTurnEnergy = 3;

	[SerializeField]
	private int startOfDeploymentPhaseEnergy;

	[SerializeField]
	private int maxEnergy = 99;

	[SerializeField]
	private int maxHandSize = 10;

	[SerializeField]
	private int startOfTurnCards = 5;

	[SerializeField]
	private int startingGold;

	[SerializeField]
	private int characterCapacityPerFloor = 5;

	/// <summary>
	/// Spawn point counts are kept per team; GetNumSpawnPointsPerFloor picks between this field and
	/// the monster field.
	/// </summary>
	[SerializeField]
	private int heroSpawnPointsPerFloor = 4;

	[SerializeField]
	private int monsterSpawnPointsPerFloor = 4;

	[SerializeField]
	private int numUndosPerTurn;

	[SerializeField]
	private int numRestartsPerBattle;

	[SerializeField]
	private int championUpgradesShown = 2;

	/// <summary>
	/// Indexed directly by champion index, so the list order must match the champions' order.
	/// </summary>
	[SerializeField]
	[Tooltip("Clan level needed for each champion, by champion index.")]
	private List<int> championUnlockLevels = new List<int>();

	[SerializeField]
	private int numRunsNonRandomBoss;

	/// <summary>
	/// Its length sets the level cap: with n entries, the maximum level is the initial level plus
	/// n.
	/// </summary>
	[SerializeField]
	[Tooltip("XP needed to go from each level to the next, starting at level 1.")]
	private List<int> classXpRequiredPerLevel = new List<int>();

	/// <summary>
	/// Chosen by GetClanXpFactor: this one for the main clan, subClanXpFactor for any other.
	/// </summary>
	[SerializeField]
	private float mainClanXpFactor = 1f;

	[SerializeField]
	private float subClanXpFactor = 0.5f;

	[SerializeField]
	private int scoringBonusWaves;

	[SerializeField]
	private int scoringHellforgedBossWaves;

	[SerializeField]
	private int relentlessIterationsUntilNotification = 1;

	[SerializeField]
	private int chanceOfOptionalOutpostDialogue;

	[SerializeField]
	private int distanceOfTrueFinalBossStoryEvent;

	/// <summary>
	/// Searched for an exact distance and the first match is returned, so with two entries for one
	/// distance only the first is ever found.
	/// </summary>
	[SerializeField]
	private List<TrueFinalBossUnlockInfo> trueFinalBossUnlockInfos = new List<TrueFinalBossUnlockInfo>();

	[SerializeField]
	private float heroSweepProjectileEndWorldX;

	[SerializeField]
	private float monsterSweepProjectileEndWorldX;

	[SerializeField]
	private float dialogueMusicCrossFadeTimeSecs = 1f;

	[SerializeField]
	private float fastDialogueMultiplier = 2f;

	[SerializeField]
	private float musicStartAfterLoadScreenCrossFadeTimeSecs = 0.75f;

	[SerializeField]
	private float musicStartAfterLoadScreenDelayTimeLongSecs = 0.75f;

	[SerializeField]
	private float musicStopBeforeLoadScreenCrossFadeTimeSecs = 0.75f;

	[SerializeField]
	private List<CardData> cardsThatResolveSimultaneouslyOnUnplayed = new List<CardData>();

	[SerializeField]
	private List<CardTriggerType> disallowedDeploymentPhaseCardTriggers = new List<CardTriggerType>();

	[SerializeField]
	private List<CharacterTriggerData.Trigger> disallowedDeploymentPhaseCharacterTriggers = new List<CharacterTriggerData.Trigger>();

	[SerializeField]
	private TimingData timingData = new TimingData();

	/// <summary>
	/// Returned instead of timingData when GetTimingData is asked for the fast set.
	/// </summary>
	[SerializeField]
	private TimingData fastTimingData = new TimingData();

	[SerializeField]
	private AnimationTimingData animationTimingData = new AnimationTimingData();

	[SerializeField]
	private CharacterAnimationData characterAnimationData = new CharacterAnimationData();

	[SerializeField]
	private ChecklistChangeAnimationTiming checklistAnimationTimingData = new ChecklistChangeAnimationTiming();

	[SerializeField]
	private GoldForSkippingRewardsData goldForSkippingRewards = new GoldForSkippingRewardsData();

	public IReadOnlyList<ClassData> GetClassDatas()
	{
		return classDatas;
	}

	/// <summary>
	/// Classes of the given era or an earlier one; All counts every class.
	/// </summary>
	public int GetNumClasses(ClassData.ClanEra maxEra)
	{
		// Era comparison uses the enums' underlying values: a class counts when its era value is
		// at most maxEra's, and the All value skips the comparison.
		int count = 0;
		foreach (ClassData classData in classDatas)
		{
			if (maxEra == ClassData.ClanEra.All || classData.GetClanEra() <= maxEra)
			{
				count++;
			}
		}
		return count;
	}

	public IReadOnlyList<CharacterData> GetPyreHeartCharacterDatas()
	{
		return pyreHeartCharacterDatas;
	}

	public List<SpChallengeData> GetSpChallenges()
	{
		return spChallenges;
	}

	public RunData GetRunData()
	{
		return runData;
	}

	public ScoringData GetScoringData()
	{
		return scoringData;
	}

	public StatusEffectsDisplayData GetStatusEffectsDisplayData()
	{
		return statusEffectsDisplayData;
	}

	public ElixirConfigurationData GetElixirConfigurationData()
	{
		return elixirConfigurationData;
	}

	public RelicData GetEndlessScalingSins()
	{
		return endlessScalingSins;
	}

	public int GetStartOfTurnEnergy()
	{
		return startOfTurnEnergy;
	}

	public int GetStartOfDeploymentPhaseEnergy()
	{
		return startOfDeploymentPhaseEnergy;
	}

	public int GetMaxEnergy()
	{
		return maxEnergy;
	}

	public int GetMaxHandSize()
	{
		return maxHandSize;
	}

	public int GetStartOfTurnCards()
	{
		return startOfTurnCards;
	}

	public int GetStartingGold()
	{
		return startingGold;
	}

	public int GetCharacterCapacityPerFloor()
	{
		return characterCapacityPerFloor;
	}

	public int GetNumSpawnPointsPerFloor(Team.Type team)
	{
		// Any team value other than Heroes gets the monster count.
		return team == Team.Type.Heroes ? heroSpawnPointsPerFloor : monsterSpawnPointsPerFloor;
	}

	public int GetNumUndosPerTurn()
	{
		return numUndosPerTurn;
	}

	public int GetNumRestartsPerBattle()
	{
		return numRestartsPerBattle;
	}

	public int GetChampionUpgradesShown()
	{
		return championUpgradesShown;
	}

	/// <summary>
	/// The clan level that unlocks a champion; champions past the list are never unlocked.
	/// </summary>
	public int GetChampionUnlockLevel(int championIndex)
	{
		// Out-of-range indices, negative ones included, return int.MaxValue, which no lower clan
		// level reaches; with levels {2, 5}, index 1 gives 5 and index 2 gives int.MaxValue.
		if (championIndex < 0 || championIndex >= championUnlockLevels.Count)
		{
			return int.MaxValue;
		}
		return championUnlockLevels[championIndex];
	}

	public int NumRunsNonRandomBoss()
	{
		return numRunsNonRandomBoss;
	}

	public int GetMaximumClassLevel()
	{
		// Say the initial level is 1 and classXpRequiredPerLevel holds {100, 200}: the maximum is
		// 1 + 2 = 3, so levels 1 and 2 have a next level and level 3 does not.
		return MetagameSaveData.INITIAL_CLASS_LEVEL + classXpRequiredPerLevel.Count;
	}

	public bool HasNextClassLevel(int level)
	{
		return level < GetMaximumClassLevel();
	}

	/// <summary>
	/// XP needed to go from the given level to the next; 0 at the maximum level.
	/// </summary>
	public int GetXPRequiredForNextClassLevel(int level)
	{
		// Converts a level to a list index; with initial level 1, level 2 reads index 1, and level
		// 3 in a two-entry list is out of range and returns 0.
		int index = level - MetagameSaveData.INITIAL_CLASS_LEVEL;
		if (index < 0 || index >= classXpRequiredPerLevel.Count)
		{
			return 0;
		}
		return classXpRequiredPerLevel[index];
	}

	/// <summary>
	/// XP still needed from the given level and XP to reach the maximum level.
	/// </summary>
	public int GetXPRequiredForMaxClassLevel(int level, int xp)
	{
		// Starting from minus the XP already held subtracts the progress made within the current
		// level; with initial level 1, list {100, 200}, level 1 and xp 30, the total is -30 + 100
		// + 200 = 270.
		int total = -xp;
		for (int i = level; i < GetMaximumClassLevel(); i++)
		{
			total += GetXPRequiredForNextClassLevel(i);
		}
		// XP beyond what the remaining levels need would make the total negative; the clamp
		// returns 0 instead.
		return Mathf.Max(0, total);
	}

	/// <summary>
	/// Turns XP over each level threshold into levels; XP at the maximum level stays 0.
	/// </summary>
	public void ApplyClassXP(ref int level, ref int xp)
	{
		// Each pass spends one threshold and rises one level; with initial level 1, list {100,
		// 200}, level 1 and xp 350, it spends 100 to reach level 2, then 200 to reach level 3 with
		// 50 left, then stops at the cap.
		while (HasNextClassLevel(level) && xp >= GetXPRequiredForNextClassLevel(level))
		{
			xp -= GetXPRequiredForNextClassLevel(level);
			level++;
		}
		// At the cap, leftover XP is dropped, so the 50 in that example becomes 0; below the cap,
		// the remainder stays as progress toward the next level.
		if (!HasNextClassLevel(level))
		{
			xp = 0;
		}
	}

	public float GetClanXpFactor(bool isMainClan)
	{
		return isMainClan ? mainClanXpFactor : subClanXpFactor;
	}

	public int GetScoringBonusWaves()
	{
		return scoringBonusWaves;
	}

	public int GetScoringHellforgedBossWaves()
	{
		return scoringHellforgedBossWaves;
	}

	public int GetRelentlessIterationsUntilNotification()
	{
		return relentlessIterationsUntilNotification;
	}

	public int GetChanceOfOptionalOutpostDialogue()
	{
		return chanceOfOptionalOutpostDialogue;
	}

	public int GetDistanceOfTrueFinalBossStoryEvent()
	{
		return distanceOfTrueFinalBossStoryEvent;
	}

	/// <summary>
	/// The entry for exactly this distance, or null.
	/// </summary>
	public TrueFinalBossUnlockInfo GetTrueFinalBossUnlockInfo(int distance)
	{
		foreach (TrueFinalBossUnlockInfo info in trueFinalBossUnlockInfos)
		{
			if (info.Distance == distance)
			{
				return info;
			}
		}
		return null;
	}

	/// <summary>
	/// Titan trials to win before the true final boss can be faced at the given distance; none
	/// when the distance has no unlock entry.
	/// </summary>
	public int GetNumTrueFinalBossTitanTrialsRequired(int distance)
	{
		// A distance with no entry gives null, which the null-conditional turns into the 0
		// fallback.
		return GetTrueFinalBossUnlockInfo(distance)?.NumTitanTrialsRequired ?? 0;
	}

	public float GetSweepProjectileEndWorldX(Team.Type team)
	{
		// Same split as the spawn points: Heroes get the hero value, and every other team gets the
		// monster one.
		return team == Team.Type.Heroes ? heroSweepProjectileEndWorldX : monsterSweepProjectileEndWorldX;
	}

	public float GetDialogueMusicCrossFadeTimeSecs()
	{
		return dialogueMusicCrossFadeTimeSecs;
	}

	public float GetFastDialogueMultiplier()
	{
		return fastDialogueMultiplier;
	}

	public float GetMusicStartAfterLoadScreenCrossFadeTimeSecs()
	{
		return musicStartAfterLoadScreenCrossFadeTimeSecs;
	}

	public float GetMusicStartAfterLoadScreenDelayTimeLongSecs()
	{
		return musicStartAfterLoadScreenDelayTimeLongSecs;
	}

	public float GetMusicStopBeforeLoadScreenCrossFadeTimeSecs()
	{
		return musicStopBeforeLoadScreenCrossFadeTimeSecs;
	}

	public List<CardData> GetCardsThatResolveSimultaneouslyOnUnplayed()
	{
		return cardsThatResolveSimultaneouslyOnUnplayed;
	}

	public List<CardTriggerType> GetDisallowedDeploymentPhaseCardTriggers()
	{
		return disallowedDeploymentPhaseCardTriggers;
	}

	public List<CharacterTriggerData.Trigger> GetDisallowedDeploymentPhaseCharacterTriggers()
	{
		return disallowedDeploymentPhaseCharacterTriggers;
	}

	public TimingData GetTimingData(bool fast)
	{
		return fast ? fastTimingData : timingData;
	}

	public AnimationTimingData GetAnimationTimingData()
	{
		return animationTimingData;
	}

	public CharacterAnimationData GetCharacterAnimationData()
	{
		return characterAnimationData;
	}

	public ChecklistChangeAnimationTiming GetChecklistAnimationTimingData()
	{
		return checklistAnimationTimingData;
	}

	public GoldForSkippingRewardsData GetGoldForSkippingRewards()
	{
		return goldForSkippingRewards;
	}
}
