/*
 * Part of the save layer's lifecycle. As each dependency provider comes online, it is stored in a
 * field and hooked up: signal listeners, console commands, and the cheat screen's buttons. At run
 * end the code awards XP, records results in metagameSaveData, advances story progression and
 * rolls outpost dialogue. Dialogue flows through metagameSaveData: RollCharacterDialogue records a
 * roll and FindDialogueToShow later reads it back and filters it. FinishRun's last step is
 * ResetSave, so anything that reads the finished run's data must happen before it.
 */
using System;
using System.Linq;
using I2.Loc;
using LansaLix;
using LansaLix.Loading;
using LansaLix.Logging;
using UnityEngine;
using UnityEngine.SceneManagement;

public sealed partial class SaveManager : MonoBehaviour, IProvider, IClient
{
    /// <summary>
    /// Called with each provider as it becomes available. The hookup code after each MapProvider
    /// call runs only when that call returns true for its field, so a provider is wired only for
    /// the fields it matched.
    /// </summary>
    public void NewProviderAvailable(IProvider provider)
    {
        // If platform services arrive while a save is already active, the player's platform ID,
        // display name and build version are written onto that save now.
        if (DepInjector.MapProvider(provider, ref platformServices))
        {
            if (ActiveSaveData != null)
            {
                ActiveSaveData.SetPlayerIdentity(platformServices.GetPlayerUniquePlatformID(), platformServices.GetPlayerDisplayName(), AppManager.BuildVersion);
            }
        }

        if (DepInjector.MapProvider(provider, ref preferencesManager))
        {
            // Relays every game-speed change from preferences as gameSpeedChangedSignal. The
            // null-conditional skips the dispatch while that signal is unset.
            preferencesManager.gameSpeedChanged.AddListener((_) => gameSpeedChangedSignal?.Dispatch());
        }

        DepInjector.MapProvider(provider, ref relicManager);
        DepInjector.MapProvider(provider, ref storyManager);
        DepInjector.MapProvider(provider, ref runHistoryManager);
        DepInjector.MapProvider(provider, ref roomManager);
        DepInjector.MapProvider(provider, ref playerManager);
        DepInjector.MapProvider(provider, ref gameStateManager);

        if (DepInjector.MapProvider(provider, ref cardManager))
        {
            // Routes each played card through CheckPlayedCard.
            cardManager.OnCardPlayedCallback += CheckPlayedCard;
        }
        DepInjector.MapProvider(provider, ref cardStatistics);
        if (DepInjector.MapProvider(provider, ref combatManager))
        {
            if (combatManager.characterRemovedSignal == null)
            {
                Log.Error(LogGroups.Engine, "combatManager.characterRemovedSignal is null in SaveManager.NewProviderAvailable()");
            }
            // Listens for character removals and combat phase changes so both can be handled here.
            combatManager.characterRemovedSignal.AddListener(CheckRemovedCharacter);
            combatManager.combatPhaseSignal.AddListener(HandleCombatPhaseSignal);
        }
        if (DepInjector.MapProvider(provider, ref screenManager))
        {
            // Console commands and the delayed auto-runscript coroutine both need the screen
            // manager, so they start only once it is mapped.
            CheatManager.SetupConsoleCommands(this, screenManager);
            StartCoroutine(TryAutoRunscriptAfterInitializationDelay());
        }
        if (DepInjector.MapProvider(provider, ref allGameManagers))
        {
            CheatManager.SetupAllGameManagers(allGameManagers);
        }
        if (DepInjector.MapProvider(provider, ref fileCacheManager))
        {
            fileCacheManager.Initialize(this);
        }
        if (DepInjector.MapProvider(provider, ref cheatScreen))
        {
            // Metagame cheats. Each button forwards a named command string to CheatManager. With
            // dismissOnClick false, the cheat screen is not closed by the click.
            cheatScreen.AddCheat("Unlock All", "SaveManager", () => CheatManager.SubmitCommand("UnlockAll"), dismissOnClick: false, CheatScreen.LayoutGroup.Metagame);
            cheatScreen.AddCheat("Unlock All Clans", "SaveManager", () => CheatManager.SubmitCommand("UnlockAllClasses"), dismissOnClick: false, CheatScreen.LayoutGroup.Metagame);
            cheatScreen.AddCheat("Logbook: Discover All", "SaveManager", () => CheatManager.SubmitCommand("DiscoverAll"), dismissOnClick: false, CheatScreen.LayoutGroup.Metagame);
            cheatScreen.AddCheat("Logbook: Master All", "SaveManager", () => CheatManager.SubmitCommand("MasterAllCards"), dismissOnClick: false, CheatScreen.LayoutGroup.Metagame);
            cheatScreen.AddCheat("Win All Clan Combos", "SaveManager", () => CheatManager.SubmitCommand("WinWithAllClassCombos"), dismissOnClick: false, CheatScreen.LayoutGroup.Metagame);
            cheatScreen.AddCheat("Delete Local Run History", "SaveManager", () => CheatManager.SubmitCommand("DeleteLocalRunHistory"), dismissOnClick: false, CheatScreen.LayoutGroup.Metagame);
            cheatScreen.AddCheat("Unlock All Card Frames", "SaveManager", () => CheatManager.SubmitCommand("UnlockAllCardFrames"), dismissOnClick: false, CheatScreen.LayoutGroup.Metagame);
            cheatScreen.AddCheat("Set Tutorials Seen", "SaveManager", () => CheatManager.SubmitCommand("SeeAllOneTimeMessages"), dismissOnClick: false, CheatScreen.LayoutGroup.Metagame);
            cheatScreen.AddCheat("Unlock All Challenges", "SaveManager", () => CheatManager.SubmitCommand("UnlockAllChallenges"), dismissOnClick: false, CheatScreen.LayoutGroup.Metagame);
            cheatScreen.AddCheat("Lock All Challenges", "SaveManager", () => CheatManager.SubmitCommand("LockAllChallenges"), dismissOnClick: false, CheatScreen.LayoutGroup.Metagame);
            cheatScreen.AddCheat("Discover All Enemies", "SaveManager", () => CheatManager.SubmitCommand("EncounterAllEnemies"), dismissOnClick: false, CheatScreen.LayoutGroup.Metagame);
            cheatScreen.AddCheat("Clear All Discovered Enemies", "SaveManager", () => CheatManager.SubmitCommand("ClearAllEncounteredEnemies"), dismissOnClick: false, CheatScreen.LayoutGroup.Metagame);
            cheatScreen.AddCheat("Unlock All Pyre Hearts", "SaveManager", () => CheatManager.SubmitCommand("UnlockAllPyreHearts"), dismissOnClick: false, CheatScreen.LayoutGroup.Metagame);
            // One button submits two commands in order: train cosmetics, then room cosmetics.
            cheatScreen.AddCheat("Unlock All Train Cosmetics", "SaveManager", () =>
            {
                CheatManager.SubmitCommand("UnlockAllTrainCosmetics");
                CheatManager.SubmitCommand("UnlockAllRoomCosmetics");
            }, dismissOnClick: false, CheatScreen.LayoutGroup.Metagame);
            cheatScreen.AddCheat("Complete Story", "SaveManager", () => CheatManager.SubmitCommand("CompleteAllStoryProgression"), dismissOnClick: false, CheatScreen.LayoutGroup.Metagame);
            // Run cheats are added only if the gameplay screen is active when the cheat screen is
            // mapped. This line dereferences screenManager, so it must already be mapped by then.
            if (screenManager.IsGameplayScreenActive())
            {
                // Win Run and Lose Run pass dismissOnClick true, unlike most entries.
                cheatScreen.AddCheat("Win Run", "SaveManager", () => CheatManager.SubmitCommand("WinRun"), dismissOnClick: true, CheatScreen.LayoutGroup.Run);
                cheatScreen.AddCheat("Lose Run", "SaveManager", () => CheatManager.SubmitCommand("GameOver"), dismissOnClick: true, CheatScreen.LayoutGroup.Run);
                cheatScreen.AddCheat("Modify Deck/Artifacts", "SaveManager", () => cheatScreen.OpenSaveManipulationDialog(), dismissOnClick: false, CheatScreen.LayoutGroup.Run);
                // Arguments travel inside the command string, after a space.
                cheatScreen.AddCheat("-1 HP", "SaveManager", () => CheatManager.SubmitCommand("PyreHP -1"), dismissOnClick: false, CheatScreen.LayoutGroup.Run);
                cheatScreen.AddCheat("HP = 1", "SaveManager", () => CheatManager.SubmitCommand("PyreHP 1"), dismissOnClick: false, CheatScreen.LayoutGroup.Run);
                cheatScreen.AddCheat("+1 HP", "SaveManager", () => CheatManager.SubmitCommand("PyreHP +1"), dismissOnClick: false, CheatScreen.LayoutGroup.Run);
                cheatScreen.AddCheat("+10 Gold", "SaveManager", () => CheatManager.SubmitCommand("Gold +10"), dismissOnClick: false, CheatScreen.LayoutGroup.Run);
                cheatScreen.AddCheat("+100 Gold", "SaveManager", () => CheatManager.SubmitCommand("Gold +100"), dismissOnClick: false, CheatScreen.LayoutGroup.Run);
                cheatScreen.AddCheat("-100 Gold", "SaveManager", () => CheatManager.SubmitCommand("Gold -100"), dismissOnClick: false, CheatScreen.LayoutGroup.Run);
                cheatScreen.AddCheat("+100 Class XP", "SaveManager", () => CheatManager.SubmitCommand("XP +100"), dismissOnClick: false, CheatScreen.LayoutGroup.Run);
                cheatScreen.AddCheat("Class Level +1", "SaveManager", () => CheatManager.SubmitCommand("ClassLevel +1"), dismissOnClick: false, CheatScreen.LayoutGroup.Run);
                cheatScreen.AddCheat("Class Level -1", "SaveManager", () => CheatManager.SubmitCommand("ClassLevel -1"), dismissOnClick: false, CheatScreen.LayoutGroup.Run);
                cheatScreen.AddCheat("Get All Equipment", "SaveManager", () => CheatManager.SubmitCommand("GetAllEquipment"), dismissOnClick: false, CheatScreen.LayoutGroup.Run);
                cheatScreen.AddCheat("Get Random Artifact", "SaveManager", () => CheatManager.SubmitCommand("GetRandomArtifact"), dismissOnClick: false, CheatScreen.LayoutGroup.Run);
                cheatScreen.AddCheat("Get Random Card", "SaveManager", () => CheatManager.SubmitCommand("GetRandomCard"), dismissOnClick: false, CheatScreen.LayoutGroup.Run);
            }
            // Battle cheats are registered only if a battle is in progress at the moment the cheat
            // screen is mapped.
            if (IsInBattle())
            {
                cheatScreen.AddCheat("Win Battle", "SaveManager", () => CheatManager.SubmitCommand("EndBattle"), dismissOnClick: true, CheatScreen.LayoutGroup.Battle);
                cheatScreen.AddCheat("Draw Card", "SaveManager", () => CheatManager.SubmitCommand("DrawCards 1"), dismissOnClick: false, CheatScreen.LayoutGroup.Battle);
                string enableUnlimitedEmber = "Enable Unlimited Ember";
                string disableUnlimitedEmber = "Disable Unlimited Ember";
                // The starting label mirrors the current Cheats.UnlimitedEmber value. If it is
                // already on, the button first reads "Disable Unlimited Ember".
                string infEmberStartLabel = Cheats.UnlimitedEmber ? disableUnlimitedEmber : enableUnlimitedEmber;
                string enableMonsterGodMode = "Enable God Mode";
                string disableMonsterGodMode = "Disable God Mode";
                string godMonsterStartLabel = Cheats.MonsterGodMode ? disableMonsterGodMode : enableMonsterGodMode;
                // On click, the label is swapped using the flag's value before GodEmber is
                // submitted. For example, with the flag off, "Enable Unlimited Ember" becomes
                // "Disable Unlimited Ember", then the command goes out. Relabel takes the current
                // text first and the replacement second.
                cheatScreen.AddCheat(infEmberStartLabel, "SaveManager", () =>
                {
                    if (Cheats.UnlimitedEmber)
                    {
                        cheatScreen.Relabel(disableUnlimitedEmber, enableUnlimitedEmber);
                    }
                    else
                    {
                        cheatScreen.Relabel(enableUnlimitedEmber, disableUnlimitedEmber);
                    }
                    CheatManager.SubmitCommand("GodEmber");
                }, dismissOnClick: false, CheatScreen.LayoutGroup.Battle);
                cheatScreen.AddCheat("+1 Ember", "SaveManager", () => CheatManager.SubmitCommand("Ember +1"), dismissOnClick: false, CheatScreen.LayoutGroup.Battle);
                cheatScreen.AddCheat("Clear Ember", "SaveManager", () => CheatManager.SubmitCommand("Ember 0"), dismissOnClick: false, CheatScreen.LayoutGroup.Battle);
                // Same pattern as the ember toggle. The label flips from the MonsterGodMode value
                // read before GodMonsters is submitted.
                cheatScreen.AddCheat(godMonsterStartLabel, "SaveManager", () =>
                {
                    if (Cheats.MonsterGodMode)
                    {
                        cheatScreen.Relabel(disableMonsterGodMode, enableMonsterGodMode);
                    }
                    else
                    {
                        cheatScreen.Relabel(enableMonsterGodMode, disableMonsterGodMode);
                    }
                    CheatManager.SubmitCommand("GodMonsters");
                }, dismissOnClick: false, CheatScreen.LayoutGroup.Battle);
                cheatScreen.AddCheat("Discard Hand", "SaveManager", () => CheatManager.SubmitCommand("DiscardAll"), dismissOnClick: true, CheatScreen.LayoutGroup.Battle);
                cheatScreen.AddCheat("Clear Ability Cooldowns", "SaveManager", () => CheatManager.SubmitCommand("ClearAllAbilityCooldowns"), dismissOnClick: true, CheatScreen.LayoutGroup.Battle);
                cheatScreen.AddCheat("Spawn Spam Friendlies", "SaveManager", () => CheatManager.SubmitCommand("SpawnSpamFriendlies"), dismissOnClick: false, CheatScreen.LayoutGroup.Battle);
                cheatScreen.AddCheat("Spawn Spam Enemies", "SaveManager", () => CheatManager.SubmitCommand("SpawnSpamEnemies"), dismissOnClick: false, CheatScreen.LayoutGroup.Battle);
            }
            cheatScreen.AddCheat("Throw Exception", "SaveManager", () => CheatManager.SubmitCommand("Exception"), dismissOnClick: false, CheatScreen.LayoutGroup.Global);
            cheatScreen.AddCheat("Log Warning", "SaveManager", () => CheatManager.SubmitCommand("Warning"), dismissOnClick: false, CheatScreen.LayoutGroup.Global);
            cheatScreen.AddCheat("Toggle Train Chasis", "SaveManager", () => CheatManager.SubmitCommand("ToggleTrainChasis"), dismissOnClick: false, CheatScreen.LayoutGroup.Global);
            cheatScreen.AddCheat("Toggle Train Chasis Particles", "SaveManager", () => CheatManager.SubmitCommand("ToggleTrainChasisParticles"), dismissOnClick: false, CheatScreen.LayoutGroup.Global);
            cheatScreen.AddCheat("Toggle Train Room Background", "SaveManager", () => CheatManager.SubmitCommand("ToggleTrainRoomBackground"), dismissOnClick: false, CheatScreen.LayoutGroup.Global);
            cheatScreen.AddCheat("Toggle Train Room Particles", "SaveManager", () => CheatManager.SubmitCommand("ToggleTrainRoomParticles"), dismissOnClick: false, CheatScreen.LayoutGroup.Global);
            cheatScreen.AddCheat("Toggle Background", "SaveManager", () => CheatManager.SubmitCommand("ToggleBackground"), dismissOnClick: false, CheatScreen.LayoutGroup.Global);
            // These names must match the settingName arguments given to AddGlobalSettingToggle
            // below. The bulk buttons rebuild each toggle's label from them, for example "Enable
            // MSAA" becoming "Disable MSAA".
            string[] allGfxSettingNames = { "MSAA", "AO", "Motion Blur", "Bloom", "Fast Bloom", "Lights Cast Shadows", "Ice Refraction" };
            // Relabels every listed toggle to its "Disable" form, then submits the single bulk
            // command.
            cheatScreen.AddCheat("Enable All Gfx", "SaveManager", () =>
            {
                foreach (string settingName in allGfxSettingNames)
                {
                    cheatScreen.Relabel($"Enable {settingName}", $"Disable {settingName}");
                }
                CheatManager.SubmitCommand("EnableAllGraphicsSettings");
            }, dismissOnClick: false, CheatScreen.LayoutGroup.Global);
            // Mirror of the bulk enable: each toggle is relabelled to its "Enable" form before the
            // bulk disable command is submitted.
            cheatScreen.AddCheat("Disable All Gfx", "SaveManager", () =>
            {
                foreach (string settingName in allGfxSettingNames)
                {
                    cheatScreen.Relabel($"Disable {settingName}", $"Enable {settingName}");
                }
                CheatManager.SubmitCommand("DisableAllGraphicsSettings");
            }, dismissOnClick: false, CheatScreen.LayoutGroup.Global);
            // Each toggle gets a lambda rather than a value. The preference is then re-read when
            // the button is built and again at click time, so the label follows the live setting.
            AddGlobalSettingToggle(() => preferencesManager.GraphicsQuality.msaa, "MSAA", "MSAA");
            AddGlobalSettingToggle(() => preferencesManager.GraphicsQuality.ambientOcclusion, "AO", "AmbientOcclusion");
            AddGlobalSettingToggle(() => preferencesManager.GraphicsQuality.motionBlur, "Motion Blur", "MotionBlur");
            AddGlobalSettingToggle(() => preferencesManager.GraphicsQuality.bloom, "Bloom", "Bloom");
            AddGlobalSettingToggle(() => preferencesManager.GraphicsQuality.fastBloom, "Fast Bloom", "FastBloom");
            AddGlobalSettingToggle(() => preferencesManager.GraphicsQuality.LightsCastShadows, "Lights Cast Shadows", "LightsCastShadows");
            AddGlobalSettingToggle(() => preferencesManager.GraphicsQuality.IceRefraction, "Ice Refraction", "IceRefraction");
        }

        // Builds one graphics toggle. Its first label comes from the setting's value at
        // registration. On click, both the current and the flipped label are computed from the
        // value before the command runs. Example: msaa true gives "Disable MSAA"; clicking
        // relabels it to "Enable MSAA", then submits "MSAA".
        void AddGlobalSettingToggle(Func<bool> getSettingValue, string settingName, string cheatCommandName)
        {
            cheatScreen.AddCheat((getSettingValue() ? "Disable" : "Enable") + " " + settingName, "SaveManager", () =>
            {
                string currentLabel = (getSettingValue() ? "Disable" : "Enable") + " " + settingName;
                string newLabel = (getSettingValue() ? "Enable" : "Disable") + " " + settingName;
                cheatScreen.Relabel(currentLabel, newLabel);
                CheatManager.SubmitCommand(cheatCommandName);
            }, dismissOnClick: false, CheatScreen.LayoutGroup.Global);
        }
    }

