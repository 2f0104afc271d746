/*
 * Tracks progress toward unlocks and decides when classes, pyre hearts, room cosmetics and mastery
 * frames become unlocked; it also generates per-run trials and bosses, gates DLC content and the
 * true final boss, and exposes in-battle cheat helpers. Gameplay events feed
 * IncrementTrackedValueForUnlocks, which writes counters into metagameSaveData; CheckForNewUnlocks
 * then compares those counters against targets via IsUnlockCriteriaMet. A target comes from
 * trackedValueTargets, filled by RefreshTrackedValueTargets, and falls back to the criteria's own
 * parameter otherwise. Newly unlocked items are queued as pending unlocks and announced through
 * signals. SetUnlockProgressAtStartOfRun snapshots progress so the game over screen can show how
 * far each unlock moved during the run.
 */
using UnityEngine;
using System.Collections.Generic;
using LansaLix;
using System;
using System.Linq;

public sealed partial class SaveManager : MonoBehaviour, IProvider, IClient
{
    /// <summary>
    /// Fills ActiveSaveData with one trial per step of the run, indexed by distance, so the run
    /// length must already be known through GetRunState.
    /// </summary>
    private void GenerateTrials()
    {
        int runLength = GetRunState().GetRunLength();
        for (int i = 0; i < runLength; i++)
        {
            TrialDataList trialList = GetScenarioData(i).GetTrialDataList();
            TrialData usedTrialData = GetRandomTrialDataFromList(trialList, GetAllGameData());
            if (usedTrialData == null)
            {
                // No trial could be drawn for this scenario, so the slot is still recorded, with
                // an empty ID and reward index 0, keeping one entry per distance.
                ActiveSaveData.SetupTrial(string.Empty, i, 0);
            }
            else
            {
                // The reward is chosen from the trial's reward list using the Trials random
                // stream, which is separate from other random draws.
                int selectedRewardIndex = RandomManager.Range(0, usedTrialData.RewardList.Count, RngId.Trials);
                ActiveSaveData.SetupTrial(usedTrialData.GetID(), i, selectedRewardIndex);
            }
        }
    }

    /// <summary>
    /// Records one boss ID per distance. Class runs that are the FTUE, or that fall within the
    /// balance data's count of non-random boss runs, get a fixed boss order; all other runs get a
    /// random boss from each scenario.
    /// </summary>
    private void GenerateBosses()
    {
        int handCrafted = GetTrackedValue(MetagameSaveData.TrackedValue.StartedRuns);
        bool handCraftedEasy = handCrafted <= GetBalanceData().NumRunsNonRandomBoss();
        bool handCraftedNextBossOrder = (GetRunType() == RunType.Class) && (IsFtueRun || handCraftedEasy);

        int runLength = GetRunState().GetRunLength();
        for( int i = 0; i < runLength; i++)
        {
            ScenarioData scenarioData = GetScenarioData(i);
            if (handCraftedNextBossOrder)
            {
                // The boss index follows the number of started runs minus one, clamped at 0. For
                // example, 3 started runs select index 2, 0 started runs give -1 and clamp to 0,
                // and an FTUE run always uses index 0.
                int bossIndex = Mathf.Max((!IsFtueRun) ? handCrafted - 1 : 0, 0);
                CharacterData bossData = scenarioData.GetBossAtIndex(bossIndex);
                // When the scenario has no boss at that index, the null-conditional stores a null
                // ID for this distance.
                ActiveSaveData.AddGeneratedBoss(bossData?.GetID(), i);
            }
            else
            {
                CharacterData bossData = scenarioData.GenerateRandomBoss();
                ActiveSaveData.AddGeneratedBoss(bossData?.GetID(), i);
            }
        }
    }

    /// <summary>
    /// Looks up the boss recorded for the current distance by matching its ID against every
    /// character in the game data. It returns null when there is no active save, no ID was
    /// recorded, or no character matches.
    /// </summary>
    public CharacterData GetGeneratedBoss()
    {
        if (ActiveSaveData == null)
        {
            return null;
        }

        string bossId = ActiveSaveData.GetGeneratedBossId(GetCurrentDistance());
        if (string.IsNullOrEmpty(bossId))
        {
            return null;
        }

        foreach (CharacterData characterData in allGameData.GetAllCharacterData())
        {
            if (characterData.GetID() == bossId)
            {
                return characterData;
            }
        }

        return null;
    }

    /// <summary>
    /// Resolves the boss for the current scenario in priority order: the generated boss first, then
    /// the outer train boss (the harder variant when that special character is enabled), then the
    /// first character of the first true final boss entry, but only when the spawn pattern's boss
    /// type is TrueFinalBoss.
    /// </summary>
    public CharacterData GetCurrentScenarioBossCharacter()
    {
        ScenarioData scenarioData = GetCurrentScenarioData();
        if (scenarioData == null)
        {
            return null;
        }

        CharacterData generatedBoss = GetGeneratedBoss();
        if (generatedBoss != null)
        {
            return generatedBoss;
        }

        generatedBoss = scenarioData.GetOuterTrainBoss(GetSpecialCharacterEnabled(SpecialCharacterType.HarderOuterTrainBossCharacter));
        if (generatedBoss != null)
        {
            return generatedBoss;
        }

        SpawnPatternData spawnPattern = scenarioData.GetSpawnPattern();
        List<SpawnPatternData.TrueFinalBoss> trueFinalBosses = spawnPattern.GetTrueFinalBosses();
        if (spawnPattern.GetBossType() == SpawnPatternData.BossType.TrueFinalBoss &&
            trueFinalBosses.Count > 0 &&
            trueFinalBosses[0].characters.Count > 0)
        {
            return trueFinalBosses[0].characters[0];
        }

        return null;
    }

    public CardUI.MasteryType GetMastery(CardState card)
    {
        return metagameSaveData.GetMastery(this, card);
    }

    public CardUI.MasteryType GetMastery(CardData card)
    {
        return metagameSaveData.GetMastery(card);
    }

