/*
 * Keeps one CardUI per card in the hand and answers hand queries from that list. Managers arrive
 * through DepInjector into fields that UpdateCardUI passes on to each CardUI, so card text can be
 * refreshed when game state changes. A hand selection takes two steps: ShowHandSelection stores
 * its parameters and restyles the cards, then ChooseHandSelectionCard clears them, restores the
 * cards and starts the chosen-card coroutine. Both removal paths clear the focus of the shared
 * CardSelectionBehaviour when the focused card goes.
 */
using System.Collections.Generic;
using LansaLix;
using LansaLix.Logging;
using UnityEngine;

/// <summary>
/// The cards in the player's hand, in the hand's order: one CardUI each, named after the card's
/// title. Cards come and go at once; nothing animates.
/// </summary>
public class HandUI : MonoBehaviour, IProvider, IClient
{
	public enum DiscardEffect
	{
		None,
		Default,
		Ephemeral,
		Exhausted,
		PlayedMonster,
		Purged,
	}

	public enum HandVFX
	{
		Frozen,
	}

	public enum DrawSource
	{
		Deck,
		Consume,
	}

	public enum HandState
	{
		Hidden,
		Shown,
	}

	[SerializeField]
	private CardUI cardUIPrefab;

	/// <summary>
	/// Newest card first, because DrawCard inserts at index 0: drawing A then B gives [B, A], so
	/// index 0 in RemoveCard and GetCardUI means B.
	/// </summary>
	private readonly List<CardUI> cardUIs = new List<CardUI>();
	private CardSelectionBehaviour selectionBehaviour;
	/// <summary>
	/// Non-null only between ShowHandSelection and ChooseHandSelectionCard; IsSelectingFromHand
	/// reads it.
	/// </summary>
	private HandSelectionUI.Params handSelection;

	private CardStatistics cardStatistics;
	private MonsterManager monsterManager;
	private HeroManager heroManager;
	private RelicManager relicManager;
	private SaveManager saveManager;
	private CardManager cardManager;

	public Signal discardAnimationSignal = new Signal();
	public Signal BehaviorStateChangedSignal = new Signal();

	public Vector3 CardUIScale => Vector3.one;

	public HandState CurrentState { get; private set; } = HandState.Shown;

	private void Awake()
	{
		// Created in Awake because RemoveCard, ClearCards and the focus methods use it without a
		// null check.
		selectionBehaviour = new CardSelectionBehaviour(this);
	}

	private void Start()
	{
		DepInjector.AddProvider(this);
	}

	private void OnDestroy()
	{
		DepInjector.Remove<HandUI>(this);
	}

	public void NewProviderAvailable(IProvider newProvider)
	{
		DepInjector.MapProvider(newProvider, ref cardStatistics);
		DepInjector.MapProvider(newProvider, ref monsterManager);
		DepInjector.MapProvider(newProvider, ref heroManager);
		DepInjector.MapProvider(newProvider, ref relicManager);
		DepInjector.MapProvider(newProvider, ref saveManager);
		DepInjector.MapProvider(newProvider, ref cardManager);
	}

	public void NewProviderFullyInstalled(IProvider newProvider)
	{
	}

	public void ProviderRemoved(IProvider removeProvider)
	{
		DepInjector.UnmapProvider(removeProvider, ref cardStatistics);
		DepInjector.UnmapProvider(removeProvider, ref monsterManager);
		DepInjector.UnmapProvider(removeProvider, ref heroManager);
		DepInjector.UnmapProvider(removeProvider, ref relicManager);
		DepInjector.UnmapProvider(removeProvider, ref saveManager);
		DepInjector.UnmapProvider(removeProvider, ref cardManager);
	}

	public CardSelectionBehaviour GetSelectionBehaviour()
	{
		return selectionBehaviour;
	}

	public List<CardUI> GetCardUIList()
	{
		// The live list, not a copy, so a caller that adds or removes entries changes the hand
		// itself.
		return cardUIs;
	}

	public int GetCardUIsCount()
	{
		return cardUIs.Count;
	}

	public CardUI GetCardUI(int index)
	{
		// An out-of-range index throws here, unlike RemoveCard, which ignores it.
		return cardUIs[index];
	}

	/// <summary>
	/// A new card at the start of the hand, as CardManager puts it into pileHand.
	/// </summary>
	public CardUI DrawCard(CardState cardState, float delay, bool instant = false, bool updateHand = true, DrawSource drawSource = DrawSource.Deck, CardState playedSourceCard = null, int cardDrawIndex = 1, int totalCardsDrawn = 1)
	{
		CardUI cardUI = Instantiate(cardUIPrefab, transform);
		cardUI.SetUIState(CardUI.CardUIState.Hand);
		cardUI.gameObject.SetActive(true);
		UpdateCardUI(cardUI, cardState, true, true);
		cardUIs.Insert(0, cardUI);
		return cardUI;
	}