    /// <summary>
    /// Awards XP and updates lifetime stats only when a main class is set. Dialogue rolling and the
    /// reset always happen, even without one.
    /// </summary>
    public void FinishRun()
    {
        if (HasMainClass())
        {
            if (AllowXpGain())
            {
                // The main class and the subclass each receive the full score as XP. The final
                // flag is true only for the main class.
                AddXPToClass(ActiveSaveData.GetMainClassID(), GetScore(), true);
                AddXPToClass(ActiveSaveData.GetSubClassID(), GetScore(), false);
            }

            if (RunTypeUtil.AllowPlayerStats(GetRunType()))
            {
                UpdateLifetimeRunStats();
            }
        }
        RollCharacterDialogue();
        // Resets the save while keeping the same run type and sharecode.
        ResetSave(activeRunType, activeSharecode, true, false);
    }

    /// <summary>
    /// Clears last time's rolls first, so a stale outpost dialogue cannot carry over. The story
    /// gets one chance to advance. If a story dialogue is then pending, no optional outpost
    /// dialogue is rolled.
    /// </summary>
    public void RollCharacterDialogue()
    {
        metagameSaveData.ClearCurrentRolledDialogues();

        TryToAdvanceStory();
        if (HasStoryDialogueToDisplay())
        {
            return;
        }

        // Priority-only dialogue is tried first and always wins when found. Only if none is found
        // does the percentage chance apply.
        if (!RollCharacterDialogue(DialogueTriggerType.OptionalOutpostAppearance, priorityOnly: true))
        {
            int chanceForOptionalOutpost = GetBalanceData().GetChanceOfOptionalOutpostDialogue();
            int eventRoll = RandomManager.Range(0, 100, RngId.NonDeterministic);
            // Example: with a chance of 25, a roll of 10 rolls from the full pool, while a roll of
            // 30 leaves no outpost dialogue this time.
            if (eventRoll < chanceForOptionalOutpost)
            {
                RollCharacterDialogue(DialogueTriggerType.OptionalOutpostAppearance);
            }
        }
    }

