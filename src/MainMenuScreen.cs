/*
 * Drives the main menu screen. Once its dependencies arrive through provider injection, it sets up
 * sound, save checks and button states, then runs a chain of coroutines that shows story
 * dialogues, a feedback reply, one-time tutorials and pending unlocks in a fixed order. Input is
 * routed through ApplyScreenInput into TryTriggerButton, which opens other screens and registers a
 * completion callback that resets the buttons when that screen closes. Button interactability is
 * recomputed from the platform login state and unlock flags whenever buttons are reset or
 * navigation is re-enabled. Music snapshot changes rely on a static flag shared between a
 * screen-opened callback and a coroutine on a global behaviour.
 */
using UnityEngine;
using TMPro;
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using UnityEngine.UI;
using LansaLix;
using System.Diagnostics;
using LansaLix.Logging;
using Debug = UnityEngine.Debug;
using LansaLix.AppManager;
using LansaLix.Loading;
using LansaLix.Networking;
using IEVO.uGUIDirectedNavigation;
using System;
using Object = UnityEngine.Object;

public sealed class MainMenuScreen : UIScreen
{
    [Header("Main Menu Screen")]
    [SerializeField] private MainMenuButton dialogueFirstButton;
    [SerializeField] private MainMenuButton dialogueSecondButton;
    [SerializeField] private MainMenuButton dialogueThirdButton;
    [SerializeField] private MainMenuButton dialogueFourthButton;
    [SerializeField] private MainMenuButton expertChallengesButton;
    [SerializeField] private MainMenuButton startRunButton;
    [SerializeField] private MainMenuButton trainCustomizationButton;
    [SerializeField] private MainMenuButton compendiumButton;
    [SerializeField] private MainMenuButton settingsButton;
    /// <summary>
    /// Covers the menu while story dialogue screens are tried and while jumping to the first-run
    /// sequence. Initialize hides it before deciding whether to show it again.
    /// </summary>
    [SerializeField] private GameObject blackOverlay;

    [Header("Change User Button")]
    [SerializeField] private GameUISelectableButton changeUserButton;
    [SerializeField] private TextMeshProUGUI usernameLabel;
    [SerializeField] private GameUISelectableButton nonSwitchableUserButton;
    [SerializeField] private TextMeshProUGUI nonSwitchableUsernameLabel;

    [Header("Dialogs")]
    [SerializeField] private GameModeOptionsDialog startRunOptionsDialog;
    [SerializeField] private ProgressionObjectiveUI progressionObjectiveUI;

    private SaveManager saveManager;
    private GameStateManager gameStateManager;
    private RichPresenceManager richPresenceManager;

    /// <summary>
    /// Rebuilt on each ResetButtons from the five non-dialogue buttons, skipping any that are
    /// unassigned. The dialogue buttons are never in it.
    /// </summary>
    private List<MainMenuButton> menuButtons;
    
    /// <summary>
    /// SetScreenInteractable checks this handle so it never starts a second dialogue sequence while
    /// one is still running.
    /// </summary>
    private CoroutineController showDialogueCoroutine;
    private CoroutineController startMusicCoroutine;
    /// <summary>
    /// Set by the loading screen's transition signal, so music can start once the fade-in begins
    /// instead of waiting for the loading screen to stop working.
    /// </summary>
    private bool fadingInAfterLoadingComplete;

    /// <summary>
    /// Static so that the static TriggerMusicTransition callback and StartMusicSnapshotAfterDelay,
    /// which runs on a global behaviour, can share it. PrepareForMusicTransition clears it, and
    /// opening the target screen sets it.
    /// </summary>
    private static bool screenReadyForAltMusic;
    
    #region Init
    #region ViewModel
    /// <summary>
    /// Each MapProvider call fills its field only when the provider matches. The screen is
    /// therefore set active as soon as the screen manager arrives, and the rich presence state is
    /// set as soon as that manager arrives.
    /// </summary>
    public override void NewProviderAvailable(IProvider provider)
    {
        base.NewProviderAvailable(provider);

		if (DepInjector.MapProvider(provider, ref screenManager))
		{
            screenManager.SetScreenActive(ScreenName.MainMenu);
        }

        DepInjector.MapProvider(provider, ref saveManager);
        DepInjector.MapProvider(provider, ref gameStateManager);
        DepInjector.MapProvider(provider, ref soundManager);
        if (DepInjector.MapProvider(provider, ref richPresenceManager))
        {
            richPresenceManager.SetMainMenuState();
        }
    }
    #endregion ViewModel

