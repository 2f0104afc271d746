/*
 * Presents a set of card choices and, once one is picked, puts the resulting card into the hand
 * through the card manager. The Setup that takes a CardState previews that hand card with each
 * candidate upgrade applied on top of its existing permanent and temporary upgrades. The Setup
 * that takes a list of CardData previews new cards, each with the configuration's base upgrade
 * when one exists. Both fill the shared item layout, pass the active views to FinishSetup and show
 * the content, while elixirInProgress and cardChosenCallback carry state from Setup into
 * ApplyDraft or SkipDraft. A hide button toggles the draft content off so the hand can be used
 * meanwhile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LansaLix;
using LansaLix.Analytics;
using LansaLix.Audio;
using LansaLix.Logging;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;

public sealed class ElixirDraftScreen : DraftScreenBase
{
    [SerializeField] CanvasGroup                    canvasGroup          = default;
    [SerializeField] TransformResizer               resizer              = default;
    [SerializeField] Transform                      screenContentTransform = default;
    [SerializeField] Transform                      backgroundTransform = default;
    [SerializeField] GameUISelectableButton         hideButton           = default;
    [SerializeField] TMP_Text                       hideButtonLabel      = default;
    /// <summary>
    /// Localization keys for the toggle label: hideButtonLabelKey is shown while the content is
    /// visible and showButtonLabelKey while it is hidden, as chosen in ShowContent.
    /// </summary>
    [SerializeField, LocalizedTextKey(color: false, showID: true)] string showButtonLabelKey = default;
    [SerializeField, LocalizedTextKey(color: false, showID: true)] string hideButtonLabelKey = default;
    [SerializeField] Transform                      hideInformation      = default;
    [SerializeField] TMP_Text                       hideInformationLabel = default;
    /// <summary>
    /// Background slots matched to draft cards by index in SetCardDraftBgItems; slots beyond the
    /// number of active cards are hidden.
    /// </summary>
    [SerializeField] List<CardDraftBgItem>          cardDraftBgItems     = new();

    CardStatistics                                  cardStatistics       = default;
    /// <summary>
    /// Set by Setup and cleared right after it fires in ApplyDraft or SkipDraft, so a second pick
    /// or skip on the same setup invokes nothing.
    /// </summary>
    Action<GrantResult, CardData, CardUpgradeData>  cardChosenCallback   = default;
    MonsterManager                                  monsterManager       = default;
    HeroManager                                     heroManager          = default;
    RelicManager                                    relicManager         = default;

    /// <summary>
    /// The hand card being upgraded, or null after the CardData-list Setup; ApplyDraft uses it to
    /// decide whether a hand card is moved out and which time scale the new card uses.
    /// </summary>
    CardState                                       elixirInProgress     = default;

    protected override float animateInDurationMultiplier => timing.mixAnimateInDurationMultiplier;

    protected override void Initialize()
    {
        // Skipping is turned off before base.Initialize runs, so the base initialization already
        // sees it off.
        canSkip = false;
        base.Initialize();
    }

    public override void NewProviderAvailable(IProvider provider)
    {
        base.NewProviderAvailable(provider);

        // Setup calls relicManager without a null check, so the managers must be mapped from a
        // provider before either Setup runs.
        DepInjector.MapProvider(provider, ref monsterManager);
        DepInjector.MapProvider(provider, ref heroManager);
        DepInjector.MapProvider(provider, ref relicManager);
        DepInjector.MapProvider(provider, ref cardStatistics);
    }

    public override void ProviderRemoved(IProvider removeProvider)
    {
        base.ProviderRemoved(removeProvider);

        // Mirrors NewProviderAvailable so references held from a removed provider are dropped.
        DepInjector.UnmapProvider(removeProvider, ref monsterManager);
        DepInjector.UnmapProvider(removeProvider, ref heroManager);
        DepInjector.UnmapProvider(removeProvider, ref relicManager);
        DepInjector.UnmapProvider(removeProvider, ref cardStatistics);
    }

    /// <summary>
    /// Show the visible panel with the given potential upgrade choices.
    /// </summary>
    /// <param name="card"> The card in hand that we're upgrading. </param>
    /// <param name="potentialUpgrades"> The potential upgrades to show. Each will be applied to an instance of the card. </param>
    /// <param name="configurationData"> The configuration for this level of infusion. </param>
    /// <param name="title"> The title to show on this draft screen. </param>
    /// <param name="setCardChosenCallback"> Called when the player has picked a card. </param>
    public void Setup (CardState card, List<CardUpgradeData> potentialUpgrades, ElixirConfigurationData configurationData, string title, Action<GrantResult, CardData, CardUpgradeData> setCardChosenCallback = default)
    {
        this.cardChosenCallback = setCardChosenCallback;
        this.elixirInProgress = card;

        // The title is written only when a header label is present.
        if (headerLabel.OrNull() is TMP_Text headerText)
        {
            headerText.SetTextSafe(title);
        }

        itemLayout.EnableLayoutGroup();

        List<CardUI.StateParams> cardStateParams = new();
        // The card's data is looked up once; every preview below starts from it.
        var cardData = allGameManagers.GetAllGameData().FindCardData(card.GetCardDataID());

        foreach (var upgrade in potentialUpgrades)
        {
            // Each candidate gets its own CardState: the hand card's permanent and then temporary
            // modifiers are copied onto it, then the candidate upgrade is applied and its triggers
            // merged. With three candidates, three separate previews are built, each with the same
            // existing upgrades plus one different new one.
            var cardPreview = new CardState();
            cardPreview.Setup(cardData, saveManager);
            cardPreview.CopyPermanentUpgrades(card.GetCardStateModifiers(), allGameManagers.GetAllGameData(), saveManager, default);
            cardPreview.CopyTemporaryUpgrades(card.GetTemporaryCardStateModifiers(), allGameManagers.GetAllGameData(), saveManager, default);

            var upgradeState = new CardUpgradeState();
            upgradeState.Setup(upgrade);
            cardPreview.Upgrade(upgradeState, saveManager);
            cardPreview.MergeUpgradeTriggers(saveManager, upgradeState);

            // Relic modifiers are applied after the upgrade, and the body text is refreshed
            // afterwards so it reflects all of them.
            relicManager.ApplyCardStateModifiers(cardPreview);
            cardPreview.UpdateCardBodyText(saveManager);
            // upgradeData is stored with the view so ApplyDraft can read the chosen upgrade back
            // through GetCardUpgrade.
            cardStateParams.Add(new() {
                uiState = CardUI.CardUIState.FaceDown,
                cardState = cardPreview,
                cardStats = cardStatistics,
                monsterManager = monsterManager,
                heroManager = heroManager,
                relicManager = relicManager,
                saveManager = saveManager,
                masteryType = saveManager.GetMastery(cardData),
                displayCount = 1,
                upgradeData = upgrade,
            });
        }

        // With hideUnusedViews, views beyond the number of params are hidden, which is why only
        // active views are passed on below.
        var cardUIs = itemLayout.PopulateViewList(cardStateParams, hideUnusedViews : true, collection: selectablesCollection);

        FinishSetup(cardUIs.Where(ui => ui.gameObject.activeSelf).ToList<IDraftableUI>());

        foreach (var cardUI in cardUIs)
        {
            cardUI.SetTooltipSide(TooltipSide.Right);
        }

        // Content is shown on every Setup, even if the player hid it during an earlier draft.
        ShowContent(true);
    }

    public void Setup(List<CardData> cards, ElixirConfigurationData configurationData, string title, Action<GrantResult, CardData, CardUpgradeData> setCardChosenCallback = null)
    {
        this.cardChosenCallback = setCardChosenCallback;
        // Null marks this draft as adding a new card rather than upgrading a hand card; ApplyDraft
        // branches on it.
        this.elixirInProgress = null;

        if (headerLabel.OrNull() is TMP_Text headerText)
        {
            headerText.SetTextSafe(title);
        }

        itemLayout.EnableLayoutGroup();

        List<CardUI.StateParams> cardStateParams = new();
        // Each offered card is marked discovered in the metagame save as soon as it is shown,
        // whether or not it is picked.
        for (int i = 0; i < cards.Count(); i++) {
            var cardData = cards[i];
            saveManager.GetMetagameSave().MarkCardDiscovered(cardData);
            var cardPreview = new CardState(cardData, saveManager);
            // When the configuration has no base upgrade for a card, the preview stays unupgraded;
            // the out value is still stored as upgradeData below.
            if (configurationData.TryGetBaseUpgradeForElixir(cardData, out CardUpgradeData baseConfigurationUpgrade)) {
                var upgradeState = new CardUpgradeState();
                upgradeState.Setup(baseConfigurationUpgrade);
                cardPreview.Upgrade(upgradeState, saveManager);
            }
            relicManager.ApplyCardStateModifiers(cardPreview);
            cardStateParams.Add(new() {
                uiState = CardUI.CardUIState.FaceDown,
                cardState = cardPreview,
                cardStats = cardStatistics,
                monsterManager = monsterManager,
                heroManager = heroManager,
                relicManager = relicManager,
                saveManager = saveManager,
                masteryType = saveManager.GetMastery(cardData),
                displayCount = 1,
                upgradeData = baseConfigurationUpgrade,
            });
        }

        var cardUIs = itemLayout.PopulateViewList(cardStateParams, hideUnusedViews : true, collection: selectablesCollection);

        // Background slots are set from the active views, so their count matches the cards shown.
        SetCardDraftBgItems(cardUIs.Where(ui => ui.gameObject.activeSelf).ToList<IDraftableUI>());

        FinishSetup(cardUIs.Where(ui => ui.gameObject.activeSelf).ToList<IDraftableUI>());

        foreach (var cardUI in cardUIs)
        {
            cardUI.SetTooltipSide(TooltipSide.Right);
        }

        ShowContent(true);
    }

    public override ScreenName GetScreenName() => ScreenName.Elixir;
    /// <summary>
    /// Registration also waits until assetLoadingManager is available.
    /// </summary>
    protected override bool CanRegister() => base.CanRegister() && assetLoadingManager != null;

    protected override void ApplyDraft(IDraftableUI draftedItem)
    {
        ((CardUI)draftedItem).SetEdgeFxActive(CardUI.EdgeHighlight.Off);

        base.ApplyDraft(draftedItem);

        var cardState = ((CardUI)draftedItem).GetCardState();
        var upgradeData = ((CardUI)draftedItem).GetCardUpgrade();

        // Stays null when saveManager is missing; then nothing is added to the hand, no analytics
        // or replay entry is recorded, and the callback receives null card data.
        CardData upgradedCardData = null;

        if (saveManager != null)
        {
            // The new card's data is looked up from the preview's ID, and the preview, which
            // carries the drafted upgrade, is passed as copyModifiersFromCard.
            upgradedCardData = saveManager.GetAllGameData().FindCardData(cardState.GetCardDataID());
            var newStateModifiers = cardState.GetCardStateModifiers();
            CardManager.AddCardUpgradingInfo newCardUpgradeInfo = new() {
                copyModifiersFromCard = cardState
            };
            // remove the card in progress of being upgraded
            if (elixirInProgress != null) {
                // When upgrading a hand card, that card goes to the stand-by pile before the
                // upgraded copy is added; after the CardData-list Setup there is no hand card and
                // this step is skipped.
                cardManager.MoveToStandByPile(elixirInProgress, false, false, null, null, HandUI.DiscardEffect.None, false);
            }
            // speedup pick to upgrade time if its the base upgrade
            float localTimeScale = elixirInProgress == null ? timing.mixNewInfusionGenerationTimeScale : timing.mixInfusionUpgradeTimeScale;
            // add new upgraded card
            cardManager.AddCard(upgradedCardData, CardPile.HandPile, 1, 1, false, false, newCardUpgradeInfo, true, localTimeScale);

            // Rare cards play a distinct collect sound.
            soundManager.PlaySfx(upgradedCardData.GetRarity() == CollectableRarity.Rare ? "Collect_CardRare" : "Collect_Card", AudioSfxPriority.Normal);

            Log.Info(LogGroups.Gameplay, $"Drafted card {cardState.GetAssetName()}");

            AnalyticsTrackCardPick(upgradedCardData);
            ReplayRecordDraftChoice(draftedItem, upgradedCardData);
        }

        // The result uses the preview's ID and asset name with the source tag "ElixirDraft"; the
        // callback is cleared afterwards so it cannot fire again.
        cardChosenCallback?.Invoke(new GrantResult(cardState.GetCardDataID(), cardState.GetAssetName(), "ElixirDraft"), upgradedCardData, upgradeData);
        cardChosenCallback = default;
    }

    protected override int GetGoldForSkipping(BalanceData.GoldForSkippingRewardsData data)
    {
        // Skip gold comes from the card draft entry of the balance data.
        return GetGoldForSkippingOverride(data.cardDraft);
    }

    protected override void SkipDraft()
    {
        base.SkipDraft();

        // A skip reports null for the card data and the upgrade.
        cardChosenCallback?.Invoke(new GrantResult(null, null, "ElixirDraft"), null, null);
        cardChosenCallback = null;

        AnalyticsTrackCardPick(null);
        // A null draftedItem records choice index -1, which TryGetDraftChoiceUI maps back to the
        // skip button.
        ReplayRecordDraftChoice(draftedItem: null, cardChosen: null);
    }

    protected override void CreateFloatingReward(IDraftableUI draftedItem, Action callback)
    {
        // No floating reward is created; the callback runs at once so the draft flow continues.
        callback?.Invoke();
    }

    protected override void UpdateFocusedItem(IDraftableUI item)
    {
        base.UpdateFocusedItem(item);

        if (item is CardUI cardUI)
        {
            FocusCardInLayoutGroup(cardUI, itemLayout, CardTooltipContainer.LoreTooltipSetting.Preferences);
            // The edge highlight marks the focused card only in input modes that use navigation.
            if (InputManager.Inst.currentInputModeUsesNavigation)
            {
                cardUI.SetEdgeFxActive(CardUI.EdgeHighlight.Selected);
            }
        }
    }

    protected override void ResetFocusedItem()
    {
        // Focus and highlight are cleared on the previously focused card before the base reset
        // runs.
        if (previouslyFocusedItem is CardUI cardUI)
        {
            cardUI.ResetFocus();
            cardUI.SetEdgeFxActive(CardUI.EdgeHighlight.Off);
        }

        base.ResetFocusedItem();
    }

    void AnalyticsTrackCardPick(CardData cardChosen)
    {
        // Records the IDs of up to the first three offered cards, null for slots beyond the number
        // offered, and "None" as the selection on a skip.
        var idSelection = cardChosen != null ? cardChosen.GetAssetKey() : "None";
        if (saveManager == null)
        {
            Log.Warning(LogGroups.Analytics, $"AnalyticsTrackCardPick: cardChosen [{idSelection}] not tracked because saveManager is null");
            return;
        }

        Analytics.Track(new AnalyticsEvent.CardPickEvent(saveManager.GetCommonAnalyticsRunProperties())
        {
            string1 = draftItems.Count > 0 ? ((CardUI)draftItems[0]).GetCardState().GetID() : null,
            string2 = draftItems.Count > 1 ? ((CardUI)draftItems[1]).GetCardState().GetID() : null,
            string3 = draftItems.Count > 2 ? ((CardUI)draftItems[2]).GetCardState().GetID() : null,
            stringSelected1 = cardChosen != null ? cardChosen.GetID() : "None"
        });
    }

    void ReplayRecordDraftChoice(IDraftableUI draftedItem, CardData cardChosen)
    {
        // The index is the picked view's position in draftItems, or -1 for a skip; the assert
        // flags a picked view that is not in the list.
        var cardChosenIndex = draftedItem != null ? draftItems.IndexOf(draftedItem) : -1;
        Log.Assert(draftedItem == null || cardChosenIndex >= 0);
        // The card ID falls back to an empty string when no card was chosen.
        allGameManagers.GetReplayManager().RecordEntry(new ReplayEntryElixirDraftChoice(choiceIndex : cardChosenIndex, cardDataId : cardChosen?.GetID() ?? string.Empty));
    }

    /// <summary>
    /// Finds the UI a replayed choice should press. A negative index maps to the skip button;
    /// otherwise the index must exist and the card ID hash must equal the recorded hash, so a
    /// replay whose offered cards differ returns false rather than pressing another card. For
    /// example, index 1 with a hash matching draftItems[1]'s ID returns that card's selectable
    /// button.
    /// </summary>
    public bool TryGetDraftChoiceUI(int choiceIndex, byte cardDataIdHash, out MonoBehaviour draftChoiceUI)
    {
        if (choiceIndex < 0)
        {
            draftChoiceUI = skipButton;
            return true;
        }

        if (!draftItems.HasIndex(choiceIndex))
        {
            draftChoiceUI = default;
            return false;
        }

        var cardUI = (CardUI)(draftItems[choiceIndex]);
        // A view without a card state hashes the empty string.
        var cardUIIdHash = ReplayManager.HashString(cardUI?.GetCardState()?.GetID() ?? "");
        if (cardDataIdHash != cardUIIdHash)
        {
            draftChoiceUI = default;
            return false;
        }

        draftChoiceUI = cardUI?.SelectableUI as GameUISelectableButton;
        // Fails when the card's selectable is not a GameUISelectableButton.
        return draftChoiceUI != null;
    }

    private void SetCardDraftBgItems(List<IDraftableUI> cardDraftItems)
    {
        // Counts the shown slots for the resizer: with four background slots and three active
        // cards, three slots are shown and ApplyDimensions receives 3.
        var activeElements = 0;
        for (int i = 0; i < cardDraftBgItems.Count; i++)
        {
            var cardDraftBgItem = cardDraftBgItems[i];
            var cardUI = i < cardDraftItems.Count ? cardDraftItems[i] as CardUI : null;
            if (cardUI != null && cardUI.gameObject.activeSelf)
            {
                cardDraftBgItem.gameObject.SetActive(true);
                cardDraftBgItem.SetRarity(cardUI.GetCardState().GetRarity());
                activeElements++;
            }
            else
            {
                cardDraftBgItem.gameObject.SetActive(false);
            }
        }

        resizer.ApplyDimensions(activeElements, 0f);
    }

    public override bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
    {
        // The hide button is checked first and consumes its input by toggling the content.
        if (hideButton.TryTrigger(mapping, triggeredUI, triggeredMappingID, runHapticFeedback: false, playNavigationSounds: false))
        {
            bool shouldShowContent = !screenContentTransform.gameObject.activeSelf;
            ShowContent(shouldShowContent);
            return true;
        }

        // While the content is hidden, all other screen input is refused.
        return screenContentTransform.gameObject.activeSelf && base.ApplyScreenInput(mapping, triggeredUI, triggeredMappingID);
    }

    public void ShowContent(bool show)
    {
        // Returns without any change when the managers, hand UI, screen manager or tooltip manager
        // are missing, so the content keeps its previous state.
        if (allGameManagers == null)
            return;

        var handUI = allGameManagers.GetHandUI();
        if (handUI == null || screenManager == null || screenManager.TooltipManager == null)
        {
            return;
        }

        screenManager.TooltipManager.ClearTooltips();

        // Content and background toggle together, while the hide notice shows in the opposite
        // state and repeats the header text.
        screenContentTransform.gameObject.SetActive(show);
        backgroundTransform.gameObject.SetActive(show);
        hideInformation.gameObject.SetActive(!show);
        hideInformationLabel.SetText(headerLabel.text);
        var label = show ? hideButtonLabelKey : showButtonLabelKey;
        hideButtonLabel.SetText(label.Localize());

        // Interactable state is refreshed after the toggle; DoesBlockInteractions reports blocking
        // only while the content is active.
        screenManager.UpdateInteractable();

        // Every toggle removes hand card focus and leaves character view mode; when hiding under
        // navigation input, hand cards are refocused so they can be navigated.
        handUI.GetSelectionBehaviour().UnFocusCard();
        handUI.RequestExitViewCharactersMode();

        if (!show && InputManager.Inst.currentInputModeUsesNavigation)
        {
            handUI.RefocusCardsIfNoCardAnimating();
        }
    }

    public override bool DoesBlockInteractions()
    {
        // Blocks other interactions only while the content is visible, which lets the hand be used
        // while the draft is hidden.
        return screenContentTransform.gameObject.activeSelf;
    }

    public override IGameUIComponent GetDefaultGameUISelectable()
    {
        if (screenContentTransform.gameObject.activeSelf)
        {
            return base.GetDefaultGameUISelectable();
        }

        // Fall back to first card in hand
        var handUI = allGameManagers != null ? allGameManagers.GetHandUI() : null;
        // While hidden, the default selection is the first hand card, or the base default when the
        // hand is empty.
        if (handUI != null && handUI.GetCardUIsCount() > 0)
        {
            return handUI.GetCardUI(0).SelectableUI;
        }

        return base.GetDefaultGameUISelectable();
    }

    public override void SetScreenInteractable(bool setInteractable)
    {
        base.SetScreenInteractable(setInteractable);

        HandUI hand = allGameManagers != null ? allGameManagers.GetHandUI() : null;
        if (hand != null)
        {
            // Character view mode is exited whenever interactability changes.
            hand.RequestExitViewCharactersMode();
        }
    }
}