    /// <summary>
    /// Returns true only when a dialogue was picked and recorded. A missing pool or a PAX demo
    /// build gives false without rolling.
    /// </summary>
    bool RollCharacterDialogue(DialogueTriggerType triggerType, bool priorityOnly = false)
    {
        var pool = allGameData.GetDialogueCollectionData().GetDialoguePool(triggerType);
        if (pool != null && !CoreUtil.IsPaxDemoBuild())
        {
            DialogueData dialogue = pool.RollDialogue(this, priorityOnly);
            if (dialogue != null)
            {
                // A dialogue without a slot is recorded under DialogueSlotType.None.
                DialogueSlotType slotType = dialogue.GetSlot()?.GetSlotType() ?? DialogueSlotType.None;
                metagameSaveData.SetCurrentRolledDialogue(triggerType, slotType, dialogue.GetID());
                Log.Info(LogGroups.Gameplay, $"Rolled character dialogue: {triggerType}, {slotType}, {dialogue.name}");
                return true;
            }
        }
        return false;
    }

    public bool DoesOutpostLocationHaveDialogue(DialogueSlotType dialogueSlot)
    {
        return FindDialogueToShow(DialogueTriggerType.OptionalOutpostAppearance, dialogueSlot) != null;
    }

    /// <summary>
    /// Returns the recorded roll for this trigger only if one exists, it is not yet completed, and,
    /// for optional outpost appearances, it was rolled for the asked slot. Other trigger types
    /// ignore the slot.
    /// </summary>
    public MetagameSaveData.RolledDialogue FindDialogueToShow(DialogueTriggerType triggerType, DialogueSlotType dialogueSlot)
    {
        MetagameSaveData.RolledDialogue rolledDialogue = metagameSaveData.FindCurrentRolledDialogue(triggerType);
        if (rolledDialogue == null)
        {
            return null;
        }

        if (triggerType == DialogueTriggerType.OptionalOutpostAppearance && rolledDialogue.slotType != dialogueSlot)
        {
            return null;
        }

        if (metagameSaveData.IsDialogueCompleted(rolledDialogue.dialogueDataId))
        {
            return null;
        }

        return rolledDialogue;
    }

