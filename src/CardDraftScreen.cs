/*
 * Setup shows the offered CardStates face down through the shared item layout and marks only
 * active views as draftable. The ApplyDraft and SkipDraft overrides both end in ReportChoice,
 * which records the choice for replay and hands it to the callback given to Setup. relicManager
 * comes from the provider mapping and is used without a null check in Setup and SkipDraft, so it
 * must be mapped before either runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LansaLix;
using TMPro;

/// <summary>
/// Offers the cards of a card draft reward; picking one reports it, skipping reports null and pays
/// the skip gold, or the pyre health a relic asks for instead.
/// </summary>
public sealed class CardDraftScreen : DraftScreenBase
{
	private RelicManager relicManager;
	private Action<CardState> cardChosenCallback;

	public override void NewProviderAvailable(IProvider newProvider)
	{
		base.NewProviderAvailable(newProvider);
		// Keeps relicManager in step with the providers as they come and go.
		DepInjector.MapProvider(newProvider, ref relicManager);
	}

	public override void ProviderRemoved(IProvider removeProvider)
	{
		base.ProviderRemoved(removeProvider);
		DepInjector.UnmapProvider(removeProvider, ref relicManager);
	}

	public override ScreenName GetScreenName() => ScreenName.Draft;

	public void Setup(List<CardState> cards, string title, Action<CardState> setCardChosenCallback)
	{
		cardChosenCallback = setCardChosenCallback;
		if (headerLabel.OrNull() is TMP_Text headerText)
		{
			headerText.SetTextSafe(title);
		}
		itemLayout.EnableLayoutGroup();
		List<CardUI.StateParams> cardStateParams = cards.Select(card => new CardUI.StateParams
		{
			uiState = CardUI.CardUIState.FaceDown,
			cardState = card,
			relicManager = relicManager,
			saveManager = saveManager,
			masteryType = saveManager.GetMastery(saveManager.GetAllGameData().FindCardData(card.GetCardDataID())),
			displayCount = 1,
		}).ToList();
		// Views left inactive are filtered out below, so only views that show a card become
		// draftable.
		List<CardUI> cardUIs = itemLayout.PopulateViewList(cardStateParams, hideUnusedViews: true, collection: selectablesCollection);
		// Skipping stays available when no relic effect exists or when its HideSkipButton is
		// false; only an explicit true hides the skip button.
		canSkip = relicManager.GetRelicEffect<IModifyDraftSkipRelicEffect>()?.HideSkipButton != true;
		FinishSetup(cardUIs.Where(ui => ui.gameObject.activeSelf).ToList<IDraftableUI>());
	}

	protected override void ApplyDraft(IDraftableUI draftedItem)
	{
		base.ApplyDraft(draftedItem);
		ReportChoice(((CardUI)draftedItem).GetCardState());
	}

	protected override int GetGoldForSkipping(BalanceData.GoldForSkippingRewardsData data)
	{
		return GetGoldForSkippingOverride(data.cardDraft);
	}

	protected override void SkipDraft()
	{
		base.SkipDraft();
		IModifyDraftSkipRelicEffect skipEffect = relicManager.GetRelicEffect<IModifyDraftSkipRelicEffect>();
		if (skipEffect != null && skipEffect.CostsPyreHealthInsteadOfGold)
		{
			// Runs after base.SkipDraft. The cost is negated, so a cost of 5 passes -5 to
			// AdjustTowerHP.
			saveManager.AdjustTowerHP(-skipEffect.PyreHealthCostForSkipping);
		}
		ReportChoice(null);
	}

	private void ReportChoice(CardState chosen)
	{
		// The replay index is the chosen card's position among draftItems; a skip records -1 with
		// an empty ID.
		allGameManagers.GetReplayManager().RecordEntry(new ReplayEntryCardDraftChoice(chosen != null ? draftItems.FindIndex(item => ((CardUI)item).GetCardState() == chosen) : -1, chosen?.GetCardDataID() ?? string.Empty));
		Action<CardState> callback = cardChosenCallback;
		// Cleared before the call, so the callback from each Setup runs at most once even if
		// ReportChoice is reached again.
		cardChosenCallback = null;
		callback?.Invoke(chosen);
	}

	protected override void CreateFloatingReward(IDraftableUI draftedItem, Action callback)
	{
		// The deck's own card-added animation shows the pick, so the screen closes at once.
		callback?.Invoke();
	}
}