    #region IUIScreen
    public override ScreenName GetScreenName()
    {
        return ScreenName.MainMenu;
    }
    public override ScreenManager.ScreenPriority GetScreenPriority()
    {
        return ScreenManager.ScreenPriority.Bottom;
    }
    public override Hud.State GetHudState()
    {
        return Hud.State.Hidden;
    }
    #endregion IUIScreen

    #region MonoBehaviours
    protected override void Start()
    {
        base.Start();

        // Subscribed here and removed in OnDestroy, so the static signal does not keep calling
        // into a destroyed screen.
        LoadingScreen.TransitionStartingSignal.AddListener(FadingInAfterLoadingComplete);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        // Stops both coroutines and the outpost ambient loop so nothing keeps running or sounding
        // once the screen is gone. soundManager is null-checked because it may never have been
        // provided.
        showDialogueCoroutine?.Stop();
        startMusicCoroutine?.Stop();
        soundManager?.StopAllSfxByTag("OutpostLoop");

        LoadingScreen.TransitionStartingSignal.RemoveListener(FadingInAfterLoadingComplete);
    }
    #endregion MonoBehaviours

    /// <summary>
    /// Returns false until the save, game state and sound managers have all been mapped. Initialize
    /// dereferences each of them without checks.
    /// </summary>
    protected override bool CanInitialize()
    {
        return base.CanInitialize() && saveManager != null && gameStateManager != null && soundManager != null;
    }
    #endregion Init

    /// <summary>
    /// The order of steps matters. Unlocks are checked before ResetButtons, which reads unlock
    /// flags. The train loop is swapped for the outpost loop. The save cache is processed before
    /// the login-dependent UI setup runs.
    /// </summary>
    protected override void Initialize()
    {
        Log.Info(LogGroups.Gameflow, "Entered Main Menu");
        base.Initialize();

        saveManager.CheckForNewUnlocks();

        ResetButtons();

        // Any earlier music coroutine is stopped first, so re-initializing never leaves two
        // coroutines waiting to start music.
        startMusicCoroutine?.Stop();
        startMusicCoroutine = this.StartCoroutineController(WaitAndStartMusic());

        soundManager.StopAllSfxByTag("TrainLoop");
        soundManager.PlayAllSfxByTag("OutpostLoop");
        startRunOptionsDialog.Initialize(screenManager, gameStateManager, saveManager, soundManager);

        saveManager.ProcessSaveFileCache();
        
        SetupUIBasedOnLoginState();
        // When the platform needs a player ID to play and none is set, the acquire dialog opens
        // right away. On login-capable platforms, the setup just above has already made the main
        // buttons non-interactable.
        if (!AppManager.PlatformServices.HasPlayerID() && AppManager.PlatformServices.IsPlayerIDNeededForPlay())
        {
            AppManager.PlatformServices.ShowAcquirePlayerIdDialog(screenManager, null);
        }

        // The progression UI starts hidden. ShowDialogueCoroutine turns it on only after the story
        // dialogues and earlier tutorials finish.
        blackOverlay.SetActive(false);
        DisplayProgressionUI(visible: false);

        if (saveManager.ShouldJumpToFtueRun())
        {
            // Ensure that the Main Menu screen is not visible during the scene transition
            blackOverlay.SetActive(true);
            saveManager.JumpToFtueRun();
        }
        // Stopping before restarting means a repeated Initialize replaces the dialogue sequence
        // instead of running two.
        showDialogueCoroutine?.Stop();
        showDialogueCoroutine = this.StartCoroutineController(ShowDialogueCoroutine());
    }

    private void FadingInAfterLoadingComplete()
    {
        fadingInAfterLoadingComplete = true;
    }

    /// <summary>
    /// Waits until either the loading screen's transition has begun or the loading screen is idle.
    /// It then reads the cross-fade time from balance data and fades in the outpost music and the
    /// base mixer snapshot. It clears its own handle at the end, so later checks see no pending
    /// music start.
    /// </summary>
    private IEnumerator WaitAndStartMusic()
    {
        yield return new WaitUntil(() => fadingInAfterLoadingComplete || !LoadingScreen.IsWorking());
        BalanceData balanceData = saveManager.GetBalanceData();
        CoroutineHelper.DelayForTimeOrFrameEquivalent(balanceData.GetMusicStartAfterLoadScreenDelayTimeLongSecs());
        soundManager.PlayMusic("Outpost", balanceData.GetMusicStartAfterLoadScreenCrossFadeTimeSecs());
        soundManager.TransitionToSnapshot("Base", float.MinValue);
        startMusicCoroutine = null;
    }