    public bool HasUnlockedMasteryFrameType(MasteryFrameType masteryType)
    {
        return metagameSaveData.HasUnlockedMasteryFrameType(masteryType);
    }

    public void UnlockMasteryFrameType(MasteryFrameType masteryType)
    {
        metagameSaveData.UnlockMasteryFrameType(masteryType);
    }

    public MasteryFrameType GetActiveMasteryFrameType()
    {
        return metagameSaveData.GetActiveMasteryFrameType();
    }

    public void SetActiveMasteryFrameType(MasteryFrameType masteryType)
    {
        metagameSaveData.SetActiveMasteryFrameType(masteryType);
    }

    /// <summary>
    /// Both overloads defer to the save data, which computes the percentage against the full card
    /// list from the game data.
    /// </summary>
    public float GetClassCardWinPercentage(ClassData classData)
    {
        return GetClassCardWinPercentage(classData.GetID());
    }

    public float GetClassCardWinPercentage(string classId)
    {
        return metagameSaveData.GetClassCardWinPercentage(classId, GetAllGameData().GetAllCardData());
    }

    public MetagameSaveData.CardCollectionData GetClassCardCollectionData(string classId, DLC? dlcFilter = null)
    {
        return metagameSaveData.GetClassCardCollectionData(classId, GetAllGameData().GetAllCardData(), dlcFilter);
    }

    /// <summary>
    /// Updates unlock counters and run stats for a card the player played, then re-checks unlocks.
    /// Only the card state is read; the other parameters are not used here.
    /// </summary>
    private void CheckPlayedCard(CardState cardState, int roomIndex, CharacterState selfTarget, SpawnPoint dropLocation, bool fromPlayedCard, CharacterState characterThatActivatedAbility, CombatManager.ApplyPreEffectsVfxAction onPreEffectsFiredVfx, CombatManager.ApplyEffectsAction onEffectsFired)
    {
        // do not track if a card was played as part of unit ability
        if (cardState.IsUnitAbility())
        {
            return;
        }

        if (cardState.IsSpawnerCard())
        {
            // Every spawner card counts toward PlayUnits, whether or not it has spawn character
            // data.
            IncrementTrackedValueForUnlocks(MetagameSaveData.TrackedValue.PlayUnits);
            if (cardState.GetSpawnCharacterData() != null)
            {
                // Only increment the count of each stat once as a card might be of multiple types
                foreach (SubtypeData subtypeData in cardState.GetSpawnCharacterData().GetSubtypes())
                {
                    if (subtypeData.IsImp)
                    {
                        IncrementRunStat(RunStat.StatType.ImpsPlayed);
                        break;
                    }
                    else if (subtypeData.IsDemon || subtypeData.IsDragon)
                    {
                        IncrementTrackedValueForUnlocks(MetagameSaveData.TrackedValue.PlayDragonOrDemonUnits);
                        break;
                    }
                }
            }
        }
        else if (cardState.GetCardType() == CardType.Equipment)
        {
            IncrementTrackedValueForUnlocks(MetagameSaveData.TrackedValue.EquipmentUsed);
        }
        else if (cardState.GetCardType() == CardType.Spell)
        {
            IncrementTrackedValueForUnlocks(MetagameSaveData.TrackedValue.PlaySpells);
            IncrementRunStat(RunStat.StatType.SpellsPlayed);

            // Track number of spells played this turn
            if (combatManager.GetCombatPhase() == CombatManager.Phase.MonsterTurn)
            {
                // The count only rises during the monster turn. The equality test makes the
                // crew-gated counter fire once, on exactly the fifth spell, and not again on the
                // sixth or later spells.
                ++numSpellsCastThisTurn;
                if (numSpellsCastThisTurn == 5)
                {
                    IncrementTrackedValueForUnlocks(MetagameSaveData.TrackedValue.PlayFiveSpellsInTurnAfterCrewUnlocked,
                        afterCrewUnlocked: true);
                }
            }
        }

        // This runs after every counted card, so an unlock whose threshold this card reached is
        // granted immediately.
        CheckForNewUnlocks();
    }

    /// <summary>
    /// Called when a character is removed. Only dead characters on the Heroes team count as kills,
    /// and preview mode is ignored so that simulated outcomes do not change progress.
    /// </summary>
    private void CheckRemovedCharacter(CharacterState characterState)
    {
        if (PreviewMode)
        {
            return;
        }

        if (characterState.IsDead && characterState.GetTeamType() == Team.Type.Heroes)
        {
            // Killing enemies
            IncrementTrackedValueForUnlocks(MetagameSaveData.TrackedValue.KillEnemies);
            if (characterState.IsTrueFinalBoss())
            {
                IncrementTrackedValueForUnlocks(MetagameSaveData.TrackedValue.DefeatedTrueFinalBoss);
            }
            CheckForNewUnlocks();
        }
    }

    /// <summary>
    /// The spell count resets on every phase signal, not only at the monster turn, so a streak
    /// cannot carry across phases.
    /// </summary>
    void HandleCombatPhaseSignal(CombatManager.Phase phase)
    {
        // Reset the number of spells cast number at the beginning of the turn
        numSpellsCastThisTurn = 0;

        if (phase == CombatManager.Phase.MonsterTurn)
        {
            // Undos are per turn, so the counter is zeroed when the monster turn starts and
            // listeners are told so they can refresh the undo display.
            ActiveSaveData?.GetReplayData().SetUndosUsedThisTurn(0);
            undoCountSignal.Dispatch();
        }


    }

    void HandleGameSequenceChanged(SaveData.GameSequence previousGameSequence)
    {
        // clean up state when battle is first entered
        SaveData.GameSequence currentGameSequence = GetGameSequence();
        // Restarts reset only on the transition into a battle. Sequence changes while already in
        // battle leave the restart count alone.
        if (previousGameSequence != SaveData.GameSequence.InBattle &&
            currentGameSequence == SaveData.GameSequence.InBattle)
        {
            ActiveSaveData?.GetReplayData().SetRestartsUsedThisBattle(0);
        }
    }

