/*
 * Keeps one battle's card piles and moves cards between them as they are drawn, played, discarded,
 * set aside, exhausted, added, restored or purged. The piles are the draw deck, hand, discard, a
 * discard buffer, exhausted, eaten, purged and a stand-by map. The draw pile's top is the end of
 * its list, while new hand cards go to index 0, and GetCardInHand uses a hand index to find the
 * card's UI. A play runs PlayCard → PlayAnyCard → a subscriber of OnCardPlayedCallback →
 * OnCardPlayed → DiscardCard → CheckStandByConditions, with card traits, relics and combat
 * triggers hooked in along the way. Managers that are not set in the inspector arrive through the
 * provider callbacks. Most pile changes end with DispatchCardPilesChangedSignal so that displayed
 * counts follow the lists.
 */
#define LANSALIX_LOGGING_ENABLED

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using LansaLix;
using LansaLix.Audio;
using LansaLix.Logging;
using UnityEngine;

/// <summary>
/// Gets its non-serialized managers as a provider client, and receives character and room-selection
/// notifications so that unit removals and room changes can return stand-by cards and refresh hand
/// UI.
/// </summary>
public sealed class CardManager : MonoBehaviour, ICharacterNotifications, IRoomSelectionNotifications, IProvider, IClient
{
    [SerializeField]
    private AllGameData allGameData;

    [SerializeField]
    private HandUI handUI;

    [SerializeField]
    private MonsterManager monsterManager;

    [SerializeField]
    private HeroManager heroManager;

    [SerializeField]
    private RoomManager roomManager;

    [SerializeField]
    private CombatManager combatManager;

    /// <summary>
    /// These references are filled by NewProviderAvailable and cleared by ProviderRemoved rather
    /// than set in the inspector, so any method that uses them needs the matching provider mapped
    /// first.
    /// </summary>
    private SaveManager saveManager;
    private SoundManager soundManager;
    private RelicManager relicManager;
    private GameVFXManager vfxManager;
    private GameScreen gameScreen;
    private CardStatistics cardStatistics;
    private PlayerManager playerManager;
    private AssetLoadingManager assetLoadingManager;
    private AllGameManagers allGameManagers;

    /// <summary>
    /// cardPlayedSignal fires near the end of OnCardPlayed. cardPilesChangedSignal carries the
    /// counts built in DispatchCardPilesChangedSignal. deckShuffledSignal passes true only for the
    /// shuffle in SetupCards.
    /// </summary>
    public LansaLix.Signal<CardState> cardPlayedSignal = new LansaLix.Signal<CardState>();
    public LansaLix.Signal<CardPileInformation> cardPilesChangedSignal = new LansaLix.Signal<CardPileInformation>();
    public LansaLix.Signal<bool> deckShuffledSignal = new LansaLix.Signal<bool>();
    public LansaLix.Signal<bool> handSelectionUIActive = new LansaLix.Signal<bool>();

    /// <summary>
    /// Holds hand cards added by TryAddCardStateImpl whose fly-in animation has not completed,
    /// together with their hidden UI. The animation's completion callback removes the entry and
    /// shows the card, so isAddingCardsToHand stays true while any such card is in flight.
    /// </summary>
    private Dictionary<CardState, CardUI> pendingAddedHandCards = new Dictionary<CardState, CardUI>();

    /// <summary>
    /// Draw pile. Index Count-1 is the top and is searched first when drawing; index 0 is the
    /// bottom, where MoveCardToBottomOfDeck puts cards.
    /// </summary>
    private List<CardState> pileDeck = new List<CardState>();
    /// <summary>
    /// Hand. Draws and additions insert at index 0, so the newest card has the lowest index.
    /// </summary>
    private List<CardState> pileHand = new List<CardState>();
    private List<CardState> pileDiscard = new List<CardState>();
    /// <summary>
    /// Cards that left the hand through RemoveCardFromHandUI without a whole-hand discard.
    /// DiscardCard later moves them into pileDiscard, and PurgeCard takes them out.
    /// </summary>
    private List<CardState> pileDiscardBuffer = new List<CardState>();
    /// <summary>
    /// Cards created during battle by AddCard or AddNonPermanentCardToDeck rather than added to the
    /// saved deck. ClearCards empties the list.
    /// </summary>
    private List<CardState> nonPermanentPile = new List<CardState>();

    /// <summary>
    /// OnCombatPhaseChange rotates these lists: entering the MonsterTurn phase copies this turn's
    /// plays into last turn's list and empties this turn's list.
    /// </summary>
    private List<CardState> cardsPlayedLastTurn = new List<CardState>();
    private List<CardState> cardsPlayedThisTurn = new List<CardState>();
    /// <summary>
    /// Cards held out of every pile, each mapped to the condition that decides when and where it
    /// returns. A null condition is never selected by CheckStandByConditions, so such a card stays
    /// until it is purged, restored or cleared.
    /// </summary>
    private Dictionary<CardState, RemoveFromStandByCondition> pileStandBy = new Dictionary<CardState, RemoveFromStandByCondition>();
    /// <summary>
    /// Guards CheckStandByConditions against re-entry. Its coroutine yields into triggers that can
    /// call back into it, and without this list the same card could be returned twice.
    /// </summary>
    private List<CardState> standbyCardsBeingProcessed = new List<CardState>();
    /// <summary>
    /// Only GetNextCardFromDeckToDraw skips these cards. A direct DrawSpecificCard call does not
    /// consult this list.
    /// </summary>
    private List<CardState> nonDrawableCards = new List<CardState>();
    /// <summary>
    /// Cards already inserted into the deck list whose add animation is still running.
    /// DispatchCardPilesChangedSignal subtracts them so the deck counter rises only when each card
    /// lands.
    /// </summary>
    private List<CardState> cardsBeingAdded = new List<CardState>();
    private List<CardState> exhaustedCards = new List<CardState>();

    private List<CardState> eatenCards = new List<CardState>();
    private List<CardState> purgedCards = new List<CardState>();
    /// <summary>
    /// Temporary upgrades waiting to be applied to the next cards drawn in DrawSpecificCard.
    /// OnCardPlayed withholds, restores and finally clears them around each play.
    /// </summary>
    private List<CardUpgradeState> nextDrawnTempCardUpgrades = new List<CardUpgradeState>();
    private CardState lastDrawnCard;
    /// <summary>
    /// Extra or fewer cards for the next DrawHand, added to its hand size. DrawHand,
    /// DrawDeploymentPhaseHand and OnScenarioCompleteReset set it back to 0.
    /// </summary>
    private int drawCountModifier;
    /// <summary>
    /// While drawingMultipleCards is true, DrawSpecificCard staggers animations using
    /// cardDrawIndexWhenDrawingMultipleCards, which counts the cards already drawn in the batch.
    /// </summary>
    private bool drawingMultipleCards;
    private int cardDrawIndexWhenDrawingMultipleCards;

    /// <summary>
    /// Scratch list shared by DrawChampions and DrawOpeningHand. It lets them iterate a snapshot
    /// while drawing removes cards from pileDeck.
    /// </summary>
    private List<CardState> toProcessCards = new List<CardState>();

    public Signal DrawCountModifierChangedSignal { get; } = new Signal();

    public bool isAddingCardsToHand
    {
        get { return this.pendingAddedHandCards.Count != 0; }
    }

    public event OnCardEffectResolvingEvent OnCardEffectResolving;
    public event OnCardPlayingEvent OnCardPlaying;
    public event OnCardPlayedEvent OnCardPlayedCallback;

    /// <summary>
    /// Registers this object as a provider and subscribes to hand discard animations, card movement
    /// animations and combat phase changes. OnDestroy removes these same listeners.
    /// </summary>
    private void Start()
    {
        DepInjector.AddProvider(this);

        this.handUI.discardAnimationSignal.AddListener(DispatchCardPilesChangedSignal);
        // Pile counts are refreshed whenever CardAnimator reports that a card movement animation
        // has started.
        CardAnimator.CardMovementAnimationStarted.AddListener(OnCardAddedAnimationFinished);
        this.combatManager.combatPhaseSignal.AddListener(this.OnCombatPhaseChange);
    }

    /// <summary>
    /// The null checks let teardown run when the other components are already gone. The energy
    /// listener is removed here because it is added in NewProviderAvailable rather than in Start.
    /// </summary>
    private void OnDestroy()
    {
        DepInjector.Remove(this);

        if (this.playerManager != null)
        {
            this.playerManager.energyChangedSignal.RemoveListener(this.HandleEnergyChanged);
        }

        if (this.handUI != null)
        {
            this.handUI.discardAnimationSignal.RemoveListener(DispatchCardPilesChangedSignal);
        }

        CardAnimator.CardMovementAnimationStarted.RemoveListener(OnCardAddedAnimationFinished);

        if (this.combatManager != null)
        {
            this.combatManager.combatPhaseSignal.RemoveListener(this.OnCombatPhaseChange);
        }
    }

    /// <summary>
    /// Called as each provider appears. Each MapProvider call fills the matching field when this
    /// provider supplies that type, and the returned flag is used only to attach the energy
    /// listener once a player manager is mapped.
    /// </summary>
    public void NewProviderAvailable(IProvider provider)
    {
        provider.MapProvider(ref this.saveManager);
        provider.MapProvider(ref this.soundManager);
        provider.MapProvider(ref this.relicManager);
        provider.MapProvider(ref this.vfxManager);
        provider.MapProvider(ref this.gameScreen);
        provider.MapProvider(ref this.cardStatistics);
        provider.MapProvider(ref this.assetLoadingManager);

        if (provider.MapProvider(ref this.playerManager))
        {
            this.playerManager.energyChangedSignal.AddListener(HandleEnergyChanged);
        }

        provider.MapProvider(ref this.allGameManagers);
    }

    public void NewProviderFullyInstalled(IProvider provider)
    {
    }

    /// <summary>
    /// Reverses NewProviderAvailable, clearing every field that the removed provider had supplied.
    /// </summary>
    public void ProviderRemoved(IProvider removeProvider)
    {
        removeProvider.UnmapProvider(ref this.saveManager);
        removeProvider.UnmapProvider(ref this.soundManager);
        removeProvider.UnmapProvider(ref this.relicManager);
        removeProvider.UnmapProvider(ref this.vfxManager);
        removeProvider.UnmapProvider(ref this.gameScreen);
        removeProvider.UnmapProvider(ref this.cardStatistics);
        removeProvider.UnmapProvider(ref this.assetLoadingManager);
        removeProvider.UnmapProvider(ref this.playerManager);
        removeProvider.UnmapProvider(ref this.allGameManagers);
    }

    /// <summary>
    /// Builds the battle deck from the saved deck state, shuffles it with the initial-shuffle flag,
    /// and may reorder it for the first-time scenario. Relic card-state modifiers are applied last,
    /// to the saved deck list.
    /// </summary>
    public void SetupCards()
    {
        this.cardsBeingAdded.Clear();

        this.saveManager.DeterminismLogSetupCards();

        List<CardState> deckState = this.saveManager.GetDeckState();
        Log.Assert(deckState != null, LogGroups.Gameplay, "Failure to setup cards.");

        for (int i = 0; i < deckState.Count; i++)
        {
            this.pileDeck.Add(deckState[i]);
            // The counts are dispatched after each added card, so listeners see the deck grow one
            // card at a time.
            this.DispatchCardPilesChangedSignal();
        }

        this.ShuffleDeck(true);

        // Runs only when the scenario's first-time flow has not been seen. Its listed cards are
        // moved to the top after the shuffle, so the shuffle cannot scatter them.
        if (!this.saveManager.GetHasSeenFtueScenario() && this.saveManager.HasCurrentScenario())
        {
            List<CardData> ftueCards = this.saveManager.GetCurrentScenarioData().GetFtueCardDrawData();
            if (ftueCards?.Count > 0)
            {
                this.FtueSortDeck(ftueCards);
            }
        }

        this.relicManager.ApplyCardStateModifiers(deckState);
    }

    /// <summary>
    /// Coroutine that yields each trait's OnTraitAddedToDeck in saved-deck order, card by card. It
    /// reads the saved deck rather than pileDeck.
    /// </summary>
    public IEnumerator ApplyInitialDeckTraits()
    {
        var deck = this.saveManager.GetDeckState();
        for (int i = 0; i < deck.Count; i++)
        {
            CardState card = deck[i];
            var traits = card.GetTraitStates();
            foreach (var trait in traits)
            {
                yield return trait.OnTraitAddedToDeck(this.allGameManagers.GetCoreManagers());
            }
        }
    }