    public int GetStoryProgression()
    {
        if (CoreUtil.IsPaxDemoBuild())
        {
            // The demo build reports the count of progression entries. Since entries are looked up
            // by index, that is one past the last one; with 5 entries this returns 5.
            return allGameData.GetDialogueCollectionData().GetStoryProgressionDatas().Count;
        }
        return metagameSaveData.GetStoryProgression();
    }

    public StoryProgressionData GetCurrentStoryProgressionData()
    {
        return allGameData.GetDialogueCollectionData().GetStoryProgressionData(GetStoryProgression());
    }

    public StoryProgressionData GetNextStoryProgressionData()
    {
        return allGameData.GetDialogueCollectionData().GetStoryProgressionData(GetStoryProgression() + 1);
    }

    /// <summary>
    /// Scans the entries after the current one for the first whose reward is not None. Example: at
    /// progression 2, if entries 3 and 4 have no reward and 5 has one, entry 5 is returned. Returns
    /// null when none follows.
    /// </summary>
    public StoryProgressionData GetNextRewardStoryProgressionData()
    {
        var datas = allGameData.GetDialogueCollectionData().GetStoryProgressionDatas();
        for (int checkProgression = GetStoryProgression() + 1; checkProgression < datas.Count; ++checkProgression)
        {
            if (datas[checkProgression].GetReward().GetRewardType() != StoryProgressionRewardType.None)
            {
                return datas[checkProgression];
            }
        }
        return null;
    }