    /// <summary>
    /// Central entry point for unlock counters. It does nothing in preview or undo mode, so
    /// replayed or simulated actions are not counted twice. Counters flagged afterCrewUnlocked are
    /// also dropped until the Crew feature is unlocked.
    /// </summary>
    public void IncrementTrackedValueForUnlocks(MetagameSaveData.TrackedValue trackedValue, int amount = 1, bool afterCrewUnlocked = false)
    {
        if (!PreviewMode && !IsInUndoMode)
        {
            if (afterCrewUnlocked && !metagameSaveData.IsFeatureUnlocked(MetagameSaveData.UnlockedFeature.Crew))
            {
                return;
            }

            // The run type and FTUE flag are passed along, so the save data can decide how this
            // run affects the counter.
            metagameSaveData.IncrementTrackedValue(GetRunType(), IsFtueRun, trackedValue, amount);
        }
    }

    /// <summary>
    /// Counts debuff stacks only for status effects whose display category is Negative. An ID not
    /// found by the status effect manager yields null and is ignored.
    /// </summary>
    public void IncrementTrackedValueDebuffsApplied(int amount, string statusEffectId)
    {
        StatusEffectData statusEffectData = allGameManagers.GetStatusEffectManager().GetStatusEffectDataById(statusEffectId);
        if (statusEffectData != null && statusEffectData.GetDisplayCategory() == StatusEffectData.DisplayCategory.Negative)
        {
            IncrementTrackedValueForUnlocks(MetagameSaveData.TrackedValue.DebuffsApplied, amount);
        }
    }

    public void IncrementTrackedValueUnitDeath(CardState damageSourceCard, CharacterState attacker, CharacterState victim)
    {
        if (victim.IsDead && victim.GetTeamType() == Team.Type.Heroes)
        {
            // Only kills whose damage source is a real spell card count; a spell played as a unit
            // ability does not.
            if (damageSourceCard != null && damageSourceCard.GetCardType() == CardType.Spell && !damageSourceCard.IsUnitAbility())
            {
                IncrementTrackedValueForUnlocks(MetagameSaveData.TrackedValue.EnemiesDefeatedWithSpells);
            }
        }
    }

    /// <summary>
    /// Adds the full damage amount when the attacker's source character is one of the train
    /// stewards. The break ensures one attack is counted once even if a steward appears in the list
    /// more than once.
    /// </summary>
    public void IncrementTrackedValueDamageDone(CharacterState attacker, int damage)
    {
        foreach (CharacterData characterData in trainStewards)
        {
            if (attacker.GetSourceCharacterData() == characterData)
            {
                IncrementTrackedValueForUnlocks(MetagameSaveData.TrackedValue.DamageDoneByTrainStewards, damage);
                break;
            }
        }
    }

    public void IncrementTrackedValueBattleFinished(bool combatWon)
    {
        ScenarioData scenarioData = GetCurrentScenarioData();
        // The last regular battle index excludes the true final boss. For example, a run length of
        // 8 without it makes index 7 the final battle.
        int finalRunIndex = GetRunLengthWithoutTrueFinalBoss() - 1;
        if (combatWon && GetCurrentDistance() == finalRunIndex && scenarioData != null)
        {
            // Records which seraph scenario was beaten and at what ascension level, keyed by the
            // scenario ID. Repeating a win against the same seraph adds no new distinct entry.
            metagameSaveData.SetTrackedWonWithValue(GetRunType(), MetagameSaveData.TrackedWonWithType.WhichSeraphsDefeated, scenarioData.GetID(), GetAscensionLevel());
            int defeatedSeraphCount = metagameSaveData.GetTrackedValue(MetagameSaveData.TrackedValue.DefeatedAllSeraphVariants);
            // The count of seraphs won is compared with the stored tracked value and only the
            // difference is added, so the tracked value is raised to match the distinct seraphs
            // won and never counted twice. If the stored value is ever higher, the negative
            // difference is passed through as a decrement.
            int numTrackedSeraphTypes = metagameSaveData.GetNumTrackedWonWith(MetagameSaveData.TrackedWonWithType.WhichSeraphsDefeated, mustHaveWonAtMaxCovenant: false);
            if (numTrackedSeraphTypes != defeatedSeraphCount)
            {
                // For example, if the stored value is 2 and three distinct seraphs are now
                // recorded, this adds 1 so the counter reads 3.
                IncrementTrackedValueForUnlocks(MetagameSaveData.TrackedValue.DefeatedAllSeraphVariants, numTrackedSeraphTypes - defeatedSeraphCount);
            }

            defeatedSeraphCount = metagameSaveData.GetTrackedValue(MetagameSaveData.TrackedValue.DefeatedAllSeraphVariantsAtMaxCovenant);
            // Same catch-up step for the max covenant value, counting only seraphs won at max covenant.
            // The gap between the two counts is kept by the save data; this method only copies it
            // into the tracked values.
            numTrackedSeraphTypes = metagameSaveData.GetNumTrackedWonWith(MetagameSaveData.TrackedWonWithType.WhichSeraphsDefeated, mustHaveWonAtMaxCovenant: true);
            if (numTrackedSeraphTypes != defeatedSeraphCount)
            {
                IncrementTrackedValueForUnlocks(MetagameSaveData.TrackedValue.DefeatedAllSeraphVariantsAtMaxCovenant, numTrackedSeraphTypes - defeatedSeraphCount);
            }
        }
    }