    #region Behaviour
    /// <summary>
    /// Rich presence is reasserted each time the screen becomes active. Deactivating only stops the
    /// dialogue sequence and leaves the music coroutine running.
    /// </summary>
    public override void SetScreenActive(bool active)
    {
        base.SetScreenActive(active);

        if (active)
        {
            richPresenceManager?.SetMainMenuState();
        }
        else
        {
            showDialogueCoroutine?.Stop();
        }
    }
    
    /// <summary>
    /// Restarts the dialogue sequence only on a false-to-true interactability change, when UI
    /// navigation is allowed and no sequence is running. For example, becoming non-interactable for
    /// a dialog and then interactable again re-checks unlocks and replays the sequence, whose
    /// one-time tutorials skip anything already marked seen.
    /// </summary>
    public override void SetScreenInteractable(bool setInteractable)
    {
        bool interactableLast = IsInteractable();
        base.SetScreenInteractable(setInteractable);

        if ((showDialogueCoroutine == null || !showDialogueCoroutine.IsRunning())
            && AllowUINavigation()
            && setInteractable
            && !interactableLast)
        {
            saveManager.CheckForNewUnlocks();
            showDialogueCoroutine = this.StartCoroutineController(ShowDialogueCoroutine());
        }
    }

    /// <summary>
    /// Login-dependent button states are recomputed each time navigation is turned back on.
    /// </summary>
    protected override void ToggleScreenNavigation(bool canNavigate)
    {
        base.ToggleScreenNavigation(canNavigate);
        if (canNavigate)
        {
            SetupUIBasedOnLoginState();
        }
    }
    
    /// <summary>
    /// Sets up buttons that need to be enabled or disabled depending on whether the player is logged in to the platform
    /// </summary>
    private void SetupUIBasedOnLoginState()
    {
        // Returns early when the main menu is not the active screen. Calls made from button resets
        // while another screen is up then change nothing, including the default selection.
        if (!screenManager.GetScreenActive(ScreenName.MainMenu))
        {
            Log.Debug(LogGroups.UI, "SetupUIBasedOnLoginState called when Main Menu is not active");
            return;
        }

        // With user login support, each main button follows whether a player ID is set, and the
        // expert challenges button stays locked until there is an ID and the challenges feature is
        // unlocked. Without login support, only the unlock flag matters. Example: logged in with
        // challenges still locked gives interactable start and settings buttons but a locked,
        // non-interactable expert button.
        bool spChallengesAreUnlocked = saveManager.GetMetagameSave().IsFeatureUnlocked(MetagameSaveData.UnlockedFeature.SpChallenges);
        if (AppManager.PlatformServices.SupportsFeature(PlatformFeature.UserLogin))
        {
            bool playerIDSet = AppManager.PlatformServices.HasPlayerID();

            dialogueFirstButton.Button.interactable = playerIDSet;
            dialogueSecondButton.Button.interactable = playerIDSet;
            dialogueThirdButton.Button.interactable = playerIDSet;
            dialogueFourthButton.Button.interactable = playerIDSet;
            expertChallengesButton.SetLocked(!playerIDSet || !spChallengesAreUnlocked);
            expertChallengesButton.Button.interactable = !expertChallengesButton.IsLocked();
            startRunButton.Button.interactable = playerIDSet;
            trainCustomizationButton.Button.interactable = playerIDSet;
            compendiumButton.Button.interactable = playerIDSet;
            settingsButton.Button.interactable = playerIDSet;

            if (AppManager.PlatformServices.SupportsFeature(PlatformFeature.AllowUserSwitching))
            {
                changeUserButton.gameObject.SetActive(playerIDSet);
            }
            else
            {
                nonSwitchableUserButton.gameObject.SetActive(playerIDSet);
            }

            if (playerIDSet)
            {
                string playerName = AppManager.PlatformServices.GetPlayerDisplayName();
                if (AppManager.PlatformServices.SupportsFeature(PlatformFeature.AllowUserSwitching))
                {
                    TextMeshProHelper.SetTextSafe(usernameLabel, playerName);
                }
                else
                {
                    TextMeshProHelper.SetTextSafe(nonSwitchableUsernameLabel, playerName);
                }
            }

            // The default selection is refreshed after interactability changes, and only on
            // login-capable platforms.
            screenManager.SelectDefaultGameObject();
        }
        else
        {
            expertChallengesButton.SetLocked(!spChallengesAreUnlocked);
            expertChallengesButton.Button.interactable = !expertChallengesButton.IsLocked();
            changeUserButton.gameObject.SetActive(false);
            nonSwitchableUserButton.gameObject.SetActive(false);
        }

        // Runs last so the dialogue buttons' visibility and interactability come from the outpost
        // dialogue check, overriding the player-ID value set above.
        SetupDialogueUI();
    }

