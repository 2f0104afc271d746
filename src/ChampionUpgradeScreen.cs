/*
 * Offers a choice of upgrades for the deck's champion card of one class, as a reward screen. Setup
 * stores the tree, the target class and the reward parameters. Once NewProviderAvailable has
 * mapped the managers and CanInitialize passes, Initialize draws random choices, previews each
 * upgraded card and spawns the champion model. Clicking a choice runs DoUpgrade, which applies it
 * to the deck's card state, records analytics and a replay entry, and animates. It then returns to
 * the map or, while an extra-upgrades relic leaves uses, builds a fresh round. The skip button
 * leaves without an upgrade.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using LansaLix;
using LansaLix.Analytics;
using LansaLix.Loading;
using LansaLix.Logging;
using PelneVia;
using UnityEngine;

public sealed class ChampionUpgradeScreen : UIScreen, IProvider
{
	public class UpgradeData
	{
		public CardState preCardState;

		public CardState postCardState;

		public CardUpgradeState upgradeState;

		public SaveManager saveManager;
	}

	[Space]
	[SerializeField]
	private float upgradeTweenDuration = 0.5f;

	/// <summary>
	/// Rebuilt on each InitializeOptions; the index of the chosen entry in this list is what
	/// ReplayRecordChoice records.
	/// </summary>
	private List<UpgradeData> possibleUpgrades = new List<UpgradeData>();

	/// <summary>
	/// Views created from possibleUpgrades; the list is replaced, not reused, each time the options
	/// are rebuilt.
	/// </summary>
	private List<UpgradeCardChoiceItem> upgradeChoiceItems = new List<UpgradeCardChoiceItem>();

	[Space]
	[SerializeField]
	private GameObject sceneRoot;

	[SerializeField]
	private LayoutGroupReplacementElement optionsLayoutGroup;

	[SerializeField]
	private MerchantCharacterUI merchantCharacterUI;

	[SerializeField]
	private MerchantCharacterData merchantCharacterData;

	[SerializeField]
	private Transform championRoot;

	[SerializeField]
	private GameObject defaultCharacterPrefab;

	[SerializeField]
	private List<RimLight> characterRimLights;

	[SerializeField]
	private GameObject screenVfx;

	[Space]
	[SerializeField]
	private GameUISelectableButton noUpgradesButton;

	[SerializeField]
	private GameObject noUpgradesRoot;

	[SerializeField]
	private GameObject zoomButton;

	[Space]
	[SerializeField]
	[LocalizedTextKey(false, true)]
	private string skipButtonKey;

	[SerializeField]
	[LocalizedTextKey(false, true)]
	private string goldForSkipFormatKey;

	private SaveManager saveManager;

	private StatusEffectManager statusEffectManager;

	private CardStatistics cardStatistics;

	private FloatingRewardManager floatingRewardManager;

	private RelicManager relicManager;

	private GrantableRewardData.Source rewardSource;

	private RewardState rewardState;

	/// <summary>
	/// Invoked at most once per Setup: DoUpgrade clears it after the first call, and skipping never
	/// invokes it.
	/// </summary>
	private Action<GrantResult> rewardGrantedCallback;

	private CardUpgradeTreeData upgradeTree;

	private string targetChampionClassId;

	private CharacterState champion;

	/// <summary>
	/// Decides whether the skip button or the first choice is selected by default.
	/// </summary>
	private bool hasOptions;

	private CardUI focusedCard;

	private UpgradeCardChoiceItem focusedOption;

	/// <summary>
	/// Only one upgrade animation runs at a time. A new one kills the old, and OnDestroy kills it
	/// so its callback cannot run on a destroyed screen.
	/// </summary>
	private Sequence animationSequence;

	/// <summary>
	/// Sent after an upgrade with the changed card state, which can be null, and its upgrade count.
	/// </summary>
	public Signal<CardState, int> championUpgradeSignal = new Signal<CardState, int>();

	public override ScreenName GetScreenName()
	{
		return ScreenName.ChampionUpgrade;
	}

	protected override void Start()
	{
		base.Start();
		DepInjector.AddProvider(this);
		// Switch builds hide the screen VFX.
		if (CoreUtil.IsSwitchBuild())
		{
			screenVfx.gameObject.SetActive(false);
		}
		CoreSignals.InputModeChanged.AddListener(OnInputModeChanged);
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		DepInjector.Remove(this);
		animationSequence?.Kill();
		// Card scale tweens run on each card transform, not inside animationSequence, so they are
		// killed one by one.
		foreach (UpgradeCardChoiceItem upgradeChoiceItem in upgradeChoiceItems)
		{
			upgradeChoiceItem.cardUI.transform.DOKill();
		}
		CoreSignals.InputModeChanged.RemoveListener(OnInputModeChanged);
	}

	private void Update()
	{
		merchantCharacterUI?.UpdateSFXTimer();
	}

	public override IGameUIComponent GetDefaultGameUISelectable()
	{
		// Before initialization there is nothing to select. Afterwards the default is the first
		// choice, or null if the list is empty.
		if (!initialized)
		{
			return null;
		}
		if (!hasOptions)
		{
			return noUpgradesButton;
		}
		return IEnumerableUtility.GetValueOrDefault(upgradeChoiceItems, 0)?.SelectableUI;
	}

	public void Setup(string targetChampionClassId, CardUpgradeTreeData upgradeTree, GrantableRewardData.GrantParams grantParams, Action<GrantResult> callback)
	{
		rewardSource = grantParams.source;
		rewardState = grantParams.correspondingReward;
		rewardGrantedCallback = callback;
		this.upgradeTree = upgradeTree;
		this.targetChampionClassId = targetChampionClassId;
		// TryInitialize does nothing until the managers are mapped. The scale reset then undoes
		// the 1.1× growth that AnimateUpgrade leaves on a chosen card.
		TryInitialize();
		foreach (UpgradeCardChoiceItem upgradeChoiceItem in upgradeChoiceItems)
		{
			upgradeChoiceItem.transform.localScale = Vector3.one;
			upgradeChoiceItem.cardUI.transform.localScale = Vector3.one;
		}
	}

	private void DoUpgrade(UpgradeData data)
	{
		if (data == null)
		{
			return;
		}
		SoundManager.PlaySfxSignal.Dispatch("Forge_Upgrade");
		// The grant callback fires before the upgrade is applied or animated. It is then cleared,
		// so later rounds from the same Setup, such as relic rounds, do not call it again.
		rewardGrantedCallback?.Invoke(new GrantResult(data.upgradeState.GetCardUpgradeDataId(), data.upgradeState.GetAssetName(), "ChampionUpgrade"));
		rewardGrantedCallback = null;
		CardState cardState = data.preCardState;
		int upgradeCount = 0;
		if (cardState != null)
		{
			cardState.Upgrade(data.upgradeState, saveManager);
			// The count is read before RemoveEarlierTreeUpgrades runs.
			upgradeCount = cardState.GetCardStateModifiers().GetCardUpgrades().Count;
			cardState.RemoveEarlierTreeUpgrades(data.upgradeState, upgradeTree);
		}
		AnalyticsTrackUpgrade(data);
		ReplayRecordChoice(data);
		merchantCharacterUI.HandleGoodPurchased();
		AnimateUpgrade(data, delegate
		{
			IRelicEffect relicEffect = relicManager.GetRelicEffect<RelicEffectExtraChampionUpgrades>();
			bool hasExtraUpgradesRelic = relicEffect != null;
			// Without the relic, the uses drop straight to 0 and the screen returns to the map.
			// With the relic they fall by one, so 2 becomes 1 and a new round is built. The else
			// branch is therefore reached only when the relic exists.
			rewardState.RemainingUses = (hasExtraUpgradesRelic ? (rewardState.RemainingUses - 1) : 0);
			rewardState.ClaimReward();
			if (rewardState.RemainingUses <= 0)
			{
				ReturnToMap();
			}
			else
			{
				Initialize();
				relicManager.ShowRelicActivatedInScreenCenter(relicEffect.GetRelicDataId());
			}
		});
		// Dispatched at once, before the animation and the reward bookkeeping in its callback have
		// finished.
		championUpgradeSignal?.Dispatch(cardState, upgradeCount);
	}

	private void AnimateUpgrade(UpgradeData data, Action callback)
	{
		// The layout group is switched off before the other choices are cleared, so it no longer
		// positions the chosen card.
		optionsLayoutGroup.DisableLayoutGroup();
		UpgradeCardChoiceItem upgradeCardChoiceItem = null;
		foreach (UpgradeCardChoiceItem upgradeChoiceItem in upgradeChoiceItems)
		{
			if (upgradeChoiceItem.upgradeData == data)
			{
				upgradeCardChoiceItem = upgradeChoiceItem;
			}
			else
			{
				upgradeChoiceItem.Clear();
			}
		}
		if (upgradeCardChoiceItem != null)
		{
			upgradeCardChoiceItem.interactable = false;
			// The content scale is read before focus is cleared and then applied to the card, so
			// the growth starts from the focused size. With the default 0.5 s duration, a scale of
			// 1.2 grows to 1.32 alongside the item's VFX, and the callback runs after both finish.
			Vector3 localScale = upgradeCardChoiceItem.cardUI.contentTransform.localScale;
			SetFocusedCard(null);
			SetFocusedOption(null);
			upgradeCardChoiceItem.cardUI.transform.localScale = localScale;
			animationSequence?.Kill();
			animationSequence = DOTween.Sequence();
			animationSequence.Append(upgradeCardChoiceItem.cardUI.transform.DOScale(localScale * 1.1f, upgradeTweenDuration).SetEase(Ease.InOutCubic));
			animationSequence.Join(upgradeCardChoiceItem.GetUpgradeVFXSequence());
			animationSequence.AppendCallback(delegate
			{
				callback?.Invoke();
			});
		}
		else
		{
			// With no matching item, the callback still runs at once, so the reward is settled
			// without the animation.
			Log.Error(LogGroups.UI, "Can't animate champion upgrade because the upgrade is missing.");
			callback?.Invoke();
		}
	}

	protected override bool CanInitialize()
	{
		// Needs the tree from Setup and the injected managers; cardStatistics and
		// floatingRewardManager are not required.
		if (base.CanInitialize() && upgradeTree != null && saveManager != null && statusEffectManager != null && assetLoadingManager != null)
		{
			return relicManager != null;
		}
		return false;
	}

	protected override void Initialize()
	{
		Log.Info(LogGroups.Gameflow, "Entered Champion Upgrade");
		base.Initialize();
		soundManager.TransitionToSnapshot("Forge");
		zoomButton.SetActive(InputManager.Inst.currentInputDeviceMode != InputDeviceType.Mouse);
		// Also called from DoUpgrade's callback to offer another round with the same tree and
		// class.
		hasOptions = InitializeOptions();
		noUpgradesRoot.SetActive(!hasOptions);
		focusedCard = null;
		focusedOption = null;
		merchantCharacterUI.Initialize(merchantCharacterData, saveManager.GetBalanceData().GetAnimationTimingData(), saveManager);
		merchantCharacterUI.ShowGreeting();
	}

	private bool InitializeOptions()
	{
		possibleUpgrades.Clear();
		foreach (UpgradeCardChoiceItem upgradeChoiceItem in upgradeChoiceItems)
		{
			upgradeChoiceItem.Clear();
		}
		upgradeChoiceItems.Clear();
		// The champion card is the deck card flagged as champion whose linked class id matches the
		// one passed to Setup.
		CardState championCardState = saveManager.GetDeckState().Find((CardState cs) => cs.IsChampionCard() && cs.GetLinkedClassID() == targetChampionClassId);
		CardData baseCardData = saveManager.GetAllGameData().FindCardData(championCardState.GetCardDataID());
		// The number of choices comes from balance data. Each choice becomes a preview card state
		// with earlier tree upgrades merged in, while preCardState keeps the deck's own state for
		// DoUpgrade to change.
		foreach (CardUpgradeData randomChoice in upgradeTree.GetRandomChoices(saveManager.GetBalanceData().GetChampionUpgradesShown(), championCardState))
		{
			CardUpgradeState upgradeState = new CardUpgradeState();
			upgradeState.Setup(randomChoice);
			CardState upgradedCardState = CardManager.GetUpgradedCardState(baseCardData, championCardState, upgradeState, saveManager, saveManager.GetAllGameData());
			CardUpgradeState mostRecentUpgrade = upgradedCardState.GetTemporaryCardStateModifiers().GetMostRecentUpgrade();
			upgradedCardState.MergeEarlierTreeUpgrades(mostRecentUpgrade, upgradeTree);
			possibleUpgrades.Add(new UpgradeData
			{
				preCardState = championCardState,
				postCardState = upgradedCardState,
				upgradeState = upgradeState,
				saveManager = saveManager
			});
			// Each shown choice is marked discovered whether or not it is picked.
			saveManager.MarkChampionUpgradeDiscovered(randomChoice);
		}
		optionsLayoutGroup.EnableLayoutGroup();
		upgradeChoiceItems = GameObjectUtil.PopulateViewList<UpgradeData, UpgradeCardChoiceItem>(optionsLayoutGroup, possibleUpgrades);
		bool hasUpgrades = possibleUpgrades.Count > 0;
		if (!hasUpgrades)
		{
			Log.Warning(LogGroups.Gameplay, "Could not display ChampionUpgradeScreen! No upgrades displayed for card upgrade tree " + upgradeTree.name + ".");
		}
		optionsLayoutGroup.gameObject.SetActive(hasUpgrades);
		// The previous model is destroyed so that repeated rounds do not stack characters under
		// championRoot.
		if ((bool)champion)
		{
			UnityEngine.Object.Destroy(champion.gameObject);
		}
		// Any exception while spawning the model is swallowed, and the method still reports
		// whether choices exist.
		try
		{
			champion = InstantiateCharacter(championCardState.GetSpawnCharacterData(), championRoot, _isEnemyTeam: false, defaultCharacterPrefab, characterRimLights);
		}
		catch
		{
		}
		return hasUpgrades;
	}

	public override void SetScreenActive(bool active)
	{
		// sceneRoot turns on before the base activation and turns off only after the base
		// deactivation.
		if (active)
		{
			sceneRoot.SetActive(true);
		}
		base.SetScreenActive(active);
		if (!active)
		{
			sceneRoot.SetActive(false);
		}
	}

	private void SkipUpgrade()
	{
		// A null choice is tracked for analytics. The grant callback is not invoked and no replay
		// entry is made.
		AnalyticsTrackUpgrade(null);
		ReturnToMap();
	}

	public override bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
	{
		// Handlers run in this order: merchant character, skip button, settings, then the pointer
		// and preview cases, then clicks. Every path returns true, so the screen consumes all
		// input it receives.
		if (triggeredUI != null && triggeredUI.GetUISubComponent<MerchantCharacterUI>() == merchantCharacterUI && merchantCharacterUI.HandleInput(mapping, triggeredMappingID))
		{
			return true;
		}
		if (noUpgradesButton.TryTrigger(mapping, triggeredUI, triggeredMappingID))
		{
			SkipUpgrade();
			return true;
		}
		if (screenManager.TryHandleSettingsInput(triggeredMappingID))
		{
			return true;
		}
		switch (triggeredMappingID)
		{
		case InputManager.Controls.PointerEnter:
		{
			foreach (UpgradeCardChoiceItem upgradeChoiceItem in upgradeChoiceItems)
			{
				if (upgradeChoiceItem.WasCardTriggered(triggeredUI))
				{
					SetFocusedOption(upgradeChoiceItem);
					SoundManager.PlaySfxSignal.Dispatch("UI_HighlightLight");
				}
			}
			CardUI cardUI = ((triggeredUI != null) ? triggeredUI.GetUISubComponent<CardUI>() : null);
			if ((bool)cardUI)
			{
				SetFocusedCard(cardUI);
			}
			break;
		}
		case InputManager.Controls.PointerExit:
			if (mapping.inputTypeID != 0)
			{
				SetFocusedOption(null);
				SetFocusedCard(null);
			}
			break;
		case InputManager.Controls.ShowCardPreview:
			if (focusedCard != null)
			{
				CardUI prevFocusedCard = focusedCard;
				// The card is copied to a local because focus may change before the details screen
				// is shown.
				screenManager.ShowScreen(ScreenName.CardDetails, delegate(IScreen screen)
				{
					(screen as CardDetailsScreen)?.ShowCard(prevFocusedCard.GetCardState());
					SetFocusedOption(null);
					SetFocusedCard(null);
				});
			}
			break;
		}
		if (InputHelper.IsClickInput(triggeredMappingID, mapping))
		{
			// A click upgrades the first choice whose card was triggered.
			foreach (UpgradeCardChoiceItem upgradeChoiceItem2 in upgradeChoiceItems)
			{
				if (upgradeChoiceItem2.WasCardTriggered(triggeredUI))
				{
					DoUpgrade(upgradeChoiceItem2.upgradeData);
					return true;
				}
			}
		}
		return true;
	}

	public override void OnInputModeChanged(InputDeviceType deviceID, InputDeviceType previousdeviceID)
	{
		base.OnInputModeChanged(deviceID, previousdeviceID);
		// The zoom button shows only when a card is focused and the device is not a mouse.
		zoomButton.SetActive(focusedCard != null && InputManager.Inst.currentInputDeviceMode != InputDeviceType.Mouse);
	}

	public override void Close()
	{
		base.Close();
		soundManager.TransitionToSnapshot("Map");
	}

	private void ReturnToMap()
	{
		// Close runs through a loading screen task, and Close also switches the sound snapshot
		// back to the map.
		LoadingScreen.AddTask(new LoadInstantly(LoadingScreen.DisplayStyle.FullScreen, Close));
	}

	private void SetFocusedCard(CardUI card)
	{
		// If the card is the same, nothing changes. Otherwise the old card's focus is reset before
		// the new card is focused in the layout.
		if (focusedCard != card)
		{
			focusedCard?.ResetFocus();
			focusedCard = card;
			UIScreen.FocusCardInLayoutGroup(focusedCard, optionsLayoutGroup);
			zoomButton.SetActive(focusedCard != null && InputManager.Inst.currentInputDeviceMode != InputDeviceType.Mouse);
		}
	}

	private void SetFocusedOption(UpgradeCardChoiceItem option)
	{
		if (focusedOption != option)
		{
			focusedOption?.SetFocused(focused: false);
			focusedOption = option;
			focusedOption?.SetFocused(focused: true);
		}
	}

	public override void NewProviderAvailable(IProvider newProvider)
	{
		base.NewProviderAvailable(newProvider);
		DepInjector.MapProvider(newProvider, ref saveManager);
		DepInjector.MapProvider(newProvider, ref statusEffectManager);
		DepInjector.MapProvider(newProvider, ref cardStatistics);
		DepInjector.MapProvider(newProvider, ref floatingRewardManager);
		DepInjector.MapProvider(newProvider, ref relicManager);
	}

	private void AnalyticsTrackUpgrade(UpgradeData upgradeData)
	{
		// Only the first two offered ids are recorded, so with three choices the third is dropped.
		// Missing slots and a skipped choice are recorded as null.
		IAnalyticsEvent analyticsEvent = new AnalyticsEvent.ChampionUpgradeEvent(saveManager.GetCommonAnalyticsRunProperties())
		{
			string1 = ((possibleUpgrades.Count > 0) ? possibleUpgrades[0].upgradeState.GetCardUpgradeDataId() : null),
			string2 = ((possibleUpgrades.Count > 1) ? possibleUpgrades[1].upgradeState.GetCardUpgradeDataId() : null),
			stringSelected1 = upgradeData?.upgradeState.GetCardUpgradeDataId()
		};
		Analytics.Track(analyticsEvent);
	}

	private void ReplayRecordChoice(UpgradeData upgradeData)
	{
		// The index is into possibleUpgrades and is paired with the upgrade id so that a replay
		// can check it.
		int choiceIndex = possibleUpgrades.IndexOf(upgradeData);
		Log.Assert(choiceIndex >= 0);
		string cardUpgradeDataId = upgradeData.upgradeState.GetCardUpgradeDataId();
		allGameManagers.GetReplayManager().RecordEntry(new ReplayEntryChampionUpgradeChoice(choiceIndex, cardUpgradeDataId));
	}

	public bool TryGetDraftChoiceUI(int choiceIndex, byte upgradeDataIdHash, out UpgradeCardChoiceItem draftChoiceUI)
	{
		// Fails with a null result when the index is out of range or when the one-byte hash of the
		// choice's upgrade id differs from the recorded one.
		if (!upgradeChoiceItems.HasIndex(choiceIndex))
		{
			draftChoiceUI = null;
			return false;
		}
		draftChoiceUI = upgradeChoiceItems[choiceIndex];
		byte choiceIdHash = ReplayManager.HashString(draftChoiceUI.upgradeData.upgradeState.GetCardUpgradeDataId());
		if (upgradeDataIdHash != choiceIdHash)
		{
			draftChoiceUI = null;
			return false;
		}
		return true;
	}

	public override void SetScreenInteractable(bool setInteractable)
	{
		base.SetScreenInteractable(setInteractable);
		// Losing interactivity clears both the focused option and the focused card.
		if (!setInteractable)
		{
			SetFocusedOption(null);
			SetFocusedCard(null);
		}
	}
}
