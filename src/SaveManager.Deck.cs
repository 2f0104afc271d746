using System.Collections.Generic;
using LansaLix;
using LansaLix.Logging;

/// <summary>
/// The run's deck and relics. Every change to the deck is announced to the deck listeners (the
/// relic manager) with the new deck.
/// </summary>
public sealed partial class SaveManager
{
	private static readonly List<CardState> noCards = new List<CardState>();

	public List<CardState> GetDeckState()
	{
		return ActiveSaveData?.GetDeckState() ?? noCards;
	}

	public List<CardState> GetCachedDeckState()
	{
		return ActiveSaveData?.GetCachedDeckState() ?? noCards;
	}

	public List<CardState> GetGraftedCardStates()
	{
		return ActiveSaveData?.GetGraftedCardStates() ?? noCards;
	}

	public List<CardState> GetBoxedCardStates()
	{
		return ActiveSaveData?.GetBoxedCardStates() ?? noCards;
	}

	public int GetVisibleDeckCount()
	{
		return GetDeckState().Count;
	}

	public bool IsPresentInDeck(CardState cardState)
	{
		return GetDeckState().Contains(cardState);
	}

	/// <summary>
	/// Counts the deck's cards with this data ID or asset name.
	/// </summary>
	public int GetCardCount(string cardIdOrName)
	{
		int count = 0;
		foreach (CardState cardState in GetDeckState())
		{
			if (cardState.GetCardDataID() == cardIdOrName || cardState.GetAssetName() == cardIdOrName)
			{
				count++;
			}
		}
		return count;
	}

	/// <summary>
	/// Adds a new card of this data to the deck; modifiers (upgrades, merged cards) are copied
	/// onto it.
	/// </summary>
	public CardState AddCardToDeck(CardData cardData, CardStateModifiers modifiers = null, bool setupStartingUpgrades = true, bool showRewardAnimation = true)
	{
		if (ActiveSaveData == null || cardData == null)
		{
			return null;
		}
		CardState cardState = new CardState(cardData, this, setupStartingUpgrades);
		if (modifiers != null)
		{
			cardState.CopyPermanentUpgrades(modifiers, allGameData, this);
		}
		ActiveSaveData.GetDeckState().Add(cardState);
		pendingAddedCards.Add(cardState);
		MarkCardDiscovered(cardData);
		playerManager?.OnCardAdded(cardState);
		Log.Info(LogGroups.Gameplay, $"Added {cardData.name} to the deck");
		OnDeckChanged();
		if (showRewardAnimation)
		{
			ShowCardAddedAnimation(cardState);
		}
		return cardState;
	}

	public void RemoveCardFromDeck(CardState cardState)
	{
		if (ActiveSaveData == null || !ActiveSaveData.GetDeckState().Remove(cardState))
		{
			return;
		}
		pendingAddedCards.Remove(cardState);
		Log.Info(LogGroups.Gameplay, $"Removed {cardState.GetAssetName()} from the deck");
		cardRemovedSignal.Dispatch(cardState.GetID());
		OnDeckChanged();
	}

	/// <summary>
	/// Removes up to count cards picked on the given stream; champion cards are spared unless
	/// excludeChampion is false.
	/// </summary>
	public void RemoveRandomCardsFromDeck(int count, RngId rngId, bool excludeChampion)
	{
		List<CardState> candidates = new List<CardState>();
		foreach (CardState cardState in GetDeckState())
		{
			if (!excludeChampion || !cardState.IsChampionCard())
			{
				candidates.Add(cardState);
			}
		}
		for (int i = 0; i < count && candidates.Count > 0; i++)
		{
			int index = RandomManager.Range(0, candidates.Count, rngId);
			CardState removed = candidates[index];
			candidates.RemoveAt(index);
			RemoveCardFromDeck(removed);
		}
	}

	/// <summary>
	/// Keeps a grafted equipment card (out of the deck) and returns its index for the unit's
	/// modifiers.
	/// </summary>
	public int AddGraftedCardState(CardState cardState)
	{
		List<CardState> grafted = ActiveSaveData.GetGraftedCardStates();
		grafted.Add(cardState);
		return grafted.Count - 1;
	}