    /// <summary>
    /// Advances by exactly one step, and only if three things hold: the current entry exists, its
    /// dialogue is completed, and the next entry's condition is met. When there is no next entry,
    /// the step is still taken.
    /// </summary>
    public bool TryToAdvanceStory()
    {
        StoryProgressionData progressionData = GetCurrentStoryProgressionData();
        if (progressionData == null)
        {
            return false;
        }

        if (!metagameSaveData.IsDialogueCompleted(progressionData.GetDialogue().GetID()))
        {
            return false;
        }

        StoryProgressionData nextProgressionData = GetNextStoryProgressionData();
        if (nextProgressionData != null && !IsUnlockCriteriaMet(nextProgressionData.GetProgressionCondition(), true))
        {
            return false;
        }

        Log.Info(LogGroups.Gameflow, $"Advancing story progression from {GetStoryProgression()}, {progressionData.name}");
        metagameSaveData.AdvanceStoryProgression();
        return true;
    }

    /// <summary>
    /// True when the current entry exists, its dialogue is not completed yet, and its progression
    /// condition is currently met.
    /// </summary>
    public bool HasStoryDialogueToDisplay()
    {
        StoryProgressionData progressionData = GetCurrentStoryProgressionData();
        return progressionData != null &&
            !metagameSaveData.IsDialogueCompleted(progressionData.GetDialogue().GetID()) &&
            IsUnlockCriteriaMet(progressionData.GetProgressionCondition(), true);
    }

