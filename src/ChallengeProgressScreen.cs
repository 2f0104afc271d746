/*
 * Runs the challenge browse-and-launch screen, where the player picks a challenge, reads its
 * details and reward progress, and starts or resumes a challenge run. The save and game-state
 * managers come in through provider injection, and CanInitialize holds off Initialize until both
 * are present. Initialize hands the save manager to each child panel and subscribes to their
 * signals. Selection changes feed the details panel, and starting a challenge may first ask for
 * confirmation before building StartingConditions and starting a run. ApplyScreenInput passes
 * input down a fixed chain of child panels and buttons, ending with back, which returns to the
 * main menu.
 */
using System;
using LansaLix;
using LansaLix.Logging;
using TMPro;
using UnityEngine;

public sealed class ChallengeProgressScreen : UIScreen
{
    /// <summary>
    /// Localization key for the confirmation dialog shown when starting a challenge while an
    /// unfinished challenge run exists.
    /// </summary>
    [SerializeField]
    [LocalizedTextKey(false, true)]
    private string newRunConfirmationLoc = string.Empty;

    [SerializeField]
    [AssertNotNull]
    private GameUISelectableButton backButton;

    [SerializeField]
    [AssertNotNull]
    private GameUISelectableButton challengeDetailsButton;

    [SerializeField]
    [AssertNotNull]
    private ChallengeSelectionUI challengeSelectionUI;

    [SerializeField]
    [AssertNotNull]
    private ChallengeDetailsAndLaunchUI challengeDetailsAndLaunchUI;

    [SerializeField]
    [AssertNotNull]
    private ChallengeRewardProgressUI challengeRewardProgressUI;

    [SerializeField]
    [AssertNotNull]
    private GameUISelectableButton rewardsButton;

    [SerializeField]
    [AssertNotNull]
    private ChallengeRewardsUI challengeRewardsUI;

    [SerializeField]
    [AssertNotNull]
    private FocusableNavigationLayer defaultNavLayer;

    [SerializeField]
    [AssertNotNull]
    private FocusableNavigationLayer sidebarNavLayer;

    /// <summary>
    /// Both fields are null until a provider supplies them, and ProviderRemoved can clear them
    /// again, so each handler checks them before use.
    /// </summary>
    SaveManager saveManager;
    GameStateManager gameStateManager;

    public override ScreenName GetScreenName()
    {
        return ScreenName.ChallengeProgress;
    }

    public override Hud.State GetHudState()
    {
        return Hud.State.Hidden;
    }

    /// <summary>
    /// While the rewards overlay is open it owns focus. Otherwise the details panel is asked first,
    /// given whether the sidebar has focus, and the selection list is the fallback when it returns
    /// null.
    /// </summary>
    public override IGameUIComponent GetDefaultGameUISelectable()
    {
        if(challengeRewardsUI.gameObject.activeSelf)
            return challengeRewardsUI.GetDefaultGameUISelectable();
        IGameUIComponent defaultSelectable = challengeDetailsAndLaunchUI.GetDefaultGameUISelectable(sidebarNavLayer.Focused);
        return defaultSelectable != null ? defaultSelectable : challengeSelectionUI.GetDefaultGameUISelectable();
    }

    protected override bool CanInitialize()
    {
        return base.CanInitialize() && saveManager != null && gameStateManager != null;
    }