    /// <summary>
    /// Each dialogue button is shown and made interactable only if the save reports dialogue for
    /// that button's slot. Otherwise it is hidden and disabled.
    /// </summary>
    private void SetupDialogueUI()
    {
        bool dialogueOneAvailable = saveManager.DoesOutpostLocationHaveDialogue(dialogueFirstButton.GetSlotType());
        dialogueFirstButton.gameObject.SetActive(dialogueOneAvailable);
        dialogueFirstButton.Button.interactable = dialogueOneAvailable;

        bool dialogueTwoAvailable = saveManager.DoesOutpostLocationHaveDialogue(dialogueSecondButton.GetSlotType());
        dialogueSecondButton.gameObject.SetActive(dialogueTwoAvailable);
        dialogueSecondButton.Button.interactable = dialogueTwoAvailable;

        bool dialogueThreeAvailable = saveManager.DoesOutpostLocationHaveDialogue(dialogueThirdButton.GetSlotType());
        dialogueThirdButton.gameObject.SetActive(dialogueThreeAvailable);
        dialogueThirdButton.Button.interactable = dialogueThreeAvailable;

        bool dialogueFourAvailable = saveManager.DoesOutpostLocationHaveDialogue(dialogueFourthButton.GetSlotType());
        dialogueFourthButton.gameObject.SetActive(dialogueFourAvailable);
        dialogueFourthButton.Button.interactable = dialogueFourAvailable;
    }

    /// <summary>
    /// Runs its steps strictly in sequence. First come story dialogues under the black overlay,
    /// then a feedback reply, then the cosmetics and challenges tutorials, then the progression UI
    /// and its tutorial, and finally pending unlocks. The progression UI is made visible before its
    /// tutorial because that tutorial runs only while the UI is active and enabled.
    /// </summary>
    private IEnumerator ShowDialogueCoroutine()
    {
        blackOverlay.SetActive(true);
        yield return screenManager.TryShowStoryDialogueScreens();
        blackOverlay.SetActive(false);

        yield return DisplayFeedbackReplyUI();

        yield return ShowCosmeticsTutorial();
        yield return ShowMalickaChallengesTutorial();

        DisplayProgressionUI(visible: true);
        yield return ShowStoryProgressCriteriaTutorial();

        // Pending unlocks report completion through a callback. That callback clears this local
        // flag, and the final WaitWhile holds the coroutine until it fires. Only the listed
        // feature kinds are passed.
        bool showingPendingUnlocks = true;
        
        gameStateManager.TryShowPendingUnlocks(OnPendingUnlocksComplete, new List<MetagameSaveData.UnlockedFeature>()
        {
            MetagameSaveData.UnlockedFeature.Class,
            MetagameSaveData.UnlockedFeature.Covenant,
            MetagameSaveData.UnlockedFeature.SpChallenges,
            MetagameSaveData.UnlockedFeature.MasteryCardFrame,
            MetagameSaveData.UnlockedFeature.CardMastery,
            MetagameSaveData.UnlockedFeature.PyreHeart,
            MetagameSaveData.UnlockedFeature.Train,
            MetagameSaveData.UnlockedFeature.Room
        });
        
        #region Local Methods
        void OnPendingUnlocksComplete()
        {
            showingPendingUnlocks = false;
        }
        #endregion Local Methods

        yield return new WaitWhile(() => showingPendingUnlocks);
    }

    /// <summary>
    /// Does nothing unless a new player message is waiting. Otherwise it opens the feedback reply
    /// screen and yields until that screen reports completion.
    /// </summary>
    private IEnumerator DisplayFeedbackReplyUI()
    {
        if (NetworkCaller.HasNewPlayerMessage())
        {
            screenManager.SetScreenActive(ScreenName.FeedbackReply);
            bool feedbackOpen = true;

            #region Local Methods
            void OnFeedbackClosed(IScreen closedScreen)
            {
                feedbackOpen = false;
            }
            #endregion Local Methods

            screenManager.OnScreenCompleted(ScreenName.FeedbackReply, OnFeedbackClosed);

            yield return new WaitWhile(() => feedbackOpen);
        }
    }