    /// <summary>
    /// Counts as seen once progression has moved past 0. At 0, it counts as seen when nothing is
    /// pending, either because the dialogue is done or because its condition is unmet.
    /// </summary>
    public bool HasSeenFirstDialogue()
    {
        return GetStoryProgression() != 0 || !HasStoryDialogueToDisplay();
    }

    /// <summary>
    /// Crew and true-final-boss rewards queue a pending unlock only when UnlockFeature returns
    /// true. Crew also refreshes tracked value targets first. Challenge runs get no pending unlock.
    /// A cosmetic reward is skipped if it carries no room.
    /// </summary>
    public void GiveStoryProgressionReward(StoryProgressionReward reward)
    {
        switch (reward.GetRewardType())
        {
            case StoryProgressionRewardType.UnlockChallengeRuns:
                metagameSaveData.UnlockFeature(MetagameSaveData.UnlockedFeature.SpChallenges);
                break;
            case StoryProgressionRewardType.UnlockCrew:
                if (metagameSaveData.UnlockFeature(MetagameSaveData.UnlockedFeature.Crew))
                {
                    RefreshTrackedValueTargets();
                    AddPendingUnlock(MetagameSaveData.UnlockedFeature.Crew, null);
                }
                break;
            case StoryProgressionRewardType.UnlockTrueFinalBoss:
                if (metagameSaveData.UnlockFeature(MetagameSaveData.UnlockedFeature.TrueFinalBoss))
                {
                    AddPendingUnlock(MetagameSaveData.UnlockedFeature.TrueFinalBoss, null);
                }
                break;
            case StoryProgressionRewardType.UnlockCosmetic:
                {
                    RoomData room = reward.GetParamRoom();
                    if (room != null)
                    {
                        UnlockRoomCosmetic(room.GetID());
                    }
                }
                break;
            default:
                break;
        }
    }