    /// <summary>
    /// Fills trackedValueTargets with targets that depend on game data and unlocked features. These
    /// override the criteria parameter in IsUnlockCriteriaMet and TryGetUnlockCriteriaProgress, so
    /// this must run before those checks can be trusted.
    /// </summary>
    private void RefreshTrackedValueTargets()
    {
        // The seraph target is the number of scenarios at distance index 7 of the run data.
        int numSeraphVariants = GetBalanceData().GetRunData().GetDistanceData(7).GetNumScenarioDatas();
        trackedValueTargets[MetagameSaveData.TrackedValue.DefeatedAllSeraphVariants] = numSeraphVariants;
        trackedValueTargets[MetagameSaveData.TrackedValue.DefeatedAllSeraphVariantsAtMaxCovenant] = numSeraphVariants;

        // Once the Crew feature is unlocked, the class count includes the later era, which raises
        // every class-based target below.
        ClassData.ClanEra maxClassEraForUnlocks = metagameSaveData.IsFeatureUnlocked(MetagameSaveData.UnlockedFeature.Crew) ? ClassData.ClanEra.Phase2Anniversary : ClassData.ClanEra.Phase2;
        int numSelectableClasses = GetBalanceData().GetNumClasses(maxClassEraForUnlocks);
        // For example, 5 selectable classes give 5 × 2 × 4 = 40 as the combo target.
        int numPossibleClassCombos = numSelectableClasses * 2 * (numSelectableClasses - 1); // order matters: Petra + Angelo != Angelo + Petra
        trackedValueTargets[MetagameSaveData.TrackedValue.WinWithAllClassCombos] = numPossibleClassCombos;
        trackedValueTargets[MetagameSaveData.TrackedValue.WinWithAllClassCombosAtMaxCovenant] = numPossibleClassCombos;
        trackedValueTargets[MetagameSaveData.TrackedValue.DefeatTfbWithAllClassCombosAtMaxCovenant] = numPossibleClassCombos;

        trackedValueTargets[MetagameSaveData.TrackedValue.AllClassesAtMaxLevel] = numSelectableClasses;

        trackedValueTargets[MetagameSaveData.TrackedValue.WinWithAllClassesAtMaxCovenant] = numSelectableClasses;
    }

    /// <summary>
    /// The noneValue decides what a criteria with no condition means. The unlock checks in this
    /// class pass false, so items with no condition are never granted by counters here.
    /// </summary>
    public bool IsUnlockCriteriaMet(UnlockCriteria unlockCriteria, bool noneValue = true)
    {
        MetagameSaveData.TrackedValue unlockCondition = unlockCriteria.GetUnlockCondition();
        if (unlockCondition == MetagameSaveData.TrackedValue.None)
        {
            return noneValue;
        }

        // A target from trackedValueTargets wins over the criteria's parameter. The comparison
        // uses >=, so overshooting the target still counts as met.
        int targetValue = trackedValueTargets.ContainsKey(unlockCondition) ? trackedValueTargets[unlockCondition] : unlockCriteria.GetParamInt();
        return metagameSaveData.GetTrackedValue(unlockCondition) >= targetValue;
    }

    /// <summary>
    /// Uses the same target resolution as IsUnlockCriteriaMet. Conditions that do not display
    /// progress return false with both outputs set to 0.
    /// </summary>
    public bool TryGetUnlockCriteriaProgress(UnlockCriteria unlockCriteria, out int currentValue, out int unlockValue)
    {
        if (unlockCriteria.GetUnlockCondition().ShouldDisplayProgress())
        {
            currentValue = metagameSaveData.GetTrackedValue(unlockCriteria.GetUnlockCondition());
            unlockValue = trackedValueTargets.ContainsKey(unlockCriteria.GetUnlockCondition())
                ? trackedValueTargets[unlockCriteria.GetUnlockCondition()]
                : unlockCriteria.GetParamInt();
            return true;
        }
        else
        {
            currentValue = 0;
            unlockValue = 0;
            return false;
        }
    }

    /// <summary>
    /// Runs every unlock check in turn. Each check only acts on items that are newly unlocked, so
    /// calling this repeatedly does not duplicate pending unlocks or signals.
    /// </summary>
    public void CheckForNewUnlocks()
    {
        UpdateUnlockedMasteryCriteria();
        CheckForNewlyUnlockedClasses();
        CheckForNewlyUnlockedPyreHearts();
        CheckForNewlyUnlockedRooms();
        CheckForNewlyUnlockedMasteryFrames();
    }

    /// <summary>
    /// Classes whose DLC is not installed, and crew classes before Crew is unlocked, are skipped
    /// entirely, so their criteria are not evaluated.
    /// </summary>
    private void CheckForNewlyUnlockedClasses()
    {
        IReadOnlyList<ClassData> classDatas = GetBalanceData().GetClassDatas();
        foreach (ClassData classData in classDatas)
        {
            if (!IsDlcInstalled(classData.GetRequiredDlc()))
            {
                continue;
            }
            if (classData.IsCrew() && !metagameSaveData.IsFeatureUnlocked(MetagameSaveData.UnlockedFeature.Crew))
            {
                continue;
            }

            bool unlockCriteriaMet = IsUnlockCriteriaMet(classData.GetUnlockCriteria(), noneValue: false);
            // Short-circuit evaluation means UnlockClass is called only when the criteria are met.
            // Analytics, the pending unlock and the signal happen only when it returns true.
            bool classUnlocked = unlockCriteriaMet && metagameSaveData.UnlockClass(classData);
            if (classUnlocked)
            {
                AnalyticsTrackClassUnlock(classData.GetID());
                AddPendingUnlock(MetagameSaveData.UnlockedFeature.Class, classData.GetID());
                unlockClassSignal?.Dispatch(classData);
            }
        }
    }