    /// <summary>
    /// Scans from the bottom of the deck and draws the first card whose spawned character has the
    /// banner-unit subtype. It then lowers the draw modifier by one so the next DrawHand draws one
    /// fewer; with a hand size of 5, for example, the hand becomes the banner card plus 4.
    /// </summary>
    private void DrawChosenUnitCardInHand()
    {
        for (int i = 0; i < this.pileDeck.Count; i++)
        {
            CardState cardState = this.pileDeck[i];
            CharacterData characterData = cardState.GetSpawnCharacterData();
            if (characterData != null)
            {
                foreach (SubtypeData subtypeData in characterData.GetSubtypes())
                {
                    if (subtypeData.Key == "SubtypesData_BannerUnit")
                    {
                        DrawSpecificCard(cardState, false, HandUI.DrawSource.Deck);
                        AdjustDrawCountModifier(-1);

                        return;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Draws every champion, banner and deployable card from the deck into the hand, in that
    /// priority. Each card is placed in exactly one group, checked in that order, and cards in none
    /// of the groups stay in the deck.
    /// </summary>
    public void DrawDeploymentPhaseHand()
    {
        using (GenericPools.GetList<ValueTuple<int, CardState>>(out List<ValueTuple<int, CardState>> sortedList))
        {
            foreach (CardState state in this.pileDeck)
            {
                if (state.IsChampionCard())
                {
                    sortedList.Add(new ValueTuple<int, CardState>(0, state));
                }
                else if (this.IsBannerCard(state))
                {
                    sortedList.Add(new ValueTuple<int, CardState>(1, state));
                }
                else if (this.IsDeployableCard(state))
                {
                    sortedList.Add(new ValueTuple<int, CardState>(2, state));
                }
            }

            // List.Sort is not stable, so cards within the same priority group are not guaranteed
            // to keep their deck order.
            sortedList.Sort((first, second) =>
            {
                return first.Item1.CompareTo(second.Item1);
            });

            // Setting the flag makes each DrawSpecificCard call stagger its animation. The draw
            // modifier is then reset because this hand replaces the normal draw.
            drawingMultipleCards = true;
            foreach (var tuple in sortedList)
            {
                this.DrawSpecificCard(tuple.Item2, true);
            }
            drawingMultipleCards = false;
            drawCountModifier = 0;
        }
    }

    /// <summary>
    /// A card counts as a banner card when its spawned character lists the banner-unit subtype.
    /// Cards that spawn no character return false.
    /// </summary>
    public bool IsBannerCard(CardState card)
    {
        CharacterData characterData = card.GetSpawnCharacterData();
        if (characterData != null)
        {
            foreach (SubtypeData subtypeData in characterData.GetSubtypes())
            {
                if (subtypeData.Key == "SubtypesData_BannerUnit")
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// A card is deployable if a trait added by any of its upgrades, or any of its own trait
    /// states, asks to be drawn in the deployment phase. The upgrade traits are checked first, and
    /// the first match returns true.
    /// </summary>
    public bool IsDeployableCard(CardState card)
    {
        CardStateModifiers cardStateModifiers = card.GetCardStateModifiers();
        foreach (CardUpgradeState upgrade in cardStateModifiers.GetCardUpgrades())
        {
            foreach (CardTraitData trait in upgrade.GetTraitDataUpgrades())
            {
                if (trait.GetDrawInDeploymentPhase())
                {
                    return true;
                }
            }
        }
        
        foreach (CardTraitState trait in card.GetTraitStates())
        {
            if (trait.DrawOnDeploymentPhase)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Checks the card's spawned character and always treats it as on the Monsters team, so the
    /// all-subtypes relic effect can apply.
    /// </summary>
    public static bool DoesCardStatePassSubtypeCheck(CardState cardState, SubtypeData subtype, RelicManager relicManager)
    {
        return DoesCharacterPassSubtypeCheck(cardState.GetSpawnCharacterData(), subtype, Team.Type.Monsters, relicManager);
    }

    /// <summary>
    /// Checks the character data held in the effect's parameters, again as a Monsters-team
    /// character.
    /// </summary>
    public static bool DoesCardEffectPassSubtypeCheck(CardEffectState cardEffectState, SubtypeData subtype, RelicManager relicManager)
    {
        return DoesCharacterPassSubtypeCheck(cardEffectState.GetParamCharacterData(), subtype, Team.Type.Monsters, relicManager);
    }

    /// <summary>
    /// The check has four outcomes, taken in order. A null or "none" subtype always passes. A null
    /// character always fails. A Monsters-team character passes any subtype accepted by the
    /// all-subtypes relic effect. Otherwise the character must list the subtype.
    /// </summary>
    public static bool DoesCharacterPassSubtypeCheck(CharacterData characterData, SubtypeData subtype, Team.Type team, RelicManager relicManager)
    {
        if (subtype == null || subtype.IsNone)
        {
            return true;
        }

        if (characterData == null)
        {
            return false;
        }

        RelicEffectMonstersAreAllSubtypes monstersAreAllSubtypes;

        if (team == Team.Type.Monsters && relicManager.TryGetRelicEffect(out monstersAreAllSubtypes) && monstersAreAllSubtypes.IsValidSubtype(subtype))
        {
            return true;
        }

        return characterData.GetSubtypes().Contains(subtype);
    }

    /// <summary>
    /// Walks the pile from the top (end) down, calling each trait's pre-draw hook with the card
    /// that owns it.
    /// </summary>
    private void ApplyOnPreDrawTraits(List<CardState> cardPile)
    {
        for (int i = cardPile.Count - 1; i >= 0; i--)
        {
            CardState card = cardPile[i];
            List<CardTraitState> traits = card.GetTraitStates();
            foreach (var trait in traits)
            {
                trait.OnPreDrawingHand(card, this.allGameManagers.GetCoreManagers());
            }
        }
    }

    /// <summary>
    /// Walks the pile from the top down, calling each trait's draw hook. For the hand only, the
    /// index is raised by the count the hook returns. New hand cards go to index 0, so if a trait
    /// inserted that many cards, the walk carries on from the same card instead of revisiting
    /// shifted ones.
    /// </summary>
    private void ApplyOnDrawTraits(List<CardState> cardPile, bool isHandPile)
    {
        for (int i = cardPile.Count - 1; i >= 0; i--)
        {
            CardState card = cardPile[i];
            List<CardTraitState> traits = card.GetTraitStates();
            foreach (var trait in traits)
            {
                int addedDepth = trait.OnDrawingHand(card, this.allGameManagers.GetCoreManagers());
                if (isHandPile)
                {
                    i += addedDepth;
                }
            }
        }
    }

    /// <summary>
    /// Chooses the next card to draw without removing it from the deck. Magnetic cards come first,
    /// then the top card of the requested type, then the plain top card. The search skips
    /// non-drawable cards, and ignoreCard is skipped in the magnetic and plain searches. Returns
    /// null when the deck and discard are both empty.
    /// </summary>
    private CardState GetNextCardFromDeckToDraw(CardType cardType = CardType.Invalid, CardState ignoreCard = null)
    {
        if (this.pileDeck.Count <= 0)
        {
            // An empty deck swaps list objects with the discard and is then shuffled. Any caller
            // still holding a list from GetDrawPile or GetDiscardPile ends up holding the other
            // pile.
            List<CardState> tempPile = this.pileDeck;
            this.pileDeck = this.pileDiscard;
            this.pileDiscard = tempPile;

            this.ShuffleDeck();
            this.soundManager.PlaySfx("UI_PlayCardShuffle");
        }

        if (this.pileDeck.Count > 0)
        {
            // First check for magnetic cards.
            for (int i = this.pileDeck.Count - 1; i >= 0; --i)
            {
                var cardState = this.pileDeck[i];
                if (nonDrawableCards.Contains(cardState))
                    continue;
                if (cardState == ignoreCard)
                    continue;

                var traits = cardState.GetTraitStates();
                foreach (var cardTrait in traits)
                {
                    if (cardTrait is CardTraitMagneticState)
                    {
                        if (cardType == CardType.Invalid || cardState.GetCardType() == cardType)
                        {
                            return cardState;
                        }
                    }
                }
            }

            // Check for card type.
            if (cardType != CardType.Invalid)
            {
                for (int i = this.pileDeck.Count - 1; i >= 0; --i)
                {
                    if (this.pileDeck[i].GetCardType() == cardType)
                    {
                        if (!nonDrawableCards.Contains(this.pileDeck[i]))
                        {
                            return this.pileDeck[i];
                        }
                    }
                }
            }
            // Return the top card.
            else
            {
                for (int i = this.pileDeck.Count - 1; i >= 0; --i)
                {
                    CardState cardState = this.pileDeck[i];
                    if (nonDrawableCards.Contains(cardState))
                        continue;
                    if (cardState == ignoreCard)
                        continue;

                    return cardState;
                }
            }
        }

        // Reached only when both the deck and the discard were empty. DrawCards treats the null
        // result as nothing drawn and goes on looping.
        Log.Debug(LogGroups.Gameplay, "Tried to draw a card from the deck pile but the deck pile had 0 cards!");
        return null;
    }

    /// <summary>
    /// The discard is appended to the deck's end and the whole deck is reshuffled, so discarded
    /// cards can end up anywhere.
    /// </summary>
    public void ShuffleDiscardIntoDrawPile()
    {
        this.pileDeck.AddRange(this.pileDiscard);
        this.pileDiscard.Clear();
        this.ShuffleDeck();
    }

    /// <summary>
    /// Raises the shuffle signal before shuffling with the card-draw random stream, then gives
    /// every card's traits an OnDeckShuffled call. The trait calls are skipped while
    /// allGameManagers is not yet mapped.
    /// </summary>
    public void ShuffleDeck(bool initialShuffle = false)
    {
        this.deckShuffledSignal.Dispatch(initialShuffle);

        this.pileDeck.Shuffle(RngId.CardDraw);

        if (this.allGameManagers != null)
        {
            var coreManagers = this.allGameManagers.GetCoreManagers();

            // The traits iterate a pooled copy of the deck, so a trait that changes pileDeck
            // cannot break the enumeration.
            using (GenericPools.GetList(out List<CardState> cardStatesToProcess, this.pileDeck))
            {
                foreach (CardState cardState in cardStatesToProcess)
                {
                    foreach (var traitState in cardState.GetTraitStates())
                    {
                        traitState.OnDeckShuffled(cardState, coreManagers);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Moves the listed cards to the top in list order, with the first entry on top. For example,
    /// with 5 cards and i = 0, the match is removed and reinserted at 4 - 0 = 4, the end. With i =
    /// 1 the search stops one short of that card, and its match goes to 4 - 1 = 3, just below it. A
    /// listed card missing from the deck is skipped.
    /// </summary>
    public void FtueSortDeck(List<CardData> ftueCards)
    {
        for (int i = 0; i < ftueCards.Count; i++)
        {
            string cardId = ftueCards[i].GetID();
            for (int j = 0; j < this.pileDeck.Count - i; j++)
            {
                CardState cardState = this.pileDeck[j];
                if (cardState.GetCardDataID() == cardId)
                {
                    this.pileDeck.RemoveAt(j);
                    this.pileDeck.Insert(this.pileDeck.Count - i, cardState);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Collects the champion cards first, because DrawSpecificCard removes cards from pileDeck
    /// while this loop would be walking it. The result tells whether any champion was found, not
    /// whether each one fit in the hand.
    /// </summary>
    public bool DrawChampions()
    {
        this.toProcessCards.Clear();

        foreach (CardState card in this.pileDeck)
        {
            if (card.IsChampionCard())
            {
                this.toProcessCards.Add(card);
            }
        }

        foreach (CardState champCard in this.toProcessCards)
        {
            this.DrawSpecificCard(champCard);
        }

        int championCount = this.toProcessCards.Count;
        this.toProcessCards.Clear();

        return championCount > 0;
    }

    /// <summary>
    /// Listeners of DrawCountModifierChangedSignal are told after every change, including negative
    /// ones.
    /// </summary>
    public void AdjustDrawCountModifier(int amount)
    {
        this.drawCountModifier += amount;
        this.DrawCountModifierChangedSignal.Dispatch();
    }

    public int GetDrawCountModifier()
    {
        return this.drawCountModifier;
    }

    /// <summary>
    /// Marks a card as skipped or allowed by the deck search. The Contains check keeps the list
    /// free of duplicates.
    /// </summary>
    public void SetCardIsDrawable(CardState cardState, bool drawable)
    {
        if (drawable)
        {
            this.nonDrawableCards.Remove(cardState);
        }
        else
        {
            if (!this.nonDrawableCards.Contains(cardState))
            {
                this.nonDrawableCards.Add(cardState);
            }
        }
    }

    public void ShowCardsDrawnErrorMessage(CommonSelectionBehavior.SelectionError selectionError)
    {
        this.handUI.ShowCardsDrawnErrorMessage(selectionError);
    }

    /// <summary>
    /// Returns due stand-by cards first, so returned cards count in the pile sizes checked here.
    /// The error message is chosen by the first matching case: no cards anywhere, a hand already at
    /// its maximum, or fewer cards left than this draw wants. The last case only warns and still
    /// draws.
    /// </summary>
    public IEnumerator DrawHand(int handSize)
    {
        yield return this.CheckStandByConditions();
        int pileSize = this.pileDeck.Count + this.pileDiscard.Count;
        if (pileSize + this.pileHand.Count == 0)
        {
            ShowCardsDrawnErrorMessage(CommonSelectionBehavior.SelectionError.NoCardsDrawn);
        }
        else if (this.pileHand.Count == this.GetMaxHandSize())
        {
            ShowCardsDrawnErrorMessage(CommonSelectionBehavior.SelectionError.HandFull);
        }
        else
        {
            // For example, with a maximum of 10, 3 cards in hand, a hand size of 5, a modifier of
            // 0 and 4 cards left, the check compares 4 against min(7, 5) = 5, shows the low-cards
            // message and still draws.
            if (pileSize < Mathf.Min(this.GetMaxHandSize() - this.pileHand.Count, handSize + this.drawCountModifier))
            {
                ShowCardsDrawnErrorMessage(CommonSelectionBehavior.SelectionError.LowCardsDrawn);
            }

            // Pre-draw traits run on the hand, deck and discard before drawing, and draw traits
            // run on the same piles after it.
            this.ApplyOnPreDrawTraits(this.pileHand);
            this.ApplyOnPreDrawTraits(this.pileDeck);
            this.ApplyOnPreDrawTraits(this.pileDiscard);

            // The modifier can push the count below zero, so it is clamped at 0; a hand size of 5
            // with a modifier of -1 draws 4. The modifier is used up by this draw.
            this.DrawCards(Mathf.Max(0, handSize + this.drawCountModifier));
            this.drawCountModifier = 0;
            
            this.soundManager.PlaySfx("UI_PlayCardDeal");

            this.ApplyOnDrawTraits(this.pileHand, true);
            this.ApplyOnDrawTraits(this.pileDeck, false);
            this.ApplyOnDrawTraits(this.pileDiscard, false);
        }
    }

    /// <summary>
    /// maxDraw is the free room left in the hand. A played card still sitting in the hand counts as
    /// leaving, so it adds one slot: with a maximum of 10 and 8 in hand including playedCard,
    /// maxDraw is 3. The full-hand message appears only when more cards could be drawn than fit.
    /// </summary>
    public void DrawCards(int cardCount, CardState playedCard = null, CardType cardType = CardType.Invalid)
    {
        int pileSize = this.pileDeck.Count + this.pileDiscard.Count;
        int maxDraw = this.allGameData.GetBalanceData().GetMaxHandSize() - GetNumCardsInHand();

        if (playedCard != null && pileHand.Contains(playedCard))
        {
            maxDraw++;
        }

        if (Mathf.Min(cardCount, pileSize) > maxDraw)
        {
            ShowCardsDrawnErrorMessage(CommonSelectionBehavior.SelectionError.HandFull);
        }

        cardCount = Mathf.Min(cardCount, maxDraw);

        int drawnCards = 0;
        this.drawingMultipleCards = true;
        this.cardDrawIndexWhenDrawingMultipleCards = 0;

        // A drawn card whose IgnoreDrawCount is true does not use up a slot. Drawing 2 cards where
        // the first one ignores the count therefore takes 3 cards. The stagger index is wound back
        // as well, so the replacement reuses the ignored card's animation slot.
        for (int cardsDrawn = 0; cardsDrawn < cardCount; ++cardsDrawn)
        {
            if (drawnCards > cardCount)
            {
                return;
            }

            CardState drawCard = GetNextCardFromDeckToDraw(cardType, playedCard);

            if (drawCard != null)
            {
                // DrawSpecificCard returns false once the hand is full, so the rest of the batch
                // stops.
                if (!this.DrawSpecificCard(drawCard, true, HandUI.DrawSource.Deck, playedCard, 1, cardCount))
                {
                    break;
                }

                if (drawCard.IgnoreDrawCount())
                {
                    //we want to replace a card that was ignored, so we go down 1 count
                    cardsDrawn--;
                    this.cardDrawIndexWhenDrawingMultipleCards--;
                }
            }

        }
        this.drawingMultipleCards = false;
    }

    /// <summary>
    /// Gives every deck card's traits an OnPreOpeningHand call over a snapshot, then yields the
    /// pre-opening relic effects before drawing the opening hand through DrawHand.
    /// </summary>
    public IEnumerator DrawOpeningHand(int openingHandSize)
    {
        this.toProcessCards.Clear();
        this.toProcessCards.AddRange(this.pileDeck);

        for (int i = 0; i < this.toProcessCards.Count; ++i)
        {
            CardState cardState = this.toProcessCards[i];
            var cardTraitStates = cardState.GetTraitStates();
            for (int j = 0; j < cardTraitStates.Count; ++j)
            {
                cardTraitStates[j].OnPreOpeningHand(cardState, this.allGameManagers.GetCoreManagers());
            }
        }

        yield return this.relicManager.ApplyPreOpeningDrawRelicEffects();
        yield return DrawHand(openingHandSize);

        this.toProcessCards.Clear();
    }

    /// <summary>
    /// Index 0 is the bottom of the draw pile. Cards that are null or not in the deck are left
    /// alone.
    /// </summary>
    public void MoveCardToBottomOfDeck(CardState cardState)
    {
        if (cardState != null && this.pileDeck.Contains(cardState))
        {
            this.pileDeck.Remove(cardState);
            this.pileDeck.Insert(0, cardState);
        }
    }

    public int GetNumCardsInDeck()
    {
        return this.pileDeck.Count;
    }

    /// <summary>
    /// DeckPile and DeckPileTop both return the size of GetAllCards, which spans every pile. Any
    /// value not listed in the switch returns 0.
    /// </summary>
    public int GetCardCount(CardPile type)
    {
        using (GenericPools.GetList(out List<CardState> allCards))
        {
            switch (type)
            {
                case CardPile.DeckPile:
                    return this.GetAllCards(allCards).Count;
                case CardPile.DeckPileTop:
                    return this.GetAllCards(allCards).Count;
                case CardPile.HandPile:
                    return this.GetHand().Count;
                case CardPile.DiscardPile:
                    return this.GetDiscardPile().Count;
                case CardPile.ExhaustedPile:
                    return this.GetExhaustedPile().Count;
                default:
                    return 0;
            }
        }
    }

    /// <summary>
    /// Moves one card into the hand and runs the draw bookkeeping: statistics, pending temporary
    /// upgrades, hand UI, trait hooks, room modifiers and relics. Returns false, and changes
    /// nothing, when the hand is already full.
    /// </summary>
    public bool DrawSpecificCard(CardState drawCard, bool useEffectDelay = false, HandUI.DrawSource drawSource = HandUI.DrawSource.Deck, CardState playedSourceCard = null, int cardDrawIndex = 1, int totalCardsDrawn = 1)
    {
        if (!this.GetBelowHandSize())
        {
            ShowCardsDrawnErrorMessage(CommonSelectionBehavior.SelectionError.HandFull);
            return false;
        }

        // During a batch draw, the delay is the card's position in the batch times the balance
        // delay. The third card, at index 2 with a delay of 0.1, waits 0.2 seconds. The batch
        // index also replaces the caller's cardDrawIndex.
        float delayDuration = 0;
        if (this.drawingMultipleCards && useEffectDelay)
        {
            float durationBetweenDraws = this.allGameData.GetBalanceData().GetAnimationTimingData().cardDrawAnimationDelay;
            delayDuration = this.cardDrawIndexWhenDrawingMultipleCards * durationBetweenDraws;
            cardDrawIndex = this.cardDrawIndexWhenDrawingMultipleCards;
            this.cardDrawIndexWhenDrawingMultipleCards++;
        }

        (this.pileDeck.Contains(drawCard) ? this.pileDeck : this.pileDiscard).Remove(drawCard);
        this.pileHand.Insert(0, drawCard);

        this.cardStatistics.IncrementStat(drawCard, CardStatistics.TrackedValueType.TimesDrawn);
        this.saveManager.IncrementRunStat(RunStat.StatType.CardsDrawn, 1);

        CardAnimator.DoClearRecentCardUpgrades.Dispatch();
        bool cardCanBeUpgraded = true;

        // process tmp card upgrades here
        foreach(CardUpgradeState upgrade in this.nextDrawnTempCardUpgrades)
        {
            if (playedSourceCard != null)
            {
                var traitStates = playedSourceCard.GetTraitStates();

                foreach (var traitState in traitStates)
                {
                    cardCanBeUpgraded = cardCanBeUpgraded && traitState.OnCardBeingUpgraded(drawCard, playedSourceCard, upgrade, this.allGameManagers.GetCoreManagers());
                }
            }

            var cardUpgradeTraitStates = drawCard.GetTraitStates();
            foreach (var traitState in cardUpgradeTraitStates)
            {
                cardCanBeUpgraded = cardCanBeUpgraded && traitState.OnCardBeingUpgraded(drawCard, playedSourceCard, upgrade, this.allGameManagers.GetCoreManagers());
            }

            List<CardUpgradeMaskData> filters = upgrade.GetFilters();
            if (cardCanBeUpgraded && filters != null)
            {
                foreach (CardUpgradeMaskData filter in filters)
                {
                    if (!filter.FilterCard(drawCard, this.relicManager))
                    {
                        cardCanBeUpgraded = false;
                        break;
                    }
                }
            }

            if (cardCanBeUpgraded)
            {
                drawCard.GetTemporaryCardStateModifiers().AddUpgrade(upgrade);
            }
        }

        CardUI drawnCardUI = null;
        // A card that received upgrades is created in the hand with no delay but hidden and not
        // interactable. It stays that way until the recent-upgrade animations finish, when the
        // callback below shows and focuses it.
        if (cardCanBeUpgraded && this.nextDrawnTempCardUpgrades.Count > 0)
        {
            // add this card to the hand and update it after animations are done
            drawCard.UpdateCardBodyText();
            drawnCardUI = this.handUI.DrawCard(drawCard, 0f, true, true, drawSource, playedSourceCard, 1, 1);
            drawnCardUI.SetCardVisibleAndInteractable(false);
            handUI.RepositionCards(-1, true);
        }
        else
        {
            // otherwise draw it normally to the hand
            drawnCardUI = this.handUI.DrawCard(drawCard, delayDuration, drawSource: drawSource, playedSourceCard: playedSourceCard, cardDrawIndex: cardDrawIndex, totalCardsDrawn: totalCardsDrawn);
        }

        // Trait draw hooks run after the UI card exists.
        foreach (CardTraitState trait in drawCard.GetTraitStates())
        {
            trait.OnCardDrawn(drawCard, allGameManagers.GetCoreManagers());
        }

        //display our temp card upgrades
        if (cardCanBeUpgraded)
        {
            for (int i = 0; i < this.nextDrawnTempCardUpgrades.Count; ++i)
            {
                CardUpgradeState upgrade = this.nextDrawnTempCardUpgrades[i];
                drawCard.GetTemporaryCardStateModifiers().RemoveUpgrade(upgrade);

                CardAnimator.CardUpgradeAnimationInfo upgradeInfoToAnimate = new CardAnimator.CardUpgradeAnimationInfo(drawCard, upgrade, CardPile.DeckPile, CardPile.HandPile, 1, 1)
                {
                    cardUpgradedIndex = cardDrawIndex,
                    totalCardsUpgraded = totalCardsDrawn,
                    transformRetrieval = () =>
                    {
                        CardAnimator.CardTransformData cardTransformData = new CardAnimator.CardTransformData();
                        if (handUI != null && drawnCardUI != null)
                        {
                            cardTransformData.position = handUI.GetTransformedCardPosition(drawnCardUI);
                            cardTransformData.rotation = drawnCardUI.transform.localEulerAngles;
                            cardTransformData.scale = handUI.CardUIScale;
                        }
                        return cardTransformData;
                    }
                };
                CardAnimator.DoAddRecentCardUpgrade.Dispatch(upgradeInfoToAnimate);

                CardUpgradeState makeTmpUpgradeState = new CardUpgradeState();

                makeTmpUpgradeState.Setup(upgrade);

                makeTmpUpgradeState.SetAttackDamage(makeTmpUpgradeState.GetAttackDamage() * drawCard.GetMagicPowerMultiplierFromTraits());
                makeTmpUpgradeState.SetAdditionalHeal(makeTmpUpgradeState.GetAdditionalHeal() * drawCard.GetMagicPowerMultiplierFromTraits());

                drawCard.GetTemporaryCardStateModifiers().AddUpgrade(makeTmpUpgradeState);
            }
        }

        this.lastDrawnCard = drawCard;
        // Reports the draw to the selected room so that its modifiers can react to the card.
        this.roomManager.GetRoom(this.roomManager.GetSelectedRoom()).UpdateCardManagerRoomStateModifiers(drawCard, this, this.relicManager, IRoomStateCardManagerModifier.CardAction.Drawn);

        // The decision is captured now, because the upgrade list may be cleared before the
        // animation callback runs.
        bool doCallback = (cardCanBeUpgraded && this.nextDrawnTempCardUpgrades.Count > 0);
        CardAnimator.DoRecentCardUpgradeAnimations.Dispatch(() => {
            if (doCallback)
            {
                // show this card in the hand now that the upgrade animation is done
                drawnCardUI.SetCardVisibleAndInteractable(true, this.handUI);
                this.handUI.FocusCardFromHand(drawnCardUI.GetCardState());
            }
        }, this.handUI);

        

        // Drawn-card relic effects run before the pile counts are refreshed.
        this.relicManager.ApplyCardDrawnRelicEffects(drawCard);
        this.DispatchCardPilesChangedSignal();

        return true;
    }

    public int GetNumCardsInHand()
    {
        return this.pileHand.Count;
    }

    public int GetNumCardsInExhaustPile()
    {
        return this.exhaustedCards.Count;
    }

    public int GetNumCardsInEatenPile()
    {
        return this.eatenCards.Count;
    }

    /// <summary>
    /// Fills the caller's list with the hand, discard, draw, exhausted, eaten, purged, stand-by and
    /// buffer piles, in that order. Duplicates are removed, since a card can sit in the exhausted
    /// list and in stand-by at once. The list passed in is cleared first and is also the return
    /// value.
    /// </summary>
    public List<CardState> GetAllCards(List<CardState> allCards)
    {
        allCards.Clear();
        allCards.AddRange(this.GetHand());
        allCards.AddRange(this.GetDiscardPile());
        allCards.AddRange(this.GetDrawPile());
        allCards.AddRange(this.GetExhaustedPile());
        allCards.AddRange(this.GetEatenPile());
        allCards.AddRange(this.GetPurgedPile());
        this.GetStandbyPile(allCards, false);
        allCards.AddRange(this.GetDiscardBufferPile());
        allCards.RemoveDuplicates();

        return allCards;
    }

    /// <summary>
    /// Copy defaults to false.
    /// </summary>
    public List<CardState> GetHand(bool shouldCopy = false)
    {
        if (shouldCopy)
        {
            return new List<CardState>(this.pileHand);
        }

        return this.pileHand;
    }

    /// <summary>
    /// Copy defaults to false.
    /// </summary>
    public List<CardState> GetDrawPile(bool shouldCopy = false)
    {
        if (shouldCopy)
        {
            return new List<CardState>(this.pileDeck);
        }

        return this.pileDeck;
    }

    /// <summary>
    /// Copy defaults to false.
    /// </summary>
    public List<CardState> GetDiscardPile(bool shouldCopy = false)
    {
        if (shouldCopy)
        {
            return new List<CardState>(this.pileDiscard);
        }

        return this.pileDiscard;
    }

    /// <summary>
    /// Copy defaults to false.
    /// </summary>
    public List<CardState> GetDiscardBufferPile(bool shouldCopy = false)
    {
        if (shouldCopy)
        {
            return new List<CardState>(this.pileDiscardBuffer);
        }

        return this.pileDiscardBuffer;
    }

    /// <summary>
    /// Copy defaults to false.
    /// </summary>
    public List<CardState> GetExhaustedPile(bool shouldCopy = false)
    {
        if (shouldCopy)
        {
            return new List<CardState>(this.exhaustedCards);
        }

        return this.exhaustedCards;
    }

    /// <summary>
    /// Copy defaults to false.
    /// </summary>
    public List<CardState> GetEatenPile(bool shouldCopy = false)
    {
        if (shouldCopy)
        {
            return new List<CardState>(this.eatenCards);
        }

        return this.eatenCards;
    }

    public List<CardState> GetPurgedPile(bool shouldCopy = false)
    {
        if (shouldCopy)
        {
            return new List<CardState>(this.purgedCards);
        }

        return this.purgedCards;
    }

    /// <summary>
    /// With doClear set to false the stand-by cards are appended, which is how GetAllCards gathers
    /// them. Only the cards are handed out, not their conditions.
    /// </summary>
    public void GetStandbyPile(List<CardState> standbyCards, bool doClear)
    {
        if (doClear)
        {
            standbyCards.Clear();
        }

        foreach (var cs in this.pileStandBy)
        {
            standbyCards.Add(cs.Key);
        }
    }

    public CardState GetLastDrawnCard()
    {
        return this.lastDrawnCard;
    }

    /// <summary>
    /// Uses the list indexer, so an index outside the hand throws.
    /// </summary>
    public CardState GetHandCard(int index)
    {
        return this.pileHand[index];
    }

    /// <summary>
    /// A match needs a moon-phase trait whose integer parameter equals the phase's enum value.
    /// </summary>
    public bool HasCardTraitThatMatchesMoonPhase(PlayerManager.MoonPhase moonPhase)
    {
        var hand = this.GetHand();
        for (int i = 0; i < hand.Count; ++i)
        {
            var traits = hand[i].GetTraitStates();
            for (int j = 0; j < traits.Count; ++j)
            {
                if (traits[j] is IMoonPhaseCardTrait && traits[j].GetParamInt() == ((int)moonPhase))
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// True when any card in the hand has an effect that reports being affected by the moon phase.
    /// </summary>
    public bool HasCardEffectOnMoonPhase()
    {
        var hand = this.GetHand();
        for (int i = 0; i < hand.Count; ++i)
        {
            var cardEffects = hand[i].GetEffectStates();
            for (int j = 0; j < cardEffects.Count; ++j)
            {
                IMoonPhaseCardEffect moonPhaseCardTrait = cardEffects[j].GetCardEffect() as IMoonPhaseCardEffect;

                if (moonPhaseCardTrait != null && moonPhaseCardTrait.GetIsAffectedByMoonPhase(cardEffects[j]))
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Entering the MonsterTurn phase replaces last turn's plays with this turn's plays and starts
    /// a fresh list. Other phases leave both lists alone.
    /// </summary>
    private void OnCombatPhaseChange(CombatManager.Phase phase)
    {
        if (phase == CombatManager.Phase.MonsterTurn)
        {
            this.cardsPlayedLastTurn.Clear();
            foreach (CardState card in this.cardsPlayedThisTurn)
            {
                this.cardsPlayedLastTurn.Add(card);
            }
            this.cardsPlayedThisTurn.Clear();
        }
    }

    /// <summary>
    /// Compares by reference and returns -1 for null or for a card that is not in the hand.
    /// </summary>
    public int GetCardIndexInHand(CardState cardState)
    {
        if (cardState != null)
        {
            for (int i = 0; i < this.pileHand.Count; i++)
            {
                if (cardState == this.pileHand[i])
                {
                    return i;
                }
            }
        }

        return -1;
    }

    /// <summary>
    /// Returns the index of the lowest-index champion, or -1 when there is none.
    /// </summary>
    public int GetChampionIndexInHand()
    {
        for (int index = 0; index < this.pileHand.Count; index++)
        {
            if (this.pileHand[index].IsChampionCard())
            {
                return index;
            }
        }

        return -1;
    }

    public bool HasChampionInHand()
    {
        return GetChampionIndexInHand() > -1;
    }

    /// <summary>
    /// Returns the lowest hand index holding a card of the given type, or -1.
    /// </summary>
    public int GetFirstCardOfTypeInHand(CardType cardTypeToFind)
    {
        for (int index = 0; index < this.pileHand.Count; index++)
        {
            if (this.pileHand[index].GetCardType() == cardTypeToFind)
            {
                return index;
            }
        }

        return -1;
    }

    /// <summary>
    /// Looks up the UI card by the card's hand index. It returns null when the card is not in the
    /// hand or the UI list is shorter than that index.
    /// </summary>
    public CardUI GetCardInHand(CardState cardState)
    {
        int cardIndex = GetCardIndexInHand(cardState);
        if (cardIndex < 0 || cardIndex >= this.handUI.GetCardUIList().Count)
        {
            return null;
        }

        return this.handUI.GetCardUIList()[cardIndex];
    }

    /// <summary>
    /// Re-applies the card's state to its hand UI. Mastery falls back to None when saveManager has
    /// not been mapped. Cards that are not in the hand are ignored.
    /// </summary>
    public void RefreshCardInHand(CardState cardState, bool cleanupTweens = true, bool resetHandState = false, bool resetJuice = false)
    {
        CardUI cardUI = GetCardInHand(cardState);

        if (cardUI != null)
        {
            CardUI.MasteryType masteryData = this.saveManager?.GetMastery(cardState) ?? CardUI.MasteryType.None;

            if (resetHandState)
            {
                cardUI.SetUIState(CardUI.CardUIState.Hand);
            }

            cardUI.ApplyStateToUI(cardState, this.cardStatistics, this.monsterManager, this.heroManager, this.relicManager, this.saveManager, masteryData, cleanupTweens: cleanupTweens, resetJuice: resetJuice);
            this.handUI.UpdateCardUI(cardUI, cardState, true, true);
        }
    }

    public void RefreshHandCards(bool resetHandState = false, bool resetJuice = false)
    {
        this.GetHand().ForEach(card => {
            this.RefreshCardInHand(card, cleanupTweens: true, resetHandState, resetJuice);
        });
    }

    /// <summary>
    /// Valid indices run from 0 to the hand count minus one.
    /// </summary>
    public bool CanSelectCard(int index)
    {
        return index >= 0 && index < this.pileHand.Count;
    }

    /// <summary>
    /// An out-of-range index reports Invalid. Otherwise the full check runs with no teleporting
    /// character.
    /// </summary>
    public bool CanPlayHandCard(int cardIndex, int roomIndex, out CommonSelectionBehavior.SelectionError selectionError)
    {
        if (!CanSelectCard(cardIndex))
        {
            selectionError = CommonSelectionBehavior.SelectionError.Invalid;
            return false;
        }

        CardState playCard = GetHandCard(cardIndex);

        return CanPlayHandCard(playCard, roomIndex, null, out selectionError);
    }

    /// <summary>
    /// The checks run in order and the first failure sets the error: missing card or room, energy,
    /// train-room attachment on a pyre room, spawning or teleporting into a pyre room or a full
    /// room, effects not allowed in the pyre room, and finally each trait's own veto.
    /// </summary>
    public bool CanPlayHandCard(CardState playCard, int roomIndex, CharacterState teleportingCharacter, out CommonSelectionBehavior.SelectionError selectionError)
    {
        if (playCard == null)
        {
            selectionError = CommonSelectionBehavior.SelectionError.Invalid;
            return false;
        }

        RoomState roomState = this.roomManager.GetRoom(roomIndex);
        if (roomState == null)
        {
            selectionError = CommonSelectionBehavior.SelectionError.Invalid;
            return false;
        }

        // A card the player cannot afford still passes when a relic can pay its cost another way.
        bool cardAffordable = playCard.IsAffordable(this.playerManager.GetEnergy(), this.cardStatistics, this.monsterManager, this.relicManager, roomState);
        bool payCardWithoutOwnEnergyRelic = this.relicManager.HasPayCardCostWithoutEmberRelicEffect(playCard, roomState, cardAffordable, this.allGameManagers.GetCoreManagers());

        if (!cardAffordable && !payCardWithoutOwnEnergyRelic)
        {
            selectionError = CommonSelectionBehavior.SelectionError.InsufficientEnergy;
            return false;
        }

        if (playCard.IsTrainRoomAttachmentCard() && roomState.GetIsPyreRoom())
        {
            selectionError = CommonSelectionBehavior.SelectionError.TrainRoomRoomFurnace;
            return false;
        }

        bool isSpawnerSpell = playCard != null && playCard.IsSpawnerSpellEffectForRoom(roomState, this.allGameManagers.GetCoreManagers());
        if ((playCard.IsSpawnerCard() || playCard.IsTeleportCard()) || isSpawnerSpell)
        {
            if (roomState.GetIsPyreRoom())
            {
                selectionError = CommonSelectionBehavior.SelectionError.RoomFurnace;
                return false;
            }

            // A general teleport or spawner spell skips the capacity check. A character
            // teleporting within its own room skips the spawn-point check. A plain spawner of size
            // 2 therefore fails if the room would be at capacity after adding 2.
            int spawnSize = playCard.GetSize();
            bool isGeneralTeleport = (teleportingCharacter != null && playCard.IsTeleportCard()) || isSpawnerSpell;
            bool isSelfTeleport = teleportingCharacter != null && teleportingCharacter.GetCurrentRoomIndex() == roomState.GetRoomIndex();
            if ((!isGeneralTeleport && roomState.WillBeAtCapacity(Team.Type.Monsters, spawnSize)) || (!isSelfTeleport && roomState.IsAtMaxSpawnPointsInUse(Team.Type.Monsters)))
            {
                selectionError = CommonSelectionBehavior.SelectionError.RoomFull;
                return false;
            }
        }

        foreach (var effectState in playCard.GetEffectStates())
        {
            if (!effectState.GetCardEffect().CanPlayInEngineRoom && roomState.GetIsPyreRoom())
            {
                selectionError = CommonSelectionBehavior.SelectionError.Unplayable;
                return false;
            }
        }
        
        // Each trait writes its own error through the out parameter, and the method returns at the
        // first refusal.
        foreach (var cardTrait in playCard.GetTraitStates())
        {
            if (!cardTrait.GetIsPlayableFromHand(this, this.roomManager, out selectionError))
            {
                return false;
            }
        }

        selectionError = CommonSelectionBehavior.SelectionError.None;

        return true;
    }

    /// <summary>
    /// With exactly one card in the hand, the selection UI is skipped. The callback receives that
    /// card after the configured delay, or sooner if the wait is broken, and the hand is then
    /// repositioned.
    /// </summary>
    public IEnumerator SelectCardFromHand(HandSelectionUI.Params parameters)
    {
        //If only one card left in hand then apply card instantly
        if (pileHand.Count == 1)
        {
            yield return CoreUtil.WaitForSecondsOrBreak(parameters.instantApplyDelay);
            yield return parameters.cardChosenCallback(pileHand[0], this);

            this.handUI.RepositionCards(-1, true);
            yield break;
        }
        this.handUI.ShowHandSelection(parameters);
    }

    public CardStatistics GetCardStatistics()
    {
        return this.cardStatistics;
    }

    public bool GetBelowHandSize()
    {
        return GetNumCardsInHand() < this.allGameData.GetBalanceData().GetMaxHandSize();
    }

    public int GetMaxHandSize()
    {
        return this.allGameData.GetBalanceData().GetMaxHandSize();
    }

    public int GetStartingHandSize()
    {
        return this.saveManager.GetStartOfTurnCards();
    }

    /// <summary>
    /// Only cards in the hand, deck and discard receive the death hook. Cards in stand-by,
    /// exhausted, eaten or purged are not told.
    /// </summary>
    public void OnCharacterKilled(CharacterState killedUnit, SpawnPoint spawnPoint, ICoreGameManagers coreGameManagers)
    {
        void TriggerTraitsForOnCharacterKilled(IReadOnlyList<CardState> cards)
        {
            for (int cardIndex = 0; cardIndex < cards.Count; cardIndex++)
            {
                CardState card = cards[cardIndex];
                if (card != null)
                {
                    var traits = card.GetTraitStates();
                    for (int traitIndex = 0; traitIndex < traits.Count; traitIndex++)
                    {
                        traits[traitIndex].OnCharacterKilled(killedUnit, spawnPoint, coreGameManagers);
                    }
                }
            }
        }

        TriggerTraitsForOnCharacterKilled(this.pileHand);
        TriggerTraitsForOnCharacterKilled(this.pileDeck);
        TriggerTraitsForOnCharacterKilled(this.pileDiscard);
    }

    /// <summary>
    /// Plays the hand card at cardIndex. On success the card leaves the hand at once through
    /// RemoveCardFromHandUI, which puts it in the discard buffer, and the play is recorded for
    /// replay. On failure, lastSelectionError gets the failing effect's error, or Unplayable when
    /// none was given.
    /// </summary>
    public bool PlayCard(int cardIndex, SpawnPoint dropLocation, ref CommonSelectionBehavior.SelectionError lastSelectionError)
    {
        CardState playCard = this.pileHand[cardIndex];

        CommonSelectionBehavior.SelectionError selectionError;
        bool playCardResult = PlayAnyCard(playCard, out selectionError, dropLocation: dropLocation);
        if (playCardResult)
        {
            // Plays are collected only while the combat phase is MonsterTurn.
            if (this.combatManager.GetCombatPhase() == CombatManager.Phase.MonsterTurn)
            {
                this.cardsPlayedThisTurn.Add(playCard);
            }

            DiscardCardParams discardParams = new DiscardCardParams
            {
                discardCard = playCard,
                wasPlayed = true,
                dropLocation = dropLocation
            };

            // The discard-random relic effects run before the card leaves the hand.
            this.relicManager.InstantApplyOnDiscardRandomRelicEffects(discardParams);
            RemoveCardFromHandUI(discardParams);

            ReplayRecordPlayCard(cardIndex, playCard, dropLocation);
        }
        else
        {
            lastSelectionError = selectionError != CommonSelectionBehavior.SelectionError.None ? selectionError : CommonSelectionBehavior.SelectionError.Unplayable;

            if (lastSelectionError == CommonSelectionBehavior.SelectionError.InvalidTarget)
            {
                Log.Info(LogGroups.Engine, "CardManager.PlayCard: Triggered SelectionError.InvalidTarget");
            }
        }

        return playCardResult;
    }

    /// <summary>
    /// Validates and pays for any card, then hands resolution to the OnCardPlayedCallback
    /// subscriber. OnCardPlayed runs only when that subscriber invokes onEffectsFired. Returns
    /// false without paying when the card is unaffordable, with no relic to pay, or when its
    /// effects fail TestEffects.
    /// </summary>
    public bool PlayAnyCard(CardState cardState, out CommonSelectionBehavior.SelectionError lastFailedEffectError, CharacterState selfTarget = null, SpawnPoint dropLocation = null, bool ignoreCost = false, bool discardCard = true, bool fromDirectPlay = true, CharacterState characterThatActivatedAbility = null)
    {
        int selectedRoom = -1;
        RoomState roomState = null;

        // Only targetless and room-targeting cards resolve the selected room. Other cards use -1
        // and a null room state for cost and effect checks.
        if (cardState.GetTargetless() || cardState.GetTargetsRoom())
        {
            selectedRoom = this.roomManager.GetSelectedRoom();
            roomState = this.roomManager.GetRoom(selectedRoom);
        }

        bool cardAffordable = cardState.IsAffordable(this.playerManager.GetEnergy(), this.cardStatistics, this.monsterManager, this.relicManager, roomState);
        bool payCardWithoutOwnEnergyRelic = this.relicManager.HasPayCardCostWithoutEmberRelicEffect(cardState, roomState, cardAffordable, this.allGameManagers.GetCoreManagers());

        // TestEffects always runs, so lastFailedEffectError is set even for a card the player
        // cannot afford.
        bool isCardGoodToGo = this.combatManager.TestEffects(cardState.GetEffectStates(), selectedRoom, cardState, selfTarget, dropLocation, characterThatActivatedAbility, out lastFailedEffectError);

        if ((ignoreCost || cardAffordable || payCardWithoutOwnEnergyRelic) && isCardGoodToGo)
        {
            if (!ignoreCost)
            {
                if (payCardWithoutOwnEnergyRelic)
                {
                    this.relicManager.ApplyPayCardCostWithoutEmberRelicEffect(cardState, roomState, cardAffordable, this.allGameManagers.GetCoreManagers());
                    Log.Info(LogGroups.Gameplay, $"Played card {cardState.GetAssetName()} in room {selectedRoom} paid via RelicEffect");
                }
                else
                {
                    int cardCost = 0;
                    // A card that consumes all remaining energy costs the whole pool. With 3
                    // energy it costs 3, and that amount is also stored as the run stat for energy
                    // spent on such cards.
                    bool useAllEnergy = cardState.IsConsumeRemainingEnergyCostType();
                    if (useAllEnergy)
                    {
                        cardCost = playerManager.GetEnergy();
                    }
                    else
                    {
                        cardCost = cardState.GetCost(this.cardStatistics, this.monsterManager, this.relicManager, roomState);
                    }

                    cardState.SetLastPlayedCost(cardCost);
                    this.playerManager.RemoveEnergy(cardCost);

                    this.cardStatistics.UpdateCardPlayedCost(cardState, cardCost);

                    if (useAllEnergy)
                    {
                        this.saveManager.SetRunStat(RunStat.StatType.EmberSpentOnXCard, cardCost);
                    }

                    Log.Info(LogGroups.Gameplay, $"Played card {cardState.GetAssetName()} in room {selectedRoom} at a cost of {cardCost}");
                }
            }
            else
            {
                Log.Info(LogGroups.Gameplay, $"Played card {cardState.GetAssetName()} in room {selectedRoom} at no cost");
            }

            this.combatManager.SetLastAbilityActivatorCharacter(characterThatActivatedAbility);

            // Both events are raised with true here. OnCardPlayed raises OnCardEffectResolving
            // with false after the discard, and OnCardPlaying with false after the trigger queue
            // has run.
            this.OnCardEffectResolving?.Invoke(true, cardState);
            this.OnCardPlaying?.Invoke(true, cardState);

            characterThatActivatedAbility.OrNull()?.SetUnitAbilityResolving(true);

            this.OnCardPlayedCallback?.Invoke(
                cardState,
                selectedRoom,
                selfTarget,
                dropLocation,
                true,
                characterThatActivatedAbility,
                onPreEffectsFiredVfx: (CardEffectState effectState, CardEffectParams cardEffectParams) => OnCardPlayedVfx(cardState, roomState, effectState, cardEffectParams),
                onEffectsFired: (CharacterState characterSummoned, List<CharacterState> targets) => OnCardPlayed(cardState, selectedRoom, roomState, dropLocation, characterSummoned, targets, discardCard, fromDirectPlay, characterThatActivatedAbility, (CardEffectState effectState, CardEffectParams cardEffectParams) => OnCardPlayedVfx(cardState, roomState, effectState, cardEffectParams)));

            // At most one of these replay entries is written: the ability entry when a character
            // activated the card, or the indirect-play entry for a non-direct play with no
            // activator.
            ReplayRecordPlayAbility(characterThatActivatedAbility, cardState, dropLocation);
            ReplayRecordIndirectPlayCard(characterThatActivatedAbility, fromDirectPlay);

            // Unlock checks run whether or not the play succeeds.
            this.saveManager.CheckForNewUnlocks();

            return true;
        }

        this.saveManager.CheckForNewUnlocks();

        return false;
    }

    /// <summary>
    /// Plays the effect's VFX unless the effect plays its own, then the card's cast cue, or the
    /// generic card sound when there is no cast cue.
    /// </summary>
    private void OnCardPlayedVfx(CardState playCard, RoomState roomState, CardEffectState effectState, CardEffectParams cardEffectParams)
    {
        if (!effectState.GetCardEffect().DoesPlayVfxManually)
        {
            effectState.PlayEffectVfx(cardEffectParams, this.allGameManagers.GetCoreManagers(), roomState, this.vfxManager, this.saveManager.PreviewMode);
        }
        CoreSoundEffectData coreSoundEffectData = playCard.GetCoreSoundEffectData();
        if (coreSoundEffectData && coreSoundEffectData.HasCue("Cast"))
        {
            this.soundManager.PlaySfx("Cast", coreSoundEffectData);
        }
        else
        {
            this.soundManager.PlaySfx("UI_PlayCard");
        }
    }

    /// <summary>
    /// Runs every trait's pre-play hook, but holds corrupt-restricted traits back until all the
    /// others have finished.
    /// </summary>
    public IEnumerator OnPreviewPreCardPlayed(CardState playCard, int selectedRoom, RoomState roomState, SpawnPoint dropLocation, bool discardCard)
    {
        //run all non corrupt restrictions first
        foreach (var trait in playCard.GetTraitStates())
        {
            if (trait is CardTraitCorruptRestricted)
                continue;

            yield return trait.OnPreCardPlayed(playCard, this.allGameManagers.GetCoreManagers());
        }

        //then run corrupt restriction last
        foreach (var trait in playCard.GetTraitStates())
        {
            if (!(trait is CardTraitCorruptRestricted))
                continue;

            yield return trait.OnPreCardPlayed(playCard, this.allGameManagers.GetCoreManagers());
        }
    }

    /// <summary>
    /// Finishes a play after its effects have fired. It runs cast triggers, unit triggers for
    /// monsters then heroes, the card's OnCardPlayed traits, played-card relics and status
    /// removals, then discards the card when asked, refreshes enchantments and runs the trigger
    /// queue.
    /// </summary>
    private IEnumerator OnCardPlayed(CardState playCard, int selectedRoom, RoomState roomState, SpawnPoint dropLocation, CharacterState characterSummoned, List<CharacterState> targets, bool discardCard, bool fromDirectPlay, CharacterState characterThatActivatedAbility, CombatManager.ApplyPreEffectsVfxAction onPreEffectsFiredVfx)
    {
        CoreSoundEffectData coreSoundEffectData = playCard.GetCoreSoundEffectData();
        // The "Play" cue wins. The "UnitAbility" cue is used only for unit-ability cards that lack
        // it.
        if (coreSoundEffectData && coreSoundEffectData.HasCue("Play"))
        {
            this.soundManager.PlaySfx("Play", coreSoundEffectData);
        }
        else if (coreSoundEffectData && playCard.IsUnitAbility() && coreSoundEffectData.HasCue("UnitAbility"))
        {
            this.soundManager.PlaySfx("UnitAbility", coreSoundEffectData);
        }
        this.cardStatistics.IncrementStat(playCard, CardStatistics.TrackedValueType.TimesPlayed);
        // Pending next-draw upgrades are withheld while cast triggers, unit triggers, trait hooks
        // and relics run, restored just before the discard step, and cleared after it. Cards drawn
        // during the discard step therefore receive them, while draws in the earlier steps do not.
        List<CardUpgradeState> nextDrawnTempCardUpgradesCopy = null;
        if (this.nextDrawnTempCardUpgrades.Count > 0)
        {
            // we need to copy this value so it doesn't get cleared by the time we read it after card is discarded
            nextDrawnTempCardUpgradesCopy = new List<CardUpgradeState>(this.nextDrawnTempCardUpgrades);
            // Per use temporary card upgrades will be applied to the cards that are drawn when this card is played,
            // but will otherwise have no effect to the cards that are already in the deck when this
            // card is played.
            this.nextDrawnTempCardUpgrades.Clear();
        }

        yield return this.combatManager.ApplyCardTriggers(CardTriggerType.OnCast, playCard, false, -1, true, null, null, null, dropLocation, onPreEffectsFiredVfx);
        yield return FireUnitTriggersForCardPlayed(this.monsterManager, playCard, selectedRoom, null, characterThatActivatedAbility);
        yield return FireUnitTriggersForCardPlayed(this.heroManager, playCard, selectedRoom, null, characterThatActivatedAbility);

        // firstTarget is null when the play had no targets. It decides below whether an equipment
        // card goes to stand-by.
        DiscardCardParams discardParams = new DiscardCardParams
        {
            discardCard = playCard,
            wasPlayed = true,
            characterSummoned = characterSummoned,
            firstTarget = targets.Count > 0 ? targets[0] : null
        };

        List<CardTraitState> cardTraitStates = discardParams.discardCard.GetTraitStates();
        for (int i = 0; i < cardTraitStates.Count; i++)
        {
            yield return cardTraitStates[i].OnCardPlayed(discardParams.discardCard, this.allGameManagers.GetCoreManagers());
        }

        yield return this.relicManager.ApplyCardPlayedRelicEffects(playCard, selectedRoom, targets, fromDirectPlay);

        ProcessStatusEffectRemovalsAfterCardPlayed(this.monsterManager);
        ProcessStatusEffectRemovalsAfterCardPlayed(this.heroManager);

        if (nextDrawnTempCardUpgradesCopy != null)
        {
            this.nextDrawnTempCardUpgrades = nextDrawnTempCardUpgradesCopy;
        }
        if (discardCard)
        {
            yield return this.DiscardCard(discardParams, true);
        }

        this.nextDrawnTempCardUpgrades.Clear();

        this.cardPlayedSignal.Dispatch(playCard);

        this.OnCardEffectResolving?.Invoke(false, playCard);
        characterThatActivatedAbility.OrNull()?.SetUnitAbilityResolving(false);

        this.cardStatistics.ClearCardPlayedCost(playCard);
        this.roomManager.UpdateEnchantments();

        // Queued triggers finish before OnCardPlaying reports false, and the last-action damage
        // flags are cleared after that.
        yield return this.combatManager.RunTriggerQueue();
        this.OnCardPlaying?.Invoke(false, playCard);
        this.combatManager.ClearCharacterWasDamagedByLastAction();

        if (!this.combatManager.GetIsRunningCombat())
        {
            yield return new WaitWhile(delegate()
            {
                return true;
            });
        }
    }

    /// <summary>
    /// Removes every status effect that is marked for removal after a card play, on every character
    /// that is not destroyed, and clears each mark.
    /// </summary>
    private void ProcessStatusEffectRemovalsAfterCardPlayed(ICharacterManager charManager)
    {
        for (int i = 0; i < charManager.GetNumCharacters(); i++)
        {
            var removeParam = new CharacterState.RemoveStatusEffectParams();
            removeParam.showNotification = true;
            CharacterState cs = charManager.GetCharacter(i);
            if (!cs.IsDestroyed)
            {
                // Statuses are read into a pooled list, so removing them does not disturb the
                // loop.
                using (GenericPools.GetList(out List<CharacterState.StatusEffectStack> stackList))
                {
                    cs.GetStatusEffects(ref stackList);
                    foreach (var stack in stackList)
                    {
                        if (stack.State.GetMarkForRemovalAfterCardPlayed())
                        {
                            cs.RemoveStatusEffect(stack.State.GetStatusId());
                            stack.State.SetMarkForRemovalAfterCardPlayed(false);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Queues CardSpellPlayed, OnOwnAbilityActivated, CardMonsterPlayed and CardCorruptPlayed
    /// triggers on the manager's characters as the played card allows, then runs the queue. A null
    /// card ends the coroutine at once.
    /// </summary>
    public IEnumerator FireUnitTriggersForCardPlayed(ICharacterManager characterManager, CardState playedCard, int playedRoomIndex, List<CharacterState> overrideCharacterList = null, CharacterState characterThatActivatedAbility = null)
    {
        if (playedCard == null)
        {
            yield break;
        }

        // The local functions read charState, which the loop below reassigns for each character
        // before calling them.
        List<CharacterState> characterList = overrideCharacterList;
        CardState card = playedCard;
        CharacterState ace = characterThatActivatedAbility;
        CharacterState charState = null;

        // With an override list, the character must be alive, not destroyed and in the list.
        // Either way, it must have been in the room when the card was played.
        void TriggerCharacterForCardPlayed(int triggerCount = 1)
        {
            if (charState != null)
            {
                // does a character list override exist?
                if (characterList != null)
                {
                    if (!charState.IsDestroyed && charState.IsAlive && characterList.Contains(charState))
                    {
                        if (card.CharacterInRoomAtTimeOfCardPlay(charState))
                        {
                            this.combatManager.QueueTrigger(charState, CharacterTriggerData.Trigger.CardSpellPlayed, triggerCount: triggerCount);
                        }
                    }
                }
                else
                {
                    if (card.CharacterInRoomAtTimeOfCardPlay(charState))
                    {
                        this.combatManager.QueueTrigger(charState, CharacterTriggerData.Trigger.CardSpellPlayed, triggerCount: triggerCount);
                    }
                }
            }
        }

        // Only the character that activated the ability is queued. It must be alive and not
        // destroyed, and in the override list when one is given.
        void TriggerCharacterOnAbilityActivated()
        {
            if (charState != null)
            {
                if (!charState.IsDestroyed && charState.IsAlive)
                {
                    if (characterList != null)
                    {
                        if (characterList.Contains(charState) && charState == ace)
                        {
                            this.combatManager.QueueTrigger(charState, CharacterTriggerData.Trigger.OnOwnAbilityActivated);
                        }
                    }
                    else
                    {
                        if (charState == ace)
                        {
                            this.combatManager.QueueTrigger(charState, CharacterTriggerData.Trigger.OnOwnAbilityActivated);
                        }
                    }
                }
            }
        }

        // With an override list, membership replaces the room-at-play check. Without one, only the
        // room check applies.
        void TriggerCharacterForMonsterPlayed(int triggerCount = 1)
        {
            if (charState != null)
            {
                if (characterList != null)
                {
                    if (!charState.IsDestroyed && charState.IsAlive)
                    {
                        if (characterList.Contains(charState))
                        {
                            this.combatManager.QueueTrigger(charState, CharacterTriggerData.Trigger.CardMonsterPlayed, triggerCount: triggerCount);
                        }
                    }
                }
                else
                {
                    if (card.CharacterInRoomAtTimeOfCardPlay(charState))
                    {
                        this.combatManager.QueueTrigger(charState, CharacterTriggerData.Trigger.CardMonsterPlayed, triggerCount: triggerCount);
                    }
                }
            }
        }

        for (int i = 0; i < characterManager.GetNumCharacters(); ++i)
        {
            charState = characterManager.GetCharacter(i);
            switch (card.GetCardType())
            {
                case CardType.Spell:
                    if (card.IsUnitAbility())
                    {
                        TriggerCharacterOnAbilityActivated();

                        // A unit ability also counts as a spell play for everyone in the room, but
                        // only while the relic effect that lets unit abilities trigger incant is
                        // active.
                        if (this.relicManager.GetRelicEffect<RelicEffectIncantTriggeredByUnitAbilities>() != null)
                        {
                            TriggerCharacterForCardPlayed();
                        }

                        // The activating character damages itself with the relic's amount as a
                        // direct attack. The damage is yielded inside the loop, before later
                        // characters are visited.
                        if (charState == characterThatActivatedAbility)
                        {
                            RelicEffectDamageOnUnitAbility relicEffect = this.relicManager.GetRelicEffect<RelicEffectDamageOnUnitAbility>();
                            if (relicEffect != null)
                            {
                                CharacterState.ApplyDamageParams damageParams = new CharacterState.ApplyDamageParams()
                                {
                                    attacker = charState,
                                    damageType = Damage.Type.DirectAttack
                                };
                                yield return charState.ApplyDamage(relicEffect.DamageAmount, damageParams, this.playerManager, this.cardStatistics);
                            }
                        }
                    }
                    else
                    {
                        TriggerCharacterForCardPlayed();
                    }
                    break;

                case CardType.Monster:
                    if (CanCardTriggerRally(card))
                    {
                        TriggerCharacterForMonsterPlayed();
                    }

                    break;
                default:
                    break;
            }

            // A card with the corrupt trait queues a CardCorruptPlayed trigger on every character
            // that was in the room at play, whatever the card type.
            if (card.HasTrait(typeof(CardTraitCorruptState)) && card.CharacterInRoomAtTimeOfCardPlay(charState))
            {
                this.combatManager.QueueTrigger(charState, CharacterTriggerData.Trigger.CardCorruptPlayed);
            }
        }

        yield return this.combatManager.RunTriggerQueue();
    }

    /// <summary>
    /// Returns false only when the card spawns no character. Every other path returns true.
    /// </summary>
    private bool CanCardTriggerRally(CardState cardState)
    {
        CharacterData cardCharacterData = cardState.GetSpawnCharacterData();
        if (cardCharacterData == null)
        {
            return false;
        }

        if (this.relicManager.GetRelicEffect<RelicEffectMonstersAreAllSubtypes>() != null)
        {
            return true;
        }

        if (cardCharacterData.IsChampion())
        {
            return true;
        }

        return true;
    }

    /// <summary>
    /// Returns the rally count of the card's monster spawner effect, or 0 when it has none.
    /// </summary>
    private int GetCardRallyTriggerCount(CardState cardState)
    {
        if (cardState.TryGetCardEffectState(out ICardEffectMonsterSpawner monsterSpawner, out CardEffectState cardEffectState))
        {
            return monsterSpawner.GetCardRallyTriggerCount(cardEffectState);
        }

        return 0;
    }

    /// <summary>
    /// Returns stand-by cards whose condition now names a real pile, moving each into that pile and
    /// running its return hooks. A character narrows the check to its spawner card unless a card is
    /// given, and onlyCardToCheck narrows it to that card.
    /// </summary>
    private IEnumerator CheckStandByConditions(CharacterState character = null, CardState onlyCardToCheck = null)
    {
        using (GenericPools.GetList<CardState>(out List<CardState> standByCards))
        {
            if (character != null && onlyCardToCheck == null)
            {
                onlyCardToCheck = character.GetSpawnerCard();
            }

            // The due cards are collected before any are moved, because returning a card removes
            // it from pileStandBy, which cannot change while it is being enumerated.
            foreach (KeyValuePair<CardState, RemoveFromStandByCondition> kvp in this.pileStandBy)
            {
                if (onlyCardToCheck == null || onlyCardToCheck == kvp.Key)
                {
                    if (kvp.Value != null && kvp.Value.GetReturnLocation() != CardPile.KeepInStandBy)
                    {
                        standByCards.Add(kvp.Key);
                    }
                }
            }

            foreach (CardState cardState in standByCards)
            {
                // Skips cards that a nested call has already returned, or is still returning.
                if (this.pileStandBy.ContainsKey(cardState) && !this.standbyCardsBeingProcessed.Contains(cardState))
                {
                    this.standbyCardsBeingProcessed.Add(cardState);
                    HandUI.DrawSource drawSource = HandUI.DrawSource.Deck;
                    // The return location is read again here, so a condition whose answer changed
                    // since the collection step is decided by this later reading.
                    CardPile cardReturnLocation = this.pileStandBy[cardState].GetReturnLocation();

                    CardTraitGraftedEquipment graftedEquipmentTrait;
                    // Returning a grafted equipment card severs the graft and animates the card
                    // from the consume source.
                    if (cardState.TryGetTraitState(out graftedEquipmentTrait))
                    {
                        graftedEquipmentTrait.Severed = true;
                        drawSource = HandUI.DrawSource.Consume;
                    }

                    cardState.ClearRemoveFromStandByPileOverride();
                    // The card is removed from the exhausted list before any pile is added to, so
                    // a card that was both exhausted and in stand-by is not listed twice.
                    this.exhaustedCards.Remove(cardState);

                    if (cardReturnLocation == CardPile.DeckPile)
                    {
                        this.pileDeck.Add(cardState);
                    }
                    else if (cardReturnLocation == CardPile.DiscardPile)
                    {
                        this.pileDiscard.Add(cardState);
                    }
                    else if (cardReturnLocation == CardPile.ExhaustedPile)
                    {
                        this.exhaustedCards.Add(cardState);
                        this.cardStatistics.IncrementStat(cardState, CardStatistics.TrackedValueType.TimesExhausted);

                        // The exhaust card triggers and character triggers run except for
                        // equipment, and for monster cards returned because their character was
                        // removed.
                        if (cardState.GetCardType() != CardType.Equipment && (cardState.GetCardType() != CardType.Monster || character == null))
                        {
                            yield return this.combatManager.ApplyCardTriggers(CardTriggerType.OnExhausted, cardState, true, this.roomManager.GetSelectedRoom());
                            yield return this.RunCardExhaustedCharacterTriggers();

                            // If those triggers already took the card out of stand-by, it has been
                            // dealt with elsewhere, and the remaining return steps are skipped.
                            if (!this.pileStandBy.ContainsKey(cardState))
                            {
                                this.standbyCardsBeingProcessed.Remove(cardState);
                                continue;
                            }
                        }
                    }
                    else if (cardReturnLocation == CardPile.EatenPile)
                    {
                        this.eatenCards.Add(cardState);
                    }
                    else if (cardReturnLocation == CardPile.HandPile)
                    {
                        this.pileHand.Insert(0, cardState);
                        this.handUI.DrawCard(cardState, 0, false, false, drawSource);
                    }
                    else
                    {
                        // A location outside these cases leaves the card in no pile once it leaves
                        // stand-by.
                        Log.Error(LogGroups.Gameplay, $"Trying to return {cardState} to pile {cardReturnLocation}, which is invalid. Card will be lost.");
                    }

                    // The condition's return callback runs while the card is still a stand-by key,
                    // and the entry is removed after it.
                    yield return this.pileStandBy[cardState].OnReturned(cardState, cardReturnLocation, character);

                    this.pileStandBy.Remove(cardState);
                    this.relicManager.ApplyOnPostDiscardRelicEffects(cardState);
                    this.standbyCardsBeingProcessed.Remove(cardState);
                }
            }
            // Counts are dispatched whenever any card was collected, even if a guard later skipped
            // it.
            if (standByCards.Count > 0)
            {
                this.DispatchCardPilesChangedSignal();
            }
        }
    }

    /// <summary>
    /// Queues and runs the CardExhausted trigger on each hero and then each monster in the selected
    /// room, one character at a time.
    /// </summary>
    public IEnumerator RunCardExhaustedCharacterTriggers()
    {
        List<CharacterState> characters = new List<CharacterState>();
        this.heroManager.AddCharactersInRoomToList(characters, this.roomManager.GetSelectedRoom());
        this.monsterManager.AddCharactersInRoomToList(characters, this.roomManager.GetSelectedRoom());

        foreach (CharacterState character in characters)
        {
            yield return this.combatManager.QueueAndRunTrigger(character, CharacterTriggerData.Trigger.CardExhausted, null, true, true);
        }
    }

    /// <summary>
    /// Discards the hand from the highest index down. One params object is reused, and its delay
    /// grows by the balance delay each time, so with 0.1 the cards get 0, 0.1, 0.2 and so on. The
    /// selected room is then set again.
    /// </summary>
    public IEnumerator DiscardHand()
    {
        List<CardState> cardsInHand = GetHand();
        DiscardCardParams discardCardParams = new DiscardCardParams()
        {
            handDiscarded = true
        };

        int selectedRoom = this.roomManager.GetSelectedRoom();

        for (int cardIndex = cardsInHand.Count - 1; cardIndex >= 0; cardIndex--)
        {
            discardCardParams.discardCard = cardsInHand[cardIndex];
            yield return DiscardCard(discardCardParams);

            discardCardParams.effectDelay += this.allGameData.GetBalanceData().GetAnimationTimingData().handDiscardAnimationDelay;
        }

        yield return this.roomManager.GetRoomUI().SetSelectedRoom(selectedRoom, false);
    }

    /// <summary>
    /// Takes the card out of the hand and its UI. A whole-hand discard puts it straight into the
    /// discard pile and runs the post-discard relic effects. Any other removal puts it in the
    /// discard buffer once, with no duplicates.
    /// </summary>
    private void RemoveCardFromHandUI(DiscardCardParams discardCardParams, bool forceDiscardEffect = false)
    {
        // The index is read before any list changes, because RemoveAt and the UI removal below
        // both rely on it.
        int index = this.pileHand.IndexOf(discardCardParams.discardCard);

        if (discardCardParams.handDiscarded)
        {
            this.pileDiscard.Add(discardCardParams.discardCard);

            this.relicManager.ApplyOnPostDiscardRelicEffects(discardCardParams.discardCard);
        }
        else if (!this.pileDiscardBuffer.Contains(discardCardParams.discardCard))
        {
            this.pileDiscardBuffer.Add(discardCardParams.discardCard);
        }

        if (this.pileHand.Contains(discardCardParams.discardCard))
        {
            this.pileHand.RemoveAt(index);
            // The played-card discard effect is used only for played cards or when forced,
            // otherwise None. A non-Default override in the params wins over both.
            HandUI.DiscardEffect discardEffect = (discardCardParams.wasPlayed || forceDiscardEffect) ? discardCardParams.discardCard.GetDiscardEffectWhenPlayed(this.relicManager, discardCardParams.outSuppressTraitOnDiscard) : HandUI.DiscardEffect.None;
            if (discardCardParams.overrideDiscardEffect != HandUI.DiscardEffect.Default)
            {
                discardEffect = discardCardParams.overrideDiscardEffect;
            }
            this.handUI.RemoveCard(index, discardCardParams.wasPlayed, discardCardParams.handDiscarded, discardEffect, discardCardParams.effectDelay, discardCardParams.discardCard, discardCardParams.triggeredByCard, discardCardParams.dropLocation);
        }
    }

    /// <summary>
    /// Handles a card leaving play: statistics, discard and treasure triggers, relic discard
    /// effects, and moving played monsters, equipment and train-room attachments into stand-by. It
    /// finishes by running discard traits, room modifiers and a stand-by check. fromNaturalPlay
    /// marks a card that PlayCard has already taken out of the hand.
    /// </summary>
    public IEnumerator DiscardCard(DiscardCardParams discardCardParams, bool fromNaturalPlay = false)
    {
        bool hasEphemeralTrait = discardCardParams.discardCard.HasTrait(typeof(CardTraitEphemeral));

        // Cards with the infusion trait are not discarded at all.
        if (discardCardParams.discardCard.HasTrait(typeof(CardTraitInfusion)))
        {
            yield break;
        }

        // During a whole-hand discard, a non-ephemeral card with a trait that refuses discard
        // stays in the hand and nothing else happens. A frozen card also counts toward the
        // frozen-cards unlock. Other discards move the card from the buffer into the discard pile.
        if (discardCardParams.handDiscarded)
        {
            if (!hasEphemeralTrait)
            {
                // Do not discard the card if it has a non-discardable trait, e.g. frozen
                var traitStates = discardCardParams.discardCard.GetTraitStates();
                foreach (var traitState in traitStates)
                {
                    if (!traitState.GetIsDiscardable())
                    {
                        if (traitState.GetType() == typeof(CardTraitFreeze))
                        {
                            this.saveManager.IncrementTrackedValueForUnlocks(MetagameSaveData.TrackedValue.CardsFrozen);
                        }
                        yield break;
                    }
                }
            }
        }
        else
        {
            this.pileDiscardBuffer.Remove(discardCardParams.discardCard);
            this.pileDiscard.Add(discardCardParams.discardCard);
        }

        this.cardStatistics.IncrementStat(discardCardParams.discardCard, CardStatistics.TrackedValueType.TimesDiscarded);
        if (!discardCardParams.wasPlayed)
        {
            this.saveManager.IncrementTrackedValueForUnlocks(MetagameSaveData.TrackedValue.CardsDiscarded);
        }

        yield return this.combatManager.ApplyCardTriggers(CardTriggerType.OnDiscard, discardCardParams.discardCard, default, this.roomManager.GetSelectedRoom());

        // The treasure trigger fires only for cards that leave without being played and outside a
        // whole-hand discard.
        if (!discardCardParams.wasPlayed && !discardCardParams.handDiscarded)
        {
            yield return this.combatManager.ApplyCardTriggers(CardTriggerType.OnTreasure, discardCardParams.discardCard, default, this.roomManager.GetSelectedRoom());
        }

        yield return this.relicManager.ApplyOnDiscardRelicEffects(discardCardParams);

        this.relicManager.HandleDiscardModifierRelicEffects(discardCardParams.discardCard, discardCardParams);

        // A played monster card waits in stand-by until its summoned character dies or is eaten.
        // Its return also runs the monster-returned relic effects.
        if (discardCardParams.discardCard.IsMonsterCard() && discardCardParams.wasPlayed)
        {
            RemoveFromStandByCondition removeFromStandByCondition = new RemoveFromStandByCondition(() => { return CheckMonsterRemoveFromStandByCondition(discardCardParams.characterSummoned); }, OnMonsterCardReturned);            
            this.MoveToStandByPile(discardCardParams.discardCard, discardCardParams.wasPlayed, false, removeFromStandByCondition, discardCardParams);
        }

        // A played equipment card waits in stand-by until its first target is gone, but not when
        // that target was spawned in preview mode.
        if (discardCardParams.discardCard.GetCardType() == CardType.Equipment && discardCardParams.wasPlayed && discardCardParams.firstTarget != null && !discardCardParams.firstTarget.SpawnedInPreviewMode)
        {
            RemoveFromStandByCondition removeFromStandByCondition = new RemoveFromStandByCondition(() => { return CheckEquipmentRemoveFromStandByCondition(discardCardParams.firstTarget, discardCardParams.discardCard); });
            this.MoveToStandByPile(discardCardParams.discardCard, discardCardParams.wasPlayed, false, removeFromStandByCondition, discardCardParams);
        }

        // Played train-room attachments go to stand-by with no condition, so
        // CheckStandByConditions never returns them.
        if (discardCardParams.discardCard.GetCardType() == CardType.TrainRoomAttachment && discardCardParams.wasPlayed)
        {
            this.MoveToStandByPile(discardCardParams.discardCard, discardCardParams.wasPlayed);
        }
        else if (!this.pileStandBy.ContainsKey(discardCardParams.discardCard) && !fromNaturalPlay)
        {
            bool playCardForTreasure = discardCardParams.triggeredByCard && discardCardParams.discardCard.HasTrait(typeof(CardTraitTreasure));
            if (playCardForTreasure)
            {
                discardCardParams.wasPlayed = true;
            }

            RemoveCardFromHandUI(discardCardParams, hasEphemeralTrait);

            if (discardCardParams.triggeredByCard)
            {
                if (playCardForTreasure)
                {
                    yield return new WaitForSeconds(this.allGameData.GetBalanceData().GetAnimationTimingData().cardTreasureDiscardDelayDuration);
                }
                else
                {
                    yield return new WaitForSeconds(this.allGameData.GetBalanceData().GetAnimationTimingData().cardTriggerDiscardDelayDuration);
                }
            }
        }

        if (discardCardParams.wasPlayed)
        {
            discardCardParams.discardCard.IncrementPlayCount();
        }

        // A trait whose type matches outSuppressTraitOnDiscard skips its discard hook.
        IEnumerable<CardTraitState> cardTraitStates = discardCardParams.discardCard.GetTraitStates();
        foreach (var trait in cardTraitStates)
        {
            if (discardCardParams.outSuppressTraitOnDiscard == null || discardCardParams.outSuppressTraitOnDiscard != trait.GetType())
            {
                yield return trait.OnCardDiscarded(discardCardParams, this.allGameManagers.GetCoreManagers());
            }
        }

        this.roomManager.GetRoom(this.roomManager.GetSelectedRoom()).UpdateCardManagerRoomStateModifiers(discardCardParams.discardCard, this, this.relicManager, IRoomStateCardManagerModifier.CardAction.Discarded);
        discardCardParams.discardCard.OnCardDiscarded();

        // The stand-by check runs last, so a card that has just been set aside can be returned at
        // once if its condition is already met.
        yield return CheckStandByConditions();
        this.DispatchCardPilesChangedSignal();
    }

    /// <summary>
    /// Removes ephemeral cards from the hand UI with their played discard effect. They go to the
    /// discard buffer, not the discard pile, because no DiscardCard call follows here.
    /// </summary>
    public void RemoveEphemeralCardsFromHand()
    {
        List<CardState> hand = this.GetHand();
        for (int i = hand.Count - 1; i >= 0; i--)
        {
            CardState card = hand[i];
            if (card.HasTrait(typeof(CardTraitEphemeral)))
            {
                DiscardCardParams discardParams = new DiscardCardParams()
                {
                    discardCard = card,
                    handDiscarded = false,
                    wasPlayed = false
                };

                RemoveCardFromHandUI(discardParams, true);
            }
        }
    }

    /// <summary>
    /// Fires unplayed-card triggers for cards left in the hand. Card IDs listed in balance data
    /// resolve as a group: negative triggers on every copy, then positive ones, then one joint hide
    /// animation. Every other unplayed card resolves alone. In preview mode the triggers run but no
    /// card is hidden.
    /// </summary>
    public IEnumerator TriggerOnUnplayedCardsInHand(bool preview = false)
    {
        // processedMonsters starts out with every listed ID, whether or not the ID is in the hand,
        // so the one-by-one loop at the end skips all listed cards.
        using (GenericPools.GetList(out List<string> uniqueMatchingMonstersInHand, this.allGameData.GetBalanceData().GetCardsThatResolveSimultaneouslyOnUnplayed().Where(c => c != null).Select(c => c.GetID())))
        using (GenericPools.GetHashSet(out var processedMonsters, uniqueMatchingMonstersInHand))
        using (GenericPools.GetList(out List<CardState> cardsInHand, GetHand()))
        {
            BalanceData balanceData = this.allGameData.GetBalanceData();
            WaitForSeconds preDiscardReservePause = new WaitForSeconds(balanceData.GetAnimationTimingData().preDiscardReservePause);
            WaitForSeconds postDiscardReservePause = new WaitForSeconds(balanceData.GetAnimationTimingData().postDiscardReservePause);

            // A listed ID is skipped unless some card in the hand with that ID triggers on
            // unplayed.
            foreach (string uniqueMatchingMonsterInHand in uniqueMatchingMonstersInHand)
            {
                bool hasAtleastOneUniqueMatchInHand = false;

                foreach (CardState cardInHand in cardsInHand)
                {
                    if (!cardInHand.TriggersOnUnplayed() || cardInHand.GetCardDataID() != uniqueMatchingMonsterInHand)
                    {
                        continue;
                    }

                    hasAtleastOneUniqueMatchInHand = true;
                    break;
                }

                if (!hasAtleastOneUniqueMatchInHand)
                {
                    continue;
                }

                bool hasMultipleUniqueMatchInHand = false;
                bool hasNegativeUniqueMatchInHand = false;
                bool hasPositiveUniqueMatchInHand = false;

                // Only the first matching card sets the negative and positive flags. The loop
                // breaks after it either way, and those flags then decide the triggers for every
                // card with that ID.
                foreach (CardState cardInHand in cardsInHand)
                {
                    if (!cardInHand.TriggersOnUnplayed() || cardInHand.GetCardDataID() != uniqueMatchingMonsterInHand)
                    {
                        continue;
                    }

                    hasMultipleUniqueMatchInHand = true;
                    if (cardInHand.HasTriggerType(CardTriggerType.OnUnplayedNegative))
                    {
                        hasNegativeUniqueMatchInHand = true;
                    }

                    if (!cardInHand.HasTriggerType(CardTriggerType.OnUnplayedPositive))
                    {
                        break;
                    }

                    hasPositiveUniqueMatchInHand = true;
                    break;
                }

                if (!hasMultipleUniqueMatchInHand)
                {
                    continue;
                }

                if (hasNegativeUniqueMatchInHand)
                {
                    yield return preDiscardReservePause;
                    foreach (CardState cardInHand in cardsInHand)
                    {
                        if (!cardInHand.TriggersOnUnplayed() || cardInHand.GetCardDataID() != uniqueMatchingMonsterInHand)
                        {
                            continue;
                        }

                        yield return this.combatManager.ApplyCardTriggers(CardTriggerType.OnUnplayedNegative, cardInHand, default, this.roomManager.GetSelectedRoom());
                    }
                }
                if (hasPositiveUniqueMatchInHand)
                {
                    yield return preDiscardReservePause;
                    foreach (CardState cardInHand in cardsInHand)
                    {
                        if (!cardInHand.TriggersOnUnplayed() || cardInHand.GetCardDataID() != uniqueMatchingMonsterInHand)
                        {
                            continue;
                        }

                        yield return this.combatManager.ApplyCardTriggers(CardTriggerType.OnUnplayedPositive, cardInHand, default, this.roomManager.GetSelectedRoom());
                    }
                }

                if (preview)
                {
                    continue;
                }

                // The hide tweens of all matching cards are joined into one DOTween sequence so
                // they animate together. The reserve sound comes from the last matching card
                // found.
                var sequence = DOTween.Sequence();
                CoreSoundEffectData coreReserveSoundEffectData = null;

                foreach (CardState unplayedCard in cardsInHand)
                {
                    if (!unplayedCard.TriggersOnUnplayed() || unplayedCard.GetCardDataID() != uniqueMatchingMonsterInHand)
                    {
                        continue;
                    }

                    if (this.GetCardInHand(unplayedCard) == null)
                    {
                        continue;
                    }

                    Tween hideTween = this.GetCardInHand(unplayedCard).AnimatePlay(false);
                    sequence.Join(hideTween);

                    coreReserveSoundEffectData = unplayedCard.GetCoreSoundEffectData();
                }

                if (coreReserveSoundEffectData && coreReserveSoundEffectData.HasCue("Reserve"))
                {
                    this.soundManager.PlaySfx("Reserve", coreReserveSoundEffectData);
                }

                yield return sequence.WaitForCompletion();
                this.handUI.RepositionCards(animate: true);
            }

            // Each remaining unplayed card gets its negative then positive trigger, each wrapped
            // in the pre and post pauses, and is then hidden and the hand repositioned.
            foreach (CardState unplayedCard in cardsInHand)
            {
                if (!unplayedCard.TriggersOnUnplayed() || processedMonsters.Contains(unplayedCard.GetCardDataID()))
                {
                    continue;
                }

                if (unplayedCard.HasTriggerType(CardTriggerType.OnUnplayedNegative))
                {
                    yield return preDiscardReservePause;
                    yield return this.combatManager.ApplyCardTriggers(CardTriggerType.OnUnplayedNegative, unplayedCard, default, this.roomManager.GetSelectedRoom());
                    yield return postDiscardReservePause;
                }
                if (unplayedCard.HasTriggerType(CardTriggerType.OnUnplayedPositive))
                {
                    yield return preDiscardReservePause;
                    yield return this.combatManager.ApplyCardTriggers(CardTriggerType.OnUnplayedPositive, unplayedCard, default, this.roomManager.GetSelectedRoom());
                    yield return postDiscardReservePause;
                }

                if (preview)
                {
                    continue;
                }

                if (this.GetCardInHand(unplayedCard) == null)
                {
                    continue;
                }

                Tween hideTween = this.GetCardInHand(unplayedCard).AnimatePlay(false);
                CoreSoundEffectData coreReserveSoundEffectData = unplayedCard.GetCoreSoundEffectData();
                if (coreReserveSoundEffectData && coreReserveSoundEffectData.HasCue("Reserve"))
                {
                    this.soundManager.PlaySfx("Reserve", coreReserveSoundEffectData);
                }
                yield return hideTween.WaitForCompletion();
                this.handUI.RepositionCards(animate: true);

                continue;
            }
        }
    }

    /// <summary>
    /// Return callback for monster stand-by entries. It runs the monster-returned relic effects
    /// with the pile the card is going to.
    /// </summary>
    public IEnumerator OnMonsterCardReturned(CardState cardState, CardPile cardPile, CharacterState characterState)
    {
        yield return this.relicManager.ApplyOnMonsterCardReturnedRelicEffects(cardState, cardPile, characterState);
        yield break;
    }

    /// <summary>
    /// Stand-by condition for equipment. The card is due once its character is destroyed, or is
    /// dead or at 0 HP with no undying stacks and has finished dying. The return pile is the card's
    /// override if it has one, the hand for an unsevered graft (severing the spawner's graft), and
    /// otherwise exhausted. Until then it stays in stand-by.
    /// </summary>
    public CardPile CheckEquipmentRemoveFromStandByCondition(CharacterState character, CardState equipmentCard)
    {
        if (character.IsDestroyed || ((character.IsDead || character.GetHP() <= 0) && (character.GetStatusEffectStacks("undying") <= 0 && character.HasFinishedDying)))
        {
            if (equipmentCard.GetRemoveFromStandByPileOverride(out CardPile returnPile))
            {
                if (returnPile == CardPile.None)
                {
                    Log.Error(LogGroups.Gameplay, $"Card for {character} is trying to be returned to the {CardPile.None} pile! Coroutine stack:\n[{CoroutineController.CurrentExecuting?.PrintStack("|")}]");
                }
                return returnPile;
            }
            CardTraitGraftedEquipment graftedEquipmentTrait;
            if (equipmentCard.TryGetTraitState(out graftedEquipmentTrait) && !graftedEquipmentTrait.Severed)
            {
                if (character.GetSpawnerCard() != null)
                {
                    character.GetSpawnerCard().SeverGraft();
                }
                return CardPile.HandPile;
            }
            return CardPile.ExhaustedPile;

        }
        return CardPile.KeepInStandBy;
    }

    /// <summary>
    /// Stand-by condition for monster cards. It waits until the character is dead or at 0 HP and
    /// has either finished dying or was eaten. It then uses the spawner card's override pile, or
    /// exhausted, or eaten for an eaten character.
    /// </summary>
    public CardPile CheckMonsterRemoveFromStandByCondition(CharacterState character)
    {
        if (character.IsDead || character.GetHP() <= 0)
        {
            if (character.HasFinishedDying || character.GetWasKilledFromEaten())
            {
                CardState returnSpawner = character.GetSpawnerCard();
                if (returnSpawner != null)
                {
                    if (returnSpawner.GetRemoveFromStandByPileOverride(out CardPile returnPile))
                    {
                        if (returnPile == CardPile.None)
                        {
                            Log.Error(LogGroups.Gameplay, $"Card for {character} is trying to be returned to the {CardPile.None} pile! Coroutine stack:\n[{CoroutineController.CurrentExecuting?.PrintStack("|")}]");
                        }
                        return returnPile;
                    }
                }

                if (!character.GetWasKilledFromEaten())
                {
                    return CardPile.ExhaustedPile;
                }
                else
                {
                    return CardPile.EatenPile;
                }
            }
        }

        return CardPile.KeepInStandBy;
    }

    /// <summary>
    /// Pulls the card out of the deck, hand and discard and adds it to stand-by. It also removes
    /// the card from the hand UI and, when wasExhausted is set, lists it as exhausted and records
    /// the unlock stats.
    /// </summary>
    public void MoveToStandByPile(CardState cardState, bool wasPlayed, bool wasExhausted = false, RemoveFromStandByCondition condition = null, CardManager.DiscardCardParams discardParams = null, HandUI.DiscardEffect overrideDiscardEffect = HandUI.DiscardEffect.None, bool wasRestoredExhaustedOrEaten = false)
    {
        bool wasInDrawPile = this.pileDeck.Remove(cardState);
        // The hand index must be read before the removal below, because the UI removal uses it.
        int cardHandIndex = this.pileHand.IndexOf(cardState);
        bool wasInHandPile = this.pileHand.Remove(cardState);
        bool wasInDiscardPile = this.pileDiscard.Remove(cardState);
        bool wasInGraftedCards = this.saveManager.GetGraftedCardStates().Contains(cardState);

        // The warning is skipped for grafted cards and restored cards, which may not be in any
        // pile.
        if (!wasInDrawPile && !wasInHandPile && !wasInDiscardPile && !wasInGraftedCards && !wasRestoredExhaustedOrEaten)
        {
            Log.Warning(LogGroups.Gameplay, "Attempted to move card to StandBy pile when the card does not exist in the player's deck! [DDI] card: " + cardState.GetCardDataID());
        }

        // A card already in stand-by keeps its first condition, and the new one is ignored.
        if (!this.pileStandBy.ContainsKey(cardState))
        {
            this.pileStandBy.Add(cardState, condition);
        }

        if (wasInHandPile)
        {

            // The discard effect uses the card's played effect unless a non-None override is
            // given.
            HandUI.DiscardEffect discardEffect = cardState.GetDiscardEffectWhenPlayed(this.relicManager);

            if (overrideDiscardEffect != HandUI.DiscardEffect.None)
            {
                discardEffect = overrideDiscardEffect;
            }

            this.handUI.RemoveCard(cardHandIndex, wasPlayed, discardParams?.handDiscarded ?? false, discardEffect, 0f, cardState, discardParams?.triggeredByCard ?? false);
        }

        // An exhausted card ends up both in stand-by and in the exhausted list.
        // GetCardPileLocation then reports ExhaustedPile, because it checks that list first.
        if (wasExhausted)
        {
            this.exhaustedCards.Add(cardState);
            this.cardStatistics.IncrementStat(cardState, CardStatistics.TrackedValueType.TimesExhausted);
            this.saveManager.IncrementTrackedValueForUnlocks(MetagameSaveData.TrackedValue.CardsConsumed);
            this.saveManager.CheckForNewUnlocks();
        }

        this.DispatchCardPilesChangedSignal();
    }

    /// <summary>
    /// Returns false for a card that is neither exhausted nor eaten. Otherwise it resets the card's
    /// traits, removes the card from the exhausted, eaten and stand-by collections, and appends it
    /// to the top of the deck unless addToDeck is false. Only restored exhausted cards update the
    /// resurrection and returned-spell unlock counters.
    /// </summary>
    public bool RestoreExhaustedOrEatenCard(CardState card, bool addToDeck = true)
    {
        if (!this.exhaustedCards.Contains(card) && !this.eatenCards.Contains(card))
        {
            return false;
        }

        bool wasExhausted = this.exhaustedCards.Contains(card);
        foreach (var traitState in card.GetTraitStates())
        {
            traitState.OnTraitStateReset();
        }

        this.exhaustedCards.Remove(card);
        this.eatenCards.Remove(card);
        this.pileStandBy.Remove(card);

        if (addToDeck)
        {
            this.pileDeck.Add(card);
        }

        if (wasExhausted)
        {
            if (card.IsMonsterCard())
            {
                this.saveManager.IncrementTrackedValueForUnlocks(MetagameSaveData.TrackedValue.UnitsResurrectedAfterCrewUnlocked, 1, true);
            }
            else if(card.GetCardType() == CardType.Spell)
            {
                this.saveManager.IncrementTrackedValueForUnlocks(MetagameSaveData.TrackedValue.ConsumeSpellsReturnedAfterCrewUnlocked, 1, true);
            }
        }

        this.DispatchCardPilesChangedSignal();
        return true;
    }

    /// <summary>
    /// Adding at the end puts the card on top of the deck, so it is drawn next. The card is
    /// expected to be in the hand.
    /// </summary>
    public bool MoveCardFromHandToTopOfDeck(CardState card)
    {
        int handIndex = this.pileHand.IndexOf(card);
        this.pileHand.RemoveAt(handIndex);
        this.handUI.MoveCardFromHandToDeck(handIndex);
        this.pileDeck.Add(card);
        this.DispatchCardPilesChangedSignal();
        return true;
    }

    public bool IsCardInExhaustPile(CardState card)
    {
        return this.exhaustedCards.Contains(card);
    }

    public bool IsCardInEatenPile(CardState card)
    {
        return this.eatenCards.Contains(card);
    }

    /// <summary>
    /// Grabs the next card in the exhausted list and restores it into the deck
    /// </summary>
    public bool RestoreNextExhaustedCard()
    {
        if (this.exhaustedCards.Count <= 0)
        {
            return false;
        }

        CardState playCard = this.exhaustedCards[0];
        return this.RestoreExhaustedOrEatenCard(playCard);
    }

    /// <summary>
    /// Only cards in the hand are purged here. Default params send the card to the discard buffer
    /// first, and PurgeCard then removes it from there.
    /// </summary>
    public IEnumerator PurgeCardFromHand(DiscardCardParams discardCardParams, bool applyOnPurgeRelicEffects = true)
    {
        if (IsCardInHand(discardCardParams.discardCard))
        {
            RemoveCardFromHandUI(discardCardParams);
            yield return PurgeCard(discardCardParams.discardCard, applyOnPurgeRelicEffects);
        }
    }

    /// <summary>
    /// Removes the card from the saved deck and from the buffer, discard, exhausted and stand-by
    /// collections, then records it as purged. It does not touch the hand, draw pile or eaten list.
    /// </summary>
    public IEnumerator PurgeCard(CardState cardState, bool applyOnPurgeRelicEffects = true)
    {
        Log.Info(LogGroups.Gameplay, "Purging card " + cardState.GetAssetName());

        this.saveManager.RemoveCardFromDeck(cardState);
        this.pileDiscardBuffer.Remove(cardState);
        this.pileDiscard.Remove(cardState);
        this.exhaustedCards.Remove(cardState);
        this.purgedCards.Add(cardState);
        this.pileStandBy.Remove(cardState);

        if (applyOnPurgeRelicEffects)
        {
            yield return this.relicManager.ApplyOnPurgeRelicEffectsInCombat(cardState, this.allGameManagers.GetCoreManagers());
        }

        this.DispatchCardPilesChangedSignal();
    }

    /// <summary>
    /// Options for AddCard: upgrades to apply, and whether they are temporary. upgradingCardSource
    /// lets that card's traits veto each upgrade. copyModifiersFromCard copies another card's
    /// upgrades, with its temporary ones skipped when ignoreTempUpgrades is set.
    /// </summary>
    public class AddCardUpgradingInfo
    {
        public bool tempCardUpgrade;
        public CardState upgradingCardSource;

        public CardState copyModifiersFromCard;
        public bool ignoreTempUpgrades;
        public List<CardUpgradeData> upgradeDatas = new List<CardUpgradeData>();
    }

    /// <summary>
    /// Creates a card from data and places it through TryAddCardStateImpl. A permanent card is
    /// added to the saved deck; any other card is a new state tracked as non-permanent. Returns
    /// null for null data, for a full hand with a non-permanent card, or for an unsupported pile.
    /// </summary>
    public CardState AddCard(CardData cardData, CardPile targetPile, int currentCardIndex = 1, int maxCardsToShowcase = 1, bool fromRelic = false, bool permanent = false, AddCardUpgradingInfo addCardUpgradingInfo = null, bool animate= true, float animationTimeScale = 1f)
    {
        if (cardData != null)
        {
            if (targetPile == CardPile.HandPile && !GetBelowHandSize() && !permanent)
            {
                ShowCardsDrawnErrorMessage(CommonSelectionBehavior.SelectionError.HandFull);
                return null;
            }

            CardState cardState = null;
            // Relic modifiers, requested upgrades and graft setup are applied before placement, so
            // the card's first UI shows its final values.
            if (permanent)
            {
                cardState = this.saveManager.AddCardToDeck(cardData);
            }
            else
            {
                cardState = new CardState(cardData, this.saveManager, this.cardStatistics != null);
                this.nonPermanentPile.Add(cardState);
            }

            this.playerManager.OnCardAdded(cardState);

            this.relicManager.ApplyCardStateModifiers(cardState, true);
            this.ProcessAddCardUpgrades(addCardUpgradingInfo, cardState);
            this.saveManager.SetupRealCardForGraftIfNecessary(cardState);

            // These checks only log when a card is already in a pile. Placement still goes ahead.
            if (this.pileDeck.Contains(cardState))
            {
                Log.Error(LogGroups.Gameplay, "CardState already exists in deck!");
            }

            if (this.pileHand.Contains(cardState))
            {
                Log.Error(LogGroups.Gameplay, "CardState already exists in hand!");
            }

            if (this.pileDiscard.Contains(cardState))
            {
                Log.Error(LogGroups.Gameplay, "CardState already exists in discard!");
            }

            this.saveManager.GetMetagameSave().MarkCardDiscovered(cardData);

            if (!TryAddCardStateImpl(cardState, targetPile, currentCardIndex, maxCardsToShowcase, fromRelic, permanent, animate, animationTimeScale))
            {
                return null;
            }
            return cardState;
        }

        Log.Error(LogGroups.Gameplay, "CardManager tried to add a NULL single battle card!");
        return null;
    }

    /// <summary>
    /// Places an existing temporary card in the hand without creating it, applying modifiers or
    /// marking it discovered.
    /// </summary>
    public bool TryAddCachedTemporaryCardToHand(CardState cardState, int currentCardIndex, int maxCardsToShowcase)
    {
        return TryAddCardStateImpl(cardState, CardPile.HandPile, currentCardIndex, maxCardsToShowcase, false, false, true, 1f);
    }

    /// <summary>
    /// Inserts the card into the target pile and, when asked, starts its flight animation toward
    /// that pile's screen position. Deck targets differ in where the card goes: the top for
    /// DeckPileTop, a random index for DeckPileRandom, and the bottom otherwise. Any target other
    /// than the deck, discard and hand logs an error and returns false.
    /// </summary>
    private bool TryAddCardStateImpl(CardState cardState, CardPile targetPile, int currentCardIndex, int maxCardsToShowcase, bool fromRelic, bool permanent, bool animate, float animationTimeScale)
    {
        List<CardState> cardPile = null;
        Vector3 cardDestination = default;
        Vector3 cardRotation = Vector3.zero;
        HandUI.DiscardEffect discardEffect = HandUI.DiscardEffect.Default;

        switch (targetPile)
        {
            case CardPile.DeckPile:
            case CardPile.DeckPileTop:
            case CardPile.DeckPileRandom:
                cardPile = this.pileDeck;
                // Out of battle (a draft's bonus card) there may be no battle screen to fly toward.
                cardDestination = this.gameScreen.OrNull()?.GetDrawPileLocation(true) ?? Vector3.zero;
                break;
            case CardPile.DiscardPile:
                cardPile = this.pileDiscard;
                cardDestination = this.gameScreen.GetDiscardPileLocation(true);
                break;
            case CardPile.HandPile:
                // A permanent card that does not fit in the hand is exhausted into stand-by and
                // flies to the discard location instead.
                if (GetBelowHandSize())
                {
                    cardPile = this.pileHand;
                    cardDestination = this.handUI.GetIntendedNewCardPosition();
                    discardEffect = HandUI.DiscardEffect.None;
                }
                else if (permanent)
                {
                    MoveToStandByPile(cardState, false, true);
                    cardDestination = this.gameScreen.GetDiscardPileLocation(true);
                    discardEffect = HandUI.DiscardEffect.Exhausted;
                }
                break;
            default:
                Log.Error(LogGroups.Gameplay, $"Cannot get pile information for {targetPile}.");
                return false;
        }

        CardAnimator.GetAssociatedCardTransform transformRetrieval = null;
        if (cardPile == this.pileHand)
        {
            cardPile.Insert(0, cardState);
            CardUI newCardUI = this.handUI.DrawCard(cardState, 0, true);

            this.relicManager.ApplyCardAddedToHandRelicEffects(cardState);

            // Dictionary.Add throws if the same card is already pending. The UI card stays hidden
            // until the animation callback shows it.
            this.pendingAddedHandCards.Add(cardState, newCardUI);
            this.pendingAddedHandCards[cardState]?.SetCardVisibleAndInteractable(false);
            this.roomManager.GetRoom(this.roomManager.GetSelectedRoom()).UpdateCardManagerRoomStateModifiers(cardState, this, this.relicManager, IRoomStateCardManagerModifier.CardAction.Drawn);

            // The starting destination and rotation come from the new UI card's intended slot, and
            // transformRetrieval rereads them when the animation asks, in case the hand has moved
            // since.
            cardDestination = this.handUI.GetTransformedCardPosition(newCardUI); //intended position of the card in Hand
            cardRotation = newCardUI.transform.localEulerAngles; // intended rotation of the card in hand
            transformRetrieval = () =>
            {
                if (this.handUI == null || newCardUI == null)
                {
                    return new CardAnimator.CardTransformData();
                }

                return new CardAnimator.CardTransformData()
                {
                    position = this.handUI.GetTransformedCardPosition(newCardUI),
                    rotation = newCardUI.transform.localEulerAngles,
                    scale = this.handUI.CardUIScale
                };
            };

            foreach (CardTraitState trait in cardState.GetTraitStates())
            {
                trait.OnCardDrawn(cardState, allGameManagers.GetCoreManagers());
            }
        }
        else
        {
            if (targetPile == CardPile.DeckPileTop)
            {
                cardPile?.Add(cardState);
            }
            else if (targetPile == CardPile.DeckPileRandom)
            {
                // The index comes from the Battle random stream, within the range given by 0 and
                // the pile count.
                int randomIndex = RandomManager.Range(0, cardPile.Count, RngId.Battle);
                cardPile?.Insert(randomIndex, cardState);
            }
            else
            {
                cardPile?.Insert(0, cardState);
            }

            // Deck additions are left out of the displayed deck count until the animation callback
            // removes them from cardsBeingAdded.
            if (cardPile == this.pileDeck)
            {
                this.cardsBeingAdded.Add(cardState);
            }
        }

        // Infusion cards merge their upgrade triggers and rebuild their text before animating.
        if (cardState.HasTrait<CardTraitInfusion>())
        {
            cardState.MergeUpgradeTriggers(this.saveManager);
            cardState.UpdateCardBodyText();
        }

        if (animate)
        {
            var animParams = CardAnimator.CardAnimationParameters.FromCardState(cardState, this.handUI, cardDestination, cardRotation, discardEffect);
            animParams.currentCardIndex = currentCardIndex;
            animParams.maxCardsToShowcase = maxCardsToShowcase;
            animParams.transformRetrieval = transformRetrieval;
            animParams.startSide = fromRelic ? CardAnimator.Side.Relic : CardAnimator.Side.DeckPile;
            animParams.timeScale = animationTimeScale;
            // The callback shows a pending hand card unless the hand is hidden, and focuses the
            // default card when combat allows input. A hand card missing from the pending map is
            // logged. Every target pile then drops the card from cardsBeingAdded and refreshes the
            // counts.
            animParams.animCompleteCallback = () => 
            {
                if (cardPile == this.pileHand)
                {
                    if (this.pendingAddedHandCards.TryGetValue(cardState, out CardUI cardUI))
                    {
                        this.pendingAddedHandCards.Remove(cardState);
                        bool makeCardVisible = true;
                        if (this.handUI != null)
                        {
                            makeCardVisible = this.handUI.CurrentState != HandUI.HandState.Hidden;
                        }
                        cardUI?.SetCardVisibleAndInteractable(makeCardVisible, this.handUI);

                        if (this.combatManager.AllowExternalInput)
                        {
                            this.handUI.OrNull()?.GetSelectionBehaviour().FocusDefaultCard();
                        }
                    }
                    else
                    {
                        Log.Error(LogGroups.Gameplay, "Card not found in in pending added cards.");
                    }
                }

                this.cardsBeingAdded.Remove(cardState);
                this.DispatchCardPilesChangedSignal();                
            };

            CardAnimator.DoCardMovementAnimation.Dispatch(animParams);
        }

        return true;
    }

    public bool AllowExternalInput()
    {
        return this.combatManager != null && this.combatManager.AllowExternalInput;
    }

    /// <summary>
    /// Checks the deck, hand, discard, exhausted, eaten and stand-by in that order. A card only in
    /// the buffer or the purged list reports None.
    /// </summary>
    public CardPile GetCardPileLocation(CardState cardState)
    {
        if (this.pileDeck.Contains(cardState))
        {
            return CardPile.DeckPile;
        }
        else if (this.pileHand.Contains(cardState))
        {
            return CardPile.HandPile;
        }
        else if (this.pileDiscard.Contains(cardState))
        {
            return CardPile.DiscardPile;
        }
        else if (this.exhaustedCards.Contains(cardState))
        {
            return CardPile.ExhaustedPile;
        }
        else if (this.eatenCards.Contains(cardState))
        {
            return CardPile.EatenPile;
        }
        else if (this.pileStandBy.ContainsKey(cardState))
        {
            return CardPile.KeepInStandBy;
        }

        return CardPile.None;
    }

    public bool IsCardInHand(CardState cardState)
    {
        return this.pileHand.Contains(cardState);
    }

    /// <summary>
    /// Only animates a card flying to the draw pile; the piles do not change.
    /// </summary>
    public void AnimateRestoreExhaustedCard(CardState card, int currentCardIndex, int maxCards)
    {
        var animParams = CardAnimator.CardAnimationParameters.FromCardState(card, this.handUI, this.gameScreen.GetDrawPileLocation(true), Vector3.zero, HandUI.DiscardEffect.Default);
        animParams.currentCardIndex = currentCardIndex;
        animParams.maxCardsToShowcase = maxCards;

        CardAnimator.DoCardMovementAnimation.Dispatch(animParams);
    }

    /// <summary>
    /// Applies each non-null upgrade data as a fresh upgrade state. Temporary upgrades also refresh
    /// the card text, and the source card's traits can veto any upgrade. It then copies upgrades
    /// from copyModifiersFromCard when one is given. Null info does nothing.
    /// </summary>
    private void ProcessAddCardUpgrades(AddCardUpgradingInfo addCardUpgradingInfo, CardState addToCardState)
    {
        if (addCardUpgradingInfo == null)
        {
            return;
        }

        if (addCardUpgradingInfo.upgradeDatas != null && addCardUpgradingInfo.upgradeDatas.Count > 0)
        {
            foreach (var cardUpgradeData in addCardUpgradingInfo.upgradeDatas)
            {
                if (cardUpgradeData == null)
                {
                    continue;
                }

                CardUpgradeState cardUpgradeState = new CardUpgradeState();
                cardUpgradeState.Setup(cardUpgradeData);

                bool shouldApplyUpgrade = true;
                if (addCardUpgradingInfo.upgradingCardSource != null)
                {
                    var cardUpgradeTraitStates = addCardUpgradingInfo.upgradingCardSource.GetTraitStates();
                    foreach (var traitState in cardUpgradeTraitStates)
                    {
                        shouldApplyUpgrade = shouldApplyUpgrade && traitState.OnCardBeingUpgraded(addToCardState, addCardUpgradingInfo.upgradingCardSource, cardUpgradeState, this.allGameManagers.GetCoreManagers());
                    }
                }

                if (shouldApplyUpgrade)
                {
                    if (addCardUpgradingInfo.tempCardUpgrade)
                    {
                        addToCardState.GetTemporaryCardStateModifiers().AddUpgrade(cardUpgradeState);
                        addToCardState.UpdateCardBodyText();
                    }
                    else
                    {
                        addToCardState.Upgrade(cardUpgradeState, this.saveManager);
                    }
                }
            }
        }
        
        if (addCardUpgradingInfo.copyModifiersFromCard != null)
        {
            using (GenericPools.GetList(out List<string> upgradeIdsSetByData))
            {
                // When both cards share a data ID, the IDs of the upgrades in that card's own data
                // are gathered and passed to both copy calls. For different IDs the list stays
                // empty.
                if (addToCardState.GetCardDataID() == addCardUpgradingInfo.copyModifiersFromCard.GetCardDataID())
                {
                    CardData addToCardDataCopy = this.allGameData.FindCardData(addToCardState.GetCardDataID());
                    if (addToCardDataCopy != null)
                    {
                        foreach (CardUpgradeData dataUpgrade in addToCardDataCopy.GetUpgradeData())
                        {
                            upgradeIdsSetByData.Add(dataUpgrade.GetID());
                        }
                    }
                    else
                    {
                        Log.Error(LogGroups.Gameplay, "CardManager::ProcessAddCardUpgrades - CardData not found for card ID " + addToCardState.GetCardDataID());
                    }
                }

                addToCardState.CopyPermanentUpgrades(addCardUpgradingInfo.copyModifiersFromCard.GetCardStateModifiers(), this.allGameData, this.saveManager, upgradeIdsSetByData);
                if (!addCardUpgradingInfo.ignoreTempUpgrades)
                {
                    addToCardState.CopyTemporaryUpgrades(addCardUpgradingInfo.copyModifiersFromCard.GetTemporaryCardStateModifiers(), this.allGameData, this.saveManager, upgradeIdsSetByData);
                }
            }
        }
    }

    /// <summary>
    /// Dispatches the VFX only for cards that are in the hand.
    /// </summary>
    public void ShowHandCardVFX(CardState cardState, HandUI.HandVFX vfxType)
    {
        CardUI cardUI = GetCardInHand(cardState);
        if (cardUI != null)
        {
            CardAnimator.DoHandCardVFX.Dispatch(cardUI, vfxType);
        }
    }

    /// <summary>
    /// Only the Frozen effect has a duration; every other effect returns 0.
    /// </summary>
    public float GetHandCardVfxDuration(HandUI.HandVFX vfxType)
    {
        if (vfxType == HandUI.HandVFX.Frozen)
        {
            return this.allGameData.GetBalanceData().GetAnimationTimingData().cardFrozenAnimationDuration;
        }

        return 0;
    }

    /// <summary>
    /// Adds the trait, rebuilds the card text, optionally refreshes the card's hand UI, and then
    /// runs the trait-added relic effects.
    /// </summary>
    public void AddTemporaryTraitToCard(CardState cardState, CardTraitData cardTraitData, bool refreshCard = true, bool ignoreUpgrades = false, bool cleanupCardTweens = true)
    {
        cardState.AddTemporaryTrait(cardTraitData, this.allGameManagers.GetCoreManagers(), ignoreUpgrades);
        cardState.UpdateCardBodyText();
        if (refreshCard)
        {
            RefreshCardInHand(cardState, cleanupCardTweens);
        }

        this.relicManager.ApplyOnCardTraitAddedRelicEffects(cardState, cardTraitData);
    }

    public void RemoveTemporaryTraitFromCard(CardState cardState, CardTraitData cardTraitData)
    {
        cardState.RemoveTemporaryTrait(cardTraitData);
        cardState.UpdateCardBodyText();
        RefreshCardInHand(cardState);
    }

    /// <summary>
    /// The upgrade waits in the queue until DrawSpecificCard applies it to the next drawn cards, or
    /// OnCardPlayed clears it.
    /// </summary>
    public void AddTempCardUpgradeToNextDrawnCard(CardUpgradeState upgradeState)
    {
        this.nextDrawnTempCardUpgrades.Add(upgradeState);
    }

    /// <summary>
    /// Clears the hand UI first, then every pile list and both turn histories.
    /// </summary>
    public void ClearCards()
    {
        this.handUI.ClearCards();

        this.pileDeck.Clear();
        this.pileHand.Clear();
        this.pileDiscardBuffer.Clear();
        this.pileDiscard.Clear();
        this.nonPermanentPile.Clear();
        this.exhaustedCards.Clear();
        this.purgedCards.Clear();
        this.pileStandBy.Clear();
        this.eatenCards.Clear();

        this.cardsPlayedLastTurn.Clear();
        this.cardsPlayedThisTurn.Clear();
    }

    /// <summary>
    /// Resets effects on every card in the saved deck, wherever the card currently sits.
    /// </summary>
    public void UpdatePersistentEffects()
    {
        foreach (CardState cardState in this.saveManager.GetDeckState())
        {
            cardState.ResetEffects();
        }
    }

    /// <summary>
    /// Run after a scenario ends. It clears the modifier and piles, resets play counts, traits and
    /// temporary modifiers on saved cards, then reapplies relic modifiers so the deck starts the
    /// next scenario with relic effects only.
    /// </summary>
    public void OnScenarioCompleteReset()
    {
        this.drawCountModifier = 0;

        ClearCards();
        ResetScenarioPlayCount();
        ResetCardTraitStates();

        List<CardState> cardStates = this.saveManager.GetDeckState();
        foreach (CardState cardState in cardStates)
        {
            cardState.ResetTemporaryCardModifiers(this.saveManager);
        }

        this.relicManager.ApplyCardStateModifiers(cardStates);
    }

    private void ResetScenarioPlayCount()
    {
        foreach (CardState cardState in this.saveManager.GetDeckState())
        {
            cardState.ResetPlayCount();
        }
    }

    /// <summary>
    /// Trait resets also cover grafted and boxed cards held by the save manager.
    /// </summary>
    private void ResetCardTraitStates()
    {
        foreach (CardState deckCardState in this.saveManager.GetDeckState())
        {
            deckCardState.ResetTraits();
        }

        foreach (CardState graftedCardState in this.saveManager.GetGraftedCardStates())
        {
            graftedCardState.ResetTraits();
        }

        foreach (CardState boxedCardState in this.saveManager.GetBoxedCardStates())
        {
            boxedCardState.ResetTraits();
        }
    }

    /// <summary>
    /// Energy changes can change costs, so every card UI is refreshed; the new value itself is not
    /// used.
    /// </summary>
    public void HandleEnergyChanged(int newEnergy)
    {
        this.handUI.UpdateAllCardUIs();
    }

    public IEnumerator CharacterAdded(CharacterState character, CardState fromCard)
    {
        if (character.GetTeamType() == Team.Type.Monsters)
        {
            this.handUI.UpdateAllCardUIs();
        }

        yield break;
    }

    /// <summary>
    /// When a monster leaves, its spawner card's stand-by condition is checked, then each equipment
    /// card it carried. Heroes are ignored.
    /// </summary>
    public IEnumerator CharacterRemoved(CharacterState character, SpawnPoint usedPoint)
    {
        if (character.GetTeamType() == Team.Type.Monsters)
        {
            yield return this.CheckStandByConditions(character);

            foreach (CardState card in character.GetEquipment())
            {
                yield return this.CheckStandByConditions(null, card);
            }
        }

        yield break;
    }

    public void CharacterSpawnPointChanged(CharacterState character, SpawnPoint prev, SpawnPoint current)
    {
    }

    public IEnumerator NoMoreHeroes()
    {
        yield break;
    }

    public void CharacterStatusEffectApplied(CharacterState character, StatusEffectState statusEffect, bool spawnEffect)
    {
    }

    /// <summary>
    /// Moves room-selected modifiers from the old room to the new one, then refreshes the card UIs,
    /// whose costs or validity may depend on the room.
    /// </summary>
    public void RoomSelectionChanged(int prevSelection, int newSelection, RoomState.SelectionMode mode)
    {
        UpdateRoomSelectionRoomModifierEffects(prevSelection, newSelection, this.allGameManagers.GetCoreManagers());
        this.handUI.UpdateAllCardUIs();
    }
    
    private void UpdateRoomSelectionRoomModifierEffects(int prevSelection, int newSelection, ICoreGameManagers coreGameManagers)
    {
        if (this.roomManager == null)
        {
            return;
        }

        RoomState prevRoom = this.roomManager.GetRoom(prevSelection);
        RoomState newRoom = this.roomManager.GetRoom(newSelection);

        prevRoom?.UpdateRoomSelectedRoomStateModifiers(false, coreGameManagers);
        newRoom?.UpdateRoomSelectedRoomStateModifiers(true, coreGameManagers);
    }

    private void OnCardAddedAnimationFinished(CardUI cardUI, HandUI.DiscardEffect discardEffect)
    {
        this.DispatchCardPilesChangedSignal();
    }

    /// <summary>
    /// The deck count excludes cards still flying in, and the discard count excludes cards whose
    /// discard animation is playing. A deck of 10 with 2 cards being added reports 8.
    /// </summary>
    private void DispatchCardPilesChangedSignal()
    {
        int nonAnimatingDiscards = this.pileDiscard.Count(c => !this.handUI.IsDiscardAnimationPlayingForCardState(c));

        CardPileInformation pileInformation = new CardPileInformation()
        {
            deckCount = this.pileDeck.Count - this.cardsBeingAdded.Count,
            handCount = this.pileHand.Count,
            discardCount = nonAnimatingDiscards,
            exhaustedCount = this.exhaustedCards.Count,
            eatenCount = this.eatenCards.Count
        };

        this.cardPilesChangedSignal.Dispatch(pileInformation);
    }

    /// <summary>
    /// Builds the UI parameters around a new, separate card state made from the data, for showing a
    /// card that is not in the piles.
    /// </summary>
    public CardUI.StateParams GetCardUIStateParams(CardData cardData, CardUI.CardUIState uiState)
    {
        return new CardUI.StateParams()
        {
            uiState = uiState,
            cardState = new CardState(cardData, this.saveManager, this.cardStatistics != null),
            cardStats = this.cardStatistics,
            monsterManager = this.monsterManager,
            heroManager = this.heroManager,
            relicManager = this.relicManager
        };
    }

    /// <summary>
    /// Builds the leveled-up version of the data, carrying over the source card's upgrades.
    /// </summary>
    public static CardState GetLeveledUpCardState(CardData sourceCardData, CardState sourceCardState, SaveManager saveManager, AllGameData allGameData)
    {
        CardData leveledUpCardData = sourceCardData.GetLeveledUpCard();
        return GetUpgradedCardState(leveledUpCardData, sourceCardState, (CardUpgradeState)null, saveManager, allGameData);
    }

    /// <summary>
    /// Copies a card by rebuilding it from the data found by its ID plus the source card's
    /// upgrades. The cardStatistics argument is not used.
    /// </summary>
    public static CardState CopyCardState(CardState sourceCardState, SaveManager saveManager, AllGameData allGameData, CardStatistics cardStatistics)
    {
        return GetUpgradedCardState(allGameData.FindCardData(sourceCardState.GetCardDataID()), sourceCardState, (CardUpgradeState)null, saveManager, allGameData);
    }

    public static CardState GetUpgradedCardState(CardData cardData, CardState sourceCardState, CardUpgradeData upgradeData, SaveManager saveManager, AllGameData allGameData)
    {
        CardUpgradeState upgradeState = null;
        if (upgradeData != null)
        {
            upgradeState = new CardUpgradeState();
            upgradeState.Setup(upgradeData);
        }

        return GetUpgradedCardState(cardData, sourceCardState, upgradeState, saveManager, allGameData);
    }

    /// <summary>
    /// Builds a new card state, replaces its upgrades with copies of the source's permanent and
    /// temporary ones, and can add one extra temporary upgrade. A severed graft on the source is
    /// severed on the copy too, and the text is rebuilt last.
    /// </summary>
    public static CardState GetUpgradedCardState(CardData cardData, CardState sourceCardState, CardUpgradeState upgradeState, SaveManager saveManager, AllGameData allGameData)
    {
        CardState newCardState = new CardState();
        newCardState.Setup(cardData, saveManager, true);
        if (sourceCardState != null && allGameData != null)
        {
            newCardState.GetCardStateModifiers().ClearAllUpgrades();
            newCardState.CopyPermanentUpgrades(sourceCardState.GetCardStateModifiers(), allGameData, saveManager);
            newCardState.GetTemporaryCardStateModifiers().ClearAllUpgrades();
            newCardState.CopyTemporaryUpgrades(sourceCardState.GetTemporaryCardStateModifiers(), allGameData, saveManager);
        }

        if (upgradeState != null)
        {
            CardUpgradeState copyUpgradeState = new CardUpgradeState();
            copyUpgradeState.Setup(upgradeState);
            // The added upgrade is copied and scaled like the draw-time upgrades: +3 heal with a
            // multiplier of 2 becomes +6.
            copyUpgradeState.SetAttackDamage(copyUpgradeState.GetAttackDamage() * newCardState.GetMagicPowerMultiplierFromTraits());
            copyUpgradeState.SetAdditionalHeal(copyUpgradeState.GetAdditionalHeal() * newCardState.GetMagicPowerMultiplierFromTraits());
            // We need to remove the different temporary upgrade types because Upgrade can't add multiple different upgrade types,
            // so if we don't remove them first, some other upgrade type might be replaced in the Upgrade-call
            // of TemporaryCardStateModifiers.AddUpgrade.
            newCardState.RemoveRelevantUpgrades(copyUpgradeState, newCardState.GetCardStateModifiers());
            newCardState.GetTemporaryCardStateModifiers().AddUpgrade(copyUpgradeState, newCardState.GetCardStateModifiers());
        }
        
        if (sourceCardState != null && sourceCardState.IsGraftSevered())
        {
            newCardState.SeverGraft();
        }

        newCardState.UpdateDamageText();
        newCardState.UpdateCardBodyText();

        return newCardState;
    }

    /// <summary>
    /// Tells statistics about a hoard change once for each card in the hand, in hand order.
    /// </summary>
    public IEnumerator OnDragonsHoardChanged()
    {
        List<CardState> hand = this.GetHand();
        foreach (CardState cardState in hand)
        {
            yield return this.cardStatistics.OnPlayerResourceChanged(cardState, null, CardStatistics.TrackedValueType.DragonsHoardAmount);
        }

        yield break;
    }

    public IEnumerator UpdateMoonPhasePlayerResource()
    {
        List<CardState> hand = this.GetHand();
        foreach (CardState cardState in hand)
        {
            yield return this.cardStatistics.OnPlayerResourceChanged(cardState, null, CardStatistics.TrackedValueType.MoonPhase);
        }

        yield break;
    }

    /// <summary>
    /// Passes the cost through every trait of every hand card in turn, each seeing the previous
    /// result. A card that is not in the hand keeps its cost unchanged.
    /// </summary>
    public int GetHandModifiedCost(int cost, CardState cardState, CardStatistics cardStatistics, MonsterManager monsterManager)
    {
        if (IsCardInHand(cardState))
        {
            foreach (CardState handCard in GetHand())
            {
                foreach (CardTraitState handTrait in handCard.GetTraitStates())
                {
                    cost = handTrait.GetHandModifiedCost(cost, handCard, cardState, cardStatistics, monsterManager);
                }
            }
        }

        return cost;
    }

    public IReadOnlyList<CardState> GetCardsPlayedLastTurn()
    {
        return this.cardsPlayedLastTurn;
    }

    /// <summary>
    /// Records a hand play by index, selected room, target team and spawn slot. The slot is 0
    /// without a drop location and -1 outside the train. The team is the occupant's team, Monsters
    /// for spawner cards, or None.
    /// </summary>
    private void ReplayRecordPlayCard(int cardIndex, CardState playCard, SpawnPoint dropLocation)
    {
        var roomIndex = this.roomManager.GetSelectedRoom();

        var spawnIndex = dropLocation != null ? dropLocation.GetIndexInRoom() : 0;
        if(dropLocation != null && dropLocation.IsOutsideTrain)
        {
            spawnIndex = -1;
        }

        Team.Type spawnTeam = Team.Type.None;
        if(dropLocation != null && dropLocation.GetCharacterState() != null)
        {
            spawnTeam = dropLocation.GetCharacterState().GetTeamType();
        }
        else if(playCard.IsSpawnerCard())
        {
            spawnTeam = Team.Type.Monsters;
        }
        
        var replayEntry = new ReplayEntryPlayCard(cardIndex, roomIndex, spawnTeam, spawnIndex, playCard.GetCardDataID());
        this.allGameManagers.GetReplayManager().RecordEntry(replayEntry);
    }

    /// <summary>
    /// Adds the card to the deck top and tracks it as non-permanent, except in preview mode, where
    /// nothing changes.
    /// </summary>
    public void AddNonPermanentCardToDeck(CardState cardState)
    {
        if (!this.saveManager.PreviewMode)
        {
            this.nonPermanentPile.Add(cardState);

            this.pileDeck.Add(cardState);
        }
    }

    /// <summary>
    /// Records an ability use with the owning unit's room and slot, plus the target room, team and
    /// slot chosen the same way as for hand plays. Nothing is written when no character activated
    /// the card.
    /// </summary>
    private void ReplayRecordPlayAbility(CharacterState characterThatActivatedAbility, CardState playCard, SpawnPoint dropLocation)
    {
        if (characterThatActivatedAbility == null)
        {
            return;
        }

        // ability owner (the unit that owns ability) room and spawn
        var abilityRoomIndex = characterThatActivatedAbility.GetSpawnPoint().GetRoomOwner().GetRoomIndex();
        var spawnIndex = characterThatActivatedAbility.GetSpawnPoint().GetIndexInRoom();

        // ability target room index and the spawn point (drop location)
        var roomIndex = this.roomManager.GetSelectedRoom();

        var spawnPointIndex = dropLocation != null ? dropLocation.GetIndexInRoom() : 0;

        if (dropLocation != null && dropLocation.IsOutsideTrain)
        {
            spawnPointIndex = -1;
        }

        Team.Type spawnTeam = Team.Type.None;
        if(dropLocation != null && dropLocation.GetCharacterState() != null)
        {
            spawnTeam = dropLocation.GetCharacterState().GetTeamType();
        }
        else if(playCard.IsSpawnerCard() || playCard.IsTeleportCard())
        {
            spawnTeam = Team.Type.Monsters;
        }

        var replayEntry = new ReplayEntryPlayAbility(abilityRoomIndex, spawnIndex, roomIndex, spawnTeam, spawnPointIndex);
        this.allGameManagers.GetReplayManager().RecordEntry(replayEntry);
    }

    /// <summary>
    /// Writes an entry only for plays that were not direct and had no activating character.
    /// </summary>
    private void ReplayRecordIndirectPlayCard(CharacterState characterThatActivatedAbility, bool fromDirectPlay)
    {
        if(characterThatActivatedAbility != null)
        {
            return;
        }

        if(fromDirectPlay)
        {
            return;
        }

        var replay = new ReplayEntryIndirectlyPlayCard();
        this.allGameManagers.GetReplayManager().RecordEntry(replay);
    }

    public delegate void OnCardEffectResolvingEvent(bool isResolving, CardState cardState);
    public delegate void OnCardPlayingEvent(bool isResolving, CardState cardState);

    public delegate void OnCardPlayedEvent(CardState cardState, int roomIndex, CharacterState selfTarget, SpawnPoint dropLocation, bool fromPlayedCard, CharacterState characterThatActivatedAbility, CombatManager.ApplyPreEffectsVfxAction onPreEffectsFiredVfx, CombatManager.ApplyEffectsAction onEffectsFired);

    /// <summary>
    /// A snapshot of pile sizes sent with cardPilesChangedSignal. Extract copies it into separate
    /// values.
    /// </summary>
    public struct CardPileInformation
    {
        public int deckCount;
        public int handCount;
        public int discardCount;
        public int exhaustedCount;
        public int eatenCount;

        public void Extract(out int deck, out int hand, out int discard, out int exhausted, out int eaten)
        {
            deck = this.deckCount;
            hand = this.handCount;
            discard = this.discardCount;
            exhausted = this.exhaustedCount;
            eaten = this.eatenCount;
        }
    }

    /// <summary>
    /// Shared options for the discard paths. The play and hand-discard flags choose where the card
    /// goes and which triggers fire. triggeredByCard adds a post-discard delay and enables treasure
    /// plays, and summon, target and drop data feed the stand-by conditions and UI.
    /// </summary>
    public class DiscardCardParams
    {
        public CardState discardCard;
        public bool wasPlayed;
        public bool handDiscarded;
        public float effectDelay;
        public CharacterState characterSummoned;
        /// <summary>
        /// Names a trait type whose discard hook DiscardCard skips. It is also passed to
        /// GetDiscardEffectWhenPlayed in RemoveCardFromHandUI.
        /// </summary>
        public System.Type outSuppressTraitOnDiscard;
        public bool triggeredByCard;
        public CardState triggeredCard;
        public CharacterState firstTarget;
        /// <summary>
        /// Default means no override. Any other value replaces the discard effect computed in
        /// RemoveCardFromHandUI.
        /// </summary>
        public HandUI.DiscardEffect overrideDiscardEffect = HandUI.DiscardEffect.Default;
        public SpawnPoint dropLocation;
    }
}