    public void TrackRunResults()
    {
        // Checklist changes are cleared before tracking, so they reflect only this run's results.
        metagameSaveData.ClearChecklistChanges();

        if (HasMainClass())
        {
            var victoryType = ActiveSaveData.GetVictoryTypeAfterGameOver(GetBalanceData(), out bool isTfbLoss);
            // A victory type above 0 is a win. Endless wins are not recorded as class victories.
            // Non-endless losses carry the true-final-boss flag, and endless losses record battles
            // won instead.
            if (victoryType > 0)
            {
                if (!IsEndlessRun)
                {
                    TrackClassVictory(victoryType);
                }
            }
            else if (!IsEndlessRun)
            {
                TrackClassDefeat(isTfbLoss);
            }
            else
            {
                TrackEndlessClassDefeat();
            }

            if (!IsEndlessRun && RunTypeUtil.AllowUnlockProgression(GetRunType()))
            {
                // The run counts as fully cleared when the distance exceeds the length without the
                // true final boss. With a length of 8, distance 9 gives true and distance 8 gives
                // false.
                bool allNodesBeaten = GetCurrentDistance() > GetRunLengthWithoutTrueFinalBoss();
                metagameSaveData.TrackPreviousRun(victoryType > 0, allNodesBeaten, GetMainClass().GetID(), GetMainChampionIndex(), GetSubClass().GetID());
            }
        }

        // Mastery criteria are refreshed whether or not a main class was set.
        UpdateUnlockedMasteryCriteria();
    }