    /// <summary>
    /// Shown once, and only after at least one room cosmetic is unlocked. It first waits until no
    /// screen that defers tutorials is active. The message is marked seen before the dialog opens,
    /// so stopping the coroutine mid-dialog still counts it as seen. A rectangular cutout
    /// highlights the train customization button.
    /// </summary>
    private IEnumerator ShowCosmeticsTutorial()
    {
        bool shouldShowCosmeticsDialogue = !saveManager.HasSeenOneTimeMessage(OneTimeMessage.UnlockedFirstCosmetic) && saveManager.HasPlayerUnlockedAnyRoomCosmetics();
        if (shouldShowCosmeticsDialogue)
        {
            yield return new WaitUntil(() => !screenManager.IsScreenActiveThatCausesWaitBeforeShowingFtue());
            Dialog.Data cosmeticsDialogData = new Dialog.Data()
            {
                content = OneTimeMessageUtil.GetLocalizedText(OneTimeMessage.UnlockedFirstCosmetic),
                anchor = Dialog.Anchor.Center,
                showOverlay = false,
                overlayBlocksInteraction = false,
                sfxCueToPlayOnOpen = SfxCue.FTUE_DialogOpen.ToString(),
            };
            // The FTUE-active scope spans the whole dialog and ends when the using block exits.
            using (var _ = new GameStateManager.FtueSequenceActive().SetActive())
            {
                saveManager.MarkOneTimeMessageComplete(OneTimeMessage.UnlockedFirstCosmetic);
                yield return screenManager.WaitForDialog(cosmeticsDialogData, new CutoutOverlay.Data()
                {
                    targetRectTransform = trainCustomizationButton.GetTutorialHighlightRect(),
                    shape = CutoutOverlay.Shape.Rectangle
                });
            }
        }
    }

    /// <summary>
    /// Follows the same pattern as the cosmetics tutorial, but triggers once the challenges feature
    /// is unlocked. It anchors the dialog at the bottom and highlights the expert challenges
    /// button.
    /// </summary>
    private IEnumerator ShowMalickaChallengesTutorial()
    {
        bool shouldShowMalickaChallengesDialogue = !saveManager.HasSeenOneTimeMessage(OneTimeMessage.UnlockedPortalRuns) && saveManager.GetMetagameSave().IsFeatureUnlocked(MetagameSaveData.UnlockedFeature.SpChallenges);
        if (shouldShowMalickaChallengesDialogue)
        {
            yield return new WaitUntil(() => !screenManager.IsScreenActiveThatCausesWaitBeforeShowingFtue());
            Dialog.Data malickaChallengesDialogData = new Dialog.Data()
            {
                content = OneTimeMessageUtil.GetLocalizedText(OneTimeMessage.UnlockedPortalRuns),
                anchor = Dialog.Anchor.Bottom,
                showOverlay = false,
                overlayBlocksInteraction = false,
                sfxCueToPlayOnOpen = SfxCue.FTUE_DialogOpen.ToString(),
            };
            using (var _ = new GameStateManager.FtueSequenceActive().SetActive())
            {
                // Recomputed inside the scope so the expert challenges button's lock state
                // reflects the newly unlocked feature before it is highlighted.
                SetupUIBasedOnLoginState();
                saveManager.MarkOneTimeMessageComplete(OneTimeMessage.UnlockedPortalRuns);
                yield return screenManager.WaitForDialog(malickaChallengesDialogData, new CutoutOverlay.Data()
                {
                    targetRectTransform = expertChallengesButton.GetTutorialHighlightRect(),
                    shape = CutoutOverlay.Shape.Rectangle
                });
            }
        }
    }

    /// <summary>
    /// Runs only while the progression UI is active and enabled, which DisplayProgressionUI ensures
    /// only when a next reward exists. The cutout targets the progression UI's own rect.
    /// </summary>
    private IEnumerator ShowStoryProgressCriteriaTutorial()
    {
        bool shouldShowStoryProgressionDialogue = !saveManager.HasSeenOneTimeMessage(OneTimeMessage.StoryProgressCriteria) && progressionObjectiveUI.isActiveAndEnabled ;
        if (shouldShowStoryProgressionDialogue)
        {
            yield return null; // skip a frame because the last progress will be waiting for a frame
            yield return new WaitUntil(() => !screenManager.IsScreenActiveThatCausesWaitBeforeShowingFtue());
            Dialog.Data progressDialogueData = new Dialog.Data()
            {
                content = OneTimeMessageUtil.GetLocalizedText(OneTimeMessage.StoryProgressCriteria),
                anchor = Dialog.Anchor.Center,
                showOverlay = false,
                overlayBlocksInteraction = false,
                sfxCueToPlayOnOpen = SfxCue.FTUE_DialogOpen.ToString(),
            };
            using (var _ = new GameStateManager.FtueSequenceActive().SetActive())
            {
                saveManager.MarkOneTimeMessageComplete(OneTimeMessage.StoryProgressCriteria);
                yield return screenManager.WaitForDialog(progressDialogueData, new CutoutOverlay.Data()
                {
                    targetRectTransform = progressionObjectiveUI.transform as RectTransform,
                    shape = CutoutOverlay.Shape.Rectangle
                });
            }
        }
    }