    /// <summary>
    /// Skipped entirely in the PAX demo build.
    /// </summary>
    private void CheckForNewlyUnlockedPyreHearts()
    {
        if (CoreUtil.IsPaxDemoBuild())
        {
            return;
        }

        IReadOnlyList<CharacterData> pyreHearts = GetBalanceData().GetPyreHeartCharacterDatas();
        foreach (CharacterData pyreHeart in pyreHearts)
        {
            if (!metagameSaveData.IsFeatureUnlocked(MetagameSaveData.UnlockedFeature.PyreHeart))
            {
                //getting pyre hearts other than the Basic one will unlock the pyre hearts feature
                if (pyreHeart.GetID() != GetDefaultPyreCharacterData().GetID() && metagameSaveData.HasUnlockedPyreHeart(pyreHeart.GetID()))
                {
                    metagameSaveData.UnlockFeature(MetagameSaveData.UnlockedFeature.PyreHeart);
                }
            }

            bool unlockCriteriaMet = IsUnlockCriteriaMet(pyreHeart.GetPyreHeartData().GetUnlockData(), noneValue: false);
            if (unlockCriteriaMet)
            {
                UnlockPyreHeart(pyreHeart.GetID());
            }
        }
    }

    private void CheckForNewlyUnlockedRooms()
    {
        IReadOnlyList<RoomData> rooms = allGameData.GetAllRoomData();
        foreach (RoomData room in rooms)
        {
            bool unlockCriteriaMet = IsUnlockCriteriaMet(room.GetUnlockCriteria(), noneValue: false);
            if (unlockCriteriaMet)
            {
                UnlockRoomCosmetic(room.GetID());
            }
        }
    }

    /// <summary>
    /// Returns whether the heart was newly unlocked. Only then is a pending unlock added, analytics
    /// tracked and the signal sent. The signal carries the matching character data, and none is
    /// sent if no pyre heart has that ID.
    /// </summary>
    public bool UnlockPyreHeart(string characterDataId)
    {
        bool newlyUnlocked = metagameSaveData.UnlockPyreHeart(characterDataId);
        if (newlyUnlocked)
        {
            AddPendingUnlock(MetagameSaveData.UnlockedFeature.PyreHeart, characterDataId);
            AnalyticsTrackPyreHeartUnlock(characterDataId);

            IReadOnlyList<CharacterData> pyreHearts = GetBalanceData().GetPyreHeartCharacterDatas();
            foreach (CharacterData pyreHeart in pyreHearts)
            {
                if (pyreHeart.GetID() == characterDataId)
                {
                    unlockPyreHeartSignal?.Dispatch(pyreHeart);
                    break;
                }
            }
        }

        return newlyUnlocked;
    }

