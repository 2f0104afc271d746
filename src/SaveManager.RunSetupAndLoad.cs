/*
 * Decides which story events may appear, queues followup events, builds merchant goods for a map
 * position, sets up a new or looped endless run, and loads or resets the per-run-type save files
 * for the signed-in user. Loading runs from InitUser or StartLoad through loading-screen tasks
 * into LoadAsync. LoadAsync reads JSON into a SaveData, upgrades and sanitizes it, then rebuilds
 * mutators, relics, deck, nodes, events and merchant goods from it. Merchant generation threads
 * one exclusion list through AddGrantableRewards, and relic effects can swap or add rewards. Most
 * methods work on ActiveSaveData, which depends on the active run type and sharecode set here.
 */
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using System.Linq;
using LansaLix.Analytics;
using LansaLix.Logging;
using LansaLix.Loading;
using LansaLix;
using LansaLix.Platform;
using UnityEngine;
using AsyncAwaitUtil;
using Log = LansaLix.Logging.Log;
using System.Threading.Tasks;

public sealed partial class SaveManager : MonoBehaviour, IProvider, IClient
{
    /// <summary>
    /// Returns false at the first failed check, in this order: already queued, then the progression
    /// checks, optional distance, mutators, excluding events, and DLC. runsStartedModifier lets a
    /// caller count runs not yet recorded in the tracked value, and a distance of -1 skips the
    /// distance check.
    /// </summary>
    private bool IsStoryEventValid(StoryEventData storyEventData, int runsStartedModifier = 0, int distance = -1)
    {
        if (IsEventQueued(storyEventData))
        {
            return false;
        }

        // The run-count, class-unlock and covenant checks use metagame progress and are skipped
        // entirely in multiplayer runs.
        if (!IsMultiplayerRun())
        {
            // Effectively requires StartedRuns + modifier >= NumRunsCompletedToSee. Example: with
            // NumRunsCompletedToSee 3 and modifier 0, StartedRuns 2 gives 2 <= 2 and the event is
            // rejected, while StartedRuns 3 passes.
            if (GetTrackedValue(MetagameSaveData.TrackedValue.StartedRuns) + runsStartedModifier <= storyEventData.NumRunsCompletedToSee - 1)
            {
                return false;
            }

            if (!storyEventData.NumClassesUnlockedValid(this))
            {
                return false;
            }

            if (!storyEventData.CovenantLevelValid(this))
            {
                return false;
            }
        }

        if (distance != -1 && !storyEventData.IsDistanceValid(distance))
        {
            return false;
        }

        if (!storyEventData.IsValidGivenMutators(GetMutators()))
        {
            return false;
        }

        // The event is also rejected if any event listed as excluding it is already queued, either
        // as a story event or as a followup event.
        foreach (StoryEventData excludingStoryEventData in storyEventData.ExcludingStoryEventData)
        {
            if (IsEventQueued(excludingStoryEventData))
            {
                return false;
            }
        }

        // An event tagged with any DLC other than None is rejected here, even when every earlier
        // check passed.
        if (storyEventData.DLC != DLC.None)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// An event counts as queued if the active save holds it either as a story event or as a
    /// followup. With no active save, nothing counts as queued.
    /// </summary>
    private bool IsEventQueued(StoryEventData eventData)
    {
        if (ActiveSaveData != null)
        {
            if (ActiveSaveData.HasStoryEvent(eventData) || ActiveSaveData.HasFollowupEvent(eventData))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Does nothing when the event fails the type's implicit bool check or has no followup list.
    /// Otherwise it adds one new FollowupEventState per followup, each stamped with the current
    /// distance.
    /// </summary>
    public void QueueFollowupEvents(StoryEventData queueingEvent)
    {
        if (queueingEvent && queueingEvent.FollowupEvents != null)
        {
            foreach (FollowupEventData followupEventData in queueingEvent.FollowupEvents)
            {
                FollowupEventState eventState = new FollowupEventState(followupEventData, GetCurrentDistance());
                ActiveSaveData.AddFollowupEvent(eventState);
            }
        }
    }

    /// <summary>
    /// Takes the first active followup, in list order, whose CanShow passes. Once the victory
    /// section is reached, only followups flagged CanShowAfterVictory are considered. The output
    /// stays null and the result is false when none qualifies.
    /// </summary>
    public bool TryGetNextQueuedEvent(out FollowupEventState followupEventState)
    {
        List<FollowupEventState> followupEvents = ActiveSaveData.GetActiveFollowupEvents();
        VictorySectionState victoryState = GetVictorySectionState();
        followupEventState = null;
        foreach (FollowupEventState followupEvent in followupEvents)
        {
            if (victoryState != VictorySectionState.Victory || followupEvent.CanShowAfterVictory)
            {
                if (followupEvent.CanShow(this))
                {
                    followupEventState = followupEvent;
                    break;
                }
            }
        }
        return followupEventState != null;
    }

    public bool HasStoryEvent(StoryEventState eventState, out StoryEventState savedEventState)
    {
        return ActiveSaveData.HasStoryEvent(eventState, out savedEventState);
    }

    /// <summary>
    /// Example with a run length of 8: distance 8 or more is Victory. Distance 7 in a normal run is
    /// TrueFinalBoss when the criteria are met, and Victory otherwise. Distance 7 in an FTUE or
    /// endless run, and any distance below 7, is NotReached.
    /// </summary>
    public VictorySectionState GetVictorySectionState()
    {
        int runLength = GetRunLength();
        int distance = GetCurrentDistance();
        if (distance >= runLength)
        {
            return VictorySectionState.Victory;
        }

        if (distance == runLength - 1 && !IsFtueRun && !IsEndlessRun)
        {
            if (DoesMeetCriteriaForFacingTrueFinalBoss())
            {
                return VictorySectionState.TrueFinalBoss;
            }
            return VictorySectionState.Victory;
        }
        return VictorySectionState.NotReached;
    }

    /// <summary>
    /// First seeds an exclusion list from the reward data of excludedStates, skipping null reward
    /// data. Then, for each merchant found at this distance, branch and index, it creates goods for
    /// the merchant's own rewards, followed by any extra rewards that relic effects supply. The
    /// exclusion list is shared by all merchants, so a reward picked for one merchant is passed as
    /// excluded when gathering for the later ones.
    /// </summary>
    private void GenerateMerchantGoodsAtDistance(int distance, int branch, int index = -1, bool generateServices = true, List<MerchantGoodState> excludedStates = null, bool fromReroll = false)
    {
        List<GrantableRewardData> grantableRewardDatas = new List<GrantableRewardData>(excludedStates?.Count ?? 0);
        if (excludedStates != null)
        {
            foreach (MerchantGoodState mgs in excludedStates)
            {
                GrantableRewardData grd = mgs.RewardData;
                if (grd == null)
                {
                    continue;
                }

                grantableRewardDatas.Add(grd);
            }
        }

        List<MerchantData> merchants = GetRunState().MerchantsAtDistance(distance, branch, index);
        for (int i = 0; i < merchants.Count; i++)
        {
            MerchantData merchantData = merchants[i];
            List<GrantableRewardData> newGrantedRewardDatas = new List<GrantableRewardData>();
            for (int j = 0; j < merchantData.GetNumRewards(); j++)
            {
                MerchantRewardData merchant = merchantData.GetReward(j);
                // A reward that requires a mutator is offered only when some active mutator's
                // relic data ID equals the required mutator's ID. Otherwise the reward slot is
                // skipped.
                if (merchant.RequiredMutator != null)
                {
                    bool validMutator = false;
                    foreach (MutatorState mutator in GetMutators())
                    {
                        if (mutator.GetRelicDataID() == merchant.RequiredMutator.GetID())
                        {
                            validMutator = true;
                            break;
                        }
                    }

                    if (!validMutator)
                    {
                        continue;
                    }
                }

                // The scratch list is cleared before each reward because AddGrantableRewards fills
                // it and then iterates over it. Leftover entries would be turned into goods a
                // second time.
                newGrantedRewardDatas.Clear();
                AddGrantableRewards(distance, branch, index, generateServices, fromReroll, merchant, newGrantedRewardDatas, merchantData, j, grantableRewardDatas, i);
            }

            // The pooled list is returned to the pool when the using block ends. Every
            // relic-supplied extra reward uses reward index GetNumRewards(), one past the
            // merchant's own slots, so its PregeneratedRewardID differs from those of the regular
            // rewards.
            using (LansaLix.GenericPools.GetList<IMerchantAddGoodsRelicEffect>(out List<IMerchantAddGoodsRelicEffect> relicEffects))
            {
                foreach (IMerchantAddGoodsRelicEffect relicEffect in relicManager.GetRelicEffects(relicEffects))
                {
                    if (relicEffect.TryGetAdditionalRewardForMerchant(merchantData, out MerchantRewardData additionalReward))
                    {
                        List<GrantableRewardData> newGrantedRewards = new List<GrantableRewardData>();
                        AddGrantableRewards(distance, branch, index, generateServices, fromReroll, additionalReward, newGrantedRewards, merchantData, merchantData.GetNumRewards(), grantableRewardDatas, i);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Asks the reward data to gather concrete rewards into grantableRewardDatas, keyed by a
    /// PregeneratedRewardID built from the merchant, distance, branch and reward index. It then
    /// turns each gathered entry into a MerchantGoodState. A relic replacement is applied first,
    /// and the result is dropped if it can't be granted, or if it is a service reward while
    /// generateServices is false.
    /// </summary>
    private void AddGrantableRewards(int distance, int branch, int index, bool generateServices, bool fromReroll, MerchantRewardData reward, List<GrantableRewardData> grantableRewardDatas, MerchantData chosenMerchantData, int rewardIndex, List<GrantableRewardData> excludedItems, int merchantIndex)
    {
        reward.RewardData.GatherGrantableRewards(grantableRewardDatas, this, new PregeneratedRewardID(chosenMerchantData, distance, branch, rewardIndex), excludedItems, fromReroll);

        foreach (GrantableRewardData rewardData in grantableRewardDatas)
        {
            GrantableRewardData replacement;
            IMerchantReplacementRelicEffect merchantReplacementRelicEffect;
            GrantableRewardData grantedReward = rewardData;
            // Stays empty unless a replacing relic effect is found that allows notifications.
            string replacerRelicId = string.Empty;

            if (TryGetReplacementMerchantRewardData(rewardData, out replacement, out merchantReplacementRelicEffect))
            {
                grantedReward = replacement;
                // The replacing relic's ID is kept only when its effect reports
                // CanShowNotifications. A silent replacement leaves the good with an empty ID.
                replacerRelicId = merchantReplacementRelicEffect != null && merchantReplacementRelicEffect.CanShowNotifications ? merchantReplacementRelicEffect.GetRelicDataId() : string.Empty;
            }

            if (!grantedReward.CanBeGranted(this))
            {
                continue;
            }

            if (!generateServices && grantedReward.IsSerivceMerchantReward)
            {
                continue;
            }

            MerchantGoodState mgs = new MerchantGoodState(grantedReward, this, reward.OncePerVisit, replacerRelicId);
            // The granted reward, after any replacement, joins the shared exclusion list so later
            // gathers in the same generation pass see it as excluded.
            excludedItems.Add(grantedReward);
            // An index of -1 means none was given, so the merchant's position in the merchants
            // list is used instead. Example: index -1 with merchantIndex 2 yields 2, while index 5
            // yields 5 for every merchant.
            int merchantGoodStateIndex = index == -1 ? merchantIndex : index;
            // If an equal good already exists in the save, that existing state is reactivated at
            // this position and the new state is discarded. This avoids storing the same good
            // twice.
            if (ActiveSaveData.HasMerchantGood(mgs, out MerchantGoodState alreadyCreatedMerchantGood))
            {
                alreadyCreatedMerchantGood.SetActive(distance, branch, merchantGoodStateIndex);
            }
            else
            {
                mgs.SetActive(distance, branch, merchantGoodStateIndex);
                ActiveSaveData.AddMerchantGood(mgs);
            }
        }
    }

    /// <summary>
    /// Checks the relic manager's replacement effects in order, and the first one that offers a
    /// replacement wins; later effects are not consulted. Both outputs stay null and the result is
    /// false when no effect replaces the reward.
    /// </summary>
    private bool TryGetReplacementMerchantRewardData(GrantableRewardData rewardData, out GrantableRewardData replacement, out IMerchantReplacementRelicEffect relicEffectReplacer)
    {
        replacement = null;
        relicEffectReplacer = null;
        using (GenericPools.GetList<IMerchantReplacementRelicEffect>(out List<IMerchantReplacementRelicEffect> replacementMerchantRelicEffects))
        {
            foreach (IMerchantReplacementRelicEffect replacementMerchantRelicEffect in allGameManagers.GetRelicManager().GetRelicEffects(replacementMerchantRelicEffects))
            {
                if (replacementMerchantRelicEffect.TryGetReplacement(rewardData, out replacement))
                {
                    relicEffectReplacer = replacementMerchantRelicEffect;
                    return true;
                }
            }

            return false;
        }
    }

    public void PurchaseReward(GrantableRewardData reward, int value, MerchantData.Currency currency)
    {
        // Only gold is deducted, through AdjustGold with the negated value. Other currencies match
        // no case, so nothing changes for them.
        switch (currency)
        {
            case MerchantData.Currency.Gold:
                AdjustGold(-value);
                break;
        }
    }

    /// <summary>
    /// Promotes the pending endless save and rules to active. The save is marked endless, given a
    /// new ID and its replay data cleared, then stored as the save for its run type. Both pending
    /// fields are nulled so the promotion can happen only once. Returns false and changes nothing
    /// if either pending value is missing.
    /// </summary>
    public bool CreateEndlessRunFromPotential()
    {
        Log.Assert(potentialEndlessSaveData != null, LogGroups.Gameflow, "LoopEndlessRun: potentialEndlessSaveData doesn't exist");
        Log.Assert(potentialEndlessMutableRules != null, LogGroups.Gameflow, "LoopEndlessRun: potentialEndlessMutableRules doesn't exist");

        if (potentialEndlessSaveData == null || potentialEndlessMutableRules == null)
        {
            return false;
        }

        potentialEndlessSaveData.SetEndless();
        potentialEndlessSaveData.SetNewId();
        potentialEndlessSaveData.GetReplayData().Clear();

        // Run type and sharecode are set before ActiveSaveRunTypeData is read, the same order
        // LoadAsync uses, so the save is stored in the slot matching its own run type.
        activeRunType = potentialEndlessSaveData.GetRunTypeEnum();
        activeSharecode = potentialEndlessSaveData.GetShareCode();
        ActiveSaveRunTypeData.SetSaveData(potentialEndlessSaveData);

        potentialEndlessSaveData = null;
        mutableRules = potentialEndlessMutableRules;
        potentialEndlessMutableRules = null;

        // Reseeded only after the swap, so the random state is taken from the promoted save rather
        // than from the previous active save.
        RandomManager.Init(ActiveSaveData.GetRandomState(), this);

        return true;
    }

    public void LoopEndlessRun()
    {
        // Builds the next loop first. The sequence is then jumped straight to DestinationReached.
        SetupRun();
        SetGameSequence(SaveData.GameSequence.DestinationReached);
    }

    /// <summary>
    /// Configures RunState from the run data, from covenants, mutators and pyre artifact states
    /// combined into one list, and from the enabled DLCs. It then generates nodes and starting
    /// story events and advances the random manager to the next node. Steps guarded by
    /// !IsEndlessRun are skipped when looping an endless run. These cover the allied champion card,
    /// draft rarity, start-of-run relic effects, unlock progress, champion upgrades, the timing
    /// flag and the card statistics reset.
    /// </summary>
    public void SetupRun()
    {
        DeterminismLogRunStart();
        RunState runState = GetRunState();
        // Logs and returns before touching any state when there is no story manager or no main
        // class.
        if (storyManager == null || !HasMainClass())
        {
            Log.Error(LogGroups.Save, "Can't set up RunState because StoryManager is null or no Main Class has been chosen!");
            return;
        }

        Log.Info(LogGroups.Save, "SetupRun");

        RunData runData = GetRunData();

        List<RelicState> covenantsAndMutators = new List<RelicState>();
        covenantsAndMutators.AddRange(GetCovenants());
        covenantsAndMutators.AddRange(GetMutators());
        covenantsAndMutators.AddRange(GetActiveSavePyreArtifactStates());

        // The loop index increments the previous value for an endless run, so loop 2 becomes 3,
        // and starts at 0 for a normal run.
        RunState.SetupData setupData = new RunState.SetupData
        {
            loopIndex = IsEndlessRun ? runState.GetLoopIndex() + 1 : 0,
            runData = runData,
            covenantsAndMutators = covenantsAndMutators,
            enabledDlcs = new List<DLC>(GetStartingConditions().GetEnabledDlcs())
        };

        runState.Setup(setupData);
        if (!IsEndlessRun && relicManager.GetShouldAddAlliedChampionCardToStartingDeck())
        {
            AddCardToDeck(GetSubClass().GetChampionCard(GetSubChampionIndex()));
        }

        if (!IsEndlessRun)
        {
            runState.AddCardDraftRarityDataToRun(runData.GetCardDraftRarityData());
            // Both lists are cleared before the relic manager fills them by reference. Otherwise
            // entries from a previous run would remain.
            startOfRunShowcaseCards.Clear();
            startOfRunRewards.Clear();

            relicManager.ApplyStartOfRunRelicEffects(ref startOfRunShowcaseCards, ref startOfRunRewards);

            // Deck listeners are notified after the champion card and start-of-run relic effects
            // have run, so they see the resulting deck.
            deckNotifications.ForEach(rn => rn.DeckChangedNotification(GetDeckState(), GetVisibleDeckCount()));

            SetUnlockProgressAtStartOfRun();
        }

        NeedToShowRunOpeningInfo = true;
        NeedToShowRunOpeningDrafts = true;
        // The off-mutator info is flagged only when at least one mutator is active.
        NeedToShowOffMutators = GetMutatorCount() > 0;
        ActiveSaveData.SetEndlessStartRunDraftCompleted(false);
        Log.Info(LogGroups.Save, ActiveSaveData.GetStartingConditionsCopy().ToString());

        SetupNodes();
        GenerateStartingStoryEvents();

        if (!IsEndlessRun)
        {
            runData.GetStartingChampionUpgradeRewardData()?.ApplyStartingUpgradesFromPoolToChampion(this);
        }

        RandomManager.AdvanceToNextNode();

        if (!IsEndlessRun)
        {
            activeTimingLudacrisMode = false;
            cardStatistics.OrNull()?.ResetAllStats();
        }

        SetCurrentBranch(0);
        ActiveSaveData.GenerateInscryptionEventPath();
    }

    /// <summary>
    /// Walks every card state the save keeps: deck, cached deck, merged, grafted and boxed cards.
    /// For each, it looks up the card data by ID and hands it to the state's RefetchAssets.
    /// </summary>
    public void RefetchAssets()
    {
        List<CardState> deckStates = ActiveSaveData.GetDeckState();
        List<CardState> cachedDeckStates = ActiveSaveData.GetCachedDeckState();
        List<CardState> mergedCardStates = ActiveSaveData.GetMergedCardStates();
        List<CardState> graftedCardStates = ActiveSaveData.GetGraftedCardStates();
        List<CardState> boxedCardStates = ActiveSaveData.GetBoxedCardStates();
        foreach (CardState cardState in deckStates.Concat(cachedDeckStates).Concat(mergedCardStates).Concat(graftedCardStates).Concat(boxedCardStates))
        {
            CardData cardData = allGameData.FindCardData(cardState.GetCardDataID());
            cardState.RefetchAssets(cardData);
        }
    }

    /// <summary>
    /// Card IDs with no matching card data are skipped, so the result can be shorter than the deck.
    /// The capacity is preset to the deck size.
    /// </summary>
    public List<CardData> CollectCardsInDeck()
    {
        List<CardData> cardDatas = new List<CardData>(ActiveSaveData.GetDeckState().Count);
        foreach (CardState cardState in ActiveSaveData.GetDeckState())
        {
            CardData cardData = allGameData.FindCardData(cardState.GetCardDataID());
            if (cardData != null)
            {
                cardDatas.Add(cardData);
            }
        }

        return cardDatas;
    }

    /// <summary>
    /// Collects every card that any blessing's give-cards effects could possibly grant. Cards
    /// offered by several effects are kept once per effect, not deduplicated.
    /// </summary>
    public List<CardData> CollectCardsGivenByRelics()
    {
        List<CardData> cardsGivenByRelic = new List<CardData>();
        foreach (RelicState relicState in ActiveSaveData.GetBlessings())
        {
            foreach (IRelicGiveCardsEffect relicGiveCardsEffect in relicState.GetEffectsOfType<IRelicGiveCardsEffect>())
            {
                cardsGivenByRelic.AddRange(relicGiveCardsEffect.GetAllPossibleCardsGivenByRelic(this));
            }
        }

        return cardsGivenByRelic;
    }
    
    /// <summary>
    /// Creates fresh signals, mutable rules and a blank metagame save. The game sequence handler is
    /// attached only after gameSequenceChangedSignal has been created.
    /// </summary>
    private void Initialize()
    {
        SubtypeManager.Initialize(allGameData);

        saveGameResetSignal = new Signal();
        saveGameChangedSignal = new Signal();
        gameSequenceChangedSignal = new Signal<SaveData.GameSequence>();
        gameSpeedChangedSignal = new Signal();
        manualRichPresenceUpdateSignal = new Signal();
        unlockClassSignal = new Signal<ClassData>();
        unlockPyreHeartSignal = new Signal<CharacterData>();
        unlockChallengeSignal = new Signal<SpChallengeData>();
        lockChallengeSignal = new Signal<SpChallengeData>();
        mutableRules = new MutableRules();

        metagameSaveData = new MetagameSaveData();
        metagameSaveData.Init(this);

        activeTimingLudacrisMode = false;

        gameSequenceChangedSignal.AddListener(HandleGameSequenceChanged);
    }

    private void HandleUserIdChanged()
    {
        // Loads the user when a player ID exists or none is needed to play. Otherwise all user
        // data is dropped.
        if (AppManager.PlatformServices.HasPlayerID() || !AppManager.PlatformServices.IsPlayerIDNeededForPlay())
        {
            InitUser();
        }
        else
        {
            ClearUser();
        }
    }

    /// <summary>
    /// Queues the metagame load, then a load-or-reset task for each of the class, daily and
    /// MalickaChallenge run types. Marking the user as loaded is done in a task that is itself
    /// queued by another queued task. This places it behind the load tasks added above, and it also
    /// resets the active run type and announces the enabled DLCs.
    /// </summary>
    public void InitUser()
    {
        UserState = SaveManagerUserState.UserLoading;
        hasLoadedMetagame = false;
        StartLoadingMetagame(MetagameSaveFileName);
        StartLoadOrReset(RunType.Class, string.Empty);
        StartLoadOrReset(RunType.Daily, string.Empty);
        StartLoadOrReset(RunType.MalickaChallenge, string.Empty);

        LoadingScreen.AddTask(new LoadInstantly(LoadingScreen.DisplayStyle.Spinner, () =>
        {
            LoadingScreen.AddTask(new LoadInstantly(LoadingScreen.DisplayStyle.Spinner, () =>
            {
                UserState = SaveManagerUserState.UserLoaded;
                activeRunType = RunType.None;
                enabledDlcChangedSignal.Dispatch();
            }), true);
        }), true);
    }

    /// <summary>
    /// Returns to a no-user state. It sets fresh metagame data and rules, empties every run-type
    /// save slot including all sharecode saves, and clears the active run type and sharecode.
    /// </summary>
    private void ClearUser()
    {
        UserState = SaveManagerUserState.NoUser;
        hasLoadedMetagame = false;
        metagameSaveData = new MetagameSaveData();
        metagameSaveData.Init(this);
        singlePlayerSave.SetSaveData(null);
        dailyChallengeSave.SetSaveData(null);
        malickaChallengeSave.SetSaveData(null);
        foreach (SaveRunTypeData newShareSave in sharecodeSaves)
        {
            newShareSave.SetSaveData(null);
        }

        activeRunType = RunType.None;
        activeSharecode = string.Empty;
        mutableRules = new MutableRules();
    }

    /// <summary>
    /// A failure to create the directory is logged through LogFileIOError instead of being thrown.
    /// </summary>
    private async Task CreateGameSaveDirectoryAsync()
    {
        try
        {
            await SaveDataIO.DirectoryCreate(SaveDir.GetGameSaveDirectory());
        }
        catch (Exception ex)
        {
            LogFileIOError(ex, saveErrorTextKey, SaveDir.GetGameSaveDirectory());
        }
    }

    /// <summary>
    /// Returns null when the file is missing or empty, when its version differs and allowUpgrading
    /// is false, or when reading or parsing throws, in which case the exception is logged.
    /// Otherwise the JSON overwrites a newly created SaveData instance.
    /// </summary>
    private async Task<SaveData> LoadSaveFileAsync(string saveFilePath, bool allowUpgrading = false)
    {
        try
        {
            if (await SaveDataIO.FileExists(saveFilePath))
            {
                Log.Info(LogGroups.Save, "Loading save game from " + saveFilePath);
                string json = await SaveDataIO.ReadAllText(saveFilePath);

                if (string.IsNullOrEmpty(json))
                {
                    Log.Info(LogGroups.Save, "Cannot load save file for " + saveFilePath + ". It is empty and will be deleted.");
                }
                else
                {
                    SaveData saveData = ScriptableObject.CreateInstance<SaveData>();
                    JsonUtility.FromJsonOverwrite(json, saveData);
                    // Example: with allowUpgrading false and a file version other than
                    // SaveVersion, an error is logged and null is returned. LoadAsync passes true,
                    // so older files come back for UpgradeToCurrentVersion to handle.
                    if (saveData.GetVersion() == SaveVersion || allowUpgrading)
                    {
                        return saveData;
                    }

                    Log.Error(LogGroups.Save, string.Format("Cannot load older save file at version {0}.", saveData.GetVersion()));
                }
            }

        }
        catch (Exception ex)
        {
            LogFileIOError(ex, saveErrorTextKey, saveFilePath);
        }

        return null;
    }

    public void SetActiveRunType([NotNull] RunType runType)
    {
        activeRunType = runType;
    }

    public void SetActiveSharecode([NotNull] string sharecode)
    {
        activeSharecode = sharecode;
    }

    public void SetDailyChallengeStartDate(DateTime startDate)
    {
        ActiveSaveData.SetDailyChallengeStartDate(startDate);
    }

    /// <summary>
    /// Queues LoadOrResetAsync as a spinner-style loading task. The player ID is read when the task
    /// is queued, up to 2 retries are allowed after errors, and file errors are logged against this
    /// run type's save path.
    /// </summary>
    private void StartLoadOrReset(RunType runType, string sharecode)
    {
        Log.Assert(AppManager.PlatformServices.HasPlayerID() || !AppManager.PlatformServices.IsPlayerIDNeededForPlay(), LogGroups.Save, "StartLoadOrReset: No player is signed in");
        LoadingScreen.AddTask(new SaveDataFileTask(
            loadingTask => LoadOrResetAsync(loadingTask, runType, sharecode),
            LoadingScreen.DisplayStyle.Spinner,
            debugName: $"LoadOrReset-{runType}-{sharecode}",
            defaultUserID: AppManager.PlatformServices.GetPlayerUniquePlatformID(),
            invokeRetriesAfterError: 2,
            fileReadWriteErrorCallback: (ex) => LogFileIOError(ex, saveErrorTextKey, GetGameSavePath(RunTypeUtil.GetFileName(runType, sharecode)))
        ), true);
    }

    private async Task LoadOrResetAsync(SaveDataFileTaskBase loadingTask, RunType runType, string sharecode)
    {
        // When loading fails, the save is normally reset to a new one. A Share run is the
        // exception: if its file no longer exists, which is the case after LoadAsync deleted it on
        // failure, there is nothing to reset and the method returns.
        if (!await LoadAsync(loadingTask, runType, sharecode))
        {
            if (runType == RunType.Share)
            {
                string saveFullPath = GetGameSavePath(GetShareRunFilename(sharecode));
                if (!await SaveDataIO.FileExists(saveFullPath))
                {
                    return;
                }
            }

            ResetSave(runType, sharecode);
        }

        // When IsPaxDemoBuild() is true, the save is reset even after a successful load, so every
        // session starts from a fresh save.
        if (CoreUtil.IsPaxDemoBuild())
        {
            ResetSave(runType, sharecode);
        }
    }

    /// <summary>
    /// Queues only LoadAsync, as a full-screen task, and passes its bool result to doneCallback.
    /// Unlike StartLoadOrReset, a failed load is not followed by a reset.
    /// </summary>
    public void StartLoad(RunType runType, string sharecode = "", Action<bool> doneCallback = null)
    {
        Log.Assert(AppManager.PlatformServices.HasPlayerID() || !AppManager.PlatformServices.IsPlayerIDNeededForPlay(), LogGroups.Save, "StartLoad: No player is signed in");
        LoadingScreen.AddTask(new SaveDataFileReturnValueTask<bool>(
            loadingTask => LoadAsync(loadingTask, runType, sharecode),
            LoadingScreen.DisplayStyle.FullScreen,
            debugName: $"Load-{runType}-{sharecode}",
            defaultUserID: AppManager.PlatformServices.GetPlayerUniquePlatformID(),
            invokeRetriesAfterError: 2,
            fileReadWriteErrorCallback: (ex) => LogFileIOError(ex, saveErrorTextKey, GetGameSavePath(RunTypeUtil.GetFileName(runType, sharecode))),
            onDoneCallback: doneCallback
        ), true);
    }

    /// <summary>
    /// Returns false for an invalid or non-primary user before changing anything. Otherwise it
    /// reads the save with upgrading allowed, upgrades and sanitizes it, then rebuilds runtime
    /// state from it. When the slot or the save is missing it returns false, deleting the file if
    /// it is a Share run.
    /// </summary>
    private async Task<bool> LoadAsync(SaveDataFileTaskBase loadingTask, RunType runType, string sharecode)
    {
        if (!loadingTask.IsValidUser(checkPlayerIDValid: true, checkPrimaryUser: true))
        {
            return false;
        }

        // Set first because ActiveSaveRunTypeData, ActiveSavePath and ActiveSaveData below are all
        // read after these assignments.
        activeRunType = runType;
        activeSharecode = sharecode;
        SaveRunTypeData saveRunTypeData = ActiveSaveRunTypeData;
        if (saveRunTypeData == null)
        {
            if (runType != RunType.Share)
            {
                Log.Error(LogGroups.Save, string.Format("Cannot load save file of run type {0}.", runType));
            }
            else
            {
                Log.Warning(LogGroups.Save, "Cannot find save file for Share run of code " + activeSharecode);
            }

            await DeleteShareFileAsync(runType, sharecode);
            return false;
        }

        saveRunTypeData.SetSaveData(await LoadSaveFileAsync(ActiveSavePath, true));
        if (saveRunTypeData.SaveData != null)
        {
            SaveData.UpgradeResult result = saveRunTypeData.SaveData.UpgradeToCurrentVersion(GetBalanceData());
            switch (result)
            {
                case SaveData.UpgradeResult.UpgradedSuccessfully:
                    // After a successful upgrade, LastSavedJson is set to the upgraded content
                    // rather than the old file text.
                    saveRunTypeData.LastSavedJson.Set(JsonUtility.ToJson(saveRunTypeData.SaveData));
                    break;
                case SaveData.UpgradeResult.UpgradeFailed:
                    // A failed upgrade discards the save, so the ActiveSaveData check below
                    // returns false.
                    saveRunTypeData.SetSaveData(null);
                    break;
            }
        }

        if (saveRunTypeData.SaveData != null)
        {
            saveRunTypeData.SaveData.Sanitize(allGameData);
        }

        // New rules are created before the loaders run, because LoadRelicStatesFromFile passes
        // mutableRules into each relic's Setup.
        mutableRules = new MutableRules();

        if (ActiveSaveData == null)
        {
            await DeleteShareFileAsync(runType, sharecode);
            return false;
        }

        Log.Info(LogGroups.Determinism, $"Load IsChallenge [{IsChallengeOrShare()}] RunId [{ActiveSaveData.GetID()}] Version [{ActiveSaveData.GetBuildVersion().number}]");
        // A mismatched run type is overwritten only when neither the saved type nor the requested
        // type is Class or Custom. Example: requesting Daily for a file saved as Share asserts
        // (unless the request is EditorSaveGame) and sets the type to Daily. Requesting Class for
        // a file saved as Custom leaves the file unchanged.
        if (saveRunTypeData.SaveData != null && saveRunTypeData.SaveData.GetRunTypeEnum() != runType && saveRunTypeData.SaveData.GetRunTypeEnum() != RunType.Class && saveRunTypeData.SaveData.GetRunTypeEnum() != RunType.Custom
        && runType != RunType.Class && runType != RunType.Custom)
        {
            Log.Assert(runType == RunType.EditorSaveGame, LogGroups.Engine,
                $"Expected run type {runType}, was {saveRunTypeData.SaveData.GetRunTypeEnum()}.  Setting run type to {runType}");
            saveRunTypeData.SaveData.SetRunType(runType);
        }

        if (GetGameSequence() == SaveData.GameSequence.TransitioningIntoSection)
        {
            // HACK: if the player transitioned to the next section but we never finished showing the
            // transition UI, jump directly to the destination reached sequence since this generally
            // indicates we crashed while transitioning.
            SetGameSequence(SaveData.GameSequence.DestinationReached);
        }

        // Reseeded from the loaded save before any of the loaders below run.
        RandomManager.Init(ActiveSaveData.GetRandomState(), this);

        LoadMutatorsFromFile();
        LoadPyreFromFile();
        LoadRelicStatesFromFile();
        LoadCovenantsFromFile();
        LoadDeckFromFile(ActiveSaveData.GetDeckState());
        // The cached deck is loaded only when it exists and is non-empty.
        if (!ActiveSaveData.GetCachedDeckState().IsNullOrEmpty())
        {
            LoadDeckFromFile(ActiveSaveData.GetCachedDeckState());
        }

        LoadMapNodesFromFile();
        LoadStoryEventsFromFile();
        LoadGeneratedGrantableRewards();
        LoadEventCachedCardState();
        LoadMerchantGoodsFromFile();

        // Relic counters are reset first. Each loaded relic is then announced again through
        // RelicAdded, passing the full relic list along with it.
        if (relicManager != null)
        {
            relicManager.ResetRelicCounters();
            List<RelicState> relics = GetAllRelics();
            foreach (RelicState relicState in relics)
            {
                global::RelicManager.RelicAdded.Dispatch(relics, relicState, Team.Type.Monsters, false);
            }
        }

        GetReplayData().RevertAndSaveBattleReplayEntries();
        WasDevCheatUsed = ActiveSaveData.WasDevCheatUsed();
        // Listeners receive the loaded sequence. The null-conditional call skips the dispatch if
        // the signal was never created.
        gameSequenceChangedSignal?.Dispatch(GetGameSequence());

        return true;
    }

    /// <summary>
    /// Acts only for Share runs. It deletes the save file if it exists and removes the sharecode
    /// from the metagame's recent list. Both steps share one try block, so an exception during
    /// deletion skips the removal and is logged.
    /// </summary>
    private async Task DeleteShareFileAsync(RunType runType, string sharecode)
    {
        if (runType == RunType.Share)
        {
            string saveFullPath = GetGameSavePath(GetShareRunFilename(sharecode));
            try
            {
                if (await SaveDataIO.FileExists(saveFullPath))
                {
                    await SaveDataIO.FileDelete(saveFullPath);
                }

                metagameSaveData.RemoveRecentSharecode(sharecode);
            }
            catch (Exception ex)
            {
                LogFileIOError(ex, saveErrorTextKey, saveFullPath);
            }
        }
    }

    /// <summary>
    /// Walks the blessing list backwards so that RemoveAt does not shift entries that are still
    /// unvisited. Each ID is looked up as collectable relic data, then as endless mutator data. An
    /// ID found in neither is logged, as an error in production and as an assert otherwise, and
    /// removed from the list GetBlessings returned.
    /// </summary>
    private void LoadRelicStatesFromFile()
    {
        List<RelicState> relicStates = ActiveSaveData.GetBlessings();

        for (int i = relicStates.Count - 1; i >= 0; i--)
        {
            RelicState relicState = relicStates[i];
            // Ensure on-acquire effects don't get re-triggered on load.
            relicState.SetAcquireTriggered(true);

            string id = relicState.GetRelicDataID();
            RelicData relicData = allGameData.FindCollectableRelicData(id);
            if (relicData == null)
            {
                relicData = allGameData.FindEndlessMutatorData(id);
            }

            if (relicData == null)
            {
                Log.LogAType(CoreUtil.IsProductionBuild() ? LansaLix.Logging.LogType.Error : LansaLix.Logging.LogType.Assert, LogGroups.Save,
                    "Failed to find relic while loading save file. Relic ID: [DDI] " + id);
                relicStates.RemoveAt(i);
            }
            else
            {
                relicState.Setup(relicData, mutableRules);
            }
        }
    }
}