	public void UpdateCardUI(CardUI cardUI, CardState cardState, bool cleanupTweens, bool resetJuice)
	{
		// Without a mapped save manager the card shows no mastery but is still drawn.
		CardUI.MasteryType mastery = saveManager != null ? saveManager.GetMastery(cardState) : CardUI.MasteryType.None;
		cardUI.ApplyStateToUI(cardState, cardStatistics, monsterManager, heroManager, relicManager, saveManager, mastery, cleanupTweens, resetJuice);
	}

	public void UpdateAllCardUIs()
	{
		foreach (CardUI cardUI in cardUIs)
		{
			// Each card is refreshed from its own current state; juice is kept (resetJuice false).
			UpdateCardUI(cardUI, cardUI.GetCardState(), true, false);
		}
	}

	public void RemoveCard(int index, bool wasPlayed, bool handDiscarded, DiscardEffect discardEffect, float effectDelay, CardState discardCard, bool triggeredByCard, SpawnPoint dropLocation = null)
	{
		if (index < 0 || index >= cardUIs.Count)
		{
			// An out-of-range index is ignored, so a stale index does nothing.
			return;
		}
		CardUI cardUI = cardUIs[index];
		cardUIs.RemoveAt(index);
		// Focus is dropped before the destroy so the selection behaviour doesn't keep a destroyed
		// card as its focus.
		if (selectionBehaviour.GetFocusedCard() == cardUI)
		{
			selectionBehaviour.UnFocusCard();
		}
		Destroy(cardUI.gameObject);
		// Fires once per removed card, also through MoveCardFromHandToDeck, but not from
		// ClearCards.
		discardAnimationSignal.Dispatch();
	}

	public void MoveCardFromHandToDeck(int handIndex)
	{
		RemoveCard(handIndex, false, false, DiscardEffect.None, 0f, null, false);
	}

	public void ClearCards()
	{
		foreach (CardUI cardUI in cardUIs)
		{
			Destroy(cardUI.gameObject);
		}
		cardUIs.Clear();
		selectionBehaviour.UnFocusCard();
	}

	public void RepositionCards(int skipIndex = -1, bool animate = false)
	{
	}

	public bool AreAnyCardsAnimating()
	{
		return false;
	}

	public bool IsDiscardAnimationPlayingForCardState(CardState cardState)
	{
		return false;
	}

	public Vector3 GetTransformedCardPosition(CardUI cardUI)
	{
		return cardUI.transform.position;
	}

	public Vector3 GetIntendedNewCardPosition()
	{
		return transform.position;
	}

	public void FocusCardFromHand(CardState cardState)
	{
		// Find gives null when no CardUI holds this state, and that null is what FocusCard
		// receives.
		selectionBehaviour.FocusCard(cardUIs.Find(c => c.GetCardState() == cardState));
	}

	public void RefocusCardsIfNoCardAnimating()
	{
		selectionBehaviour.FocusDefaultCard();
	}

	public void RequestExitViewCharactersMode()
	{
	}

	/// <summary>
	/// The units' stats can be pointed at unless a card waits for the unit it aims at.
	/// </summary>
	public bool ShouldCharacterStatsBeInteractable()
	{
		return !selectionBehaviour.FocusedCardNeedsTarget();
	}

	public void ShowCardsDrawnErrorMessage(CommonSelectionBehavior.SelectionError selectionError)
	{
		Log.Info(LogGroups.UI, $"Hand: {selectionError}");
	}

	/// <summary>
	/// The hand asks the player to choose a card (to discard or copy, say); the cards the filter
	/// callback picks out (returns true for) can't be chosen.
	/// </summary>
	public void ShowHandSelection(HandSelectionUI.Params parameters)
	{
		handSelection = parameters;
		foreach (CardUI cardUI in cardUIs)
		{
			// A card is eligible when there is no filter or the filter returns false; with
			// disableIneligibleCards false every card stays interactable either way.
			bool eligible = parameters.filterCallback == null || !parameters.filterCallback(cardUI.GetCardState());
			cardUI.EnableInteractivity(eligible || !parameters.disableIneligibleCards);
			cardUI.SetUIState(parameters.selectionHandState);
		}
	}

	public bool IsSelectingFromHand()
	{
		return handSelection != null;
	}

	/// <summary>
	/// The player's choice during a hand selection: the callback runs with the chosen card, then the
	/// hand goes back to normal.
	/// </summary>
	public void ChooseHandSelectionCard(CardUI cardUI)
	{
		// Needs an active selection from ShowHandSelection, since parameters is used below;
		// clearing the field first makes IsSelectingFromHand false while the callback runs.
		HandSelectionUI.Params parameters = handSelection;
		handSelection = null;
		foreach (CardUI other in cardUIs)
		{
			other.EnableInteractivity(true);
			other.SetUIState(CardUI.CardUIState.Hand);
		}
		// The coroutine runs on this component, so it stops if the hand's GameObject is destroyed
		// or deactivated.
		StartCoroutine(parameters.cardChosenCallback(cardUI.GetCardState(), cardManager));
	}
}
