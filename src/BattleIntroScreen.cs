/*
 * Runs the pre-battle screen. It waits for its services and a preloaded minimap scene, then fills
 * in the battle title, a trial or boss-sin relic panel and the enemy portraits, and hands off to
 * the game screen once the fight button's close animation finishes. Services arrive through
 * NewProviderAvailable; once the save and relic managers are mapped and the preload callback sets
 * loadingDone, CanInitialize passes and Initialize runs SetupScenarioInfo. Two exclusive modes
 * share one relic container and one toggle: a regular trial when the scenario has no enemy relics,
 * and a titan trial over boss sins when it has some. Toggle changes are saved and recorded in the
 * replay.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using LansaLix;
using LansaLix.Audio;
using LansaLix.Loading;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using LansaLix.Logging;

/// <summary>
/// Every input reaching ApplyScreenInput is consumed, so nothing behind this screen reacts while it
/// is open.
/// </summary>
public sealed class BattleIntroScreen : UIScreen 
{
	[SerializeField] private NavigationGroup rootNavGroup = default;

	[Header("Enemy Info")]
	[SerializeField] private TMP_Text battleNameLabel = default;
	[SerializeField] private MultilineTextFitter battleDescriptionLabel = default;

	[Header("Trial Info")]
	[SerializeField] private CanvasGroup trialCanvasGroup = default;
	[SerializeField] private TrialInfoUI trialInfoUI = default;
	[SerializeField] private GameUISelectableWithNavigation relicSelectable = default;
	/// <summary>
	/// If this is focused while the titan trial is off in navigation mode, RefreshTrialDisplay
	/// moves focus to the fight button.
	/// </summary>
	[SerializeField] private GameUISelectableWithNavigation rewardSelectable = default;
	[SerializeField] private Transform enemyRelicContainer = default;
	[SerializeField] private GameUISelectableToggle trialToggleButton = default;
	/// <summary>
	/// Shown only while the regular trial is enabled, unlike trialOnlyObjects, which show whenever
	/// a trial relic exists.
	/// </summary>
	[SerializeField] private List<GameObject> trialOnObjects = default;
	[SerializeField] private List<GameObject> trialOnlyObjects = default;
	/// <summary>
	/// Shown when a relic effect forces the trial on and trial data exists, next to the disabled
	/// toggle.
	/// </summary>
	[SerializeField] private GameObject trialLockedRoot = default;
	/// <summary>
	/// Cutout target for the one-time trial intro dialog.
	/// </summary>
	[SerializeField] private RectTransform tutorialHighlightRect = default;
	[SerializeField] private TextMeshProUGUI onLabel = default;
	[SerializeField] private TextMeshProUGUI offLabel = default;
	/// <summary>
	/// Regular-trial toggle labels; in boss-sin mode the titan keys below overwrite the same
	/// labels.
	/// </summary>
	[SerializeField, LocalizedTextKey(hasMultipleKeys: true)] private string onKey = default;
	[SerializeField, LocalizedTextKey(hasMultipleKeys: true)] private string offKey = default;

	[Header("Titan Trial Info")]
	[SerializeField, LocalizedTextKey(hasMultipleKeys: true)] private string titanTrialRewardKey = default;
	[SerializeField, LocalizedTextKey(hasMultipleKeys: true)] private string titanTrialKey = default;
	[SerializeField, LocalizedTextKey(hasMultipleKeys: true)] private string titanTrialStandard = default;

	[SerializeField] private List<GameObject> titanTrialOnObjects = default;
	[SerializeField] private List<GameObject> titanTrialOnlyObjects = default;

	[Header("Fight Button")]
	[SerializeField] private GameUISelectableButton fightButton = default;

	[Header("Enemy Visuals")]
	[SerializeField] private List<BattleIntroEnemy> enemyDisplays = default;
	[SerializeField] private BattleIntroEnemy bigBossDisplay = default;
	/// <summary>
	/// Used instead of enemyDisplays when the spawn pattern's boss type is TrueFinalBoss.
	/// </summary>
	[SerializeField] private List<BattleIntroEnemy> trueFinalBossDisplays = default;


	private Animator animator;

	// Data
	private SaveManager saveManager;
	private RelicManager relicManager;
	private StatusEffectManager statusEffectManager;

	private List<RelicInfoUI> relicInfoUIs;

	private TrialData trialData;
	private bool trialEnabled;

	/// <summary>
	/// Set only by the minimap preload callback; one of the CanInitialize conditions.
	/// </summary>
	private bool loadingDone;

	/// <summary>
	/// True when the scenario has enemy relic data; it selects titan-trial mode over regular-trial
	/// mode everywhere below.
	/// </summary>
	private bool showBossSin;
	private bool showTitanTrial;
	private bool titanTrialEnabled = false;

	private List<RelicState> bossSinRelicStates;
	private List<RelicState> titanTrialRelicStates;
	/// <summary>
	/// Separate from relicInfoUIs because RefreshTrialDisplay rebuilds the container each time the
	/// titan toggle flips.
	/// </summary>
	private List<RelicInfoUI> bossSinRelicInfoUIs;
	
	protected override void Start()
	{
		base.Start();
		CoreSignals.InputModeChanged.AddListener(OnInputModeChanged);

	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		CoreSignals.InputModeChanged.RemoveListener(OnInputModeChanged);
	}

	public override ScreenName GetScreenName()
	{
		return ScreenName.BattleIntro;
	}

	public override void NewProviderAvailable(IProvider newProvider)
	{
		base.NewProviderAvailable(newProvider);

		// Preloading starts from the call whose save-manager mapping returns true.
		if (DepInjector.MapProvider(newProvider, ref saveManager))
		{
			PreloadScenes();
		}

		DepInjector.MapProvider(newProvider, ref soundManager);
		DepInjector.MapProvider(newProvider, ref relicManager);
		
		// Relic UIs may be built before the status effect manager arrives, so it is pushed to them
		// here as well as after each rebuild.
		if (DepInjector.MapProvider(newProvider, ref statusEffectManager))
		{
			SetStatusEffectManagerOnRelicUIs();
		}

		if (DepInjector.MapProvider(newProvider, out GameVFXManager vfxmanager))
		{
			vfxmanager.CleanUp();
		}
	}

	// This gets called from an animation event.
	public void PlaySound(string eventName)
	{
		soundManager.PlaySfx(eventName);
	}

	/// <summary>
	/// With an outer train boss, only index 0 can play. Otherwise an index at or past the displayed
	/// count is silent: with 3 displayed enemies, indices 0 to 2 play and 3 does not.
	/// </summary>
	public void PlayCharacterAppearSound(int index)
	{
		if (index > 0 && saveManager.GetCurrentScenarioData().GetOuterTrainBoss(saveManager.GetSpecialCharacterEnabled(SpecialCharacterType.HarderOuterTrainBossCharacter)) != null)
		{
			// Only play SFX for first enemy if it will be shown (not outer train).
			return;
		}
		else if (index >= saveManager.GetCurrentScenarioData().GetDisplayedEnemies(saveManager).Count)
		{
			return;
		}

		soundManager.PlaySfx("UI_BattleIntroCharacterAppear");
	}

	private void PreloadScenes()
	{
		// The callback retries initialization; because CanInitialize also needs the managers,
		// whichever of preload or injection finishes last triggers Initialize.
		var preloadTask = new PreloadAdditiveScreen(ScreenName.Minimap, () =>
		{
			loadingDone = true;
			TryInitialize();
		});

		LoadingScreen.AddTask(preloadTask);
	}

	protected override bool CanInitialize()
	{
		return base.CanInitialize()
			&& saveManager != null
			&& relicManager != null
			&& loadingDone;
	}

	protected override void Initialize()
	{
		Log.Info(LogGroups.Gameflow, "Entered Battle Intro");
		base.Initialize();
		fightButton.interactable = true;

		SetupScenarioInfo();

		// Cached lazily; HandleFightButton uses the same fallback.
		animator = animator ?? GetComponent<Animator>();
		animator.SetTrigger("Advance");


		// The version we use is more for a modal dialog transitions than level transitions,
		// so just silence the music.
		soundManager.StopMusic(0.25f);

		soundManager.PlayAllSfxByTag("BattleIntroLoop");

		// The loop SFX is also stopped in Close and HandleCloseAnimationComplete, so each exit
		// path ends it.
		screenManager.OnScreenCompleted(ScreenName.BattleIntro, (screen) =>
		{
			soundManager.StopAllSfxByTag("BattleIntroLoop");
		});

		var bossMusicCue = saveManager.GetCurrentScenarioData().GetBossSpawnSFXCue();
		if (!string.IsNullOrEmpty(bossMusicCue))
		{
			soundManager.PlaySfx(bossMusicCue);
		}

		CanvasScaler scaler = transform.parent.GetComponent<CanvasScaler>();
		if (scaler != null)
		{
			// Aspect above 2.34 (e.g. 2400x1000 = 2.4) blends width and height at 0.5; 1920x1080 =
			// 1.78 matches width only (0).
			if ((float)Screen.width/(float)Screen.height > 2.34f)
			{
				scaler.matchWidthOrHeight = 0.5f;
			}
			else
			{
				scaler.matchWidthOrHeight = 0f;
			}
		}
	}

	public override void Close()
	{
		base.Close();

		soundManager.StopAllSfxByTag("BattleIntroLoop");
	}

	private void SetupScenarioInfo()
	{
		var currentScenario = saveManager.GetCurrentScenarioData();
		// Without a scenario the screen keeps whatever labels and displays it had before.
		if (currentScenario == null)
		{
			Log.Error(LogGroups.Gameplay, "Can't initialize BattleIntroScreen because there's no active scenario data!");
			return;
		}

		SetupScenarioTitleDescription(currentScenario);
		SetupScenarioTrial(currentScenario);
		SetupScenarioEnemyDisplay(currentScenario);
	}

	private void SetupScenarioTitleDescription(ScenarioData currentScenario)
	{
		string localizedName = currentScenario.GetBattleName();
		// Tests only the C# reference, not Unity's destroyed-object equality.
		if (!ReferenceEquals(battleNameLabel, null))
		{
			// Falls back to the scenario asset's name when the localized name is empty.
			TextMeshProHelper.SetTextSafe(battleNameLabel, string.IsNullOrEmpty(localizedName) ? currentScenario.name : localizedName);
		}

		battleDescriptionLabel?.SetText(currentScenario.GetBattleDescription());
	}

	private void SetupScenarioTrial(ScenarioData currentScenario)
	{
		showBossSin = currentScenario.GetEnemyRelicData().Length > 0;
		if (!showBossSin)
		{
			var triggerTrialFromRelicEffect = IsForceTrialOnFromRelicEffect();
			if (triggerTrialFromRelicEffect)
			{
				// Disabled so the player cannot switch off a trial the relic forces on.
				trialToggleButton.SetState(GameUISelectableButton.State.Disabled);
			}

			TextMeshProHelper.SetTextSafe(onLabel, onKey.Localize());
			TextMeshProHelper.SetTextSafe(offLabel, offKey.Localize());
			// The saved choice is ORed with the forced state and written back below, so a forced
			// trial also persists as enabled.
			trialEnabled = saveManager.GetTrialEnabled() || triggerTrialFromRelicEffect;

			trialData = saveManager.GetTrialData(false);
			trialLockedRoot.SetActive(triggerTrialFromRelicEffect && trialData != null);

			List<RelicState> enemyRelics = new List<RelicState>();
			if (trialData != null)
			{
				// Only the trial's single Sin relic is listed; with no trial data the list stays
				// empty and the container is hidden.
				enemyRelics.Add(new RelicState(trialData.Sin));

				var trial = saveManager.GetCurrentActiveTrialInfo();
				// Only rewards of type GrantableRewardData get the save manager; other or null
				// rewards are skipped.
				if (trialData.GetGrantableReward(trial) is GrantableRewardData rewardData)
				{
					rewardData.SetSaveManager(saveManager);
				}

				trialInfoUI.Set(trialData, trial);
			}

			enemyRelicContainer.gameObject.SetActive(enemyRelics.Count > 0);
			// Rebuilds the container's children to one RelicInfoUI per relic state.
			relicInfoUIs = GameObjectUtil.PopulateViewList<RelicState, RelicInfoUI>(enemyRelicContainer, enemyRelics);
			SetStatusEffectManagerOnRelicUIs();

			trialOnlyObjects.ForEach((o) => o.SetActive(enemyRelics.Count > 0));

			saveManager.SetTrialEnabled(trialEnabled);
		}
		else
		{
			// Clearing these keeps HandleTrialToggleButton and HandleOpenAnimationComplete from
			// acting on regular-trial data from an earlier scenario.
			trialData = null;
			trialEnabled = false;
		}

		if (showBossSin)
		{
			showTitanTrial = saveManager.DoesMeetCriteriaForFacingTrueFinalBoss();
			titanTrialEnabled = saveManager.IsTitanTrialEnabled();

			titanTrialOnlyObjects.ForEach((o) => o.SetActive(showTitanTrial));

			var tfbUnlockInfo = saveManager.GetBalanceData().GetTrueFinalBossUnlockInfo(saveManager.GetCurrentDistance());
			// The null-conditional chain yields null when there is no unlock info for this
			// distance or the reward is not TitanTrialRewardData.
			var tfbReward = tfbUnlockInfo?.Reward.OrNull<TitanTrialRewardData>()?.GetTfbUnlockRelicData();
			trialInfoUI.Set(tfbReward, titanTrialRewardKey.Localize());

			bossSinRelicStates = currentScenario.GetEnemyRelicData().Select(relicData => new RelicState(relicData)).ToList();

			titanTrialRelicStates = new List<RelicState>();
			// Titan list stays empty when the scenario has no titan sin, so enabling the titan
			// trial then shows no relics.
			if (currentScenario.GetTitanTrialSin() != null)
			{
				titanTrialRelicStates.Add(new RelicState(currentScenario.GetTitanTrialSin()));
			}

			TextMeshProHelper.SetTextSafe(onLabel, titanTrialKey.Localize());
			TextMeshProHelper.SetTextSafe(offLabel, titanTrialStandard.Localize());
		}
		else
		{
			showTitanTrial = false;
			titanTrialEnabled = false;
		}

		// Applies the chosen mode's toggle state and relic list; in boss-sin mode this is the
		// first population of the container.
		RefreshTrialDisplay();
	}

	private void SetupScenarioEnemyDisplay(ScenarioData currentScenario)
	{
		var enemies = currentScenario.GetDisplayedEnemies(saveManager);
		var enemyOffsets = currentScenario.GetDisplayedEnemyOffsets();
		var isTrueFinalBoss = currentScenario.GetSpawnPattern().GetBossType() == SpawnPatternData.BossType.TrueFinalBoss;

		// Exactly one of the two lists gets the enemies. GetValueOrDefault pads: with 2 normal
		// enemies and 4 displays, displays 2 and 3 receive default data.
		var normalEnemies = (isTrueFinalBoss) ? new List<CharacterData>(0) : enemies;
		var tfbEnemies = (isTrueFinalBoss) ? enemies : new List<CharacterData>(0);

		for(int i = 0; i < enemyDisplays.Count; ++i)
		{
			enemyDisplays[i].Set(normalEnemies.GetValueOrDefault(i), enemyOffsets.GetValueOrDefault(i), allGameManagers);
		}

		for (int i = 0; i < trueFinalBossDisplays.Count; ++i)
		{
			trueFinalBossDisplays[i].Set(tfbEnemies.GetValueOrDefault(i), enemyOffsets.GetValueOrDefault(i), allGameManagers);
		}

		// Hide or show big boss depending on whether this has a big boss.
		if (enemies.IsNullOrEmpty())
		{
			var outerTrainBoss = currentScenario.GetOuterTrainBoss(saveManager.GetSpecialCharacterEnabled(SpecialCharacterType.HarderOuterTrainBossCharacter));
			bigBossDisplay.Set(outerTrainBoss, enemyOffsets.GetValueOrDefault(0), allGameManagers);
		}
		else
		{
			bigBossDisplay.Clear();
		}
	}

	private void SetStatusEffectManagerOnRelicUIs()
	{
		if (statusEffectManager != null && relicInfoUIs != null)
		{
			foreach (var relicUI in relicInfoUIs)
			{
				relicUI.SetStatusEffectManager(statusEffectManager);
			}
		}
		
		if (statusEffectManager != null && bossSinRelicInfoUIs != null)
		{
			foreach (var relicUI in bossSinRelicInfoUIs)
			{
				relicUI.SetStatusEffectManager(statusEffectManager);
			}
		}
	}

	public override bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
	{
		// Check this first, as we always try to block inputs.
		if (screenManager.TryHandleSettingsInput(triggeredMappingID))
		{
			return true;
		}

		// Buttons must be checked in all cases, since we always block inputs.
		if (fightButton.TryTrigger(mapping, triggeredUI, triggeredMappingID))
		{
			HandleFightButton();
		}
		else if (InputHelper.IsClickInput(triggeredMappingID, mapping) && InputManager.Inst.currentInputModeUsesNavigation && fightButton.IsInteractable())
		{
			// Since we always block inputs, we have to highlight the button specifically. For gamepad.
			HandleFightButton();
		}
		else if (trialToggleButton.TryTrigger(mapping, triggeredUI, triggeredMappingID))
		{
			HandleTrialToggleButton();
		}

		return true;
	}

	public override IGameUIComponent GetDefaultGameUISelectable()
	{
		return fightButton;
	}

	public GameUISelectableButton GetFightButton()
	{
		return fightButton;
	}

	private void HandleFightButton()
	{
		// Blocks a second fight press and, through the check in HandleTrialToggleButton, any later
		// trial toggle.
		fightButton.interactable = false;
		saveManager.AnalyticsTrackBattleStart();

		// At distance zero, StartedRuns is counted only if the FTUE scenario was seen or no run
		// has been counted yet.
		if (saveManager.GetCurrentDistance() == 0)
		{
			if (saveManager.GetMetagameSave().GetHasSeenFtueScenario() == true
				|| saveManager.GetMetagameSave().GetTrackedValue(MetagameSaveData.TrackedValue.StartedRuns) == 0)
			{
				saveManager.GetMetagameSave().IncrementTrackedValue(saveManager.GetRunType(), saveManager.IsFtueRun, MetagameSaveData.TrackedValue.StartedRuns, 1);
			}
		}

		allGameManagers.GetReplayManager().RecordEntry(new ReplayEntryStartBattle());

		animator = animator ?? GetComponent<Animator>();
		animator.SetTrigger("Close");
	}

	private bool IsForceTrialOnFromRelicEffect()
	{
		// Returns the ForceTrialActive of the first IModifyTrialRelicEffect found, even if false;
		// effects after it are not examined.
		foreach (var relic in saveManager.GetAllRelics())
		{
			foreach (var effect in relic.GetEffects())
			{
				if (effect is IModifyTrialRelicEffect modifyTrialRelicEffect)
				{
					return modifyTrialRelicEffect.ForceTrialActive;
				}
			}
		}

		return false;
	}

	public GameUISelectableToggle GetTrialToggleButton()
	{
		return trialToggleButton;
	}

	private void HandleTrialToggleButton()
	{
		if (!fightButton.interactable)
		{
			return;
		}

		if (showBossSin)
		{
			// In boss-sin mode without titan eligibility the toggle does nothing.
			if (showTitanTrial)
			{
				titanTrialEnabled = trialToggleButton.Toggle();
				saveManager.SetTitanTrialEnabled(titanTrialEnabled);
				RefreshTrialDisplay();

				ReplayRecordTrialEnabled(titanTrialEnabled);
			}
		}
		else if (trialData != null)
		{
			trialEnabled = trialToggleButton.Toggle();
			saveManager.SetTrialEnabled(trialEnabled);
			RefreshTrialDisplay();

			ReplayRecordTrialEnabled(trialEnabled);
		}
	}

	private void RefreshTrialDisplay()
	{
		if (showBossSin)
		{
			// Titan sins replace boss sins only when the titan trial is both available and
			// enabled.
			var sinStates = showTitanTrial && titanTrialEnabled ? titanTrialRelicStates : bossSinRelicStates;
			bossSinRelicInfoUIs = GameObjectUtil.PopulateViewList<RelicState, RelicInfoUI>(enemyRelicContainer, sinStates);
			SetStatusEffectManagerOnRelicUIs();

			// Reads isOn before it is reassigned below.
			if ((rewardSelectable.IsCurrentlySelected()||rewardSelectable.IsCurrentlyHighlighted())  
				&& !trialToggleButton.isOn 
				&& InputManager.Inst.currentInputModeUsesNavigation)
			{
				fightButton.Select();
			}

			trialToggleButton.isOn = titanTrialEnabled;
			titanTrialOnObjects.ForEach((o) => o.SetActive(titanTrialEnabled));
		}
		else
		{
			trialToggleButton.isOn = trialEnabled;
			trialOnObjects.ForEach((o) => o.SetActive(trialEnabled));
		}
	}


	public void HandleCloseAnimationComplete()
	{
		var nextSequence = SaveData.GameSequence.InBattle;
		saveManager.SetGameSequence(nextSequence);
		screenManager.ShowScreen(ScreenName.Game, null);
		soundManager.StopAllSfxByTag("BattleIntroLoop");
	}

	public void HandleOpenAnimationComplete()
	{
		// OrNull lets an unassigned nav group be skipped.
		rootNavGroup.OrNull()?.RefreshNavigation();
		inputManager.ReselectSelectedUI();

		if (trialData != null && !saveManager.HasSeenOneTimeMessage(OneTimeMessage.TrialIntro))
		{
			StartCoroutine(ShowTrialInfoCoroutine());
			// Marked as seen when the coroutine starts, not when the dialog closes.
			saveManager.MarkOneTimeMessageComplete(OneTimeMessage.TrialIntro);
		}
	}

	private IEnumerator ShowTrialInfoCoroutine()
	{
		// Holds the dialog back while another screen that delays FTUE messages is active.
		yield return new WaitUntil(() => !screenManager.IsScreenActiveThatCausesWaitBeforeShowingFtue());

		// The FTUE-active state lasts until the coroutine finishes, when the using declaration
		// disposes it.
		using var ftueSequence = new GameStateManager.FtueSequenceActive().SetActive();
		yield return screenManager.WaitForDialog(new Dialog.Data()
		{
			content = OneTimeMessageUtil.GetLocalizedText(OneTimeMessage.TrialIntro),
			anchor = Dialog.Anchor.Top,
			showOverlay = false,
			overlayBlocksInteraction = false,
			sfxCueToPlayOnOpen = "FTUE_DialogOpen",
		}, new CutoutOverlay.Data()
		{
			targetRectTransform = tutorialHighlightRect,
			shape = CutoutOverlay.Shape.Rectangle,
		});
	}

	/// <summary>
	/// Enabling adds a ChooseTrial replay entry; disabling reverts it rather than recording an
	/// "off" entry.
	/// </summary>
	private void ReplayRecordTrialEnabled(bool trialEnabled)
	{
		if (trialEnabled)
		{
			allGameManagers.GetReplayManager().RecordEntry(new ReplayEntryChooseTrial());
		}
		else
		{
			allGameManagers.GetReplayManager().RevertEntry(ReplayEntryType.ChooseTrial);
		}
	}
}