    public int GetClassWinCount(string classId)
    {
        return metagameSaveData.GetMainClassWins(classId);
    }

    void TrackEndlessClassDefeat()
    {
        // Stores the endless battles won against the main class ID.
        metagameSaveData.TrackEndlessClassLoss(GetMainClass().GetID(), GetRunState().GetEndlessBattlesWon());
    }

    void TrackClassVictory(VictoryType victoryType)
    {
        var deckState = GetCachedDeckState();
        // Sends the whole run context, including the cached deck state, to the metagame save. A
        // truthy result means something changed, and the new maximum ascension level is then
        // reported to analytics.
        var changes = metagameSaveData.TrackClassVictory(GetRunType(), IsFtueRun, victoryType == VictoryType.TrueFinalBoss, ActiveSaveData.GetPyreCharacterId(), GetMainClass().GetID(), GetSubClass().GetID(), GetAscensionLevel(), GetMainChampionIndex(), GetSpChallengeId(), GetScore(), deckState, ActiveSaveData?.GetMergedCardStates(), allGameData, GetBalanceData());
        if (changes)
        {
            AnalyticsTrackCovenantUnlock(metagameSaveData.GetMaxAscensionLevel());
        }
    }

    public void TrackClassDefeat(bool isTfbLoss)
    {
        var mainClass = GetMainClass();
        // Nothing is recorded when there is no main class.
        if (mainClass != null)
        {
            var deckState = GetCachedDeckState();
            metagameSaveData.TrackClassDefeat(GetRunType(), mainClass.GetID(), GetSubClass().GetID(), GetMainChampionIndex(), isTfbLoss, IsEndlessRun, GetAscensionLevel(), deckState, ActiveSaveData?.GetMergedCardStates(), allGameData);
        }
    }

    public WinStreak GetWinStreakDataForActiveRunType()
    {
        // Returns null for run types without win streaks and for endless runs. Otherwise the
        // streak is looked up by the current ascension level.
        if (RunTypeUtil.AllowWinStreak(GetRunType()) && !IsEndlessRun)
        {
            return metagameSaveData.GetCurrentWinStreakForLevel(GetAscensionLevel(), false);
        }
        return null;
    }

    public void CacheDeckState()
    {
        // Does nothing when there is no active save.
        ActiveSaveData?.CacheDeckState();
    }

    public void StartResetAll(bool keepMetagameSave, Action doneCallback)
    {
        // Requires a signed-in player unless the platform does not need a player ID to play.
        Log.Assert(AppManager.PlatformServices.HasPlayerID() || !AppManager.PlatformServices.IsPlayerIDNeededForPlay(), LogGroups.Save, "StartResetAll: No player is signed in");
        // Queues a spinner loading task that runs ResetAllAsync with the keepMetagameSave flag for
        // the current player. File errors are logged under FileIOErrorLocKey, and doneCallback is
        // handed to the task.
        LoadingScreen.AddTask(new SaveDataFileTask(loadingTask => ResetAllAsync(loadingTask, keepMetagameSave), LoadingScreen.DisplayStyle.Spinner, "ResetAll", AppManager.PlatformServices.GetPlayerUniquePlatformID(), false, 0, (ex) => LogFileIOError(ex, FileIOErrorLocKey), doneCallback), showScreen: true);
    }
}