    /// <summary>
    /// Shows the objective only when asked to and a next reward exists. A null reward hides it even
    /// when visible is true, and each visible call also refreshes its data.
    /// </summary>
    private void DisplayProgressionUI(bool visible)
    {
        StoryProgressionData nextRewardProgressionData = saveManager.GetNextRewardStoryProgressionData();
        if (visible && nextRewardProgressionData != null)
        {
            progressionObjectiveUI.gameObject.SetActive(true);
            progressionObjectiveUI.Set(nextRewardProgressionData, saveManager);
        }
        else
        {
            progressionObjectiveUI.gameObject.SetActive(false);
        }
    }


    /// <summary>
    /// Refreshes only when the UI is already visible, so a language change never reveals it before
    /// the dialogue sequence does.
    /// </summary>
    public override void OnLanguageChanged()
    {
        if (progressionObjectiveUI.isActiveAndEnabled)
        {
            //display the progression UI; if there is nothing to display, the UI will hide itself
            DisplayProgressionUI(visible: true);
        }
    }

    #endregion Behaviour

    /// <summary>
    /// The start run button is what the screen offers as its default selectable.
    /// </summary>
    public override IGameUIComponent GetDefaultGameUISelectable()
    {
        return startRunButton.Button;
    }

    private bool GetSocialButtonsAreAnyActive()
    {
        return AppManager.PlatformServices.SupportsFeature(PlatformFeature.DiscordRedirect);
    }

    #region Dialog

    public bool IsStartRunOptionsDialogOpen()
    {
        return startRunOptionsDialog.IsOpen;
    }

    /// <summary>
    /// Counts any pushed navigation layer, not just the start-run dialog.
    /// </summary>
    public bool IsAnyDialogOpen()
    {
        return navigationLayerStack.Count > 0;
    }

    /// <summary>
    /// Only the start-run dialog is closed here, and only if it is open.
    /// </summary>
    public void CloseDialogs()
    {
        if (startRunOptionsDialog.IsOpen)
        {
            startRunOptionsDialog.Close();
        }
    }

    public void EnableDLCToggle()
    {
       
    }

    public void DisableDLCToggle()
    {
        
    }

    /// <summary>
    /// Opening and pushing are paired. The close callback pops the same layer through
    /// HandleOptionsDialogClosed, which keeps the layer stack balanced.
    /// </summary>
    public void OpenStartRunDialog()
    {
        startRunOptionsDialog.Open(() =>
        {
            HandleOptionsDialogClosed();
        });
        PushNavigationLayer(startRunOptionsDialog);
    }

    #endregion Dialog

