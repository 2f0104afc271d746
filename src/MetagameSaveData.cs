/*
 * Keeps the player's long-term progress between runs: class levels and XP, covenant (ascension)
 * limits, discoveries, card mastery, win streaks, tracked counters, unlocks, cosmetics and
 * dialogue state. Run results come in through TrackClassVictory, TrackClassDefeat and
 * TrackEndlessClassLoss. These fan out to the win-streak, class-combination, card-mastery,
 * max-ascension and tracked-value helpers, which share the stored lists below. Any mutator that
 * changes stored data calls SetDirty, and HandleSaved clears the flag after a save. UI-facing
 * results are queued in pendingUnlocks, which is saved, and checklistChangesToShow, which is not.
 * Callers drain them with GetAndClearPendingUnlocks and GetAndClearChecklistChanges. Init must run
 * before Ftue-capped counters are incremented, because it fills the cap table.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Ink.Runtime;
using LansaLix;
using LansaLix.Logging;
using UnityEngine;

/// <summary>
/// Under Unity serialization rules, every public field and every private [SerializeField] field is
/// written to the save. Readonly fields and plain private fields are not, so sharedMasteryIDs,
/// checklistChangesToShow and ftueUnlocksCapTable live only in memory.
/// </summary>
[Serializable]
public sealed class MetagameSaveData {
    /// <summary>
    /// Highest real covenant level. The stored maxAscensionLevel can reach one above this (11)
    /// after a win at level 10; GetMaxAscensionLevel caps what callers normally see.
    /// </summary>
    public const int MAX_ASCENSION_LEVEL = 10;
    public const int INITIAL_CLASS_LEVEL = 1;
    const int INITIAL_CLASS_XP = 0;
    const int INITIAL_ASCENSION_LEVEL = 0;
    /// <summary>
    /// A fresh save starts with current level 0 but max level 1, so the player can pick 0 or 1 from
    /// the start.
    /// </summary>
    const int INITIAL_MAX_ASCENSION_LEVEL = 1;
    public const int MAX_RECENT_SHARECODES = 5;
    /// <summary>
    /// IncrementTrackedValue clamps every counter to this ceiling, so a counter at 99990 that gains
    /// 20 stores 99999.
    /// </summary>
    const int MAX_TRACKED_VALUE = 99999;
    /// <summary>
    /// Returned for levels below the first bucket start, such as level 0. Win streaks are then
    /// neither created, extended nor reset.
    /// </summary>
    public const int NO_WINSTREAK_BUCKET = -1;
    /// <summary>
    /// Seed for a new won-with record, so any real win, even at level 0, is higher and gets stored.
    /// </summary>
    public const int NO_WINS = -1;

    /// <summary>
    /// Must stay sorted ascending. GetWinStreakBucketStartLevel scans from the end and takes the
    /// first start at or below the level: levels 1 to 9 share bucket 1, and levels 10 and up share
    /// bucket 10.
    /// </summary>
    public static readonly List<int> WINSTREAK_BUCKET_START_LEVELS = new List<int> {
        1, // Non-covenant
        10 // Covenant
    };
    
    /// <summary>
    /// Values are explicit because the enum is stored as its number inside trackedValues. Changing
    /// a number would move existing saved progress onto a different counter. 18, 20 and 21 are
    /// skipped.
    /// </summary>
    public enum TrackedValue {
        None = 0,
        KillEnemies = 1, // Defeat enemies
        PlaySpells = 2, // Play spell cards
        PlayUnits = 3, // Play unit cards
        StartedRuns = 4, // Started [amount] runs
        CovenantLevel = 5, // Achieved Covenant [level]
        UnlockedPyreHearts = 6, // Discover [amount] Pyre Heart Personalities
        EquipmentUsed = 7, // Use [amount] pieces of equipment
        DefeatedTrueFinalBoss = 8, // Defeated the true final boss [amount] times
        CardsDiscarded = 9, // Discard [amount] cards
        CardsConsumed = 10, // Consume [amount] cards
        HealingDoneAfterCrewUnlocked = 11, // Heal for [amount] HP
        UnitsResurrectedAfterCrewUnlocked = 12, // Resurrect [amount] units   
        ConsumeSpellsReturnedAfterCrewUnlocked = 13, // Generate [amount] cards via the Consume  spells
        UnitsMoved = 14, // Move [amount] units
        PyreDamage = 15, // Take [amount] damage
        DebuffsApplied = 16, // Apply [amount] debuffs
        EnemiesDefeatedWithSpells = 17, // Defeat [amount] enemies with spells
        BattlesWonWithTrial = 19, // Go [amount] battles without taking Pyre damage + Trials
        MagicPowerBonusDamage = 22, // Deal [amount] damage with magic
        PlayFiveSpellsInTurnAfterCrewUnlocked = 23, // Play 5 spells in 1 turn [Amount -> 1]
        PlayDragonOrDemonUnits = 24, // Play [amount] Dragon or Demon cards
        DamageDoneByTrainStewards = 25, // Deal [amount] damage with Train Steward cards
        NumChallengesWon = 26, // Complete [amount] challenges
        DefeatedAllSeraphVariants = 27, // Defeat all 12 Seraphs
        DefeatedAllSeraphVariantsAtMaxCovenant = 28, // Defeat all 12 Seraphs at Covenant 10
        WinWithAllClassCombos = 29, // Complete all valid class combos
        WinWithAllClassCombosAtMaxCovenant = 30, // Complete all valid combos at Covenant 10
        AllClassesAtMaxLevel = 31, // Level all Classes to 10
        WinWithAllClassesAtMaxCovenant = 32, // Beat the game with all Classes at Max Covenant
        CardsFrozen = 33, // Freeze x amount of cards,
        CoinsSpents = 34, // Spend x amount of coins,
        RoomCapacityIncreasedAfterCrewUnlocked = 35, // Increase room capacity
        DefeatTfbWithAllClassCombosAtMaxCovenant = 36, // Defeat the True Final Boss with all Classes at Max Covenant
    }

    /// <summary>
    /// Together with a data id, this keys the records in trackedWonWithDatas; each (type, id) pair
    /// has at most one record.
    /// </summary>
    public enum TrackedWonWithType {
        None = 0,
        WhichSeraphsDefeated = 1, // Defeat [this seraph] with [[x amount] of surveyed classes the room]
        WhichChallengesWon = 2, // Win a malicka with [[x amount] of surveyed classes the room]
        WhichPyreHeartsWonWith = 3, // Win as [this Pyre]
    }

    /// <summary>
    /// Enum of features that can be unlocked through playing the game.
    /// </summary>
    public enum UnlockedFeature {
        None = 0,
        Class,              // A character class
        Covenant,           // Covenant (ascension) level
        CardMastery,        // Mastered a card by winning with it
        SpChallenges,       // Special challenges/modifiers
        MasteryCardFrame,   // A flashy new card frame
        TrueFinalBoss,      // Win the True Final Boss        
        Crew = 8,           // Unlock Crew in game and equipment shop
        PyreHeart = 9,      // Unlock Pyre personalities
        Train = 10,         // Unlock Pyre + Class variant train skins
        Room = 11,          // Unlock Pyre + Class variant rooms
    }

    /// <summary>
    /// One record per class id in classXP. GetOrCreateClassXPData creates it lazily, and readers
    /// fall back to the initial level and XP when it is absent.
    /// </summary>
    [Serializable]
    class ClassXPData {
        public string classID;
        public int xp;
        public int level = INITIAL_CLASS_LEVEL;
    }

    /// <summary>
    /// One record per (main class, subclass, champion index) triple. TrackClassCombinationWin
    /// updates a matching record in place instead of adding a second one, which keeps the triples
    /// unique.
    /// </summary>
    [Serializable]
    class ClassCombination {
        public string classID;
        public string subclassID;
        public int highestAscensionLevel;
        public int championIndex;
        public bool isTfbVictory;
    }
    
    /// <summary>
    /// Not serialized. GetClassCombinationWinAscensionLevel returns a fresh copy, so callers cannot
    /// change the stored ClassCombination through it.
    /// </summary>
    public sealed class ClassCombinationWinData {
        public int highestAscensionLevel;
        public bool isTfbVictory;
    }

    [Serializable]
    public sealed class ConsecutiveWinData {
        public string classId;
        public int streakCount;
        public int lowestAscensionLevel;
    }

    /// <summary>
    /// One record per TrackedValue. FindTrackedValue looks it up with a linear search, and
    /// IncrementTrackedValue creates it on first use.
    /// </summary>
    [Serializable]
    public sealed class TrackedValueData {
        public TrackedValue trackedValue;
        public int value;
    }

    /// <summary>
    /// Best covenant level at which the (trackedValue, dataId) pair was won. It starts at NO_WINS,
    /// and HasTrackedWonWith treats the record's mere presence as a win.
    /// </summary>
    [Serializable]
    public sealed class TrackedValueWonWithData {
        public TrackedWonWithType trackedValue;
        public string dataId;
        public int highestAscensionLevel;
    }

    /// <summary>
    /// A queued unlock for the UI. dataId and index tell apart several unlocks of the same feature,
    /// and AddPendingUnlock rejects an entry whose three fields all match an existing one.
    /// </summary>
    [Serializable]
    public sealed class UnlockedFeatureData {
        public UnlockedFeature feature;
        public string dataId;
        public int index;
    }

    [Serializable]
    public sealed class DiscoveredCharacterData {
        public string characterDataId;
    }

    [SerializeField] public int saveVersion;
    [SerializeField] public List<string> lastSelectedMutatorIDs = new List<string>();
    [SerializeField] public List<DLC> enabledDLCs = new List<DLC>();
    [SerializeField] List<ClassXPData> classXP = new List<ClassXPData>();
    /// <summary>
    /// May hold MAX_ASCENSION_LEVEL + 1 after a win at the top level; GetMaxAscensionLevel caps
    /// reads unless the badge level is asked for.
    /// </summary>
    [SerializeField] int maxAscensionLevel = INITIAL_MAX_ASCENSION_LEVEL;
    /// <summary>
    /// Level the next run starts at. IncreaseMaxAscensionLevel moves it to the new max whenever the
    /// max actually rises.
    /// </summary>
    [SerializeField] int currentAscensionLevel = INITIAL_ASCENSION_LEVEL;
    [SerializeField] List<OneTimeMessage> oneTimeMessagesSeen = new List<OneTimeMessage>();
    [SerializeField] string lastSpChallengeId;
    [SerializeField] bool hasPlayedFtueScenario;
    [SerializeField] public string lastSelectedClassID;
    [SerializeField] public string lastSelectedPyreHeartID;
    [SerializeField] public string lastSelectedSubClassID;
    [SerializeField] public int lastSelectedMainChampionIndex;
    [SerializeField] public int lastSelectedSubChampionIndex;
    [SerializeField] string equippedPyreCharacterId;
    /// <summary>
    /// Won (class, subclass, champion index) records. The all-combo tracked values and
    /// GetNumWinningClasses are recomputed from this list.
    /// </summary>
    [SerializeField] List<ClassCombination> wonClassCombinations = new List<ClassCombination>();
    [SerializeField] List<ClassStats> classStats = new List<ClassStats>();
    [SerializeField] List<TrackedValueData> trackedValues = new List<TrackedValueData>();
    [SerializeField] List<TrackedValueWonWithData> trackedWonWithDatas = new List<TrackedValueWonWithData>();
    [SerializeField] StoryChoiceRecord storyChoiceRecord = new StoryChoiceRecord();
    /// <summary>
    /// Running streak per bucket start level, created on a win and zeroed by ResetWinStreak on a
    /// qualifying loss.
    /// </summary>
    [SerializeField] List<WinStreak> winStreaks = new List<WinStreak>();
    /// <summary>
    /// Record streak per bucket. It only grows, when the running streak in the same bucket passes
    /// it.
    /// </summary>
    [SerializeField] List<WinStreak> bestWinStreaks = new List<WinStreak>();
    [SerializeField] MetagameSaveData.PreviousRunTracking previousRunTracking = new MetagameSaveData.PreviousRunTracking();
    [SerializeField] List<string> discoveredCardIDs = new List<string>();
    [SerializeField] List<string> discoveredRelicIDs = new List<string>();
    [SerializeField] List<string> discoveredChampionUpgradeIDs = new List<string>();
    [SerializeField] List<DiscoveredCharacterData> discoveredCharacters = new List<DiscoveredCharacterData>();
    [SerializeField] List<string> recentSharecodes = new List<string>();

    /// <summary>
    /// Saved mastery ids of cards that count towards mastery. HasWonRunWithCard also checks
    /// sharedMasteryIDs.
    /// </summary>
    [SerializeField] List<string> wonCardIDs = new List<string>();
    /// <summary>
    /// In-memory mastery ids of shared cards that do not count towards mastery. TryTrackCardMastery
    /// and CleanupUnlockedMasteryCriteria refill it because it is not saved.
    /// </summary>
    readonly HashSet<string> sharedMasteryIDs = new HashSet<string>();

    [SerializeField] List<string> unlockedClassIDs = new List<string>();
    [SerializeField] List<string> unlockedSPChallenges = new List<string>();
    [SerializeField] List<string> completedSPChallenges = new List<string>();
    [SerializeField] List<UnlockedFeature> unlockedFeatures = new List<UnlockedFeature>();
    /// <summary>
    /// Saved queue of unlocks waiting for the UI. It outlives a reload until
    /// GetAndClearPendingUnlocks or ClearPendingUnlocksOfType removes them.
    /// </summary>
    [SerializeField] List<UnlockedFeatureData> pendingUnlocks = new List<UnlockedFeatureData>();
    /// <summary>
    /// Not saved, so queued checklist changes are lost if the game reloads before they are shown.
    /// </summary>
    readonly List<ChecklistChangeData> checklistChangesToShow = new List<ChecklistChangeData>();

    [SerializeField] RunStats lifetimeRunStats = new RunStats();
    [SerializeField] RunStats lifetimeEndlessRunStats = new RunStats();

    [SerializeField] DefeatAllSeraphVariantsMasteryCriteria defeatAllSeraphVariantsMasteryCriteria = new DefeatAllSeraphVariantsMasteryCriteria();
    [SerializeField] MasterAllCardsUnlockedMasteryCriteria masterAllCardsUnlockedMasteryCriteria = new MasterAllCardsUnlockedMasteryCriteria();
    [SerializeField] WonAllChallengesMasteryCriteria wonAllChallengesMasteryCriteria = new WonAllChallengesMasteryCriteria();
    [SerializeField] WinWithAllClanCombosAtMaxCovenantMasteryCriteria winWithAllClanCombosAtMaxCovenantMasteryCriteria = new WinWithAllClanCombosAtMaxCovenantMasteryCriteria();
    
    [SerializeField] List<string> unlockedRoomCosmetics = new List<string>();
    [SerializeField] EquippedTrainCosmetics equippedTrainCosmeticsGlobal = new EquippedTrainCosmetics();
    [SerializeField] List<string> unlockedPyreCharacterIds = new List<string>();
    
    [SerializeField] List<string> completedDialogues = new List<string>();
    [SerializeField] List<RolledDialogue> currentRolledDialogues = new List<RolledDialogue>();

    /// <summary>
    /// Kept separately for regular and endless runs, chosen by the isEndless flag in the getter and
    /// setter.
    /// </summary>
    [SerializeField] LastStatHighlight lastStatHighlight;
    [SerializeField] LastStatHighlight lastEndlessStatHighlight;
    [SerializeField] string dailyChallengeLastSeen;
    [SerializeField] string customChallengesLastSeen;
    [SerializeField] int storyProgressionNumCompleted;
    
    /// <summary>
    /// A fresh save already owns the None and Default frames; UnlockMasteryFrameType adds the
    /// others once.
    /// </summary>
    [SerializeField] List<MasteryFrameType> unlockedMasteryFrameTypes = new List<MasteryFrameType>() { MasteryFrameType.None, MasteryFrameType.Default };
    [SerializeField] MasteryFrameType activeMasteryFrameType;

    /// <summary>
    /// Not serialized. Init fills it from balance data, and IncrementTrackedValue uses it to cap
    /// counters during Ftue runs.
    /// </summary>
    FtueUnlocksCapTable ftueUnlocksCapTable = new FtueUnlocksCapTable();

    /// <summary>
    /// Minute precision with a 12-hour clock and AM/PM, always written and parsed with the
    /// invariant culture so the string round-trips whatever the player's locale. Seconds are
    /// dropped on save.
    /// </summary>
    const string dateFormatNoSecs = "M/d/yyyy h:mm tt";

    [Serializable]
    public sealed class LastStatHighlight {
        public StatComparisonType comparisonType;
        public StatResultType friendResultType;
    }

    [Serializable]
    public sealed class EquippedTrainCosmetics {
        public string classId; // only relevant for the Rooms list stored in the dictionary
        public List<EquippedTrainRoom> rooms = new List<EquippedTrainRoom>();
    }

    [Serializable]
    public sealed class EquippedTrainRoom {
        public int floorIndex;
        public string roomDataId;
    }

    /// <summary>
    /// CardDiscoveredSignal fires once per newly discovered card, including cards discovered
    /// indirectly through shared discovery.
    /// </summary>
    public readonly Signal CardDiscoveredSignal = new Signal();
    public readonly Signal RelicDiscoveredSignal = new Signal();
    public readonly Signal<string> TrainCosmeticEquippedSignal = new Signal<string>();
    public readonly Signal<string> DialogueCompletedSignal = new Signal<string>();
    public readonly Signal<UnlockedFeature> FeatureUnlockedSignal = new Signal<UnlockedFeature>();

    /// <summary>
    /// Set by every effective mutation and cleared only by HandleSaved, so it means "changed since
    /// the last save".
    /// </summary>
    public bool Dirty { get; private set; }

    [Serializable]
    public sealed class RolledDialogue {
        public DialogueTriggerType triggerType;
        public DialogueSlotType slotType;
        public string dialogueDataId;
    }

    /// <summary>
    /// isValid stays false until TrackPreviousRun first runs, so readers can tell a missing
    /// previous run from a recorded defeat with default fields.
    /// </summary>
    [Serializable]
    public sealed class PreviousRunTracking {
        public bool isValid = false;
        public bool wasVictory = false;
        public bool wasTrueFinalBoss = false;
        public string classId = null;
        public int championIndex = 0;
        public string subClassId = null;
    }

    /// <summary>
    /// Safe to call on every load. Each unlock checks for existing entries, so repeated calls add
    /// no duplicates and only mark the data dirty when something is new.
    /// </summary>
    public void Init(SaveManager saveManager) {
        UnlockInitialRoomCosmetics(saveManager);
        // The default pyre heart always counts as unlocked. That is why GetTrackedValue subtracts
        // one for UnlockedPyreHearts and HasPlayerUnlockedAnyPyres requires more than one.
        UnlockPyreHeart(saveManager.GetDefaultPyreCharacterData().GetID());
        ftueUnlocksCapTable.Initialize(saveManager.GetBalanceData());
    }

    /// <summary>
    /// A class without a record reports level 1. The getter never creates a record.
    /// </summary>
    public int GetLevel(string classID) {
        return GetClassXPData(classID)?.level ?? INITIAL_CLASS_LEVEL;
    }

    public int GetXP(string classID) {
        return GetClassXPData(classID)?.xp ?? INITIAL_CLASS_XP;
    }

    /// <summary>
    /// Creates the record if needed and writes both values through SetValueAndDirty. A newly
    /// created record with level 1 and XP 0 matches the defaults, so creating it alone does not set
    /// Dirty.
    /// </summary>
    public void SetLevelAndXP(string classID, int level, int setXP) {
        var data = GetOrCreateClassXPData(classID);
        SetValueAndDirty(ref data.xp, setXP);
        SetValueAndDirty(ref data.level, level);
    }

    public bool GetHasSeenFtueScenario() {
        return hasPlayedFtueScenario;
    }

    public void SetHasSeenFtueScenario() {
        SetValueAndDirty(ref hasPlayedFtueScenario, true);
    }

    /// <summary>
    /// Copies every field of the chosen starting conditions. Each scalar marks the data dirty only
    /// if it differs, so reapplying the same selection leaves Dirty unchanged.
    /// </summary>
    public void SetClassSelectState(StartingConditions startingConditions) {
        SetValueAndDirty(ref lastSelectedClassID, startingConditions.ClassId);
        SetValueAndDirty(ref lastSelectedSubClassID, startingConditions.SubclassId);
        SetValueAndDirty(ref lastSelectedMainChampionIndex, startingConditions.MainChampionIndex);
        SetValueAndDirty(ref lastSelectedSubChampionIndex, startingConditions.SubChampionIndex);
        SetValueAndDirty(ref currentAscensionLevel, startingConditions.AscensionLevel);
        SetValueAndDirty(ref lastSpChallengeId, startingConditions.SpChallengeId);
        SetValueAndDirty(ref lastSelectedPyreHeartID, startingConditions.PyreCharacterId);
        // The mutator list is rebuilt only when its contents differ. The null-coalescing
        // assignment recovers a list left null by deserialization, and a null Mutators source
        // leaves an empty list.
        if (!lastSelectedMutatorIDs.IsEqualList(startingConditions.Mutators)) {
            lastSelectedMutatorIDs ??= new List<string>();
            lastSelectedMutatorIDs.Clear();
            if (startingConditions.Mutators != null) {
                lastSelectedMutatorIDs.AddRange(startingConditions.Mutators);
            }
            SetDirty();
        }
    }

    public bool HasSeenOneTimeMessage(OneTimeMessage message) {
        return oneTimeMessagesSeen.Contains(message);
    }

    /// <summary>
    /// Returns true only on the first completion, so callers can react once. A repeated call
    /// returns false and leaves Dirty unchanged.
    /// </summary>
    public bool MarkOneTimeMessageComplete(OneTimeMessage message) {
        if (!oneTimeMessagesSeen.Contains(message)) {
            Log.Info(LogGroups.Gameplay, "Marking OneTimeMessage " + message.ToString() + " complete.");
            oneTimeMessagesSeen.Add(message);
            SetDirty();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Mirror of MarkOneTimeMessageComplete: returns true and dirties only when the message was
    /// marked seen.
    /// </summary>
    public bool MarkOneTimeMessageIncomplete(OneTimeMessage message) {
        if (oneTimeMessagesSeen.Contains(message)) {
            Log.Info(LogGroups.Gameplay, "Marking OneTimeMessage " + message.ToString() + " incomplete.");
            oneTimeMessagesSeen.Remove(message);
            SetDirty();
            return true;
        }
        return false;
    }

    public bool GetStoryChoiceSeen(Choice choice) {
        return storyChoiceRecord.GetStoryChoiceSeen(choice);
    }

    /// <summary>
    /// StoryChoiceRecord reports whether it changed, and only a change marks this data dirty.
    /// </summary>
    public void SetStoryChoiceSeen(Choice choice) {
        if (storyChoiceRecord.SetStoryChoiceSeen(choice)) {
            SetDirty();
        }
    }

    /// <summary>
    /// Linear search by class id; returns null when the class has no record yet.
    /// </summary>
    ClassXPData GetClassXPData(string classID) {
        return classXP.Find(c => c.classID == classID);
    }

    /// <summary>
    /// Adds the new record to classXP without calling SetDirty; the caller's later value writes
    /// decide whether the data becomes dirty.
    /// </summary>
    ClassXPData GetOrCreateClassXPData(string classID) {
        var data = GetClassXPData(classID);
        if (data == null) {
            data = new ClassXPData {
                classID = classID
            };
            classXP.Add(data);
        }
        return data;
    }

    /// <summary>
    /// Counts classes whose level is at or above the given level. Only classes with a record are
    /// counted, so a class never levelled is absent even if level 1 is asked for.
    /// </summary>
    public int GetNumClassesAtLevel(int level) {
        int count = 0;
        foreach (var classData in classXP) {
            if (classData.level >= level) {
                ++count;
            }
        }
        return count;
    }

    /// <summary>
    /// With onlyCrew false, every class is unlocked. With onlyCrew true, classes whose IsCrew
    /// returns true are skipped. Each unlocked class gets the balance data's maximum class level.
    /// </summary>
    public void Cheat_UnlockAllClasses(SaveManager saveManager, bool onlyCrew) {
        hasPlayedFtueScenario = true;
        maxAscensionLevel = MAX_ASCENSION_LEVEL;
        var maxClassLevel = saveManager.GetBalanceData().GetMaximumClassLevel();
        foreach (var classData in saveManager.GetBalanceData().GetClassDatas()) {
            if (!onlyCrew || !classData.IsCrew()) {
                Cheat_UnlockClass(saveManager, classData, maxClassLevel);
            }
        }
    }

    /// <summary>
    /// A crew class also unlocks the Crew feature, so IsClassUnlocked's crew gate passes
    /// afterwards.
    /// </summary>
    public void Cheat_UnlockClass(SaveManager saveManager, ClassData classData, int level) {
        hasPlayedFtueScenario = true;
        if (classData.IsCrew()) {
            UnlockFeature(UnlockedFeature.Crew);
        }
        
        Cheat_UnlockCondition( classData.GetUnlockCriteria());

        // Constrain level to the valid range.
        level = Math.Clamp(level, INITIAL_CLASS_LEVEL, saveManager.GetBalanceData().GetMaximumClassLevel());

        // Clamped to 1 through the balance maximum, so a level of 15 with a maximum of 10 stores
        // 10, and 0 stores 1. XP is reset to 0.
        SetLevelAndXP(classData.GetID(), level, INITIAL_CLASS_XP);
    }

    /// <summary>
    /// Raises the criterion's tracked value to at least its parameter and never lowers it: a stored
    /// 3 with parameter 5 becomes 5, and a stored 8 stays 8. It writes the value directly,
    /// bypassing IncrementTrackedValue's demo, run-type and cap rules.
    /// </summary>
    public void Cheat_UnlockCondition(UnlockCriteria unlockCriteria) {
        var unlockedCondition = unlockCriteria.GetUnlockCondition();
        var value = unlockCriteria.GetParamInt();
        
        // Unlock any required class prerequisites.
        if (unlockedCondition != TrackedValue.None) {
            var trackedValue = FindTrackedValue(unlockedCondition);
            if (trackedValue != null) {
                trackedValue.value = Mathf.Max(trackedValue.value, value);
            }
            else {
                trackedValues.Add(
                    new TrackedValueData
                    {
                        trackedValue = unlockedCondition,
                        value = value
                    }
                );
            }

            SetDirty();
        }
    }

    /// <summary>
    /// Records a win for every ordered pair of different classes, for champion indices 0 and 1, at
    /// the top covenant with a Tfb victory. N classes give N × (N − 1) × 2 records. A pair and its
    /// reverse are separate records.
    /// </summary>
    public void Cheat_WinWithAllClassCombos(IReadOnlyList<ClassData> allClasses) {
        foreach (ClassData mainClassData in allClasses) {
            foreach (ClassData subClassData in allClasses) {
                if (mainClassData == subClassData) {
                    continue;
                }
                
                for(var i = 0; i < 2; i++) {
                    TrackClassCombinationWin(mainClassData.GetID(), subClassData.GetID(), MAX_ASCENSION_LEVEL, i, true);
                }
            }
        }
        
        // Clearing to zero and then incrementing by the recomputed count makes each counter equal
        // the number of matching records. The increment still goes through IncrementTrackedValue's
        // demo, run-type and cap checks.
        Cheat_ClearTrackedValue(TrackedValue.WinWithAllClassCombos);
        IncrementTrackedValue(RunType.Class, false, TrackedValue.WinWithAllClassCombos, GetNumWinningClassCombinations());
        
        Cheat_ClearTrackedValue(TrackedValue.WinWithAllClassCombosAtMaxCovenant);
        IncrementTrackedValue(RunType.Class, false, TrackedValue.WinWithAllClassCombosAtMaxCovenant, GetNumWinningClassCombinations(true));
        
        Cheat_ClearTrackedValue(TrackedValue.DefeatTfbWithAllClassCombosAtMaxCovenant);
        IncrementTrackedValue(RunType.Class, false, TrackedValue.DefeatTfbWithAllClassCombosAtMaxCovenant, GetNumWinningClassCombinations(true, true));
    }

    /// <summary>
    /// TrackSpChallengeUnlock skips ids that are already unlocked, so repeated calls add nothing.
    /// </summary>
    public void Cheat_UnlockAllChallenges(SaveManager saveManager) {
        foreach (SpChallengeData challengeData in saveManager.GetBalanceData().GetSpChallenges()) {
            TrackSpChallengeUnlock(challengeData.GetID());
        }
    }

    public void Cheat_LockAllChallenges() {
        unlockedSPChallenges.Clear();
        SetDirty();
    }
    
    /// <summary>
    /// Cheat function to unlock challenge data. Looks for partial name matches, both data asset name and english
    /// localized name ignoring case.
    /// </summary>
    public void Cheat_UnlockChallengeByName(SaveManager saveManager, string challengeNameToUnlock) {
        // Case-insensitive substring match against both the asset name and the English display
        // name, so a short query can match several challenges.
        List<SpChallengeData> matches = new List<SpChallengeData>();
        var allChallengeData = saveManager.GetBalanceData().GetSpChallenges();
        foreach (SpChallengeData challengeData in allChallengeData) {
            if (challengeData.name.ToLower().Contains(challengeNameToUnlock.ToLower())
                || challengeData.Cheat_GetNameEnglish().ToLower().Contains(challengeNameToUnlock.ToLower())) {
                matches.Add(challengeData);
            }
        }

        // Only an unambiguous single match is unlocked and signalled. No match or several matches
        // only log, and the data is left unchanged.
        switch (matches.Count) {
            case 0:
                Log.Info(LogGroups.Gameplay, $"Could not find challenge with given name to unlock: {challengeNameToUnlock}");
                break;
            case 1:
                SpChallengeData foundChallenge = matches[0];
                Log.Info(LogGroups.Gameplay, $"Unlocking challenge: {foundChallenge}");
                TrackSpChallengeUnlock(foundChallenge.GetID());
                saveManager.unlockChallengeSignal?.Dispatch(foundChallenge);
                break;
            default:
                Log.Error(LogGroups.Gameplay, $"Multiple matches ({matches.Count}) when trying to unlock challenge: {challengeNameToUnlock}");
                foreach (SpChallengeData foundChallengeLog in matches) {
                    Log.Info(LogGroups.Gameplay, $"Matching challenge: {foundChallengeLog}");
                }
                break;
        }
    }
    
    /// <summary>
    /// Cheat function to lock challenge data. Looks for partial name matches, both data asset name and english
    /// localized name ignoring case.
    /// </summary>
    public void Cheat_LockChallengeByName(SaveManager saveManager, string challengeNameToLock) {
        // Same matching rule as the unlock variant: both names, case-insensitive substring.
        List<SpChallengeData> matches = new List<SpChallengeData>();
        var allChallengeData = saveManager.GetBalanceData().GetSpChallenges();
        foreach (SpChallengeData challengeData in allChallengeData) {
            if (challengeData.name.ToLower().Contains(challengeNameToLock.ToLower())
                || challengeData.Cheat_GetNameEnglish().ToLower().Contains(challengeNameToLock.ToLower())) {
                matches.Add(challengeData);
            }
        }

        // Only a single match is locked and its lock signal dispatched. Otherwise the matches are
        // logged and nothing changes.
        switch (matches.Count) {
            case 0:
                Log.Info(LogGroups.Gameplay, "Could not find challenge with given name to lock: " + challengeNameToLock);
                break;
            case 1:
                SpChallengeData foundChallenge = matches[0];
                Log.Info(LogGroups.Gameplay, $"Locking challenge: {foundChallenge}");
                TrackSpChallengeLock(foundChallenge.GetID());
                saveManager.lockChallengeSignal?.Dispatch(foundChallenge);
                break;
            default:
                Log.Error(LogGroups.Gameplay, $"Multiple matches ({matches.Count}) when trying to unlock challenge: {challengeNameToLock}");
                foreach (SpChallengeData foundChallengeLog in matches) {
                    Log.Info(LogGroups.Gameplay, $"Matching challenge: {foundChallengeLog}");
                }
                break;
        }
    }

    /// <summary>
    /// Covers only SpChallenges, TrueFinalBoss and Crew. Each new unlock fires
    /// FeatureUnlockedSignal through UnlockFeature.
    /// </summary>
    public void Cheat_UnlockAllFeatures() {
        UnlockFeature(UnlockedFeature.SpChallenges);
        UnlockFeature(UnlockedFeature.TrueFinalBoss);
        UnlockFeature(UnlockedFeature.Crew);
    }

    /// <summary>
    /// Removes the same three features without firing any signal.
    /// </summary>
    public void Cheat_LockAllFeatures() {
        Cheat_LockFeature(UnlockedFeature.SpChallenges);
        Cheat_LockFeature(UnlockedFeature.TrueFinalBoss);
        Cheat_LockFeature(UnlockedFeature.Crew);
    }

    /// <summary>
    /// A null card gives a null id, which only matches if a null id was ever stored.
    /// </summary>
    public bool HasDiscoveredCard(CardData cardData) {
        return discoveredCardIDs.Contains(cardData?.GetID());
    }

    /// <summary>
    /// Recurses into the card's shared discovery cards. The id is added before recursing, so a
    /// cycle of shared cards stops at the first card that is already discovered. One signal fires
    /// per newly discovered card.
    /// </summary>
    public void MarkCardDiscovered(CardData cardData) {
        if (cardData != null && !HasDiscoveredCard(cardData)) {
            Log.Info(LogGroups.Compendium, $"Discovered card: {cardData.GetName()} [{cardData.GetID()}]");
            discoveredCardIDs.Add(cardData.GetID());
            CardDiscoveredSignal.Dispatch();
            var sharedCards = cardData.GetSharedDiscoveryCards();
            foreach(var card in sharedCards) {
                MarkCardDiscovered(card);
            }
            SetDirty();
        }
    }

    public bool HasDiscoveredCard(string cardID) {
        return discoveredCardIDs.Contains(cardID);
    }

    /// <summary>
    /// Id-only variant. It does not follow shared discovery cards, because no CardData is available
    /// here.
    /// </summary>
    public void MarkCardDiscovered(string cardID) {
        if (!discoveredCardIDs.Contains(cardID)) {
            Log.Info(LogGroups.Compendium, $"Discovered card: {cardID}");
            discoveredCardIDs.Add(cardID);
            CardDiscoveredSignal.Dispatch();
            SetDirty();
        }
    }


    public bool HasDiscoveredRelic(RelicData relicData) {
        return discoveredRelicIDs.Contains(relicData?.GetID());
    }

    /// <summary>
    /// Adds the relic once, with one signal and one dirty mark per new discovery. A null relic is
    /// ignored.
    /// </summary>
    public void MarkRelicDiscovered(RelicData relicData) {
        if (relicData != null && !HasDiscoveredRelic(relicData)) {
            Log.Info(LogGroups.Compendium, $"Discovered blessing: {relicData.GetName()} [{relicData.GetID()}]");
            discoveredRelicIDs.Add(relicData.GetID());
            RelicDiscoveredSignal.Dispatch();
            SetDirty();
        }
    }

    public bool HasDiscoveredChampionUpgrade(CardUpgradeData upgradeData) {
        return discoveredChampionUpgradeIDs.Contains(upgradeData?.GetID());
    }

    /// <summary>
    /// Like relic discovery, but without a signal.
    /// </summary>
    public void MarkChampionUpgradeDiscovered(CardUpgradeData upgradeData) {
        if (upgradeData != null && !HasDiscoveredChampionUpgrade(upgradeData)) {
            Log.Info(LogGroups.Compendium, $"Discovered champion upgrade: {upgradeData.GetUpgradeTitleKey()} [{upgradeData.GetID()}]");
            discoveredChampionUpgradeIDs.Add(upgradeData.GetID());
            SetDirty();
        }
    }

    public void Cheat_ClearAllDiscoveredCharacters() {
        discoveredCharacters.Clear();
        SetDirty();
    }

    /// <summary>
    /// A null argument is logged and ignored. A known character id is left as is, so each id
    /// appears in discoveredCharacters at most once.
    /// </summary>
    public void MarkCharacterDiscovered(CharacterData characterData) {
        if (characterData == null) {
            Log.Warning(LogGroups.Compendium, "Null characterData passed in to MarkCharacterDiscovered");
            return;
        }

        string characterId = characterData.GetID();
        if (!TryGetDiscoveredCharacterData(characterId, out DiscoveredCharacterData discoveredCharacterData)) {
            Log.Info(LogGroups.Compendium, $"Discovered character: {characterData.Cheat_GetNameEnglish()} [{characterId}]");
            discoveredCharacterData = new DiscoveredCharacterData() {
                characterDataId = characterId,
            };

            discoveredCharacters.Add(discoveredCharacterData);
            SetDirty();
        }
    }

    /// <summary>
    /// First matching record, or null with a false result.
    /// </summary>
    public bool TryGetDiscoveredCharacterData(string characterDataId, out DiscoveredCharacterData value) {
        value = discoveredCharacters.FirstOrDefault(c => c.characterDataId == characterDataId);
        return value != null;
    }

    /// <summary>
    /// Returns the live list, so changes made by the caller are not marked dirty.
    /// </summary>
    public List<string> GetRecentSharecodes() {
        return recentSharecodes;
    }

    /// <summary>
    /// Keeps a most-recent-first list capped at MAX_RECENT_SHARECODES. Removing first means
    /// re-adding an existing code moves it to the front instead of duplicating it. With five codes
    /// stored, adding a sixth new one pushes the oldest to index 5, which is then trimmed and its
    /// share data cleared.
    /// </summary>
    public void AddRecentSharecode(string sharecode, SaveManager saveManager) {
        recentSharecodes.Remove(sharecode);
        recentSharecodes.Insert(0, sharecode);

        List<string> shareCodesToRemove = new List<string>();
        if (recentSharecodes.Count > MAX_RECENT_SHARECODES) {
            // Walks backwards so each RemoveAt only shifts entries that were already handled.
            for (var i = recentSharecodes.Count - 1; i >= MAX_RECENT_SHARECODES; --i) {
                shareCodesToRemove.Add(recentSharecodes[i]);
                saveManager.ClearSharecodeSaveData(recentSharecodes[i]);
                recentSharecodes.RemoveAt(i);
            }
        }
        
        // Receives the new code and every trimmed code, so one call can create and delete share
        // save files. It runs even when nothing was trimmed, with an empty removal list.
        saveManager.StartCreatingAndDeletingShareSaveFiles(sharecode, shareCodesToRemove);

        SetDirty();
    }
    
    /// <summary>
    /// Only removes and dirties when the code is present.
    /// </summary>
    public void RemoveRecentSharecode(string sharecode) {
        if (recentSharecodes.Contains(sharecode)) {
            recentSharecodes.Remove(sharecode);
            SetDirty();
        }
    }

	/// <summary>
	/// Stored 11 after a top-level win reads as 10 by default and as 11 when the post-victory badge
	/// is asked for. A stored 4 reads as 4 either way.
	/// </summary>
	public int GetMaxAscensionLevel(bool includePostMaxLevelVictory = false) {
        // Allow access to the pseudo max-ascension badge after victory.
        var badgeLevel = includePostMaxLevelVictory ? MAX_ASCENSION_LEVEL + 1 : MAX_ASCENSION_LEVEL;
        return Math.Min(maxAscensionLevel, badgeLevel);
    }

    public int GetCurrentAscensionLevel() {
        return currentAscensionLevel;
    }

    public string GetSpChallengeId() {
        return lastSpChallengeId;
    }

    public void SetSpChallengeId(string spChallengeId) {
        SetValueAndDirty(ref lastSpChallengeId, spChallengeId);
    }

    /// <summary>
    /// Raises the stored max by one, up to MAX_ASCENSION_LEVEL + 1: 4 becomes 5, and 10 becomes 11.
    /// Either demo build keeps it at no more than 1.
    /// </summary>
    public void IncreaseMaxAscensionLevel() {
        int prevMaxLevel = maxAscensionLevel;
        int maxAscensionLevelAfterModification = Mathf.Min(maxAscensionLevel + 1, MAX_ASCENSION_LEVEL + 1);

        // Limit ascension level on demo
        if (CoreUtil.IsDemoBuild() || CoreUtil.IsPaxDemoBuild()) {
            maxAscensionLevelAfterModification = Mathf.Min(maxAscensionLevelAfterModification, 1);
        }

        SetValueAndDirty(ref maxAscensionLevel, maxAscensionLevelAfterModification);
        // Only a real increase resets the current level and queues a CovenantRank checklist
        // change. The change uses stored values, so a step from 10 to 11 is reported as 10 to 11
        // while currentAscensionLevel is set to the capped 10.
        if (maxAscensionLevel > prevMaxLevel) {
            // Automatically start the next run at the new max min(level).
            currentAscensionLevel = GetMaxAscensionLevel();
            SetDirty();
            checklistChangesToShow.Add(new ChecklistChangeData {
                                        feature = ChecklistFeature.CovenantRank,
                                        oldValue = prevMaxLevel,
                                        newValue = maxAscensionLevel
                                        });
        }
    }

    /// <summary>
    /// Clamped between 0 and the stored max, which may be 11. Asking for 7 with a max of 5 stores
    /// 5.
    /// </summary>
    public void SetCurrentAscensionLevel(int level) {
        SetValueAndDirty(ref currentAscensionLevel, Mathf.Clamp(level, INITIAL_ASCENSION_LEVEL, maxAscensionLevel));
    }

    /// <summary>
    /// Clamped to 1 through 10, so a cheat never sets the badge level 11.
    /// </summary>
    public void Cheat_SetMaxAscension(int level) {
        SetValueAndDirty(ref maxAscensionLevel, Mathf.Clamp(level, INITIAL_MAX_ASCENSION_LEVEL, MAX_ASCENSION_LEVEL));
    }
    
    /// <summary>
    /// A card with merged cards is skipped entirely. For the rest, a new mastery always queues a
    /// CardMastery pending unlock, and only cards that count towards mastery also bump the
    /// per-class checklist total.
    /// </summary>
    public void TrackCardWinMastery(CardState card, AllGameData allGameData) {
        var masteryCardDataId = card.GetMasteryCardDataID();
        var masteryCardData = allGameData.FindCardData(masteryCardDataId);
        if (card.GetCardStateModifiers().HasMergedCards()) { //Don't master cards that are just merged cards, they should be added after once fully merged
            return;
        }
        
        // True only when this card's mastery id was newly added, so an already mastered card
        // queues nothing.
        if (TryTrackCardMastery(masteryCardData, card, wonCardIDs, sharedMasteryIDs, allGameData)) {
            if (masteryCardData != null && masteryCardData.ShouldCountTowardsMastery()) {
                // Mastery card points
                IncrementNewlyMasteredCardsCount(
                    card.GetLinkedClassID(),
                    masteryCardData.GetRequiredDLC(),
                    ChecklistFeature.CardsMastered,
                    allGameData.GetAllCardData());
            }

            AddPendingUnlock(UnlockedFeature.CardMastery, masteryCardDataId, 0);
        }
    }

    /// <summary>
    /// Adds the card's mastery id to masteryCardIds when the card is new and counts towards
    /// mastery. Its shared mastery cards are then sent to the persistent list if they count, or to
    /// the in-memory set if they do not. The method returns true and dirties only in that case;
    /// null inputs or an already-mastered or non-counting card return false.
    /// </summary>
    bool TryTrackCardMastery(CardData cardData, CardState cardState, List<string> masteryCardIds, HashSet<string> sharedMasteryCardIds, AllGameData allGameData) {
        if (cardData == null || cardState == null || masteryCardIds == null || sharedMasteryCardIds == null) {
            return false;
        }
        
        var masteryCardDataId = cardState.GetMasteryCardDataID();
        if (!masteryCardIds.Contains(masteryCardDataId) && cardData.ShouldCountTowardsMastery()) {
            masteryCardIds.Add(masteryCardDataId);
            if (cardState.GetSharedMasteryCards() != null) {
                foreach (var sharedCard in cardState.GetSharedMasteryCards()) {
                    // Both targets are used through ICollection so one Contains/Add path serves
                    // the List and the HashSet.
                    ICollection<string> outIDs = sharedCard.ShouldCountTowardsMastery() ? masteryCardIds : sharedMasteryCardIds;
                    if (!outIDs.Contains(sharedCard.GetMasteryCardDataID())) {
                        outIDs.Add(sharedCard.GetMasteryCardDataID());
                    }
                }
            }
            else {
                // The card is still recorded as mastered in this case; only its shared cards are
                // skipped.
                Log.Warning(LogGroups.Save, "Trying to TrackCardWin for a card where GetSharedMasteryCards() is null. This probably means it has not had its CardData loaded.");
            }

            SetDirty();
            return true;
        }
        return false;
    }

    public void Cheat_ClearAllCardMastery() {
        wonCardIDs.Clear();
        sharedMasteryIDs.Clear();
        SetDirty();
    }

    /// <summary>
    /// Merges into an existing unshown checklist entry for the same feature and class by bumping
    /// its newValue. Otherwise it reads the class's mastered total, which already includes the
    /// newly mastered card, and records it as going from total minus one to total. With 7 mastered
    /// after the add, it records 6 to 7, and a second card in the same run changes that to 6 to 8.
    /// </summary>
    void IncrementNewlyMasteredCardsCount(string classId, DLC dlc, ChecklistFeature masteryFeature, IReadOnlyList<CardData> allCards) {
        foreach (ChecklistChangeData data in checklistChangesToShow) {
            bool isMatchingClassId = data.mainClassId == classId;
            if (data.feature == masteryFeature && isMatchingClassId) {
                data.newValue++;
                return;
            }
        }

        var totalDataForClass = GetClassCardCollectionData(classId, allCards);
        var newValue = totalDataForClass.masteredCards;

        checklistChangesToShow.Add(new ChecklistChangeData {
                                    feature = masteryFeature,
                                    mainClassId = classId,
                                    oldValue = newValue - 1,
                                    newValue = newValue,
                                    dlc = dlc
                                    });
    }

    /// <summary>
    /// A merged card counts as mastered as soon as any one of its merge components is mastered. It
    /// is never shown as partially mastered.
    /// </summary>
    public CardUI.MasteryType GetMastery(SaveManager saveManager, CardState card) {
        if (card.GetCardStateModifiers().HasMergedCards()) {
            //Check to see if all tracked mergers are mastered and if so then mark it as mastered.
            using var cardList = GenericPools.GetList(out List<string> masteryIDsList);
            card.GetCardStateModifiers().GetMergeCardMasteryIds(saveManager, masteryIDsList);
            foreach (var masteryCardId in masteryIDsList) {
                if (GetMastery(masteryCardId) == CardUI.MasteryType.Mastered) {
                    return CardUI.MasteryType.Mastered; //if we have at least 1 mastered card then consider the whole merge mastered
                }
            }

            return CardUI.MasteryType.None;
        }
        
        return GetMastery(card.GetMasteryCardDataID());
    }

    public CardUI.MasteryType GetMastery(CardData card) {
        return GetMastery(card.GetMasteryCardDataID());
    }

    /// <summary>
    /// Mastery is all or nothing here: Mastered when the id is in either mastery store, otherwise
    /// None.
    /// </summary>
    CardUI.MasteryType GetMastery(string cardDataId) {
        if (HasWonRunWithCard(cardDataId)) {
            return CardUI.MasteryType.Mastered;
        }

        return CardUI.MasteryType.None;
    }

    /// <summary>
    /// Checks both the saved list and the in-memory shared set, so shared non-counting cards read
    /// as mastered too.
    /// </summary>
    bool HasWonRunWithCard(string cardDataID) {
        return wonCardIDs.Contains(cardDataID) || sharedMasteryIDs.Contains(cardDataID);
    }

    public bool HasUnlockedSpChallenge(string id) {
        return unlockedSPChallenges.Contains(id);
    }
    
    public int GetUnlockedSpChallengeCount() {
        return unlockedSPChallenges.Count;
    }

    public string GetLatestUnlockedSpChallenge() {
        // Uses the last entry as the latest, because TrackSpChallengeUnlock appends. An empty list
        // returns string.Empty.
        return unlockedSPChallenges.Count > 0 ? unlockedSPChallenges[^1] : string.Empty;
    }

    public bool HasCompletedSpChallenge(string id) {
        return completedSPChallenges.Contains(id);
    }
    
    public int GetCompletedSpChallengeCount() {
        return completedSPChallenges.Count;
    }

    /// <summary>
    /// Mastered share of the class's counted cards: 12 mastered out of 40 gives 0.3. A class with
    /// no counted cards returns 0 instead of dividing by zero.
    /// </summary>
    public float GetClassCardWinPercentage(string classId, IReadOnlyList<CardData> allCards) {
        var collectionData = GetClassCardCollectionData(classId, allCards);
        if (collectionData.totalCards <= 0) {
            return 0;
        }

        return (float)collectionData.masteredCards / (float)collectionData.totalCards;
    }

    public struct CardCollectionData {
        public int masteredCards;
        public int discoveredCards;
        public int undiscoveredCards;
        public int totalCards;
    }

    /// <summary>
    /// Counts non-archived cards of the class that count towards mastery and, if a DLC filter is
    /// given, require exactly that DLC. Each card falls into exactly one bucket, and mastered wins
    /// over discovered, so totalCards always equals the sum of the other three.
    /// </summary>
    public CardCollectionData GetClassCardCollectionData(string classId, IReadOnlyList<CardData> allCards, DLC? dlcFilter = null) {
        var result = new CardCollectionData();
        
        foreach(var cardData in allCards) {
            if (cardData == null || cardData.IsArchived) {
                continue;
            }

            var cardMainClassId = cardData.GetLinkedClassID();
            var isCountedForMastery = cardData.ShouldCountTowardsMastery();
            var isSameClass = cardMainClassId == classId;
            var passesDlcFilter = !dlcFilter.HasValue || cardData.GetRequiredDLC() == dlcFilter.Value;
            
            if(isCountedForMastery && isSameClass && passesDlcFilter) {
                result.totalCards++;

                if (GetMastery(cardData) != CardUI.MasteryType.None) {
                    result.masteredCards++;
                } else if (HasDiscoveredCard(cardData)) {
                    result.discoveredCards++;
                } else {
                    result.undiscoveredCards++;
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Run-type gates decide which parts apply: win streak, class stats, combination record, card
    /// mastery, covenant progression and unlock counters. Returns whether the stored max ascension
    /// rose, as reported by the capped getter.
    /// </summary>
    public bool TrackClassVictory(RunType runType, bool isFtue, bool isTfbVictory, string pyreHeartCharacterId, string mainClassId, string subClassId, int ascensionLevel, int mainChampionIndex, string spChallengeId, int score, List<CardState> deckState, List<CardState> additionalMasteryCards, AllGameData allGameData, BalanceData balanceData) {
        if (RunTypeUtil.AllowWinStreak(runType)) {
            TrackClassVictory_IncreaseWinStreak(ascensionLevel);
        }
        
        // Tally Player battle stats
        if (RunTypeUtil.AllowPlayerStats(runType)) {
            // Stats are keyed by main class only. The subclass of the run does not affect win
            // count, best covenant or best score.
            ClassStats stats = classStats.Find(c => c.classId == mainClassId);
            if (stats == null) {
                stats = new ClassStats {
                    classId = mainClassId
                };
                classStats.Add(stats);
            }

            ++stats.winCount;
            if (ascensionLevel > stats.maxAscensionLevel) {
                stats.maxAscensionLevel = ascensionLevel;
            }
            if (score > stats.maxScore) {
                stats.maxScore = score;
            }
        }

        // Track combos won
        if (RunTypeUtil.AllowLogbookVictory(runType)) {
            TrackClassCombinationWin(mainClassId, subClassId, ascensionLevel, mainChampionIndex, isTfbVictory);
        }

        // Card mastery runs before the max-ascension step, so pending CardMastery unlocks are
        // queued ahead of any Covenant unlocks from the same victory.
        MasterCards(runType, ascensionLevel, deckState, additionalMasteryCards, allGameData);
        bool updatedMaxAscensionLevel = TrackClassVictory_IncreaseMaxAscensionLevel(runType, ascensionLevel, allGameData);

        if (RunTypeUtil.AllowUnlockProgression(runType)) {
            SetTrackedWonWithValue(runType, TrackedWonWithType.WhichPyreHeartsWonWith, pyreHeartCharacterId, ascensionLevel);

            // Each counter below is brought in line with a recomputed target by incrementing by
            // the difference. A stored 5 with a target of 7 adds 2; a negative difference lowers
            // the counter. The Ftue cap can still hold a counter below its target.
            var newValue = GetTrackedValue(TrackedValue.WinWithAllClassCombos);
            var targetValue = GetNumWinningClassCombinations();
            if (targetValue != newValue) {
                IncrementTrackedValue(runType, isFtue, TrackedValue.WinWithAllClassCombos, targetValue - newValue);
            }

            newValue = GetTrackedValue(TrackedValue.WinWithAllClassCombosAtMaxCovenant);
            targetValue = GetNumWinningClassCombinations(true);
            if (targetValue != newValue) {
                IncrementTrackedValue(runType, isFtue, TrackedValue.WinWithAllClassCombosAtMaxCovenant, targetValue - newValue);
            }
            
            newValue = GetTrackedValue(TrackedValue.DefeatTfbWithAllClassCombosAtMaxCovenant);
            targetValue = GetNumWinningClassCombinations(true, true);
            if (targetValue != newValue) {
                IncrementTrackedValue(runType, isFtue, TrackedValue.DefeatTfbWithAllClassCombosAtMaxCovenant, targetValue - newValue);
            }

            newValue = GetTrackedValue(TrackedValue.AllClassesAtMaxLevel);
            targetValue = GetNumClassesAtLevel(balanceData.GetMaximumClassLevel());
            if (targetValue != newValue) {
                IncrementTrackedValue(runType, isFtue, TrackedValue.AllClassesAtMaxLevel, targetValue - newValue);
            }
            
            newValue = GetTrackedValue(TrackedValue.WinWithAllClassesAtMaxCovenant);
            targetValue = GetNumWinningClasses(true);
            if (targetValue != newValue) {
                IncrementTrackedValue(runType, isFtue, TrackedValue.WinWithAllClassesAtMaxCovenant, targetValue - newValue);
            }
        }

        // Challenges
        if (runType == RunType.MalickaChallenge && !string.IsNullOrEmpty(spChallengeId) && !completedSPChallenges.Contains(spChallengeId)) {
            completedSPChallenges.Add(spChallengeId);
            SetTrackedWonWithValue(runType, TrackedWonWithType.WhichChallengesWon, spChallengeId, ascensionLevel);
        }
        
        SetDirty();

        return updatedMaxAscensionLevel;
    }

    /// <summary>
    /// Only a win at exactly the current capped max raises the max. Winning at 3 with max 3 raises
    /// it to 4 and queues the level-4 covenant unlock. Winning at 10 with stored 10 stores 11, but
    /// the capped reads are 10 before and after, so no covenant is queued and false is returned.
    /// </summary>
    bool TrackClassVictory_IncreaseMaxAscensionLevel(RunType runType, int ascensionLevel, AllGameData allGameData) {
        bool wasHigherMaxAscension = false;
        if (RunTypeUtil.AllowCovenantProgression(runType) && ascensionLevel == GetMaxAscensionLevel()) {
            int prevMaxAscensionLevel = GetMaxAscensionLevel();
            IncreaseMaxAscensionLevel();
            int newMaxAscensionLevel = GetMaxAscensionLevel();
            wasHigherMaxAscension = newMaxAscensionLevel > prevMaxAscensionLevel;

            // Add any Covenants that have been unlocked since the last victory.
            for(var i = prevMaxAscensionLevel + 1; i <= newMaxAscensionLevel; ++i) {
                var newCovenantData = allGameData.GetAscensionCovenantForLevel(i);
                if (newCovenantData != null) {
                    AddPendingUnlock(UnlockedFeature.Covenant, newCovenantData.GetID());
                }
            }
        }

        return wasHigherMaxAscension;
    }

    /// <summary>
    /// Extends the running streak for the level's bucket, creating it if missing. Level 0 has no
    /// bucket, so nothing happens.
    /// </summary>
    void TrackClassVictory_IncreaseWinStreak(int ascensionLevel) {
        WinStreak currentWinStreak = GetCurrentWinStreakForLevel(ascensionLevel, true);
        if (currentWinStreak != null) {
            ++currentWinStreak.length;

            // Check for new record
            WinStreak bestWinStreak = GetWinStreakForLevel(bestWinStreaks, ascensionLevel, true);
            // A new record updates the best streak and queues a BestWinStreak change tagged with
            // the bucket start: current 4 against best 3 records 3 to 4.
            if (bestWinStreak != null && currentWinStreak.length > bestWinStreak.length) {
                int prevLength = bestWinStreak.length;
                bestWinStreak.length = currentWinStreak.length;
                checklistChangesToShow.Add(new ChecklistChangeData {
                    feature = ChecklistFeature.BestWinStreak,
                    level = bestWinStreak.bucketStartLevel,
                    oldValue = prevLength,
                    newValue = bestWinStreak.length
                });
            }
        }
    }
    
    /// <summary>
    /// A Tfb loss is treated as a partial victory. It masters cards, may raise the max covenant,
    /// records the combination with the Tfb flag false and extends the win streak. Other losses
    /// only reset the streak, and endless runs never reset it.
    /// </summary>
    public void TrackClassDefeat(RunType runType, string mainClassId, string subClassId, int mainChampionIndex, bool isTfbLoss, bool isEndlessRun, int ascensionLevel, IReadOnlyList<CardState> deckState, IReadOnlyList<CardState> additionalMasteryCards, AllGameData allGameData) {
        if (RunTypeUtil.AllowWinStreak(runType) && !isEndlessRun && !isTfbLoss) {
            // Endless mode client-side error will send null for the end game sequence end state.
            // We would not want to reset the win streak for that case if the player might have won.
            ResetWinStreak(ascensionLevel);
        }
        
        if (isTfbLoss) {
            MasterCards(runType, ascensionLevel, deckState, additionalMasteryCards, allGameData);
            TrackClassVictory_IncreaseMaxAscensionLevel(runType, ascensionLevel, allGameData);
            TrackClassCombinationWin(mainClassId, subClassId, ascensionLevel, mainChampionIndex, false);
            TrackClassVictory_IncreaseWinStreak(ascensionLevel);
        }
    }

    /// <summary>
    /// Only runs whose type allows mastery and whose covenant is above 0 master cards. The deck and
    /// the extra mastery cards are handled together, and Blight and Junk cards are skipped.
    /// </summary>
    void MasterCards(RunType runType, int ascensionLevel, IReadOnlyList<CardState> deckState, IReadOnlyList<CardState> additionalMasteryCards, AllGameData allGameData) {
        if (RunTypeUtil.AllowCardMastery(runType)) {
            if (ascensionLevel > 0) {
                List<CardState> reversedDeck = new List<CardState>();
                reversedDeck.AddRange(deckState);
                reversedDeck.AddRange(additionalMasteryCards);
                foreach(var card in reversedDeck) {
                    if(card.GetCardType() != CardType.Blight && card.GetCardType() != CardType.Junk) { 
                        TrackCardWinMastery(card, allGameData);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Endless losses only keep the best number of battles won for the main class.
    /// </summary>
    public void TrackEndlessClassLoss(string mainClassId, int battlesWon) {
        TrackMainClassEndlessBattlesWon(mainClassId, battlesWon);
    }

    /// <summary>
    /// The base game is always on. A DLC counts only when the platform reports it installed and the
    /// player has it in enabledDLCs.
    /// </summary>
    public bool IsDlcToggledOn(DLC dlc) {
        // Base game is not toggle-able
        if (dlc == DLC.None) {
            return true;
        }

        return AppManager.PlatformServices.IsDlcInstalled(dlc) && enabledDLCs.Contains(dlc);
    }

    /// <summary>
    /// Null or empty ids are ignored, and an id already unlocked is not added again.
    /// </summary>
    public void TrackSpChallengeUnlock(string id) {
        if (!string.IsNullOrEmpty(id) && !unlockedSPChallenges.Contains(id)) {
            unlockedSPChallenges.Add(id);
            SetDirty();
        }
    }

    /// <summary>
    /// Removes the first occurrence of the id, if any. Ids are unique when added through
    /// TrackSpChallengeUnlock.
    /// </summary>
    public void TrackSpChallengeLock(string id) {
        if (!string.IsNullOrEmpty(id)) {
            var indexToRemoveAt = unlockedSPChallenges.IndexOf(id);
            if (indexToRemoveAt != -1) {
                unlockedSPChallenges.RemoveAt(indexToRemoveAt);
                SetDirty();
            }
        }
    }

    /// <summary>
    /// Updates or creates the record for the exact (main, sub, champion) triple. The checklist
    /// entry is queued only when the win beats the best covenant across all champion indices for
    /// the pair, or is at the top covenant. The entry's level field carries the champion index.
    /// </summary>
    void TrackClassCombinationWin(string mainClassId, string subClassId, int ascensionLevel, int mainChampionIndex, bool isTfbVictory) {
        var masteryInfo = new ChecklistChangeData {
            feature = ChecklistFeature.ClanComboVictory,
            mainClassId = mainClassId,
            subClassId = subClassId,
            oldValue = -1,
            newValue = ascensionLevel,
            level = mainChampionIndex,
            isTfbVictory = isTfbVictory
        };

        // Best level across every champion index for this pair, or -1. It is compared with the
        // run's level to decide whether the checklist should show an upgrade.
        int currentHighestAscension = GetClassCombinationWinAscensionLevel(mainClassId, subClassId);
        bool currentTfbVictoryValue = GetClassCombinationWinAscensionLevel(mainClassId, subClassId, mainChampionIndex).isTfbVictory;

        bool isAtBase = ascensionLevel < MAX_ASCENSION_LEVEL;
        bool isTrackedValueUpgraded = ascensionLevel > currentHighestAscension || !isAtBase;
        
        foreach (ClassCombination classCombination in wonClassCombinations) {
            if (classCombination.classID == mainClassId
                && classCombination.subclassID == subClassId
                && classCombination.championIndex == mainChampionIndex) {
                // An existing record is replaced when the run is higher, or when the run is a
                // top-level Tfb victory and the record lacks one. Example: stored 4 for champion
                // 0, champion 1 at 8, new win at 6: the record becomes 6 with no checklist entry,
                // since 6 does not beat 8. The Tfb flag is overwritten with this run's value.
                if (ascensionLevel > classCombination.highestAscensionLevel || (!isAtBase && isTfbVictory && !currentTfbVictoryValue)) {
                    if (isTrackedValueUpgraded) {
                        masteryInfo.oldValue = classCombination.highestAscensionLevel;
                        checklistChangesToShow.Add(masteryInfo);
                    }

                    classCombination.highestAscensionLevel = ascensionLevel;
                    classCombination.isTfbVictory = isTfbVictory;
                    SetDirty();
                }
                return;
            }
        }

        // A first win for this triple is always stored, whatever its level.
        wonClassCombinations.Add(new ClassCombination {
            classID = mainClassId,
            subclassID = subClassId,
            highestAscensionLevel = ascensionLevel,
            championIndex = mainChampionIndex,
            isTfbVictory = isTfbVictory,
        });
        SetDirty();

        if (isTrackedValueUpgraded) {
            checklistChangesToShow.Add(masteryInfo);
        }
    }

    /// <summary>
    /// Exact triple lookup. Absence returns a level of -1 and false, so any real win compares
    /// higher.
    /// </summary>
    public ClassCombinationWinData GetClassCombinationWinAscensionLevel(string mainClassId, string subClassId, int mainChampionIndex) {
        foreach (var record in wonClassCombinations) {
            if (record.classID == mainClassId
                && record.subclassID == subClassId
                && record.championIndex == mainChampionIndex) {
                return new ClassCombinationWinData {
                    highestAscensionLevel = record.highestAscensionLevel,
                    isTfbVictory = record.isTfbVictory
                };
            }
        }

        return new ClassCombinationWinData { highestAscensionLevel = -1, isTfbVictory = false };
    }

    /// <summary>
    /// Best level for the pair across all champion indices, or -1 when the pair has never been won.
    /// </summary>
    public int GetClassCombinationWinAscensionLevel(string mainClassId, string subClassId) {
        int highestAscension = -1;
        foreach (var record in wonClassCombinations) {
            if (record.classID == mainClassId && record.subclassID == subClassId &&
                record.highestAscensionLevel > highestAscension) {
                highestAscension = record.highestAscensionLevel;
            }
        }
        return highestAscension;
    }
    
    /// <summary>
    /// Counts distinct class ids seen as either main class or subclass in the qualifying records:
    /// wins with (A, B) and (A, C) give 3. The pooled set is disposed at scope end.
    /// </summary>
    public int GetNumWinningClasses(bool mustHaveWonAtMaxCovenant = false) {
        // Dumb composite method to resolve rundown metric of unique classes
        using var set = GenericPools.GetHashSet(out HashSet<string> numClassSet);
        foreach (var record in wonClassCombinations) {
            if (!mustHaveWonAtMaxCovenant || record.highestAscensionLevel >= MAX_ASCENSION_LEVEL) {
                numClassSet.Add(record.classID);
                numClassSet.Add(record.subclassID);
            }
        }
        
        return numClassSet.Count;
    }

    /// <summary>
    /// Counts records, not pairs, so one pair won with two champion indices counts twice. The Tfb
    /// filter applies on top of the covenant filter.
    /// </summary>
    public int GetNumWinningClassCombinations(bool mustHaveWonAtMaxCovenant = false, bool mustBeTfbVictory = false) {
        int count = 0;
        foreach (var record in wonClassCombinations) {
            if (!mustHaveWonAtMaxCovenant || record.highestAscensionLevel >= MAX_ASCENSION_LEVEL) {
                if (!mustBeTfbVictory || record.isTfbVictory) {
                    ++count;
                }
            }
        }
        return count;
    }

    /// <summary>
    /// Wins as main class only; a class with no stats reports 0.
    /// </summary>
    public int GetMainClassWins(string classId) {
        foreach (var stats in classStats) {
            if (stats.classId == classId) {
                return stats.winCount;
            }
        }
        return 0;
    }

    public int GetNumEndlessBattlesWonByClass(string classId) {
        var stats = classStats.Find(c => c.classId == classId);
        return stats?.endlessBattlesWon ?? 0;
    }

    /// <summary>
    /// The empty case is checked first because LINQ Max throws on an empty sequence.
    /// </summary>
    public int GetMaxEndlessBattlesWonOverall() {
        if (classStats.Count == 0) {
            return 0;
        }

        return classStats.Max(c => c.endlessBattlesWon);
    }
    
    /// <summary>
    /// Keeps the best count per class. A stats record is created for a new class even when the
    /// count does not beat 0, and in that case the data is not marked dirty.
    /// </summary>
    void TrackMainClassEndlessBattlesWon(string classId, int battlesWon) {
        ClassStats stats = classStats.Find(c => c.classId == classId);
        if (stats == null) {
            stats = new ClassStats {
                classId = classId
            };
            classStats.Add(stats);
        }
        if (battlesWon > stats.endlessBattlesWon) {
            stats.endlessBattlesWon = battlesWon;
            SetDirty();
        }
    }
    
    /// <summary>
    /// Zeroes the running streak for the level's bucket without creating one. The best streak is
    /// untouched, and level 0 has no bucket.
    /// </summary>
    public void ResetWinStreak(int ascensionLevel) {
        WinStreak streakForCovenant = GetCurrentWinStreakForLevel(ascensionLevel, false);
        if (streakForCovenant != null) {
            streakForCovenant.length = 0;
            SetDirty();
        }
    }

    public List<WinStreak> GetBestWinStreaks() {
        return bestWinStreaks;
    }

    /// <summary>
    /// Same bucket lookup as the best-streak getter, but on the running streaks.
    /// </summary>
    public WinStreak GetCurrentWinStreakForLevel(int ascensionLevel, bool createIfMissing = false) {
        return GetWinStreakForLevel(winStreaks, ascensionLevel, createIfMissing);
    }

    public WinStreak GetBestWinStreakForLevel(int ascensionLevel, bool createIfMissing = false) {
        return GetWinStreakForLevel(bestWinStreaks, ascensionLevel, createIfMissing);
    }

    public List<ClassStats> GetClassStats() {
        return classStats;
    }

    /// <summary>
    /// Maps the level to its bucket start, then returns that bucket's streak or, when asked,
    /// appends a new zero-length one. Null means the level has no bucket, or the bucket is missing
    /// and creation was not requested.
    /// </summary>
    static WinStreak GetWinStreakForLevel(List<WinStreak> list, int ascensionLevel, bool createIfMissing = false) {
        int startLevel = GetWinStreakBucketStartLevel(ascensionLevel);
        if (startLevel == -1) {
            return null;
        }

        foreach (WinStreak streak in list) {
            if (streak.bucketStartLevel == startLevel) {
                return streak;
            }
        }

        if (createIfMissing) {
            var newStreak = new WinStreak {
                bucketStartLevel = startLevel
            };
            list.Add(newStreak);
            return newStreak;
        }

        return null;
    }

    /// <summary>
    /// Examples: level 7 gives 1, level 12 gives 10, and level 0 gives NO_WINSTREAK_BUCKET.
    /// </summary>
    static int GetWinStreakBucketStartLevel(int level) {
        for (int i = WINSTREAK_BUCKET_START_LEVELS.Count - 1; i >= 0; i--) {
            if (level >= WINSTREAK_BUCKET_START_LEVELS[i]) {
                return WINSTREAK_BUCKET_START_LEVELS[i];
            }
        }

        return NO_WINSTREAK_BUCKET;
    }

    /// <summary>
    /// Marks the challenge completed and unlocked and records the won-with entry at the stored max
    /// ascension level, which may be the badge level 11. Returns false for empty or already
    /// completed ids.
    /// </summary>
    public bool Cheat_SetSPChallengeWon(string spChallengeId) {
        if (!string.IsNullOrEmpty(spChallengeId) && !completedSPChallenges.Contains(spChallengeId)) {
            completedSPChallenges.Add(spChallengeId);
            SetTrackedWonWithValue(RunType.MalickaChallenge, TrackedWonWithType.WhichChallengesWon, spChallengeId, maxAscensionLevel);

            // also unlock it, if somehow not done
            if (!unlockedSPChallenges.Contains(spChallengeId)) {
                unlockedSPChallenges.Add(spChallengeId);
            }

            SetDirty();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Overwrites every field, so the snapshot always describes only the latest run.
    /// </summary>
    public void TrackPreviousRun(bool wasVictory, bool wasTrueFinalBoss, string classId, int championIndex, string subClassId) {
        previousRunTracking.isValid = true;
        previousRunTracking.wasVictory = wasVictory;
        previousRunTracking.wasTrueFinalBoss = wasTrueFinalBoss;
        previousRunTracking.classId = classId;
        previousRunTracking.championIndex = championIndex;
        previousRunTracking.subClassId = subClassId;
        SetDirty();
    }

    public PreviousRunTracking GetPreviousRunTracking() {
        return previousRunTracking;
    }

    /// <summary>
    /// The demo build lets only BattlesWonWithTrial and StartedRuns through, and run types without
    /// unlock progression change nothing. The sum is capped at MAX_TRACKED_VALUE; Ftue runs are
    /// then capped further by the table filled in Init.
    /// </summary>
    public void IncrementTrackedValue(RunType runType, bool isFtue, TrackedValue valueType, int amount = 1) {
        // Demo, only allow these while live
        if (CoreUtil.IsDemoBuild() && valueType != TrackedValue.BattlesWonWithTrial && valueType != TrackedValue.StartedRuns) {
            return;
        }

        if (!RunTypeUtil.AllowUnlockProgression(runType)) {
            return;
        }

        TrackedValueData data = FindTrackedValue(valueType);
        if (data == null) {
			data = new TrackedValueData {
                trackedValue = valueType,
                value = 0
            };
            trackedValues.Add(data);
        }

        // Mathf.Min caps only from above, so a negative amount, as used by TrackClassVictory's
        // catch-up, can lower a counter.
        data.value = Mathf.Min(data.value + amount, MAX_TRACKED_VALUE);
        if (isFtue) {
            data.value = ftueUnlocksCapTable.CapValue(valueType, data.value);
        }

        SetDirty();
    }

    /// <summary>
    /// Only existing counters are zeroed; a missing one stays missing and still reads as 0.
    /// </summary>
    public void Cheat_ClearTrackedValue(TrackedValue valueType) {
        TrackedValueData data = FindTrackedValue(valueType);
        if (data != null) {
            data.value = 0;
            SetDirty();
        }
    }

    TrackedValueData FindTrackedValue(TrackedValue valueType) {
        foreach (TrackedValueData data in trackedValues) {
            if (data.trackedValue == valueType) {
                return data;
            }
        }
        return null;
    }

    /// <summary>
    /// Three values are derived rather than stored. CovenantLevel is the capped max ascension.
    /// UnlockedPyreHearts excludes the default heart, so two unlocked hearts read as 1 and none
    /// reads as 0. NumChallengesWon is the completed challenge count. Other counters read 0 until
    /// first incremented.
    /// </summary>
    public int GetTrackedValue(TrackedValue value) {
        // Special cases
        if (value == TrackedValue.CovenantLevel) {
            return GetMaxAscensionLevel();
        }
        else if(value == TrackedValue.UnlockedPyreHearts) {
            return Math.Max(0, unlockedPyreCharacterIds.Count - 1);
        }
        else if(value == TrackedValue.NumChallengesWon) {
            return completedSPChallenges.Count;
        }

        TrackedValueData data = FindTrackedValue(value);
        if (data != null) {
            return data.value;
        }
        return 0;
    }

    /// <summary>
    /// Keeps the highest covenant won per (type, id). A new record starts at NO_WINS, so its first
    /// qualifying win, even at level 0, is stored and dirties the data.
    /// </summary>
    public void SetTrackedWonWithValue(RunType runType, TrackedWonWithType valueType, string dataId, int ascensionLevel) {
        if (!RunTypeUtil.AllowUnlockProgression(runType)) {
            return;
        }

        TrackedValueWonWithData data = FindTrackedWonWithData(valueType, dataId);
        if (data == null) {
            data = new TrackedValueWonWithData {
                trackedValue = valueType,
                dataId = dataId,
                highestAscensionLevel = NO_WINS,
            };
            trackedWonWithDatas.Add(data);
        }

        if (ascensionLevel > data.highestAscensionLevel) {
            data.highestAscensionLevel = ascensionLevel;
            SetDirty();
        }
    }

    TrackedValueWonWithData FindTrackedWonWithData(TrackedWonWithType valueType, string dataId) {
        foreach (TrackedValueWonWithData data in trackedWonWithDatas) {
            if (data.trackedValue == valueType && data.dataId == dataId) {
                return data;
            }
        }
        return null;
    }

    /// <summary>
    /// Any record counts as won. With the max-covenant flag set, the record's best level must also
    /// reach MAX_ASCENSION_LEVEL.
    /// </summary>
    public bool HasTrackedWonWith(TrackedWonWithType valueType, string dataId, bool mustHaveWonAtMaxCovenant) {
        TrackedValueWonWithData data = FindTrackedWonWithData(valueType, dataId);
        var isValidCovenant = data != null && data.highestAscensionLevel >= MAX_ASCENSION_LEVEL;
        return data != null && (!mustHaveWonAtMaxCovenant || isValidCovenant);
    }

    /// <summary>
    /// Counts records of one type; with the flag set, only those won at the top covenant.
    /// </summary>
    public int GetNumTrackedWonWith(TrackedWonWithType valueType, bool mustHaveWonAtMaxCovenant) {
        int count = 0;
        foreach (TrackedValueWonWithData data in trackedWonWithDatas) {
            if (data.trackedValue == valueType) {
                if (!mustHaveWonAtMaxCovenant || data.highestAscensionLevel >= MAX_ASCENSION_LEVEL) {
                    ++count;
                }
            }
        }
        return count;
    }

    /// <summary>
    /// Checks in order: the DLC must be installed, crew classes need the Crew feature, then the
    /// class either starts unlocked or has been unlocked.
    /// </summary>
    public bool IsClassUnlocked(ClassData classData, SaveManager saveManager) {
        if (!saveManager.IsDlcInstalled(classData.GetRequiredDlc())) {
            return false;
        }

        if (classData.IsCrew() && !IsFeatureUnlocked(UnlockedFeature.Crew)) {
            return false;
        }

        return classData.GetStartsUnlocked() || unlockedClassIDs.Contains(classData.GetID());
    }

    /// <summary>
    /// Classes that start unlocked are never stored, so this returns false for them as well as for
    /// classes already unlocked.
    /// </summary>
    public bool UnlockClass(ClassData classData) {
        if (!classData.GetStartsUnlocked() && !unlockedClassIDs.Contains(classData.GetID())) {
            unlockedClassIDs.Add(classData.GetID());
            SetDirty();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Changes the list only when the requested state differs, so repeated calls leave Dirty
    /// unchanged.
    /// </summary>
    public void SetDLCEnabled(DLC dlc, bool enable) {
        if (enable != enabledDLCs.Contains(dlc)) {
            if (enable) {
                enabledDLCs.Add(dlc);
            }
            else {
                enabledDLCs.Remove(dlc);
            }

            SetDirty();
        }
    }

    public bool IsFeatureUnlocked(UnlockedFeature feature) {
        return unlockedFeatures.Contains(feature);
    }

    /// <summary>
    /// Fires FeatureUnlockedSignal only for a new unlock; returns false when the feature was
    /// already unlocked.
    /// </summary>
    public bool UnlockFeature(UnlockedFeature feature) {
        if (!unlockedFeatures.Contains(feature)) {
            unlockedFeatures.Add(feature);
            FeatureUnlockedSignal.Dispatch(feature);
            SetDirty();
            return true;
        }

        return false;
    }

    public bool Cheat_LockFeature(UnlockedFeature feature) {
        if (unlockedFeatures.Contains(feature)) {
            unlockedFeatures.Remove(feature);
            SetDirty();
            return true;
        }

        return false;
    }

    /// <summary>
    /// An exact duplicate of feature, id and index is ignored. The same id with a different index
    /// is queued separately.
    /// </summary>
    public void AddPendingUnlock(UnlockedFeature feature, string id = null, int index = 0) {
        foreach (var unlock in pendingUnlocks) {
            if (unlock.feature == feature && unlock.dataId == id && unlock.index == index) {
                return;
            }
        }

        pendingUnlocks.Add(new UnlockedFeatureData {
            feature = feature,
            dataId = id,
            index = index
        });

        SetDirty();
    }

    public bool HasPendingUnlocks() {
        return pendingUnlocks.IsNullOrEmpty() == false;
    }

    /// <summary>
    /// Splits the queue with the predicate. Accepted entries are returned in a new list that the
    /// caller owns; rejected ones return to pendingUnlocks in their original order. A null
    /// predicate takes everything. Dirty is set only when something was taken.
    /// </summary>
    public List<UnlockedFeatureData> GetAndClearPendingUnlocks(Func<UnlockedFeatureData, bool> shouldGetUnlockFn) {
        // The pooled copy lets pendingUnlocks be cleared and refilled while the copy is iterated.
        using var unlocksGetLst = GenericPools.GetList(out List<UnlockedFeatureData> unlocks, pendingUnlocks);
        pendingUnlocks.Clear();

        var curatedUnlocks = new List<UnlockedFeatureData>(unlocks.Count);
        foreach (var unlock in unlocks) {
            if (shouldGetUnlockFn == null || shouldGetUnlockFn.Invoke(unlock)) {
                curatedUnlocks.Add(unlock);
            } else {
                pendingUnlocks.Add(unlock);
            }
        }

        if (curatedUnlocks.Count > 0) {
            SetDirty();
        }

        return curatedUnlocks;
    }
    
    /// <summary>
    /// Walks backwards so RemoveAt does not skip the next entry; each removal marks the data dirty.
    /// </summary>
    public void ClearPendingUnlocksOfType(UnlockedFeature unlockedFeature) {
        for (int i = pendingUnlocks.Count - 1; i >= 0; --i) {
            var newUnlock = pendingUnlocks[i];
            if (newUnlock.feature == unlockedFeature) {
                pendingUnlocks.RemoveAt(i);
                SetDirty();
            }
        }
    }

    /// <summary>
    /// The list is not saved, so adding or clearing changes never touches Dirty.
    /// </summary>
    public void AddChecklistChange(ChecklistChangeData data) {
        checklistChangesToShow.Add(data);
    }

    public void ClearChecklistChanges() {
        checklistChangesToShow.Clear();
    }

    public bool HasChecklistChangesToShow() {
        return checklistChangesToShow.IsNullOrEmpty() == false;
    }

    /// <summary>
    /// True when every queued change is a ClassLevel change, and also when the queue is empty.
    /// </summary>
    public bool HasChecklistOnlyClassLevelChangesToShow() {
        foreach (var changes in checklistChangesToShow) {
            if (changes.feature != ChecklistFeature.ClassLevel) {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Returns a copy and empties the queue, so each change is handed out once.
    /// </summary>
    public List<ChecklistChangeData> GetAndClearChecklistChanges() {
        var curatedChanges = new List<ChecklistChangeData>(checklistChangesToShow);
        checklistChangesToShow.Clear();
        return curatedChanges;
    }

    /// <summary>
    /// The isEndless flag picks the lifetime stats to compare against; regular and endless stats
    /// are kept apart.
    /// </summary>
    public List<RunStat> GetRunStatsThatAreNewOrChanging(RunStats currentRunStats, bool isEndless) {
        var savedRunStats = isEndless ? lifetimeEndlessRunStats : lifetimeRunStats;
        return currentRunStats.GetStatsThatAreNewOrChanging(savedRunStats);
    }

    /// <summary>
    /// Dirty is set only for stats whose stored value actually changes, as reported by
    /// SetRunStatValue.
    /// </summary>
    public void UpdateRunStats(List<RunStat> newRunStats, bool isEndless) {
        var savedRunStats = isEndless ? lifetimeEndlessRunStats : lifetimeRunStats;
        foreach (var newRunStat in newRunStats) {
            if (savedRunStats.SetRunStatValue(newRunStat.GetStatType(), newRunStat.GetValue(), newRunStat.GetSubType())) {
                SetDirty();
            }
        }
    }
    
    public List<IStatComparisonResult> GetStatsForComparison(RunStats currentRunStats, bool isEndless) {
        var savedRunStats = isEndless ? lifetimeEndlessRunStats : lifetimeRunStats;

        return currentRunStats.GetStatsForComparison(savedRunStats);
    }

    /// <summary>
    /// Dirty is set only if Dedupe reports that it removed something.
    /// </summary>
    public void DedupeRunStats(bool isEndless) {
        var savedRunStats = isEndless ? lifetimeEndlessRunStats : lifetimeRunStats;
        if (savedRunStats.Dedupe()) {
            SetDirty();
        }
    }

    public RunStats GetLifetimeRunStats(bool isEndless) {
        return isEndless ? lifetimeEndlessRunStats : lifetimeRunStats;
    }

    public LastStatHighlight GetLastStatHighlight(bool isEndless) {
        return isEndless ? lastEndlessStatHighlight : lastStatHighlight;
    }

    /// <summary>
    /// Stores the given reference as is and always marks the data dirty, even if it is unchanged.
    /// </summary>
    public void SetLastStatHighlight(LastStatHighlight statHighlight, bool isEndless) {
        if (isEndless) {
            lastEndlessStatHighlight = statHighlight;
        } else {
            lastStatHighlight = statHighlight;
        }
        SetDirty();
    }

    /// <summary>
    /// The value was written as UTC, but exact parsing with DateTimeStyles.None returns an
    /// unspecified-kind DateTime. A null or malformed string returns DateTime.MinValue, which reads
    /// as never seen.
    /// </summary>
    public DateTime GetDailyChallengeLastSeen() {
        return DateTime.TryParseExact(dailyChallengeLastSeen, dateFormatNoSecs, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime result) ?
            result : DateTime.MinValue;
    }

    /// <summary>
    /// Writes the current UTC time in the shared minute-precision format.
    /// </summary>
    public void SetDailyChallengeLastSeen() {
        SetValueAndDirty(ref dailyChallengeLastSeen, DateTime.UtcNow.ToString(dateFormatNoSecs, CultureInfo.InvariantCulture));
    }
    
    public DateTime GetCustomChallengesLastSeen() {
        return DateTime.TryParseExact(customChallengesLastSeen, dateFormatNoSecs, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime result) ?
            result : DateTime.MinValue;
    }

    /// <summary>
    /// Same format and behaviour as the daily-challenge timestamp.
    /// </summary>
    public void SetCustomChallengesLastSeen() {
        SetValueAndDirty(ref customChallengesLastSeen, DateTime.UtcNow.ToString(dateFormatNoSecs, CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// Drops won ids that no longer match any card counting towards mastery. For each kept id, it
    /// re-adds the non-counting shared mastery cards to sharedMasteryIDs, rebuilding the in-memory
    /// set that the save does not keep.
    /// </summary>
    public void CleanupUnlockedMasteryCriteria(AllGameData allGameData) {
        // Currently only handles if cards are removed from game
        using var cardIdSet = GenericPools.GetHashSet(out HashSet<string> validCardIds, allGameData.GetAllCardData().Where(cardData => cardData.ShouldCountTowardsMastery()).Select(cardData => cardData.GetID()));
        // Walks backwards so removals do not skip entries.
        for(int i = wonCardIDs.Count - 1; i >= 0; --i) {
            if (!validCardIds.Contains(wonCardIDs[i])) {
                wonCardIDs.RemoveAt(i);
                SetDirty();
            } else {
                var winningCardData = allGameData.FindCardData(wonCardIDs[i]);
                if(winningCardData != null) {
                    var sharedCards = winningCardData.GetSharedMasteryCards();
                    foreach(var card in sharedCards) {
                        if (!card.ShouldCountTowardsMastery()) {
                            sharedMasteryIDs.Add(card.GetMasteryCardDataID());
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Uses the non-short-circuit | so all four criteria update even after an earlier one reports a
    /// change. Dirty is set if any of them changed.
    /// </summary>
    public void UpdateUnlockedMasteryCriteria(RunAggregateData runAggregateData, AllGameData allGameData, Dictionary<TrackedValue, int> trackedValueTargets) {
        if (defeatAllSeraphVariantsMasteryCriteria.UpdateStatus(this, trackedValueTargets) 
            | masterAllCardsUnlockedMasteryCriteria.UpdateStatus(wonCardIDs.Count, IsFeatureUnlocked(UnlockedFeature.Crew), allGameData) 
            | wonAllChallengesMasteryCriteria.UpdateStatus(this) 
            | winWithAllClanCombosAtMaxCovenantMasteryCriteria.UpdateStatus(this, trackedValueTargets)) {
            SetDirty();
        }
    }

    /// <summary>
    /// Only the four frame types tied to a criterion map to one; every other frame type returns
    /// null.
    /// </summary>
    public IUnlockedMasteryCriteria GetCriteriaForMasteryFrameType(MasteryFrameType frameType) {
        return frameType switch {
            MasteryFrameType.Metallic => defeatAllSeraphVariantsMasteryCriteria,
            MasteryFrameType.Pyre => wonAllChallengesMasteryCriteria,
            MasteryFrameType.HeavenThrone => masterAllCardsUnlockedMasteryCriteria,
            MasteryFrameType.Prismatic => winWithAllClanCombosAtMaxCovenantMasteryCriteria,
            _ => null
        };
    }

    public bool HasUnlockedMasteryFrameType(MasteryFrameType masteryType) {
        return unlockedMasteryFrameTypes.Contains(masteryType);
    }

    /// <summary>
    /// Adds a frame type once; repeat unlocks leave Dirty unchanged.
    /// </summary>
    public void UnlockMasteryFrameType(MasteryFrameType masteryType) {
        if(!unlockedMasteryFrameTypes.Contains(masteryType)) {
            unlockedMasteryFrameTypes.Add(masteryType);
            SetDirty();
        }
    }

    public MasteryFrameType GetActiveMasteryFrameType() {
        return activeMasteryFrameType;
    }

    /// <summary>
    /// Not checked against unlockedMasteryFrameTypes; any frame type can be set.
    /// </summary>
    public void SetActiveMasteryFrameType(MasteryFrameType masteryType) {
        SetValueAndDirty(ref activeMasteryFrameType, masteryType);
    }
    
    /// <summary>
    /// Adds each initially unlocked room id once, so calling it on every load is harmless.
    /// </summary>
    public void UnlockInitialRoomCosmetics(SaveManager saveManager) {
        var initialRoomCosmetics = saveManager.GetInitiallyUnlockedRoomCosmetics();
        foreach (string roomDataId in initialRoomCosmetics) {
            UnlockRoomCosmetic(roomDataId);
        }
    }
    
    /// <summary>
    /// Read-only view of the live list, with no copy made.
    /// </summary>
    public IReadOnlyList<string> GetUnlockedRoomCosmeticIds() {
        return unlockedRoomCosmetics;
    }
    
    public bool HasUnlockedRoomCosmetic(string roomDataId) {
        return unlockedRoomCosmetics.Contains(roomDataId);
    }
    
    public bool UnlockRoomCosmetic(string roomDataId) {
        if (!unlockedRoomCosmetics.Contains(roomDataId)) {
            unlockedRoomCosmetics.Add(roomDataId);
            SetDirty();
            return true;
        }
        return false;
    }
    
    public bool Cheat_LockRoomCosmetic(string roomDataId) {
        if (unlockedRoomCosmetics.Contains(roomDataId)) {
            unlockedRoomCosmetics.Remove(roomDataId);
            SetDirty();
            return true;
        }
        return false;
    }
    
    /// <summary>
    /// Returns string.Empty when no room is equipped for that floor.
    /// </summary>
    public string GetEquippedRoomCosmetic(int floorIndex) {
        var roomCosmetic = FindEquippedRoomCosmetic(equippedTrainCosmeticsGlobal, floorIndex);
        string roomDataId = string.Empty;
        if (roomCosmetic != null) {
            roomDataId = roomCosmetic.roomDataId;
        }
        return roomDataId;
    }
    /// <summary>
    /// Replaces the whole object, dropping every floor's equipped room.
    /// </summary>
    public void Cheat_ClearEquippedTrainAndRoomCosmetics() {
        equippedTrainCosmeticsGlobal = new EquippedTrainCosmetics();
        SetDirty();
    }

    /// <summary>
    /// Recreates the container if deserialization left it null, creates the floor entry if needed,
    /// then writes the room id. The signal fires even when the room id did not change.
    /// </summary>
    public void SetEquippedGlobalRoomCosmetic(int floorIndex, string roomDataId) {
        if (equippedTrainCosmeticsGlobal == null) {
            equippedTrainCosmeticsGlobal = new EquippedTrainCosmetics();
        }

        var roomCosmetic = GetOrCreateEquippedRoomCosmetic(equippedTrainCosmeticsGlobal, floorIndex);
        SetValueAndDirty(ref roomCosmetic.roomDataId, roomDataId);
        TrainCosmeticEquippedSignal.Dispatch(roomDataId);
    }

    /// <summary>
    /// A new floor entry starts with an empty room id and is marked dirty, even before the caller
    /// writes its id.
    /// </summary>
    EquippedTrainRoom GetOrCreateEquippedRoomCosmetic(EquippedTrainCosmetics equippedTrainCosmetics, int floorIndex) {
        Log.Assert(equippedTrainCosmetics != null, LogGroups.Engine);

        var foundCosmetic = FindEquippedRoomCosmetic(equippedTrainCosmetics, floorIndex);
        if (foundCosmetic == null) {
            foundCosmetic = new EquippedTrainRoom {
                floorIndex = floorIndex,
                roomDataId = ""
            };
            equippedTrainCosmetics.rooms ??= new List<EquippedTrainRoom>();
            equippedTrainCosmetics.rooms.Add(foundCosmetic);
            SetDirty();
        }

        return foundCosmetic;
    }

    /// <summary>
    /// Linear search that tolerates a null container or room list. The first entry for the floor
    /// wins.
    /// </summary>
    static EquippedTrainRoom FindEquippedRoomCosmetic(EquippedTrainCosmetics equippedTrainCosmetics, int floorIndex) {
        if (equippedTrainCosmetics != null && equippedTrainCosmetics.rooms != null) {
            for (int i = 0; i < equippedTrainCosmetics.rooms.Count; i++) {
                if (equippedTrainCosmetics.rooms[i].floorIndex == floorIndex) {
                    return equippedTrainCosmetics.rooms[i];
                }
            }
        }

        return null;
    }

    /// <summary>
    /// More than one because Init always unlocks the default pyre heart.
    /// </summary>
    public bool HasPlayerUnlockedAnyPyres() {
        return unlockedPyreCharacterIds.Count > 1;
    }

    public bool HasUnlockedPyreHeart(string characterDataId) {
        return unlockedPyreCharacterIds.Contains(characterDataId);
    }

    public bool UnlockPyreHeart(string characterDataId) {
        if (!unlockedPyreCharacterIds.Contains(characterDataId)) {
            unlockedPyreCharacterIds.Add(characterDataId);
            SetDirty();
            return true;
        }
        return false;
    }

    public bool Cheat_LockPyreHeart(string characterDataId) {
        if (unlockedPyreCharacterIds.Contains(characterDataId)) {
            unlockedPyreCharacterIds.Remove(characterDataId);
            SetDirty();
            return true;
        }
        return false;
    }
    
    /// <summary>
    /// Stores string.Empty rather than null, so GetEquippedPyre returns an empty string after
    /// clearing.
    /// </summary>
    public void ClearEquippedPyre() {
        SetValueAndDirty(ref equippedPyreCharacterId, string.Empty);
    }

    public void SetEquippedPyre(string characterDataId) {
        SetValueAndDirty(ref equippedPyreCharacterId, characterDataId);
    }

    public string GetEquippedPyre() {
        return equippedPyreCharacterId;
    }

    /// <summary>
    /// Always marks the data dirty, even when the count is already 0.
    /// </summary>
    public void ClearStoryProgression() {
        storyProgressionNumCompleted = 0;
        SetDirty();
    }

    public void AdvanceStoryProgression() {
        ++storyProgressionNumCompleted;
        SetDirty();
    }

    public int GetStoryProgression() {
        return storyProgressionNumCompleted;
    }

    /// <summary>
    /// Fires DialogueCompletedSignal only the first time an id completes.
    /// </summary>
    public void SetDialogueCompleted(string dialogueDataId) {
        if (!completedDialogues.Contains(dialogueDataId)) {
            completedDialogues.Add(dialogueDataId);
            DialogueCompletedSignal.Dispatch(dialogueDataId);
            SetDirty();
        }
    }

    /// <summary>
    /// Clearing does not fire a signal.
    /// </summary>
    public void ClearDialogueCompleted(string dialogueDataId) {
        if (completedDialogues.Contains(dialogueDataId)) {
            completedDialogues.Remove(dialogueDataId);
            SetDirty();
        }
    }

    public bool IsDialogueCompleted(string dialogueDataId) {
        return completedDialogues.Contains(dialogueDataId);
    }

    public IReadOnlyList<string> GetCompletedDialogues() {
        return completedDialogues;
    }

    /// <summary>
    /// Returns the first entry with the trigger type, or null.
    /// </summary>
    public RolledDialogue FindCurrentRolledDialogue(DialogueTriggerType triggerType) {
        foreach (var rolledDialogue in currentRolledDialogues) {
            if (rolledDialogue.triggerType == triggerType) {
                return rolledDialogue;
            }
        }
        return null;
    }

    public void ClearCurrentRolledDialogues() {
        if (currentRolledDialogues.Count > 0) {
            currentRolledDialogues.Clear();
            SetDirty();
        }
    }

    /// <summary>
    /// Walks backwards so removals do not skip entries; each removal marks the data dirty.
    /// </summary>
    public void ClearCurrentRolledDialogue(DialogueTriggerType triggerType) {
        for (var i = currentRolledDialogues.Count - 1; i >= 0; --i) {
            if (currentRolledDialogues[i].triggerType == triggerType) {
                currentRolledDialogues.RemoveAt(i);
                SetDirty();
            }
        }
    }

    /// <summary>
    /// Clears any entry for the trigger type before adding, so each trigger type holds at most one
    /// rolled dialogue.
    /// </summary>
    public void SetCurrentRolledDialogue(DialogueTriggerType triggerType, DialogueSlotType slotType, string dialogueDataId) {
        ClearCurrentRolledDialogue(triggerType);
        currentRolledDialogues.Add(new RolledDialogue {
            triggerType = triggerType,
            slotType = slotType,
            dialogueDataId = dialogueDataId
        });
        SetDirty();
    }

    void SetDirty() {
        Dirty = true;
    }

    /// <summary>
    /// The only place Dirty is cleared.
    /// </summary>
    public void HandleSaved() {
        Dirty = false;
    }
    
    /// <summary>
    /// The struct constraint, plus the string overload below, limits change tracking to value types
    /// and strings, where equality compares values.
    /// </summary>
    void SetValueAndDirty<T>(ref T valueRef, T valueNew) where T : struct {
        SetValueAndDirtyInternal(ref valueRef, valueNew);
    }

    void SetValueAndDirty(ref string valueRef, string valueNew) {
        SetValueAndDirtyInternal(ref valueRef, valueNew);
    }

    /// <summary>
    /// Static object.Equals handles nulls on either side, so null to empty string counts as a
    /// change and dirties, while null to null does not.
    /// </summary>
    void SetValueAndDirtyInternal<T>(ref T valueRef, T valueNew) {
        if (!Equals(valueRef, valueNew)) {
            valueRef = valueNew;
            SetDirty();
        }
    }
}