    protected override void Initialize()
    {
        Log.Info(LogGroups.Gameflow, "Entered Challenge Progress and Select");
        base.Initialize();
        // screenManager is not part of CanInitialize, so it is checked here; returning early
        // leaves every child panel unwired.
        if(saveManager == null)
        {
            Log.Error(LogGroups.Gameflow, "Save manager should not be null");
            return;
        }
        if(screenManager == null)
        {
            Log.Error(LogGroups.Gameflow, "Screen manager should not be null");
            return;
        }
        challengeSelectionUI.Initialize(saveManager);
        challengeSelectionUI.ChallengeSelectedSignal.AddListener(HandleChallengeSelectedSignal);
        challengeSelectionUI.NavInputChallengeSelectedSignal.AddListener(HandleNavInputChallengeSelectedSignal);
        challengeDetailsAndLaunchUI.Initialize(saveManager, screenManager);
        challengeDetailsAndLaunchUI.ChallengeStartedSignal.AddListener(HandleChallengeStartedSignal);
        challengeDetailsAndLaunchUI.ChallengeResumedSignal.AddListener(HandleChallengeResumedSignal);
        // Seeds the details panel with the list's current challenge so it has content before any
        // selection signal fires.
        challengeDetailsAndLaunchUI.SetChallenge(challengeSelectionUI.CurrentChallenge);
        challengeRewardProgressUI.Set(saveManager);
        challengeRewardsUI.Initialize(saveManager);
        challengeRewardsUI.ChallengeRewardsClosedSignal.AddListener(HandleChallengeRewardsClosedSignal);
        // Starts hidden so that GetDefaultGameUISelectable and the rewards panel's own input check
        // both treat the overlay as closed.
        challengeRewardsUI.gameObject.SetActive(false);
    }

    /// <summary>
    /// Recomputed every frame so the details button follows input-mode switches: it shows only in
    /// navigation mode while the sidebar is unfocused.
    /// </summary>
    public void Update()
    {
        var usingNavigation = InputManager.Inst.currentInputModeUsesNavigation;
        var sidebarFocused = sidebarNavLayer.Focused;
        challengeDetailsButton.gameObject.SetActive(usingNavigation && !sidebarFocused);
    }

    public override void SetScreenActive(bool active)
    {
        base.SetScreenActive(active);

        // Runs on both activation and deactivation, so focus always resets to the default layer.
        defaultNavLayer.SetFocused(true);
    }

    public override void NewProviderAvailable(IProvider newProvider)
    {
        base.NewProviderAvailable(newProvider);
        // Each field is passed by reference so the injector can assign it from the new provider.
        DepInjector.MapProvider(newProvider, ref saveManager);
        DepInjector.MapProvider(newProvider, ref gameStateManager);
    }

    public override void ProviderRemoved(IProvider removeProvider)
    {
        base.ProviderRemoved(removeProvider);
        DepInjector.UnmapProvider(removeProvider, ref saveManager);
        DepInjector.UnmapProvider(removeProvider, ref gameStateManager);
    }

    void HandleChallengeSelectedSignal(ChallengeNode newChallenge, ChallengeNode previousChallenge)
    {
        challengeDetailsAndLaunchUI.SetChallenge(newChallenge);
    }

    /// <summary>
    /// Navigation-input selection moves focus to the sidebar, which changes the default selectable
    /// and hides the details button on the next Update.
    /// </summary>
    void HandleNavInputChallengeSelectedSignal(ChallengeNode selectedChallenge)
    {
        sidebarNavLayer.SetFocused(true);
    }

    void HandleChallengeRewardsClosedSignal()
    {
        screenManager.SelectDefaultGameObject();
    }

    void HandleChallengeStartedSignal(SpChallengeData challengeData)
    {
        if(saveManager == null)
        {
            Log.Error(LogGroups.UI, "SaveManager should not be null");
            return;
        }
        SaveData malickaSequenceSave = saveManager.GetMalickaChallengeSaveData();
        // Confirmation is asked only when all four hold: a challenge run exists, its save is not
        // null, its sequence is not GameOver, and it has a non-empty challenge id. Otherwise the
        // run starts at once.
        if(saveManager.HasRun(RunType.MalickaChallenge) && malickaSequenceSave != null && malickaSequenceSave.GetGameSequence() != SaveData.GameSequence.GameOver && !string.IsNullOrEmpty(malickaSequenceSave.GetSpChallengeId()))
        {
            if(screenManager == null)
            {
                Log.Error(LogGroups.UI, "ScreenManager should not be null.");
                return;
            }
            // The lambda captures challengeData, so confirming starts the same challenge that
            // raised the signal.
            screenManager.ShowConfirmationDialog(newRunConfirmationLoc.Localize(), () => OnConfirmNewRun(challengeData));
            return;
        }
        OnConfirmNewRun(challengeData);
    }