    /// <summary>
    /// Returns true if any unlocked room cosmetic other than the default exists in the game data
    /// and needs no DLC or has its DLC installed. Unlocked IDs with no matching room are ignored.
    /// </summary>
    public bool HasPlayerUnlockedAnyRoomCosmetics()
    {
        var unlockedRoomIds = metagameSaveData.GetUnlockedRoomCosmeticIds();
        foreach (var unlockedRoomId in unlockedRoomIds)
        {
            if (unlockedRoomId == GetDefaultRoomData().GetID())
            {
                continue;
            }

            IReadOnlyList<RoomData> rooms = allGameData.GetAllRoomData();
            foreach (RoomData room in rooms)
            {
                if (unlockedRoomId != room.GetID())
                {
                    continue;
                }

                // This check should ideally not matter, since if the user hasn't installed a required  
                // dlc, the room cosmetic isn't initially unlocked, thus the user should never have this  
                // room cosmetic unlocked without the dlc. But will do an additional sanity check for it.
                if (room.GetRequiredDLC() == DLC.None ||
                    platformServices.IsDlcInstalled(room.GetRequiredDLC()))
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Lists the non-pyre rooms that have no unlock condition. These are the rooms available from
    /// the start.
    /// </summary>
    public List<string> GetInitiallyUnlockedRoomCosmetics()
    {
        List<string> unlockedRoomDataIds = new List<string>();
        var allRoomData = allGameData.GetAllRoomData();
        foreach (var roomData in allRoomData)
        {
            if (roomData.GetIsPyreRoom())
            {
                continue;
            }

            var unlockCondition = roomData.GetUnlockCriteria().GetUnlockCondition();
            if (unlockCondition == MetagameSaveData.TrackedValue.None)
            {
                unlockedRoomDataIds.Add(roomData.GetID());
            }
        }

        return unlockedRoomDataIds;
    }

    /// <summary>
    /// A pending unlock is queued only on the first unlock, so repeated calls for the same room add
    /// nothing.
    /// </summary>
    public bool UnlockRoomCosmetic(string roomDataId)
    {
        bool newlyUnlocked = metagameSaveData.UnlockRoomCosmetic(roomDataId);
        if (newlyUnlocked)
        {
            AddPendingUnlock(MetagameSaveData.UnlockedFeature.Room, roomDataId);
        }

        return newlyUnlocked;
    }

    public void AddPendingUnlock(MetagameSaveData.UnlockedFeature feature, string id = null, int index = 0)
    {
        metagameSaveData.AddPendingUnlock(feature, id, index);
    }

    public bool HasPendingUnlocks()
    {
        return metagameSaveData.HasPendingUnlocks();
    }

    /// <summary>
    /// The optional filter decides which pending unlocks are returned and cleared. With null, the
    /// behaviour is whatever the save data defines for a missing filter.
    /// </summary>
    public List<MetagameSaveData.UnlockedFeatureData> GetAndClearPendingUnlocks(Func<MetagameSaveData.UnlockedFeatureData, bool> shouldGetUnlockFn = null)
    {
        return metagameSaveData.GetAndClearPendingUnlocks(shouldGetUnlockFn);
    }

    public void ClearPendingUnlocksOfType(MetagameSaveData.UnlockedFeature unlockedFeature)
    {
        metagameSaveData.ClearPendingUnlocksOfType(unlockedFeature);
    }

    /// <summary>
    /// Refills the caller's list with every candidate shown on the game over screen: all pyre
    /// hearts, classes that pass the same DLC and crew gating as CheckForNewlyUnlockedClasses, and
    /// all rooms. When the save or game data is missing, it returns early and the list is left
    /// untouched.
    /// </summary>
    public void CollectUnlocksShownInGameOverScreen(List<(MetagameSaveData.UnlockedFeature UnlockType, IHasUnlockCriteria)> unlocksShown)
    {
        if (metagameSaveData == null || allGameData == null)
        {
            return;
        }

        unlocksShown.Clear();

        IReadOnlyList<CharacterData> pyreHeartDatas = GetBalanceData().GetPyreHeartCharacterDatas();
        foreach (var pyreHeartData in pyreHeartDatas)
        {
            unlocksShown.Add((MetagameSaveData.UnlockedFeature.PyreHeart, pyreHeartData));
        }

        IReadOnlyList<ClassData> classDatas = GetBalanceData().GetClassDatas();
        foreach (ClassData classData in classDatas)
        {
            if (!IsDlcInstalled(classData.GetRequiredDlc()))
            {
                continue;
            }
            if (classData.IsCrew() && !metagameSaveData.IsFeatureUnlocked(MetagameSaveData.UnlockedFeature.Crew))
            {
                continue;
            }

            unlocksShown.Add((MetagameSaveData.UnlockedFeature.Class, classData));
        }

        IReadOnlyList<RoomData> roomDatas = allGameData.GetAllRoomData();
        foreach (RoomData roomData in roomDatas)
        {
            unlocksShown.Add((MetagameSaveData.UnlockedFeature.Room, roomData));
        }
    }

    /// <summary>
    /// Clears the caller's list, then adds every mastery frame type not yet unlocked, with its
    /// criteria, in enum order. If the save data is missing, the list is left untouched.
    /// </summary>
    public void CollectMasteryFrameUnlocksShownInGameOverScreen(List<(MasteryFrameType, IUnlockedMasteryCriteria)> unlocksShown)
    {
        if (metagameSaveData == null)
        {
            return;
        }

        unlocksShown.Clear();

        foreach (MasteryFrameType masteryFrameTypeForUnlockScreen in Enum.GetValues(typeof(MasteryFrameType)))
        {
            bool alreadyUnlocked = metagameSaveData.HasUnlockedMasteryFrameType(masteryFrameTypeForUnlockScreen);
            if (!alreadyUnlocked)
            {
                IUnlockedMasteryCriteria criteria = metagameSaveData.GetCriteriaForMasteryFrameType(masteryFrameTypeForUnlockScreen);
                unlocksShown.Add((masteryFrameTypeForUnlockScreen, criteria));
            }
        }
    }

    public IReadOnlyList<SaveData.UnlockProgress> GetUnlockProgressAtStartOfRun()
    {
        // Returns a new empty list when there is no active save, so callers never receive null.
        return ActiveSaveData?.GetUnlockProgressAtStartOfRun() ?? new List<SaveData.UnlockProgress>(0);
    }

    /// <summary>
    /// Snapshots the current progress of every game over candidate at run start, so progress made
    /// during the run can be shown later. The pooled lists go back to the pool when their using
    /// scopes end, so the save data must keep its own copy.
    /// </summary>
    private void SetUnlockProgressAtStartOfRun()
    {
        using UsingGenericPoolObject<List<(MetagameSaveData.UnlockedFeature, IHasUnlockCriteria)>> unlocksShown = LansaLix.GenericPools.GetList(out List<(MetagameSaveData.UnlockedFeature, IHasUnlockCriteria)> listUsed);
        CollectUnlocksShownInGameOverScreen(listUsed);

        using UsingGenericPoolObject<List<SaveData.UnlockProgress>> unlockProgressData = LansaLix.GenericPools.GetList(out List<SaveData.UnlockProgress> unlockProgressList);
        foreach ((MetagameSaveData.UnlockedFeature, IHasUnlockCriteria) potentialUnlock in listUsed)
        {
            // The boolean result is ignored. Conditions that do not display progress therefore
            // store 0 as their starting progress.
            TryGetUnlockCriteriaProgress(potentialUnlock.Item2.GetUnlockCriteria(), 
                out int currentProgress, 
                out int progressRequiredForUnlock);

            unlockProgressList.Add(new SaveData.UnlockProgress(potentialUnlock.Item2.GetID(), currentProgress, potentialUnlock.Item1));
        }

        //To support the progress shown for Infinite Mastery, we include the Mastery Card Frames in the dictionary of states at beginning of run, but using the smaller check
        using UsingGenericPoolObject<List<(MasteryFrameType, IUnlockedMasteryCriteria)>> masteryShownInGameOver = LansaLix.GenericPools.GetList(out List<(MasteryFrameType, IUnlockedMasteryCriteria)> masteryChecked);
        CollectMasteryFrameUnlocksShownInGameOverScreen(masteryChecked);
        foreach ((MasteryFrameType, IUnlockedMasteryCriteria) potentialMasteryUnlock in masteryChecked)
        {
            (MasteryFrameType masteryType, IUnlockedMasteryCriteria criteria) = potentialMasteryUnlock;
            // Mastery frames use the enum name as their ID and their criteria's current count as
            // progress.
            unlockProgressList.Add(new SaveData.UnlockProgress(masteryType.ToString(), criteria.GetCurrentCount(), MetagameSaveData.UnlockedFeature.MasteryCardFrame));
        }

        ActiveSaveData?.SetUnlockProgressAtStartOfRun(unlockProgressList);
    }

    public void MarkChampionUpgradeDiscovered(CardUpgradeData cardUpgradeData)
    {
        metagameSaveData.MarkChampionUpgradeDiscovered(cardUpgradeData);
    }

    public void MarkCardDiscovered(CardData cardData)
    {
        metagameSaveData.MarkCardDiscovered(cardData);
    }

    public void MarkRelicDiscovered(RelicData relicData)
    {
        metagameSaveData.MarkRelicDiscovered(relicData);
    }

    public bool SelectedRoomFromUserInput { get; set; }

    /// <summary>
    /// Content with no DLC is always available. Without platform services, any DLC counts as not
    /// installed.
    /// </summary>
    public bool IsDlcInstalled(DLC dlc)
    {
        if (dlc == DLC.None)
        {
            // Not gated behind any DLC
            return true;
        }

        return platformServices?.IsDlcInstalled(dlc) ?? false;
    }

    public bool IsDlcAvailableWhenStartingRun(DLC dlc)
    {
        return metagameSaveData.IsDlcToggledOn(dlc);
    }

    /// <summary>
    /// A DLC is enabled for the run only if it is installed now and was listed in the run's
    /// starting conditions. A missing active save yields false.
    /// </summary>
    public bool IsDlcEnabledForCurrentRun(DLC dlc)
    {
        if (dlc == DLC.None)
        {
            // Not gated behind any DLC
            return true;
        }

        if (IsDlcInstalled(dlc))
        {
            return ActiveSaveData?.GetStartingConditions().GetEnabledDlcs().Contains(dlc) ?? false;
        }

        return false;
    }

    public IReadOnlyList<DLC> GetInstalledAndMetagameEnabledDLCs()
    {
        // Returns a new list holding only the metagame-enabled DLCs that are currently installed.
        return metagameSaveData.enabledDLCs.Where(dlc => IsDlcInstalled(dlc)).ToList();
    }

    public void SetDLCEnabled(DLC dlc, bool enable)
    {
        metagameSaveData.SetDLCEnabled(dlc, enable);
        // Listeners are notified after every call, even if the value did not change.
        enabledDlcChangedSignal.Dispatch();
    }

    /// <summary>
    /// Checks, in order: the cheat override, whether the true final boss is unlocked in the save,
    /// whether the run type allows it, that the run is not endless, that enough titan trials have
    /// been won, and whether the story choice was made.
    /// </summary>
    public bool DoesMeetCriteriaForFacingTrueFinalBoss(bool hasThisBattleTitanTrialBeenOffered = true, bool ignoreStoryEvent = false)
    {
        if (Cheats.ForceTFBUnlocked)
        {
            return true;
        }

        if (!(ActiveSaveData?.IsTrueFinalBossUnlocked() ?? false))
        {
            return false;
        }

        if (!GetRunType().AllowTrueFinalBoss())
        {
            return false;
        }

        if (IsEndlessRun)
        {
            return false;
        }

        int currentDistance = GetCurrentDistance();
        // When this battle's titan trial has not yet been offered, the requirement for the
        // previous distance applies. For example, at distance 4 the requirement for distance 3 is
        // used.
        int numTitansTrialsWonRequired = GetBalanceData()
            .GetNumTrueFinalBossTitanTrialsRequired(hasThisBattleTitanTrialBeenOffered
                ? currentDistance
                : currentDistance - 1);
        if (GetNumTitanTrialsWon() < numTitansTrialsWonRequired)
        {
            return false;
        }

        bool chosenToFightTfb = ActiveSaveData?.GetRunState().HasChosenToFightTfb() ?? false;
        // From the story event's distance onward, the player must have chosen to fight. This gate
        // is skipped when ignoreStoryEvent is set or the trial has not yet been offered.
        if (!ignoreStoryEvent &&
            hasThisBattleTitanTrialBeenOffered && 
            currentDistance >= GetBalanceData().GetDistanceOfTrueFinalBossStoryEvent() &&
            !chosenToFightTfb)
        {
            return false;
        }

        return true;
    }

    public void SetChosenToFightTfb()
    {
        ActiveSaveData?.GetRunState().SetChosenToFightTfb();
    }

    /// <summary>
    /// Adds the true final boss story event as a follow-up for the current distance when the
    /// balance data defines one there and the player otherwise qualifies.
    /// </summary>
    private void QueueTrueFinalBossStoryEvent()
    {
        BalanceData balanceData = GetBalanceData();
        int currentDistance = GetCurrentDistance();
        BalanceData.TrueFinalBossUnlockInfo unlockInfo = balanceData.GetTrueFinalBossUnlockInfo(currentDistance);
        if (unlockInfo == null)
        {
            return;
        }

        if (unlockInfo.StoryEvent == null)
        {
            return;
        }

        // The story check is ignored here: without a recorded choice, a distance at or past the
        // story event would fail it, yet this event is what leads to that choice.
        if (!DoesMeetCriteriaForFacingTrueFinalBoss(ignoreStoryEvent: true))
        {
            return;
        }

        FollowupConditionData[] followupConditions = Array.Empty<FollowupConditionData>();
        var unlockStoryEventState = new FollowupEventState(new FollowupEventData(unlockInfo.StoryEvent, isFollowupNeeded: true, followupConditions), currentDistance);
        ActiveSaveData.AddFollowupEvent(unlockStoryEventState);
    }

    /// <summary>
    /// Returns the last tower HP recorded in the history minus the current HP. For example, a last
    /// recorded 50 with a current 42 gives 8. An empty or missing history gives 0.
    /// </summary>
    private int GetTowerHPLostInBattleSoFar()
    {
        int currentTowerHP = ActiveSaveData?.GetTowerHP() ?? 0;
        List<int> towerHPOverTime = ActiveSaveData?.GetTowerHPOverTime();
        int mostRecentTowerHPInBattle = (towerHPOverTime != null && towerHPOverTime.Count > 0) ? towerHPOverTime[towerHPOverTime.Count - 1] : currentTowerHP;
        return mostRecentTowerHPInBattle - currentTowerHP;
    }

    /// <summary>
    /// Puts the manager into a test scenario as a class run with no sharecode, then resets relic
    /// counters.
    /// </summary>
    public void EnableTestScenario(ScenarioData testScenario, bool infiniteScenario)
    {
        activeRunType = RunType.Class;
        activeSharecode = string.Empty;
        InTestScenario = true;
        IsInfiniteScenario = infiniteScenario;
        this.testScenario = testScenario;
        relicManager.ResetRelicCounters();

        // RelicAdded is re-dispatched for each relic after the counter reset, so relic listeners
        // rebuild their state as if each relic had just been added.
        foreach (RelicState relicState in GetAllRelics())
        {
            RelicManager.RelicAdded.Dispatch(GetAllRelics(), relicState, Team.Type.Monsters, false);
        }
    }

    /// <summary>
    /// Same setup as EnableTestScenario, but keeps the given run type and sharecode.
    /// </summary>
    public void EnableEditorSaveGameLaunchTestScenario(RunType runType, string sharecode, ScenarioData testScenario, bool infiniteScenario)
    {
        activeRunType = runType;
        activeSharecode = sharecode;
        InTestScenario = true;
        IsInfiniteScenario = infiniteScenario;
        this.testScenario = testScenario;
        relicManager.ResetRelicCounters();

        foreach (RelicState relicState in GetAllRelics())
        {
            RelicManager.RelicAdded.Dispatch(GetAllRelics(), relicState, Team.Type.Monsters, false);
        }
    }

    public bool InTestScenario { get; private set; }

    public bool IsInfiniteScenario { get; private set; }

    // CHEATS

    // Must be in a battle for cheat methods to make sense
    private bool Cheat_IsInBattle()
    {
        return combatManager != null && IsInBattle();
    }

    public bool Cheat_ToggleUnitInfo()
    {
        combatManager.Cheat_ToggleUnitInfo();
        return combatManager.CheatUnitInfoEnabled;
    }

    /// <summary>
    /// When the character lookup fails, its result is returned and nothing is queued. Otherwise the
    /// result is Pass as soon as the coroutine starts, before the effect resolves; doneCallback is
    /// handed to the combat manager to signal completion.
    /// </summary>
    public void Cheat_KillUnit(string unitId, Action doneCallback, out CheatManager.CheatTestResult result)
    {
        CharacterState character;
        result = combatManager.Cheat_TryGetCharacterById(unitId, out character);
        if (result != CheatManager.CheatTestResult.Pass)
        {
            return;
        }

        StartCoroutine(
            Cheat_StartCombatEffectCoroutine(
                () =>
                {
                    // The unit is removed by queueing a sacrifice effect aimed at it as the drop
                    // target, so it goes through the normal effect pipeline.
                    CardEffectData cardEffectData = new CardEffectData(
                        "CardEffectSacrifice",
                        character.GetSourceCharacterData(),
                        character.GetTeamType(),
                        null
                    );
                    cardEffectData.Cheat_SetTargetMode(TargetMode.DropTargetCharacter);
                    CardEffectState cardEffectState = new CardEffectState();
                    cardEffectState.Setup(cardEffectData, character.GetTeamType(), this);
                    combatManager.Cheat_QueueEffectOnCharacter(cardEffectState, character, doneCallback);
                }));
        result = CheatManager.CheatTestResult.Pass;
    }

    public void Cheat_UnitActivateAbility(string unitId, Action doneCallback, out CheatManager.CheatTestResult result)
    {
        CharacterState character;
        result = combatManager.Cheat_TryGetCharacterById(unitId, out character);
        if (result != CheatManager.CheatTestResult.Pass)
        {
            return;
        }

        StartCoroutine(
            Cheat_StartCombatEffectCoroutine(
                () =>
                {
                    // start an effect from triggering an ability
                    character.ActivateUnitAbility(cardManager);
                    // Unlike the other cheats, this one invokes doneCallback directly, right after
                    // the ability is activated.
                    doneCallback?.Invoke();
                }));
        result = CheatManager.CheatTestResult.Pass;
    }

    public void Cheat_SetUnitAbility(string unitId, CardData cardData, Action doneCallback, out CheatManager.CheatTestResult result)
    {
        CharacterState character;
        result = combatManager.Cheat_TryGetCharacterById(unitId, out character);
        if (result != CheatManager.CheatTestResult.Pass)
        {
            return;
        }

        StartCoroutine(Cheat_StartCombatEffectCoroutine(() =>
        {
            // start an effect which modifies the unit ability
            CardData effectCardData = Cheat_GetCardEffectByContent(cardData);
            CardEffectData cardEffectData = new CardEffectData(
                "CardEffectAddAbility",
                character.GetSourceCharacterData(),
                character.GetTeamType(),
                null
            );
            cardEffectData.SetCardOnActiveUnitAbilities(effectCardData);
            cardEffectData.Cheat_SetTargetMode(TargetMode.DropTargetCharacter);
            CardEffectState cardEffectState = new CardEffectState();
            cardEffectState.Setup(cardEffectData, character.GetTeamType(), this);
            combatManager.Cheat_QueueEffectOnCharacter(cardEffectState, character, doneCallback);
        }));
        result = CheatManager.CheatTestResult.Pass;
    }

    public void Cheat_RemoveUnitAbility(string unitId, Action doneCallback, out CheatManager.CheatTestResult result)
    {
        CharacterState character;
        result = combatManager.Cheat_TryGetCharacterById(unitId, out character);
        if (result != CheatManager.CheatTestResult.Pass)
        {
            return;
        }

        StartCoroutine(
            Cheat_StartCombatEffectCoroutine(
                () => {
                    // start an effect which modifies the unit ability
                    CardEffectData cardEffectData = new CardEffectData(
                        "CardEffectAddAbility",                        
                        character.GetSourceCharacterData(),                        
                        character.GetTeamType(),
                        null
                    );
                    // Passing null as the ability card removes the unit's active ability through
                    // the same effect that adds one.
                    cardEffectData.SetCardOnActiveUnitAbilities(null);
                    cardEffectData.Cheat_SetTargetMode(TargetMode.DropTargetCharacter);
                    CardEffectState cardEffectState = new CardEffectState();
                    cardEffectState.Setup(cardEffectData, character.GetTeamType(), this);
                    combatManager.Cheat_QueueEffectOnCharacter(
                        cardEffectState,
                        character,
                        doneCallback);
                })
            );
        result = CheatManager.CheatTestResult.Pass;
    }
}