	/// <summary>
	/// A unit whose character comes with grafted equipment gets a real card for it, kept with the
	/// grafted cards, the first time it is needed. Returns the card grafted onto the unit, if any.
	/// </summary>
	public CardState SetupRealCardForGraftIfNecessary(CardState cardState)
	{
		if (cardState == null)
		{
			return null;
		}
		CardStateModifiers modifiers = cardState.GetCardStateModifiers();
		if (modifiers.GraftedEquipmentCardState != null)
		{
			return modifiers.GraftedEquipmentCardState;
		}
		CardData graftedEquipment = cardState.GetSpawnCharacterData()?.GetGraftedEquipment();
		if (graftedEquipment == null || ActiveSaveData == null)
		{
			return null;
		}
		CardState equipmentState = new CardState(graftedEquipment, this, false);
		int index = AddGraftedCardState(equipmentState);
		modifiers.GraftEquipment(index, this);
		return equipmentState;
	}

	public void ShowCardAddedAnimation(CardState cardState)
	{
		cardAddedSignal.Dispatch(cardState);
	}

	private void OnDeckChanged()
	{
		List<CardState> deck = GetDeckState();
		int visibleCount = GetVisibleDeckCount();
		deckNotifications.ForEach(listener => listener.DeckChangedNotification(deck, visibleCount));
		UpdateCardTraitsOnDeckChanged();
		saveGameChangedSignal?.Dispatch();
	}

	// Relics

	/// <summary>
	/// The relics the player collected in this run.
	/// </summary>
	public List<RelicState> GetCollectedRelics()
	{
		return ActiveSaveData?.GetBlessings() ?? new List<RelicState>();
	}

	public List<CovenantState> GetCovenants()
	{
		return ActiveSaveData?.GetCovenants() ?? new List<CovenantState>();
	}

	public List<MutatorState> GetMutators()
	{
		return ActiveSaveData?.GetMutators() ?? new List<MutatorState>();
	}

	public int GetMutatorCount()
	{
		return GetMutators().Count;
	}

	/// <summary>
	/// Every relic in play: those collected, the covenants, the mutators and the pyre heart's.
	/// </summary>
	public List<RelicState> GetAllRelics()
	{
		List<RelicState> relics = new List<RelicState>(GetCollectedRelics());
		relics.AddRange(GetCovenants());
		relics.AddRange(GetMutators());
		if (ActiveSaveData != null)
		{
			relics.AddRange(GetActiveSavePyreArtifactStates());
		}
		return relics;
	}

	/// <summary>
	/// Counts the collected relics with this data ID or asset name.
	/// </summary>
	public int GetRelicCount(string relicIdOrName)
	{
		int count = 0;
		foreach (RelicState relicState in GetCollectedRelics())
		{
			RelicData relicData = relicState.GetRelicData();
			if (relicState.GetRelicDataID() == relicIdOrName || (relicData != null && relicData.name == relicIdOrName))
			{
				count++;
			}
		}
		return count;
	}

	/// <summary>
	/// Adds a relic to the player's collection and tells the relic listeners.
	/// </summary>
	public RelicState AddRelic(RelicData relicData)
	{
		if (ActiveSaveData == null || relicData == null)
		{
			return null;
		}
		RelicState relicState = new RelicState(relicData, mutableRules);
		ActiveSaveData.GetBlessings().Add(relicState);
		MarkRelicDiscovered(relicData);
		Log.Info(LogGroups.Gameplay, $"Added relic {relicData.name}");
		RelicManager.RelicAdded.Dispatch(GetAllRelics(), relicState, Team.Type.Monsters, true);
		saveGameChangedSignal?.Dispatch();
		return relicState;
	}

	/// <summary>
	/// An enhancer is used up on the card it was applied to; it is recorded as found, not kept.
	/// </summary>
	public void AddEnhancer(RelicData enhancerData)
	{
		if (enhancerData == null)
		{
			return;
		}
		MarkRelicDiscovered(enhancerData);
		Log.Info(LogGroups.Gameplay, $"Applied enhancer {enhancerData.name}");
		saveGameChangedSignal?.Dispatch();
	}
}
