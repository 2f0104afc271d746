/*
 * Builds and plays the end-of-run results screen, then sends the player to the next screen.
 * Initialize reads the finished run from the save manager and fills the headers, battle score row,
 * gold, class panels, stat highlights and progression objectives. It then calls FinishRun and
 * starts AnimateIn, waiting for the loading screen's transition signal if that screen is still
 * showing. AnimateInCoroutine runs inside a ManualCoroutine that Update advances each frame, and
 * it chains the score, XP, accolade, objective, unlock, checklist and endless-tutorial steps; each
 * timed wait is given skipCoroutine, which a click sets through FastForward. Running tweens are
 * tracked in activeTweens so KillCoroutines can stop them, and each button handler calls
 * CleanUpBeforeLeavingScreen before changing screens.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using LansaLix;
using LansaLix.Audio;
using LansaLix.Logging;
using LansaLix.Loading;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static MetagameSaveData;
using static OneTimeMessageUtil;
using static SaveData;
using static ScreenManager;
using static RunTypeUtil;

public sealed class GameOverScreen : UIScreen
{
    /// <summary>
    /// Width over height of the layout the screen was built for; Update compares the real screen
    /// ratio with this to decide whether to pillarbox the rt area.
    /// </summary>
    private const float AuthoredAspectRatio = 16f / 9f;

    #region Editor Links

    //Header Top Bar Area
    [Header("Top Bar Area")]
    [SerializeField]
    [AssertNotNull]
    private RectTransform rt;

    [SerializeField] [AssertNotNull] private GameObject victoryHeader = null;
    [SerializeField] [AssertNotNull] private GameObject defeatHeader = null;
    [SerializeField] [AssertNotNull] private TextMeshProUGUI titleLabel = null;
    [SerializeField] [AssertNotNull] private RunInfo runInfoUI = null;

    // Center Areas
    [Header("Center Areas")]
    [SerializeField] [AssertNotNull] private GameOverAnimatedUI finalScoreStatAnimatedUI = null;
    [SerializeField] [AssertNotNull] private TextMeshProUGUI finalScoreStatLabel = null;

    [SerializeField] [AssertNotNull] private GameOverAnimatedUI battleScoresStandardAnimatedUI = null;
    [SerializeField] [AssertNotNull] private LayoutGroup battleScoresContainer = null;
    [SerializeField] [AssertNotNull] private RectTransform battleScoresSliderContainer = null;
    /// <summary>
    /// Progress bar under the battle scores. AnimateScoreModifierCoroutine moves its value by
    /// fillIncrement per battle, and Initialize insets its container so the two ends line up with
    /// the first and last battle entries.
    /// </summary>
    [SerializeField] [AssertNotNull] private Slider battleScoresSlider = null;

    /// <summary>
    /// Shown instead of the standard battle row, final score and gold when the run is endless; its
    /// label counts battles won rather than points.
    /// </summary>
    [SerializeField] [AssertNotNull] private GameOverAnimatedUI battleScoresEndlessAnimatedUI = null;
    [SerializeField] [AssertNotNull] private TextMeshProUGUI battleScoresEndlessLabel = null;

    [SerializeField] [AssertNotNull] private GameOverAnimatedUI goldAnimatedUI = null;
    [SerializeField] [AssertNotNull] private GoldScoreModifierDisplay goldUI = null;
    [SerializeField] [AssertNotNull] private GameOverClassInfoUI mainClassInfo = null;
    [SerializeField] [AssertNotNull] private GameOverClassInfoUI subClassInfo = null;
    /// <summary>
    /// Takes one of the accolade slots: when a streak increase will be shown, Initialize fills one
    /// fewer stat highlight.
    /// </summary>
    [SerializeField] [AssertNotNull] private WinStreakIncreaseUI winStreakUI;
    [SerializeField] [AssertNotNull] private GameObject progressionObjectivesContainer;
    [SerializeField] [AssertNotNull] private LayoutGroup centerContentLayout = null;

    // Bottom Area Buttons
    [Header("Bottom Area Buttons")]
    [SerializeField] [AssertNotNull] private GameUISelectableButton backButton = null;
    [SerializeField] [AssertNotNull] private GameUISelectableButton restartButton = null;
    [SerializeField] [AssertNotNull] private GameUISelectableButton endlessButton = null;
    [SerializeField] [AssertNotNull] private GameUISelectableButton runSummaryButton = null;
    [SerializeField] [AssertNotNull] private TextMeshProUGUI backButtonLabel = null;

    /// <summary>
    /// Title text keys; Initialize picks the victory key for any victory type above None and the
    /// game over key otherwise.
    /// </summary>
    [SerializeField][LocalizedTextKey] private string gameOverTitleKey = string.Empty;
    [SerializeField] [LocalizedTextKey]
    private string victoryTitleKey = string.Empty;

    #endregion

    #region SerializedValues
    #pragma warning disable 0649

    /// <summary>
    /// Accolade slots that Initialize fills in order from the player stat highlights;
    /// AnimateInCoroutine scales in only the active ones.
    /// </summary>
    [SerializeField] private List<GameOverAccoladeUI> statHighlightUIs = new List<GameOverAccoladeUI>();

    /// <summary>
    /// Fixed pool of objective rows; AnimateInCoroutine fills at most this many, so sorted
    /// objectives beyond the pool size are not displayed.
    /// </summary>
    [SerializeField] private List<ProgressionObjectiveUI> progressionObjectiveUIs = new List<ProgressionObjectiveUI>();
    #pragma warning restore 0649

    /// <summary>
    /// Back button label keys: the challenge key is used when the run came from a challenge or
    /// share, and the main menu key is used otherwise.
    /// </summary>
    [SerializeField][LocalizedTextKey]
    private string returnToMainMenuButtonKey = string.Empty;
    [SerializeField]
    [LocalizedTextKey]
    private string returnToChallengeButtonKey = string.Empty;
    #endregion

    #region dependencies
    /// <summary>
    /// Set and cleared through NewProviderAvailable and ProviderRemoved; CanInitialize holds off
    /// Initialize until saveManager is present.
    /// </summary>
    private SaveManager saveManager;
    private GameStateManager gameStateManager;
    private CardStatistics cardStatistics;
    #endregion

    // state
    private List<BattleScoreUI> battleScoreUIs = new List<BattleScoreUI>();
    /// <summary>
    /// Copy of the save manager's per-unlock progress from the start of the run;
    /// CollectAndSortProgressionObjectives uses it as each objective's starting value.
    /// </summary>
    private List<UnlockProgress> unlockProgressAtStartOfRun = new List<UnlockProgress>();
    /// <summary>
    /// Set by FinishRun and cleared by SetScreenActive; while it is set, AddFinishCallback invokes
    /// new callbacks at once instead of holding them.
    /// </summary>
    private bool readyToFinishRun;
    /// <summary>
    /// Run results cached by Initialize for the animation steps and for the button handlers that
    /// run later.
    /// </summary>
    private SaveManager.VictoryType victoryType;
    private int finalScore;
    private int battlesCompleted;
    private RunType currentRunType;
    private string currentChallengeId;
    private RunAggregateData currentRunData;
    private bool currentRunAllowXpGain;
    /// <summary>
    /// Multicast delegate that collects callbacks from AddFinishCallback until FinishRun invokes
    /// and drops them.
    /// </summary>
    private Action finishRunCallback;
    /// <summary>
    /// Advanced from Update rather than by Unity. It is null once the chain reaches its end or
    /// KillCoroutines stops it, and ApplyScreenInput uses that to tell whether animation is still
    /// playing.
    /// </summary>
    private ManualCoroutine animationCoroutine;
    /// <summary>
    /// Score shown so far; each AnimateScoreModifierCoroutine step applies its modifier to this
    /// value, so the total on screen builds up battle by battle.
    /// </summary>
    private float currentlyDisplayedScore;
    private float currentlyDisplayedEndlessBattles;
    /// <summary>
    /// Per-class XP gain computed in Initialize. It is null when XP gain is off or the class is not
    /// unlocked in the metagame, and the XP animation for that class is then skipped.
    /// </summary>
    private ClassXpData mainClassXpData;
    private ClassXpData subClassXpData;
    /// <summary>
    /// Once true, the animation's timed waits and tween loops are handed this flag as their exit
    /// condition, and the labels are set to their final values. It is set by a click and when
    /// leaving the screen.
    /// </summary>
    private bool skipCoroutine;
    /// <summary>
    /// Slider step per battle, 1/(n-1) for n battle entries, so the entry at index n-1 moves the
    /// slider to 1.
    /// </summary>
    private float fillIncrement;
    public override Hud.State GetHudState() => Hud.State.Hidden;
    public override ScreenName GetScreenName() => ScreenName.GameOver;

    /// <summary>
    /// Timing values come from balance data; with no save manager they fall back to 0, which makes
    /// the timed waits end at once.
    /// </summary>
    private float ScoreTweenDuration => saveManager == null
        ? 0
        : saveManager.GetBalanceData().GetAnimationTimingData().gameOverScoreTweenDuration;

    private float TimeBetweenTweens => saveManager == null
        ? 0
        : saveManager.GetBalanceData().GetAnimationTimingData().gameOverTimeBetweenTweens;

    private float XpTweenDuration => saveManager == null
        ? 0
        : saveManager.GetBalanceData().GetAnimationTimingData().gameOverXpTweenDuration;

    /// <summary>
    /// Tweens still running. Each animation step adds its tween here and removes it when done, so
    /// KillCoroutines can stop whatever is mid-flight.
    /// </summary>
    private readonly List<Tween> activeTweens = new List<Tween>();

    /// <summary>
    /// Calls FinishRun so pending finish callbacks still run if the screen is destroyed
    /// mid-animation, then stops the animation and unhooks AnimateIn in case the loading signal was
    /// never raised.
    /// </summary>
    protected override void OnDestroy()
    {
        base.OnDestroy();
        FinishRun();
        KillCoroutines();
        LoadingScreen.TransitionCompleteSignal?.RemoveListener(AnimateIn);
    }

    private void Update()
    {
        // Pillarboxes screens wider than the authored ratio by matching height and insetting rt on
        // both sides. Example: at 2560x1080 the ratio is about 2.37, so adjustX = (2.37 - 1.78) *
        // 1080 / 2, which is 320 pixels per side, leaving the 1920 pixels a 16:9 layout uses.
        // Narrower screens match width with no inset.
        if (canvasScaler != null)
        {
            float screenRatio = (float)Screen.width / (float)Screen.height;

            if (screenRatio > AuthoredAspectRatio)
            {
                canvasScaler.matchWidthOrHeight = 1.0f;
                var adjustX = ((screenRatio - AuthoredAspectRatio) * Screen.height) / 2.0f;
                rt.offsetMin = new Vector2(adjustX, 0.0f);
                rt.offsetMax = new Vector2(-adjustX, 0.0f);
            }
            else
            {
                canvasScaler.matchWidthOrHeight = 0;
                rt.offsetMin = Vector2.zero;
                rt.offsetMax = Vector2.zero;
            }
        }
        
        // The ManualCoroutine is stepped here once per frame, so the animation chain only advances
        // while this component updates.
        if (animationCoroutine != null && animationCoroutine.IsRunning())
        {
            animationCoroutine.Update();
        }
    }

    public override void SetScreenActive(bool active)
    {
        //NOTE: We are doing this check here because it's possible for the user to be brought to the GameOver screen after the boot state was exited
        //      In this case, the SaveManager.Initialize function (and therefore LoadSaveData) won't be called again, but we are guaranteed to have the CheckForNewUnlocks here instead of waiting for a reboot
        if(saveManager != null)
            saveManager.CheckForNewUnlocks();
        // readyToFinishRun is reset after the base call, so callbacks added for a newly shown
        // screen wait for the next FinishRun.
        base.SetScreenActive(active);
        readyToFinishRun = false;
    }

    protected override bool CanInitialize()
    {
        return base.CanInitialize() && saveManager != null;
    }

    public override void NewProviderAvailable(IProvider newProvider)
    {
        base.NewProviderAvailable(newProvider);
        DepInjector.MapProvider(newProvider, ref saveManager);
        DepInjector.MapProvider(newProvider, ref gameStateManager);
        DepInjector.MapProvider(newProvider, ref cardStatistics);
    }

    public override void ProviderRemoved(IProvider removedProvider)
    {
        base.ProviderRemoved(removedProvider);
        DepInjector.UnmapProvider(removedProvider, ref saveManager);
        DepInjector.UnmapProvider(removedProvider, ref gameStateManager);
        DepInjector.UnmapProvider(removedProvider, ref cardStatistics);
    }

    /// <summary>
    /// Stops the manual animation coroutine and kills every tracked tween. It runs before each new
    /// animation and when leaving the screen, so no tween keeps writing to the labels afterward.
    /// </summary>
    private void KillCoroutines()
    {
        if (animationCoroutine != null)
        {
            animationCoroutine.Stop();
            animationCoroutine = null;
        }

        foreach (var activeTween in activeTweens)
        {
            activeTween.Kill();
        }

        activeTweens.Clear();
    }

    /// <summary>
    /// Gathers the run results and lays out every panel before the animation starts. All run data
    /// is read from saveManager and the unlock progress is copied before FinishRun fires the finish
    /// callbacks, and stat highlights are picked after the player stats are refreshed from this
    /// run.
    /// </summary>
    protected override void Initialize()
    {
        Log.Info(LogGroups.Gameflow, "Entered Game Over");
        
        base.Initialize();

        // Read before SetFtueScenarioSeenIfAdvanced, so the button setup below reflects whether
        // this run was the tutorial run.
        bool isFtueRun = saveManager.IsFtueRun;
        saveManager.SetFtueScenarioSeenIfAdvanced(false);

        // A null main class means there are no run results to show; the screen keeps its prefab
        // state and no animation starts.
        if (saveManager.GetMainClass() == null)
        {
            Log.Error(LogGroups.Gameplay, "GameOverScreen.Initialize(): Save data is empty.  Probably GameOverScreen was opened twice in a row.");
            return;
        }
        
        bool isEndlessRun = saveManager.IsEndlessRun;
        
        // Endless runs show a battles-won counter instead of the final score, per-battle scores
        // and gold. AnimateScoreCoroutine checks these same active flags to choose its path.
        finalScoreStatAnimatedUI.gameObject.SetActive(!isEndlessRun);
        battleScoresEndlessAnimatedUI.gameObject.SetActive(isEndlessRun);
        battleScoresStandardAnimatedUI.gameObject.SetActive(!isEndlessRun);
        goldAnimatedUI.gameObject.SetActive(!isEndlessRun);

        // If run state is missing, battlesCompleted keeps whatever value it already held.
        if (isEndlessRun)
        {
            RunState runState = saveManager.GetRunState();
            if (runState != null)
            {
                battlesCompleted = runState.GetEndlessBattlesWon();
            }
            else
            {
                Log.Error(LogGroups.Gameflow, $"Run state is null when trying to evaluate the number of endless combats. Cannot proceed.");
            }
        }

        // Victory type, run type, challenge id and aggregate data are cached here because the
        // button handlers run later, after FinishRun.
        victoryType = saveManager.GetVictoryTypeAfterGameOver();
        currentRunType = saveManager.GetRunType();
        currentChallengeId = saveManager.GetChallengeOrShareId();
        currentRunData = saveManager.CreateRunAggregateData();
        currentRunAllowXpGain = saveManager.AllowXpGain();

        // Restart is offered only for Class and Custom runs, the run types RestartRun starts again
        // directly.
        restartButton.gameObject.SetActive(currentRunType == RunType.Class || currentRunType == RunType.Custom);

        TextMeshProHelper.SetLocKey(backButtonLabel, saveManager.IsChallengeOrShare() ? returnToChallengeButtonKey : returnToMainMenuButtonKey);

        soundManager.StopAllSfxByTag("TrainLoop");

        // The tutorial run offers only the back button; the endless button is hidden separately
        // further down.
        if (isFtueRun)
        {
            backButton.gameObject.SetActive(true);
            restartButton.gameObject.SetActive(false);
            runSummaryButton.gameObject.SetActive(false);
        }

        BalanceData balanceData = saveManager.GetBalanceData();

        // Check if player unlocked stuff before game over
        saveManager.CheckForNewUnlocks();

        // Any victory type above None counts as a win for both the header and the title.
        if (victoryType > SaveManager.VictoryType.None)
        {
            victoryHeader.SetActive(true);
            defeatHeader.SetActive(false);
        }
        else
        {
            victoryHeader.SetActive(false);
            defeatHeader.SetActive(true);
        }

        TextMeshProHelper.SetTextSafe(titleLabel, victoryType > SaveManager.VictoryType.None ? victoryTitleKey.Localize() : gameOverTitleKey.Localize());

        runInfoUI.Initialize(saveManager);

        finalScore = saveManager.GetScore();
        // The displayed counters start at 0 so the tweens count up from zero toward finalScore and
        // battlesCompleted.
        currentlyDisplayedScore = 0;
        currentlyDisplayedEndlessBattles = 0;
        ShowScore(0);
        ShowBattlesWon(0);

        goldUI.SetGold(saveManager.GetGold(), saveManager.GetCurrentDistance(), balanceData.GetScoringData());

        // Only battles with a score event get a record. The list is then padded with nulls up to
        // the run length without the true final boss, so unplayed battles still take a slot.
        // Example: 3 scored battles in an 8-battle run give 3 records and 5 nulls.
        List<CompletedBattleRecord> completedBattleRecords = saveManager.GetBattleRecords()
            .Where(r => r.HasScoreEvent())
            .ToList();
        {
            int totalBattles = saveManager.GetRunLengthWithoutTrueFinalBoss();
            for (var i = completedBattleRecords.Count; i < totalBattles; i++)
            {
                completedBattleRecords.Add(null);
            }
        }

        // Creates one BattleScoreUI per record, null ones included, under battleScoresContainer.
        battleScoreUIs = GameObjectUtil.PopulateViewList<CompletedBattleRecord, BattleScoreUI, RunData>(battleScoresContainer,
            completedBattleRecords, saveManager.GetRunData());

        // The pyre heart data is passed to each battle entry only when the active save character
        // has one.
        PyreHeartData pyreHeartData = saveManager.GetActiveSavePyreCharacterData().GetPyreHeartData();
        foreach (BattleScoreUI battleScoreUI in battleScoreUIs)
        {
            if (pyreHeartData != null)
            {
                battleScoreUI.SetPyreHeartData(pyreHeartData);
            }
        }

        int ascensionLevel = saveManager.GetAscensionLevel();
        WinStreak currentWinStreak = saveManager.GetMetagameSave().GetCurrentWinStreakForLevel(ascensionLevel);
        // A streak increase is shown only for a won, non-endless run whose run type allows streaks
        // and whose ascension level has a current streak.
        bool winStreakIncrease = RunTypeUtil.AllowWinStreak(currentRunType) && victoryType > SaveManager.VictoryType.None && currentWinStreak != null && !isEndlessRun;
        winStreakUI.Clear();

        foreach (GameOverAccoladeUI statHighlight in statHighlightUIs)
        {
            statHighlight.Clear();
        }

        ClassData mainClass = saveManager.GetMainClass();
        int mainChampionIndex = saveManager.GetMainChampionIndex();
        mainClassInfo.Set(mainClass, saveManager, mainChampionIndex);

        ClassData subClass = saveManager.GetSubClass();
        int subChampionIndex = saveManager.GetSubChampionIndex();
        subClassInfo.Set(subClass, saveManager, subChampionIndex);

        mainClassXpData = null;
        subClassXpData = null;

        // XP data exists only when the run allows XP and the class is unlocked in the metagame.
        // Both classes get finalScore as input, and isMainClan selects the balance factor.
        if (currentRunAllowXpGain)
        {
            if (saveManager.IsClassUnlockedInMetagame(mainClass))
            {
                mainClassXpData = new ClassXpData(
                mainClass,
                saveManager.GetMainClassLevelInMetagame(),
                saveManager.GetMainClassXP(),
                finalScore,
                true,
                balanceData);
            }

            if (saveManager.IsClassUnlockedInMetagame(subClass))
            {
                subClassXpData = new ClassXpData(
                subClass,
                saveManager.GetSubClassLevelInMetagame(),
                saveManager.GetSubClassXP(),
                finalScore,
                false,
                balanceData);
            }
        }

        // Stays empty for run types that do not allow player stats.
        List<IStatComparisonResult> statHighlights = new List<IStatComparisonResult>();

        if (RunTypeUtil.AllowPlayerStats(currentRunType))
        {
            statHighlights = saveManager.GetStatsForComparison();
        }

        // Runs after the battle entries are created, so their score displays are also put back to
        // the pre-animation state.
        ResetContent();

        soundManager.StopMusic(0.25f);

        // Snapshot taken into a new list, so later objective collection reads these values rather
        // than the save manager's list.
        unlockProgressAtStartOfRun = new List<UnlockProgress>(saveManager.GetUnlockProgressAtStartOfRun());

        // Marks the run finished and fires any finish callbacks already registered; callbacks
        // added after this fire at once in AddFinishCallback.
        FinishRun();

        if (RunTypeUtil.AllowPlayerStats(currentRunType))
        {
            using (GenericPools.GetList(out List<IStatComparisonResult> addedStats))
            {
                AppManager.PlayerStatsManager.RefreshCurrentPlayerStats(currentRunData);
                Log.Info(LogGroups.Stats, "Player's stats refreshed from current run");
            
                // One slot is kept back for the win streak when it will be shown. Example: 3
                // accolade slots and a streak increase leave 2 stat highlights.
                int remainingAccolades = statHighlightUIs.Count;
                if (winStreakIncrease)
                {
                    remainingAccolades--;
                }
            
                for (int i = 0; i < remainingAccolades; i++)
                {
                    // TryGetStatHighlight picks from the remaining candidates, and each pick is
                    // removed so it is not offered again. A pick matching an already added friend
                    // and stat name is skipped, which leaves slot i cleared.
                    if (AppManager.PlayerStatsManager.TryGetStatHighlight(currentRunData, statHighlights,
                            out IStatComparisonResult statHighlight))
                    {
                        statHighlights.Remove(statHighlight);

                        if (addedStats.Any(s => s.GetCompareFriend() == statHighlight.GetCompareFriend() && s.GetStatName() == statHighlight.GetStatName()))
                        {
                            continue;
                        }
                        addedStats.Add(statHighlight);

                        statHighlightUIs[i].Set(statHighlight, currentRunData, saveManager.GetAllGameData());
                    }
                }

                if (winStreakIncrease)
                {
                    winStreakUI.Refresh(currentWinStreak);
                }
            }
        }
        
        // Objectives are collected here only to choose the layout; AnimateInCoroutine collects
        // them again when it fills the rows.
        using (GenericPools.GetList(out List<UnlockProgressInfo> progressInfos))
        {
            CollectAndSortProgressionObjectives(progressInfos);
           
            // With no objectives the side column is hidden and the center content is centred;
            // otherwise it aligns left beside the column.
            if (progressInfos.Count == 0)
            {
                progressionObjectivesContainer.SetActive(false);
                centerContentLayout.childAlignment = TextAnchor.UpperCenter;
            }
            else
            {
                progressionObjectivesContainer.SetActive(true);
                centerContentLayout.childAlignment = TextAnchor.UpperLeft;
            }
        
            // Endless continuation needs a victory, a non-tutorial run and a potential endless
            // save; ContinueRunAsEndless checks that save again before using it.
            endlessButton.gameObject.SetActive(victoryType != SaveManager.VictoryType.None &&
                                               !isFtueRun &&
                                               saveManager.GetPotentialEndlessSaveData() != null);

            // If the loading screen is still up, the animation waits for its transition to end;
            // AnimateIn removes this listener when it fires.
            if (LoadingScreen.IsDisplaying())
            {
                LoadingScreen.TransitionCompleteSignal.AddListener(AnimateIn);
            }
            else
            {
                AnimateIn();
            }

            // do this so standard buttons are not locked in demo and isn't throwing error.
            if (InputManager.Inst.currentInputModeUsesNavigation)
            {
                endlessButton.TrySetLockedInDemoIndicatorVisible(true);
            }

            // With 8 battle entries each step is 1/7, so the entry at index 7 fills the slider.
            fillIncrement = 1f / (battleScoreUIs.Count - 1);
            
            // Half of one entry's width: with an 800-wide container and 8 entries, paddingX is 50,
            // so the slider container runs from the first entry's centre to the last one's. The
            // slider's own left and right offsets are subtracted so they are not applied twice.
            float paddingX = battleScoresContainer.GetComponent<RectTransform>().rect.width / battleScoreUIs.Count * 0.5f;
            RectTransform sliderRectTransform = battleScoresSlider.GetComponent<RectTransform>();
            float oldLeft = sliderRectTransform.offsetMin.x;
            float oldRight = -sliderRectTransform.offsetMax.x;
            float left = battleScoresSliderContainer.offsetMin.x;
            float right = -battleScoresSliderContainer.offsetMax.x;
            battleScoresSliderContainer.offsetMin = new Vector2(paddingX + left - oldLeft, battleScoresSliderContainer.offsetMin.y);
            battleScoresSliderContainer.offsetMax = new Vector2(-paddingX - right + oldRight, battleScoresSliderContainer.offsetMax.y);
        }
    }

    public override void OnInputModeChanged(InputDeviceType deviceID, InputDeviceType previousdeviceID)
    {
        base.OnInputModeChanged(deviceID, previousdeviceID);
        // updating locked-in demo indicator visibility
        bool useMouse = deviceID == InputDeviceType.Mouse;
        // Navigation devices show the endless button's demo lock indicator and the mouse hides it;
        // Initialize sets the same indicator when navigation is already in use.
        endlessButton.TrySetLockedInDemoIndicatorVisible(!useMouse);
    }

    private void AnimateIn()
    {
        // Removing the listener first keeps AnimateIn from running twice after the loading signal;
        // any earlier animation is stopped before a fresh ManualCoroutine starts.
        LoadingScreen.TransitionCompleteSignal.RemoveListener(AnimateIn);
        KillCoroutines();
        animationCoroutine = new ManualCoroutine();
        animationCoroutine.Start(AnimateInCoroutine());
    }

    private void FastForward()
    {
        // The flag is only set here; all later waits in the animation chain see it.
        skipCoroutine = true;
    }

    /// <summary>
    /// Puts every animated element back to its start state before AnimateIn plays it.
    /// </summary>
    private void ResetContent()
    {
        KillCoroutines();
        battleScoreUIs.ForEach(ui => ui.scoreModifierDisplay.Reset());
        goldUI.Reset();
        winStreakUI.ResetAnimation();
        foreach (var statHighlight in statHighlightUIs)
            statHighlight.ResetAnimation();
        foreach (var progressionObjectiveUI in progressionObjectiveUIs)
            progressionObjectiveUI.ResetAnimation();
    }


    /// <summary>
    /// Steps each class's currentLevel up to finalLevel and gathers the unlock items for every
    /// level passed into one Unlock screen. Levels already reached in AnimateClassXPCoroutine are
    /// not repeated, because currentLevel has advanced past them.
    /// </summary>
    private IEnumerator ShowRemainingClassUnlocksCoroutine()
    {
        var unlocks = new List<UnlockScreen.UnlockDisplayData>();
        if (mainClassXpData != null)
        {
            while (mainClassXpData.currentLevel < mainClassXpData.finalLevel)
            {
                mainClassXpData.currentLevel++;
                unlocks.AddRange(UnlockScreen.GetClanLevelUpUnlockItems(saveManager, mainClassXpData.classData, mainClassXpData.currentLevel));
            }
        }
        if (subClassXpData != null)
        {
            while (subClassXpData.currentLevel < subClassXpData.finalLevel)
            {
                subClassXpData.currentLevel++;
                unlocks.AddRange(UnlockScreen.GetClanLevelUpUnlockItems(saveManager, subClassXpData.classData, subClassXpData.currentLevel));
            }
        }
        yield return ShowUnlocksCoroutine(unlocks, TimeBetweenTweens);
    }

    private IEnumerator ShowRunUnlocksCoroutine()
    {
        // Pending unlocks are read and cleared in one call, so they are shown once. Class unlocks
        // are also queued as checklist changes, which the compendium step later displays.
        var unlockedFeatureData = saveManager.GetAndClearPendingUnlocks();
        foreach (var unlock in unlockedFeatureData)
        {
            if (unlock.feature == UnlockedFeature.Class)
            {
                // Classes must be showed after the run is complete to make sure we have everything unlocked by the most recent challenge.
                saveManager.GetMetagameSave().AddChecklistChange(new ChecklistChangeData(){ feature = ChecklistFeature.ClassUnlock, mainClassId = unlock.dataId });
            }
        }
        var unlocks = UnlockScreen.GetFeatureUnlockItems(saveManager.GetAllGameData(), unlockedFeatureData);
        yield return ShowUnlocksCoroutine(unlocks, TimeBetweenTweens);
    }

    /// <summary>
    /// Clears the selection so no navigation highlight shows while animating, then plays score, XP,
    /// accolades, win streak, objectives, run unlocks, remaining class unlocks, checklist and the
    /// endless tutorial, in that order.
    /// </summary>
    IEnumerator AnimateInCoroutine()
    {
        inputManager.SelectGameUIComponent(null);
        yield return AnimateScoreCoroutine();
        if (currentRunAllowXpGain)
        {
            yield return AnimateXPCoroutine();
        }

        // Only accolades that Initialize filled and activated are animated. Each scales to 1 with
        // an overshoot and is then forced to full scale in case the tween was cut short.
        foreach (GameOverAccoladeUI statHighlight in statHighlightUIs)
        {
            if (statHighlight.gameObject.activeSelf)
            {
                soundManager.PlaySfx("UI_StatBoom");
                Tween statTween = statHighlight.transform.DOScale(1f, ScoreTweenDuration).SetEase(Ease.OutBack);
                activeTweens.Add(statTween);
                yield return new ManualCoroutine.WaitForSecondsOrCondition(ScoreTweenDuration, () => skipCoroutine);
                statTween.Kill();
                activeTweens.Remove(statTween);
                GameObjectUtil.SetScale(statHighlight.transform, 1f, 1f, 1f);
                yield return new ManualCoroutine.WaitForSecondsOrCondition(TimeBetweenTweens * 2, () => skipCoroutine);
            }
        }

        if (winStreakUI.gameObject.activeSelf)
        {
            soundManager.PlaySfx("UI_StatBoom");
            Tween winStreakTween = winStreakUI.transform.DOScale(1f, ScoreTweenDuration).SetEase(Ease.OutBack);
            activeTweens.Add(winStreakTween);
            yield return new ManualCoroutine.WaitForSecondsOrCondition(ScoreTweenDuration, () => skipCoroutine);
            winStreakTween.Kill();
            activeTweens.Remove(winStreakTween);
            GameObjectUtil.SetScale(winStreakUI.transform, 1f, 1f, 1f);
            yield return new ManualCoroutine.WaitForSecondsOrCondition(TimeBetweenTweens * 2, () => skipCoroutine);
        }

        using (GenericPools.GetList(out List<UnlockProgressInfo> progressionObjectives))
        {
            CollectAndSortProgressionObjectives(progressionObjectives);
            
            // Rows are filled in priority order and stop at whichever runs out first, objectives
            // or rows.
            for (int listIndex = 0; listIndex < progressionObjectives.Count && listIndex < progressionObjectiveUIs.Count; listIndex++)
            {
                ProgressionObjectiveUI progressionObjectiveUI = progressionObjectiveUIs[listIndex];
                UnlockProgressInfo progressionObjective = progressionObjectives[listIndex];
                soundManager.PlaySfx("UI_StatBoom");
                if (progressionObjective.unlockObj != null)
                {
                    progressionObjectiveUI.Set(progressionObjective.unlockObj, saveManager);
                }
                else if (progressionObjective.unlockedMasteryCriteria != null)
                {
                    progressionObjectiveUI.Set(progressionObjective.unlockedMasteryCriteria, saveManager);
                }

                // targetValue is the run-start value: the row is first shown at it and then counts
                // up to finalValue.
                int targetValue = progressionObjective.runStartValue;
                int finalValue = progressionObjective.currentValue;
                int unlockValue = progressionObjective.unlockValue;

                progressionObjectiveUI.SetNumericValue(targetValue, unlockValue);

                Tween objectiveTween = progressionObjectiveUI.transform.DOScale(1f, ScoreTweenDuration).SetEase(Ease.OutBack);
                activeTweens.Add(objectiveTween);
                yield return new ManualCoroutine.WaitForSecondsOrCondition(ScoreTweenDuration, () => skipCoroutine);
                objectiveTween.Kill();
                activeTweens.Remove(objectiveTween);
                GameObjectUtil.SetScale(progressionObjectiveUI.transform, 1f, 1f, 1f);

                // Fill ratios are taken against the unlock value; with an unlock value of 0 both
                // are 1 and the number lerps from 0 to 0. Example: start 1, final 2, unlock 4
                // fills from 0.25 to 0.5 while the number counts from 1 to 2.
                float startFill = unlockValue != 0 ? (float)targetValue / unlockValue : 1f;
                float endFill = unlockValue != 0 ? (float)finalValue / unlockValue : 1f;

                float startTime = 0f;
                // Advances by Time.deltaTime once per yielded frame until XpTweenDuration has
                // passed or a skip is requested; the final value is then set directly after the
                // loop.
                while (startTime < XpTweenDuration && !skipCoroutine)
                {
                    startTime += Time.deltaTime;
                    float temp = Mathf.Lerp((float)(unlockValue != 0 ? targetValue : 0), (float)(unlockValue != 0 ? finalValue : 0), startTime / XpTweenDuration);
                    float fillAmount = Mathf.Lerp(startFill, endFill, startTime / XpTweenDuration);
                    progressionObjectiveUI.SetNumericValueAndFillAmount((int) Math.Round(temp), unlockValue, fillAmount);
                    yield return null;
                }

                progressionObjectiveUI.SetNumericValue(finalValue, unlockValue);
                yield return new ManualCoroutine.WaitForSecondsOrCondition(TimeBetweenTweens * 2, () => skipCoroutine);
            }

            yield return ShowRunUnlocksCoroutine();
            yield return ShowRemainingClassUnlocksCoroutine();

            // The compendium opens only when at least one checklist change is more than a class
            // level change. The coroutine then waits until the compendium reports completion.
            if (saveManager.GetMetagameSave().HasChecklistChangesToShow() &&
               !saveManager.GetMetagameSave().HasChecklistOnlyClassLevelChangesToShow())
            {
                yield return new ManualCoroutine.WaitForSecondsOrCondition(TimeBetweenTweens * 2, () => skipCoroutine);

                List<ChecklistChangeData> changes = saveManager.GetMetagameSave().GetAndClearChecklistChanges();
                screenManager.ShowScreen(ScreenName.Compendium, screen => (screen as CompendiumScreen).ShowChecklistChanges(changes));

                bool checklistOpen = true;
                screenManager.OnScreenCompleted(ScreenName.Compendium, a => checklistOpen = false);

                yield return new WaitWhile(() => checklistOpen);
            }

            // The endless tutorial dialog shows once, and only while the endless button is active.
            // It waits for screens that block tutorials to close, and the message is marked seen
            // before the dialog opens.
            if (!saveManager.HasSeenOneTimeMessage(OneTimeMessage.StartEndless) && endlessButton.isActiveAndEnabled)
            {
                yield return new WaitUntil(() => !screenManager.IsScreenActiveThatCausesWaitBeforeShowingFtue());

                // The using block ends the tutorial-sequence flag once the dialog finishes.
                GameStateManager.FtueSequenceActive ftueActive = new GameStateManager.FtueSequenceActive().SetActive();

                using (ftueActive)
                {
                    // Wait for BG animations to settle
                    yield return new ManualCoroutine.WaitForSecondsOrCondition(0.4f, () => skipCoroutine);

                    saveManager.MarkOneTimeMessageComplete(OneTimeMessage.StartEndless);
                    yield return screenManager.WaitForDialog(new Dialog.Data()
                    {
                        content = GetLocalizedText(OneTimeMessage.StartEndless),
                        anchor = Dialog.Anchor.Center,
                        showOverlay = false,
                        overlayBlocksInteraction = false,
                        sfxCueToPlayOnOpen = "FTUE_DialogOpen"
                    }, new CutoutOverlay.Data() {
                        targetRectTransform = endlessButton.GetComponent<RectTransform>(),
                        shape = CutoutOverlay.Shape.Rectangle,
                        sizeFactor = new Vector2(0.35f, 0.15f)
                    });
                }
            }

            // Clearing the reference tells ApplyScreenInput that the animation is over, so
            // navigation can select items again.
            animationCoroutine = null;
        }
    }

    /// <summary>
    /// Standard runs add each battle's modifier in turn and endless runs count battles; gold is
    /// applied afterwards. The final two calls make the labels exact even after a skip.
    /// </summary>
    private IEnumerator AnimateScoreCoroutine()
    {
        yield return new ManualCoroutine.WaitForSecondsOrCondition(TimeBetweenTweens, () => skipCoroutine);
        
        if (battleScoresStandardAnimatedUI.gameObject.activeSelf)
        {
            for (int i = 0; i < battleScoreUIs.Count; i++)
            {
                yield return AnimateScoreModifierCoroutine(battleScoreUIs[i].scoreModifierDisplay, i);
            }
        }
        else if (battleScoresEndlessAnimatedUI.gameObject.activeSelf)
        {
            yield return AnimateBattlesWonCoroutine();
        }

        yield return new ManualCoroutine.WaitForSecondsOrCondition(TimeBetweenTweens, () => skipCoroutine);
        
        // Fill up the remaining gold no matter what.
        if (goldAnimatedUI.gameObject.activeSelf)
        {
            yield return AnimateScoreModifierCoroutine(goldUI, 0);
        }
        // if the user skipped, this will ensure that the score always ends up the right number at the end
        ShowScore(finalScore);
        ShowBattlesWon(battlesCompleted);
    }

    /// <summary>
    /// Applies one score modifier to the running total. It moves the slider to this entry, plays a
    /// sound, reveals the entry, waits half a tween, then tweens the total from the old value to
    /// ApplyTo's result. Entries with no modifier data are skipped entirely.
    /// </summary>
    private IEnumerator AnimateScoreModifierCoroutine(ScoreModifierDisplay scoreUI, int index)
    {
        if (scoreUI.ScoreModifierData == null)
        {
            yield break;
        }

        // With ScoreTweenDuration 1 and TimeBetweenTweens 0.2, the reveal wait is 0.5, the count
        // tween 1.2 and the trailing wait 0.7, so each entry takes 2.4 seconds.
        float scoreTweenDuration = ScoreTweenDuration + TimeBetweenTweens;
        float offset = ScoreTweenDuration / 2f;

        // Index 0, which gold also uses, leaves the slider where it is.
        if (index > 0)
        {
            battleScoresSlider.DOValue(index * fillIncrement, offset).SetEase(Ease.OutBack);
        }
        if (scoreUI.TryGetComponent(out BattleScoreUI battleScoreUI))
        {
            if (!skipCoroutine)
            {
                // Battle sound cues are numbered from 1 by position, so the third entry plays its
                // cue name followed by _3.
                string sfxCueName = $"{battleScoreUI.scoreEventData.scoreSfxCueName}_{index + 1}";
                soundManager.PlaySfx(sfxCueName, AudioSfxPriority.Normal);
            }
        }
        else
        {
            soundManager.PlaySfx("UI_StatBoom");
        }
        scoreUI.Appear();
        yield return new ManualCoroutine.WaitForSecondsOrCondition(offset, () => skipCoroutine);
        // currentlyDisplayedScore is updated only after the tween, so the next entry builds on
        // this result.
        float nextScore = scoreUI.ScoreModifierData.ApplyTo(currentlyDisplayedScore);
        yield return AnimateScore(currentlyDisplayedScore, nextScore, scoreTweenDuration);
        currentlyDisplayedScore = nextScore;
        yield return new ManualCoroutine.WaitForSecondsOrCondition(scoreTweenDuration - offset, () => skipCoroutine);
    }

    private IEnumerator AnimateBattlesWonCoroutine()
    {
        // Same timing pattern as a score entry, but the count runs once from the displayed battles
        // to battlesCompleted.
        float scoreTweenDuration = ScoreTweenDuration + TimeBetweenTweens;
        float offset = ScoreTweenDuration / 2f;
        yield return new ManualCoroutine.WaitForSecondsOrCondition(offset, () => skipCoroutine);
        yield return AnimateBattlesWon(currentlyDisplayedEndlessBattles, battlesCompleted, scoreTweenDuration);
        yield return new ManualCoroutine.WaitForSecondsOrCondition(scoreTweenDuration - offset, () => skipCoroutine);
    }

    private IEnumerator AnimateXPCoroutine()
    {
        yield return new ManualCoroutine.WaitForSecondsOrCondition(TimeBetweenTweens, () => skipCoroutine);
        yield return AnimateClassXPCoroutine(mainClassInfo.GetClassLevelMeterUI(), mainClassXpData);
        yield return new ManualCoroutine.WaitForSecondsOrCondition(TimeBetweenTweens, () => skipCoroutine);
        yield return AnimateClassXPCoroutine(subClassInfo.GetClassLevelMeterUI(), subClassXpData);
    }

    /// <summary>
    /// XP state for one class: the starting level and XP, the gain to animate, and the level and XP
    /// after that gain.
    /// </summary>
    private sealed class ClassXpData
    {
        public readonly ClassData classData;
        public int currentLevel;
        public int currentXp;
        public int xpToAdd;
        public int finalLevel;
        public int finalXp;

        public ClassXpData(ClassData setClassData, int level, int xp, int score, bool isMainClan, BalanceData balanceData)
        {
            classData = setClassData;
            currentLevel = level;
            currentXp = xp;

            // The gain is score times the main or sub class factor, capped at the XP left to reach
            // max level. Example: score 1000 with factor 0.5 gives 500, reduced to 300 if only 300
            // remain to max level.
            int unboundedXpToAdd = Mathf.RoundToInt(score * balanceData.GetClanXpFactor(isMainClan));
            int maxXpToLevel = balanceData.GetXPRequiredForMaxClassLevel(level, xp);
            xpToAdd = Mathf.Min(unboundedXpToAdd, maxXpToLevel);

            finalLevel = currentLevel;
            finalXp = currentXp + xpToAdd;
            // finalLevel and finalXp are passed by ref so balance data can roll surplus XP into
            // levels.
            balanceData.ApplyClassXP(ref finalLevel, ref finalXp);
        }
    }

    private IEnumerator AnimateClassXPCoroutine(ClassLevelMeterUI levelMeter, ClassXpData data)
    {
        if (data == null)
        {
            yield break;
        }
        // A gain of zero or less, as when the class is already at max level, plays no fill.
        if (data.xpToAdd <= 0)
        {
            yield break;
        }
        var balanceData = saveManager.GetBalanceData();
        var isClassUnlocked = saveManager.IsClassUnlockedInMetagame(data.classData);
        // Each pass fills at most up to the next level. Example: a level needing 1000 with 800
        // held and 500 to add: 200 fills the bar over a fifth of XpTweenDuration, the level rises
        // and XP resets to 0, then the remaining 300 fills part of the next level's bar.
        while (data.xpToAdd > 0)
        {
            int xpRequiredForCurrentLevel = balanceData.GetXPRequiredForNextClassLevel(data.currentLevel);
            int xpRequiredForNextLevel = xpRequiredForCurrentLevel - data.currentXp;
            int additionalXp = Mathf.Min(data.xpToAdd, xpRequiredForNextLevel);
            float fillDuration = (float)additionalXp / xpRequiredForCurrentLevel * XpTweenDuration;
            int totalXp = data.currentXp + additionalXp;

            if (!skipCoroutine)
            {
                SoundManager.PlaySfxTagSignal.Dispatch("LevelTicker");
            }

            Tweener tween = DOVirtual.Float(data.currentXp, totalXp, fillDuration, d =>
            {
                levelMeter.ShowXp(data.currentLevel, (int)d, isClassUnlocked, balanceData);
            }).SetEase(Ease.Linear);
            activeTweens.Add(tween);
            yield return new ManualCoroutine.WaitForSecondsOrCondition(fillDuration, () => skipCoroutine);

            SoundManager.StopSfxTagSignal.Dispatch("LevelTicker");
            if (!skipCoroutine)
            {
                SoundManager.PlaySfxSignal.Dispatch("UI_PointsTickerFinal");
            }
            tween.Kill();
            activeTweens.Remove(tween);
            levelMeter.ShowXp(data.currentLevel, totalXp, isClassUnlocked, balanceData);

            // Reaching the requirement levels up and shows that level's unlocks before the loop
            // goes on with the rest of the gain.
            if (additionalXp >= xpRequiredForNextLevel)
            {
                // lvl up!
                data.currentLevel++;
                data.currentXp = 0;
                yield return ShowUnlocksCoroutine(
                    UnlockScreen.GetClanLevelUpUnlockItems(saveManager, data.classData, data.currentLevel), TimeBetweenTweens);
            }
            data.xpToAdd -= additionalXp;
        }
    }

    /// <summary>
    /// Tweens the label through rounded values, then sets the exact end value after the wait, so a
    /// skipped or killed tween still ends on the right number.
    /// </summary>
    private IEnumerator AnimateScore(float start, float end, float duration)
    {
        Tweener tween = DOVirtual.Float(start, end, duration, d =>
        {
            ShowScore(Mathf.RoundToInt(d));
        }).SetEase(Ease.InOutQuad);
        activeTweens.Add(tween);
        yield return new ManualCoroutine.WaitForSecondsOrCondition(duration, () => skipCoroutine);
        tween.Kill();
        activeTweens.Remove(tween);
        ShowScore(Mathf.RoundToInt(end));
    }

    private IEnumerator AnimateBattlesWon(float start, float end, float duration)
    {
        Tweener tween = DOVirtual.Float(start, end, duration, d =>
        {
            ShowBattlesWon(Mathf.RoundToInt(d));
        }).SetEase(Ease.InOutQuad);
        activeTweens.Add(tween);
        yield return new ManualCoroutine.WaitForSecondsOrCondition(duration, () => skipCoroutine);
        tween.Kill();
        activeTweens.Remove(tween);
        ShowBattlesWon(Mathf.RoundToInt(end));
    }

    private void ShowScore(int score)
    {
        TextMeshProHelper.SetTextSafe(finalScoreStatLabel, LocalizationUtil.FormatNumber(score));
    }

    private void ShowBattlesWon(int battles)
    {
        TextMeshProHelper.SetTextSafe(battleScoresEndlessLabel, LocalizationUtil.FormatNumber(battles));
    }

    /// <summary>
    /// Shows nothing for a null or empty list; otherwise it waits the delay, opens the Unlock
    /// screen, and holds until that screen is no longer active.
    /// </summary>
    private IEnumerator ShowUnlocksCoroutine(List<UnlockScreen.UnlockDisplayData> unlocks, float delay)
    {
        if (!unlocks.IsNullOrEmpty())
        {
            yield return new ManualCoroutine.WaitForSecondsOrCondition(delay, () => skipCoroutine);
            screenManager.ShowScreen(ScreenName.Unlock, screen => (screen as UnlockScreen).SetUnlockedItems(unlocks));
            yield return new WaitWhile(() => screenManager.GetScreenActive(ScreenName.Unlock));
        }
    }

    /// <summary>
    /// One progression objective: one of unlockObj or unlockedMasteryCriteria is set and the other
    /// left null, and all three values are counted in the same units as unlockValue.
    /// </summary>
    public struct UnlockProgressInfo
    {
        public IHasUnlockCriteria unlockObj;
        public IUnlockedMasteryCriteria unlockedMasteryCriteria;
        public int runStartValue;
        public int currentValue;
        public int unlockValue;
        public UnlockedFeature unlockType;
    }

    /// <summary>
    /// Fills unlockCriteriaResult, clearing it first, with the objectives to display. Start values
    /// come from the run-start snapshot and fall back to the current value when the ID is missing,
    /// which makes the filter below drop that entry.
    /// </summary>
    private void CollectAndSortProgressionObjectives(List<UnlockProgressInfo> unlockCriteriaResult)
    {
        // Dictionary that will be used to gather unlock progress before the run
        using (GenericPools.GetDictionary(out Dictionary<string, int> unlockProgressValues))
        {
            foreach (var unlockProgress in unlockProgressAtStartOfRun)
            {
                unlockProgressValues[unlockProgress.dataId] = unlockProgress.progress;
            }

            using (GenericPools.GetList(
                       out List<(MetagameSaveData.UnlockedFeature, IHasUnlockCriteria)> unlocks))
            {
                saveManager.CollectUnlocksShownInGameOverScreen(unlocks);

                // for each unlock, gather its current and target progress
                using (GenericPools.GetList(out List<UnlockProgressInfo> unlockProgressInfos))
                {
                    foreach ((UnlockedFeature unlockType, IHasUnlockCriteria unlockObj) in unlocks)
                    {
                        // Unlocks whose progress cannot be read are left out.
                        if (!saveManager.TryGetUnlockCriteriaProgress(unlockObj.GetUnlockCriteria(), out int currentValue, out int unlockValue))
                        {
                            continue;
                        }
                        // finding the starting point by value in UnlockProgress before the run began
                        if (!unlockProgressValues.TryGetValue(unlockObj.GetID(), out int runStartValue))
                        {
                            runStartValue = currentValue;
                        }

                        // making item that will be evaluated to find progression objectives
                        unlockProgressInfos.Add(new UnlockProgressInfo()
                        {
                            unlockObj = unlockObj,
                            runStartValue = runStartValue,
                            currentValue = currentValue,
                            unlockValue = unlockValue,
                            unlockType = unlockType,
                            unlockedMasteryCriteria = null
                        });
                    }

                    // Collect UnlockedMasteryCriteria and add to unlockProgressInfos
                    using (GenericPools.GetList(
                               out List<(MasteryFrameType, IUnlockedMasteryCriteria)> unlockedMasteryCriteria))
                    {
                        saveManager.CollectMasteryFrameUnlocksShownInGameOverScreen(unlockedMasteryCriteria);
                        foreach ((MasteryFrameType masteryFrameType, IUnlockedMasteryCriteria unlockedCriteria) in unlockedMasteryCriteria)
                        {
                            // Mastery frames are looked up in the snapshot by the enum's name.
                            if (!unlockProgressValues.TryGetValue(masteryFrameType.ToString(), out int runStartValue))
                            {
                                runStartValue = unlockedCriteria.GetCurrentCount();
                            }
                            unlockProgressInfos.Add(new UnlockProgressInfo()
                            {
                                unlockedMasteryCriteria = unlockedCriteria,
                                runStartValue = runStartValue,
                                currentValue = unlockedCriteria.GetCurrentCount(),
                                unlockValue = unlockedCriteria.GetTargetUnlockCount(),
                                unlockType = UnlockedFeature.MasteryCardFrame,
                                unlockObj = null
                            });
                        }

                        // sorting in place so we don't have to create any extra lists. Sort by perceived priority, highest first
                        unlockProgressInfos.Sort((infoA, infoB) =>
                            GetPerceivedPriority(infoB).CompareTo(GetPerceivedPriority(infoA)));

                        // Keeps only objectives that moved during the run and were not already
                        // complete at its start, in sorted priority order.
                        unlockCriteriaResult.Clear();
                        foreach (var progressionObjective in unlockProgressInfos)
                        {
                            if (progressionObjective.runStartValue != progressionObjective.currentValue && progressionObjective.runStartValue < progressionObjective.unlockValue)
                            {
                                unlockCriteriaResult.Add(progressionObjective);
                            }
                        }

                        // Demo builds show no objectives.
                        if (CoreUtil.IsPaxDemoBuild())
                        {
                            unlockCriteriaResult.Clear();
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Sort key for objectives: 0 when there is no target or it was complete before the run, a
    /// fixed relevancy score when completed during the run, and otherwise progress made plus
    /// nearness to completion, each worth up to 100. Example: start 1, current 2, unlock 4 gives
    /// ratios 0.25 and 0.5, a progressBonus of 25, a proximityBonus of 0, and a priority of 25.
    /// </summary>
    internal static int GetPerceivedPriority(UnlockProgressInfo unlockProgressInfo)
    {
        if (unlockProgressInfo.unlockValue == 0) return 0;
        if (unlockProgressInfo.runStartValue >= unlockProgressInfo.unlockValue) return 0;
        if (unlockProgressInfo.currentValue >= unlockProgressInfo.unlockValue)
            return GetUnlockRelevancy(unlockProgressInfo);

        float runStartRatio = Mathf.Clamp(0.0f, (float)unlockProgressInfo.runStartValue / unlockProgressInfo.unlockValue, 1.0f);
        float runEndRatio = Mathf.Clamp(0.0f, (float)unlockProgressInfo.currentValue / unlockProgressInfo.unlockValue, 1.0f);

        const int baseBonus = 0;
        int progressBonus = (int)(Mathf.Max(0f, runEndRatio - runStartRatio) * 100);
        // Proximity grows from 0 at 80 percent of the target to 100 at full completion.
        int proximityBonus = (int)(Mathf.Max(0f, runEndRatio - 0.8f) / 0.2f * 100);
        return baseBonus + progressBonus + proximityBonus;
    }

    /// <summary>
    /// Values of 500 to 2000 sit above any in-progress score, which stays under 200, so unlocks
    /// finished this run sort first: classes, then pyre hearts, then the rest.
    /// </summary>
    internal static int GetUnlockRelevancy(UnlockProgressInfo info)
    {
        switch (info.unlockType)
        {
            case UnlockedFeature.Class:
                return 2000;
            case UnlockedFeature.PyreHeart:
                return 1000;
            default:
                return 500;
        }
    }

    /// <summary>
    /// Demo builds go through the upsell screen to the main menu, challenge runs reopen their
    /// challenge details, and all others return to the main menu.
    /// </summary>
    private void Continue()
    {
        AppManager.PlatformServices.MultiplayerActivity.ClearActiveRunType();

        CleanUpBeforeLeavingScreen();
        if (CoreUtil.IsDemoBuild() || CoreUtil.IsPaxDemoBuild())
        {
            screenManager.ShowScreen(ScreenName.DemoUpsell, screen => (screen as DemoUpsellScreen)?.Setup(() =>{ screenManager.ReturnToMainMenu();}));
        }
        else if (currentChallengeId != null)
        {
            screenManager.ShowChallengeDetailsScreen(screen =>
            {
                // A challenge whose id equals the latest generated daily id is treated as the
                // daily challenge.
                bool isDaily = currentChallengeId == ChallengeData.GenerateLatestDailyChallengeId();
                (screen as ChallengeDetailsScreen)!.FetchChallenge(currentRunType, currentChallengeId, false, !isDaily, false, true);
            });
        }
        else
        {
            screenManager.ReturnToMainMenu();
        }
    }

    /// <summary>
    /// The cached run data is handed to the summary screen after its temporary card modifiers are
    /// reset.
    /// </summary>
    private void ShowRunSummary()
    {
        AppManager.PlatformServices.MultiplayerActivity.ClearActiveRunType();

        CleanUpBeforeLeavingScreen();

        // Reset any temporary card modifiers that might be present in our data.
        foreach (var card in currentRunData.GetCards())
        {
            card.ResetTemporaryCardModifiers(saveManager);
        }
        
        screenManager.ShowScreen(ScreenName.RunSummary, (screen) => (screen as RunSummaryScreen).Setup(currentRunData));
    }

    /// <summary>
    /// Demo builds go through the upsell screen and start a Class run, Class and Custom runs
    /// restart with the same type, and other run types return to the main menu.
    /// </summary>
    private void RestartRun()
    {
        CleanUpBeforeLeavingScreen();
        cardStatistics.ResetAllStats();
        FinishRun();

        if (CoreUtil.IsDemoBuild() || CoreUtil.IsPaxDemoBuild())
        {
            screenManager.ShowScreen(ScreenName.DemoUpsell, screen => (screen as DemoUpsellScreen)?.Setup(() =>{ gameStateManager.StartNewRun(RunType.Class, string.Empty, null); }));
        }
        else if (currentRunType == RunType.Class || currentRunType == RunType.Custom)
        {
            gameStateManager.StartNewRun(currentRunType, string.Empty, null);
        }
        else
        {
            AppManager.PlatformServices.MultiplayerActivity.ClearActiveRunType();
            screenManager.ReturnToMainMenu();
        }
    }

    private void ContinueRunAsEndless()
    {
        // The potential endless save must belong to this run, matched by ID, before it becomes the
        // active endless run.
        if (saveManager.GetPotentialEndlessSaveData() == null ||
            saveManager.GetPotentialEndlessSaveData().GetID() != currentRunData.GetID())
        {
            Log.Error(LogGroups.Gameflow, $"Hitting \'Play Endless\' button but there is no valid run to continue. (exists: {saveManager.GetPotentialEndlessSaveData() != null})");
            return;
        }
        
        CleanUpBeforeLeavingScreen();

        // clean up this finish run callback, because it is trying to end a non-existing run, resulting in multiple achievements reward
        finishRunCallback = null;
        
        saveManager.CreateEndlessRunFromPotential();
        gameStateManager.LoopEndlessRun();
    }

    private void CleanUpBeforeLeavingScreen()
    {
        // Set before the kill so any wait still checked sees a skip; the run's audio is stopped
        // and pending card mastery unlocks are dropped.
        skipCoroutine = true;

        KillCoroutines();

        soundManager.StopMusic(0.25f);
        soundManager.StopAllSfxByTag("battle_end");
        soundManager.StopAllSfxByTag("LevelTicker");
        soundManager.StopAllSfxByTag("BattleIntroLoop");

        saveManager.ClearPendingUnlocksOfType(UnlockedFeature.CardMastery);
    }

    /// <summary>
    /// Callbacks added before FinishRun are held; after it they run at once and the field is
    /// emptied, so each callback is invoked a single time.
    /// </summary>
    public void AddFinishCallback(Action finishRunCallback)
    {
        this.finishRunCallback += finishRunCallback;
        if (readyToFinishRun)
        {
            // split up the call and the null because finish run shouldn't call the callback, but we can't
            // null it out without losing the the call.
            this.finishRunCallback?.Invoke();
            this.finishRunCallback = null;
        }
    }

    /// <summary>
    /// Invokes and drops every held callback and marks the run finished, so later callbacks are
    /// invoked at once by AddFinishCallback.
    /// </summary>
    private void FinishRun()
    {
        readyToFinishRun = true;
        finishRunCallback?.Invoke();
        finishRunCallback = null;
    }
    
    public override bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI,
        InputManager.Controls triggeredMappingID)
    {
        // Buttons are checked in a fixed order: back or any close input, restart, run summary,
        // then endless; any other click fast-forwards the animation.
        if (backButton.TryTrigger(mapping, triggeredUI, triggeredMappingID, false) || triggeredMappingID.IsCloseInput())
        {
            // quick fix for providing the player a bit more feedback on leaving the screen immediately
            if (triggeredMappingID.IsCloseInput())
            {
                soundManager.PlaySfx("UI_Click");
            }
            Continue();
            return true;
        }

        if (restartButton.TryTrigger(mapping, triggeredUI, triggeredMappingID, false))
        {
            RestartRun();
            return true;
        }
        
        if (runSummaryButton.TryTrigger(mapping, triggeredUI, triggeredMappingID, false))
        {
            ShowRunSummary();
            return true;
        }

        if (endlessButton.TryTrigger(mapping, triggeredUI, triggeredMappingID, false))
        {
            ContinueRunAsEndless();
            return true;
        }

        if (InputHelper.IsClickInput(triggeredMappingID, mapping))
        {
            FastForward();
            return true;
        }

        if (inputManager != null && inputManager.currentInputModeUsesNavigation)
        {
            if (triggeredMappingID == InputManager.Controls.Left ||
                triggeredMappingID == InputManager.Controls.Right ||
                triggeredMappingID == InputManager.Controls.Up ||
                triggeredMappingID == InputManager.Controls.Down)
            {
                // deselect component if animation is playing
                if (animationCoroutine != null)
                {
                    if (inputManager.GetSelectedGameUIComponent() != null)
                    {
                        inputManager.SelectGameUIComponent(null);
                    }

                    return true;
                }

                if (inputManager.GetSelectedGameUIComponent() == null)
                {
                    IGameUIComponent score =
                        battleScoreUIs.Count > 0
                            ? battleScoreUIs[0].GetComponentInChildren<IGameUIComponent>()
                            : null;
                    IGameUIComponent gold = goldUI.GetComponentInChildren<IGameUIComponent>();
                    IGameUIComponent leftItems =
                        runInfoUI.GetComponentInChildren<IGameUIComponent>();

                    if (score != null)
                    {
                        inputManager.SelectGameUIComponent(score);
                    }
                    else if (gold != null)
                    {
                        inputManager.SelectGameUIComponent(gold);
                    }
                    else if (leftItems != null)
                    {
                        inputManager.SelectGameUIComponent(leftItems);
                    }
                }
            }
        }
       
        
        return false;
    }
}