    #region UI
    /// <summary>
    /// Tests the buttons in a fixed order and acts on the first one that accepts the input,
    /// returning false when none does. The dialogue buttons map to slots in order: TheThirdRail,
    /// GatheringAtThePyre, TheDistantCliffs and AChanceEncounter. Screens opened here register
    /// SelectButton so the buttons reset when that screen completes.
    /// </summary>
    private bool TryTriggerButton(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
    {
        if (dialogueFirstButton.Button.TryTrigger(mapping, triggeredUI, triggeredMappingID))
        {
            screenManager.TryShowCharacterDialogueScreen(DialogueTriggerType.OptionalOutpostAppearance, DialogueSlotType.TheThirdRail);
            SelectButton(dialogueFirstButton, ScreenName.CharacterDialogue);
        }
        else if (dialogueSecondButton.Button.TryTrigger(mapping, triggeredUI, triggeredMappingID))
        {
            screenManager.TryShowCharacterDialogueScreen(DialogueTriggerType.OptionalOutpostAppearance, DialogueSlotType.GatheringAtThePyre);
            SelectButton(dialogueSecondButton, ScreenName.CharacterDialogue);
        }
        else if (dialogueThirdButton.Button.TryTrigger(mapping, triggeredUI, triggeredMappingID))
        {
            screenManager.TryShowCharacterDialogueScreen(DialogueTriggerType.OptionalOutpostAppearance, DialogueSlotType.TheDistantCliffs);
            SelectButton(dialogueThirdButton, ScreenName.CharacterDialogue);
        }
        else if (dialogueFourthButton.Button.TryTrigger(mapping, triggeredUI, triggeredMappingID))
        {
            screenManager.TryShowCharacterDialogueScreen(DialogueTriggerType.OptionalOutpostAppearance, DialogueSlotType.AChanceEncounter);
            SelectButton(dialogueFourthButton, ScreenName.CharacterDialogue);
        }
        else if (expertChallengesButton.Button.TryTrigger(mapping, triggeredUI, triggeredMappingID))
        {
            // Challenge assets are loaded as a loading-screen task before the challenge screen
            // opens. TriggerMusicTransition, handed to SetScreenActive, sets the flag that the
            // snapshot coroutine waits on.
            PrepareForMusicTransition("Alt");
            LoadingScreen.AddTask(new LoadClassSelectionAssets(() => 
            {
                 screenManager.SetScreenActive(ScreenName.ChallengeProgress, true, TriggerMusicTransition);
                 SelectButton(expertChallengesButton, ScreenName.ChallengeProgress);
            }), true);
            
        }
        else if (startRunButton.Button.TryTrigger(mapping, triggeredUI, triggeredMappingID))
        {
            startRunOptionsDialog.Open(() =>
            {
                HandleOptionsDialogClosed();
            });
            PushNavigationLayer(startRunOptionsDialog);
            // No screen is passed, so no completion callback is registered here. The dialog's own
            // close callback resets the buttons instead.
            SelectButton(startRunButton);
        }
        else if (trainCustomizationButton.Button.TryTrigger(mapping, triggeredUI, triggeredMappingID))
        {
            PrepareForMusicTransition("Alt");
            screenManager.SetScreenActive(ScreenName.TrainCosmetics, true, TriggerMusicTransition);
            SelectButton(trainCustomizationButton, ScreenName.TrainCosmetics);
        }
        else if (compendiumButton.Button.TryTrigger(mapping, triggeredUI, triggeredMappingID))
        {
            PrepareForMusicTransition("Alt");
            // Of the screens opened here, only the compendium also stops the outpost ambient loop.
            soundManager.StopAllSfxByTag("OutpostLoop");
            screenManager.SetScreenActive(ScreenName.Compendium, true, TriggerMusicTransition);
            SelectButton(compendiumButton, ScreenName.Compendium);
        }
        else if (settingsButton.Button.TryTrigger(mapping, triggeredUI, triggeredMappingID))
        {
            screenManager.TryHandleSettingsInput(InputManager.Controls.Settings);
            SelectButton(settingsButton, ScreenName.Settings);
        }
        else
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// On platforms that mute music during transitions, the mixer switches to the mute snapshot at
    /// once and the target snapshot is delayed by the music cross-fade time. Elsewhere the delay is
    /// zero. The shared flag is cleared before the coroutine starts, so a value left from an
    /// earlier transition cannot let its wait pass.
    /// </summary>
    private void PrepareForMusicTransition(string snapshotName)
    {
        if (AppManager.PlatformServices.SupportsFeature(PlatformFeature.MuteMusicOnTransitions))
        {
            soundManager.TransitionToSnapshot("Mute", float.MinValue);
        }
        
        float muteDuration = AppManager.PlatformServices.SupportsFeature(PlatformFeature.MuteMusicOnTransitions)
            ? saveManager.GetBalanceData().GetMusicStartAfterLoadScreenCrossFadeTimeSecs()
            : 0;
        
        screenReadyForAltMusic = false;
        
        // Run on the global behaviour so it does not depend on this object staying active. The
        // sound manager is passed in because the coroutine is static.
        GlobalMonoBehavior.Inst.StartCoroutine(StartMusicSnapshotAfterDelay(snapshotName, muteDuration, soundManager));
    }

    private static void TriggerMusicTransition(IScreen _)
    {
        screenReadyForAltMusic = true;
    }
    
    /// <summary>
    /// Waits for the screen-opened flag and an idle loading screen, then the pre-transition delay,
    /// and only then applies the snapshot. Example: with muting and a 1.5 second cross-fade, music
    /// mutes immediately and the alt snapshot applies 1.5 seconds after the screen opens and
    /// loading ends.
    /// </summary>
    private static IEnumerator StartMusicSnapshotAfterDelay(string snapshotName, float delayPreTransitionInSeconds, SoundManager soundManager)
    {
        yield return new WaitUntil(() => screenReadyForAltMusic && !LoadingScreen.IsWorking());
        
        yield return new WaitForSeconds(delayPreTransitionInSeconds);
        soundManager.TransitionToSnapshot(snapshotName, float.MinValue);
    }
    
    /// <summary>
    /// Pops the layer pushed when the dialog opened, then refreshes the buttons.
    /// </summary>
    private void HandleOptionsDialogClosed()
    {
        PopNavigationLayer(startRunOptionsDialog);
        ResetButtons();
    }

    /// <summary>
    /// Resets each collected button, then re-applies login and unlock states. When no buttons are
    /// assigned, that setup is skipped.
    /// </summary>
    private void ResetButtons()
    {
        CollectMenuButtons();
        foreach (var button in menuButtons)
        {
            button.ResetButton();
        }
        if (menuButtons.Count > 0)
        {
            SetupUIBasedOnLoginState();
        }
    }

    /// <summary>
    /// With ScreenName.NONE nothing is registered. Otherwise the buttons are reset when the opened
    /// screen reports completion.
    /// </summary>
    private void SelectButton(MainMenuButton selectedButton, ScreenName openedScreen = ScreenName.NONE)
    {
        if (openedScreen != ScreenName.NONE)
        {
            screenManager.OnScreenCompleted(openedScreen, OnScreenClosed);
        }

        void OnScreenClosed(IScreen screen)
        {
            ResetButtons();
        }
    }

    /// <summary>
    /// Reuses a single list, clearing it each time, and adds only assigned buttons in a fixed
    /// order.
    /// </summary>
    private void CollectMenuButtons()
    {
        if (menuButtons == null)
        {
            menuButtons = new List<MainMenuButton>();
        }
        menuButtons.Clear();
        AddIfNotNull(menuButtons, expertChallengesButton);
        AddIfNotNull(menuButtons, startRunButton);
        AddIfNotNull(menuButtons, trainCustomizationButton);
        AddIfNotNull(menuButtons, compendiumButton);
        AddIfNotNull(menuButtons, settingsButton);
    }

    /// <summary>
    /// The Object constraint makes this use Unity's overloaded equality, so destroyed objects also
    /// count as null and are skipped.
    /// </summary>
    private static void AddIfNotNull<T>(List<T> list, T item) where T : Object
    {
        if (item != null)
        {
            list.Add(item);
        }
    }

    /// <summary>
    /// Gives input first to the open start-run dialog and then to the menu buttons. After that it
    /// handles escape as opening settings, a click on a URL button, and the user-switch control.
    /// Every path returns true, including input that matched none of these.
    /// </summary>
    public override bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
    {
        if (startRunOptionsDialog.IsOpen && startRunOptionsDialog.ApplyScreenInput(mapping, triggeredUI, triggeredMappingID))
        {
            return true;
        }

        if (TryTriggerButton(mapping, triggeredUI, triggeredMappingID))
        {
            return true;
        }

        if (triggeredMappingID == InputManager.Controls.Escape)
        {
            screenManager.TryHandleSettingsInput(InputManager.Controls.Settings);
            SoundManager.PlaySfxSignal.Dispatch(SfxCue.UI_Click_MainMenuOpen.ToString());
            SelectButton(settingsButton, ScreenName.Settings);
            return true;
        }

        if (InputHelper.IsClickInput(triggeredMappingID, mapping))
        {
            // A URL button activates only on a click that is not being held.
            UrlButton button = triggeredUI?.GetUISubComponent<UrlButton>();
            if (button != null && mapping.IsNotHeld())
            {
                button.Activate();
                return true;
            }
        }

        // The switch-user control works only while the change-user button is visible and the
        // platform supports both login and user switching.
        if (triggeredMappingID == InputManager.Controls.AccessHud && 
            changeUserButton.gameObject.activeSelf && 
            AppManager.PlatformServices.SupportsFeature(PlatformFeature.UserLogin) && 
            AppManager.PlatformServices.SupportsFeature(PlatformFeature.AllowUserSwitching)) 
        {
            AppManager.PlatformServices.ShowAcquirePlayerIdDialog(screenManager, null);
            return true;
        }

        return true;
    }
    
    #endregion UI
}