    /// <summary>
    /// This can run later as the dialog's confirm callback, so both managers are checked again at
    /// that point.
    /// </summary>
    void OnConfirmNewRun(SpChallengeData challengeData)
    {
        if(gameStateManager == null)
        {
            Log.Error(LogGroups.UI, "GameStateManager should not be null");
            return;
        }
        if(saveManager == null)
        {
            Log.Error(LogGroups.UI, "SaveManager should not be null");
            return;
        }
        StartingConditions startingConditions = GetStartingConditions(challengeData, saveManager);
        // The last argument is true only while the player has not yet seen the FTUE scenario.
        gameStateManager.StartRun(RunType.MalickaChallenge, null, startingConditions, !saveManager.GetHasSeenFtueScenario());
    }

    void HandleChallengeResumedSignal(SpChallengeData challengeData)
    {
        if(saveManager == null)
        {
            Log.Error(LogGroups.Gameflow, "Game state manager should not be null");
            return;
        }
        saveManager.ContinueRunWithReplay(RunType.MalickaChallenge);
    }

    /// <summary>
    /// Fills a default StartingConditions through its setters: clans and champion indices from the
    /// challenge, class levels from the save manager, the covenant level as the ascension level,
    /// the challenge id, an empty DLC list and the pyre heart character.
    /// </summary>
    static StartingConditions GetStartingConditions(SpChallengeData challengeData, SaveManager saveManager)
    {
        string mainClanId = challengeData.GetMainClan().GetID();
        string alliedClanId = challengeData.GetAlliedClan().GetID();
        StartingConditions startingConditions = default;
        startingConditions.SetMainClass(mainClanId, challengeData.GetMainChampionIndex());
        startingConditions.SetSubClass(alliedClanId, challengeData.GetAlliedChampionIndex());
        startingConditions.SetClassLevelsAndUnlocks(saveManager.CreateStartingConditionClassLevelsForMalickaChallenge());
        startingConditions.SetAscensionLevel(challengeData.GetCovenantLevel());
        startingConditions.SetSpChallengeId(challengeData.GetID());
        startingConditions.SetEnabledDlcs(Array.Empty<DLC>());
        startingConditions.SetPyreCharacterId(challengeData.GetPyreHeartCharacterData().GetID());
        return startingConditions;
    }

    /// <summary>
    /// Occurs when a UI component is triggered, and calls when components inside of sub-screens are triggered.
    /// </summary>
    /// <returns>True if the mapping was accepted, else false.</returns>
    public override bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
    {
        // The rewards overlay goes first because its handler returns true for every input while it
        // is active, so nothing below runs while it is open.
        if(challengeRewardsUI.ApplyScreenInput(mapping, triggeredUI, triggeredMappingID) || challengeSelectionUI.ApplyScreenInput(mapping, triggeredUI, triggeredMappingID) || challengeDetailsAndLaunchUI.ApplyScreenInput(mapping, triggeredUI, triggeredMappingID))
            return true;
        if(rewardsButton.TryTrigger(mapping, triggeredUI, triggeredMappingID))
        {
            challengeRewardsUI.Open();
            // Reselecting after Open moves focus to the first reward item through
            // GetDefaultGameUISelectable.
            screenManager.SelectDefaultGameObject();
            return true;
        }
        if(sidebarNavLayer.ApplyScreenInput(triggeredMappingID))
            return true;
        // The back button and any generic close input both lead back to the main menu; music is
        // muted first only on platforms that support that feature.
        if(backButton.TryTrigger(mapping, triggeredUI, triggeredMappingID) || InputHelper.IsCloseInput(triggeredMappingID))
        {
            screenTransition.SetActive(false);
            if(AppManager.PlatformServices.SupportsFeature(PlatformFeature.MuteMusicOnTransitions))
            {
                soundManager.TransitionToSnapshot("Mute");
            }
            screenManager.ReturnToMainMenu();
            return true;
        }
        return false;
    }
}
