/*
 * Lets the player pick a card from their hand to discard. Setup caches the parent card and the
 * ParamBool flag, and CardFilterFunc reads both, so Setup must run before testing or applying.
 * TestEffect checks that the hand holds at least one eligible card besides the one being played.
 * ApplyEffect opens a hand selection that greys out cards the filter rejects. HandleChooseCard
 * then discards the chosen card, credits the discard to the source card and refreshes the hand.
 */
using System.Collections;
using System.Collections.Generic;
using LansaLix;

[SearchWindowPath("Cards")]
public sealed class CardEffectChooseDiscard : CardEffectBase
{
    public override bool CanPlayAfterBossDead => false;
    
    // Source card associated with this effect
    private CardState sourceCardState;
    
    // Optionally dont let the user select cards who are of the same id as the source card state
    // AND are ephemeral
    private bool excludeEphemeralCopies = false;
    
    public override bool CanApplyInPreviewMode => false;
    
    public override PropDescriptions CreateEditorInspectorDescriptions()
    {
        return new PropDescriptions
        {
            {
                CardEffectFieldNamesHelper.GetFieldName(CardEffectFieldNames.ParamBool),
                new PropDescription("Exclude Ephemeral Copies of this Card", "Optionally dont let the player choose to discard Ephemeral copies made via Upgrades, Artifacts, etc")
            }
        };
    }

    public override void Setup(CardEffectState cardEffectState)
    {
        base.Setup(cardEffectState);
        sourceCardState = cardEffectState.GetParentCardState();
        excludeEphemeralCopies = cardEffectState.GetParamBool();
    }

    public override bool TestEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams, ICoreGameManagers coreGameManagers)
    {
        var cardManager = coreGameManagers.GetCardManager();
        List<CardState> cardsInHand = cardManager.GetHand();
        if (cardsInHand.Count == 0)
        {
            return false;
        }
        // The pooled list goes back to the pool when the handle is disposed at the end of the
        // method. It is only used to count the eligible cards.
        using var poolHandle = GenericPools.GetList<CardState>(out var filteredCards);
        foreach (var cardState in cardsInHand)
        {
            // The card being played is never counted as a discard candidate, so a hand holding
            // only that card makes the test fail.
            if (cardState == cardEffectParams.playedCard || CardFilterFunc(cardState))
            {
                continue;
            }
            filteredCards.Add(cardState);
        }

        if (filteredCards.Count == 0)
        {
            return false;
        }

        return true;
        
    }

    public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams, ICoreGameManagers coreGameManagers, ISystemManagers sysManagers)
    {
        yield return coreGameManagers.GetCardManager().SelectCardFromHand(
            new()
            {
                descriptionKey = "ScreenDeck_Select_CardEffectChooseDiscard",
                overrideActionKey = "ScreenDeck_Discard_Action",
                cardChosenCallback = HandleChooseCard,
                filterCallback = CardFilterFunc,
                instantApplyDelay = coreGameManagers.GetAllGameData().GetBalanceData().GetAnimationTimingData().cardDrawAnimationDuration,
                disableIneligibleCards = true,
                selectionHandState = CardUI.CardUIState.HandDiscardCard
            });
    }

    /// <summary>
    /// Returns true for cards that must not be chosen. Infusion cards are always excluded.
    /// Ephemeral cards with the source card's ID are excluded only when the flag is set and a
    /// source card exists. Example: with the flag on and source ID X, an ephemeral card with ID X
    /// is rejected, while a non-ephemeral card with ID X is allowed. With the flag off, both are
    /// allowed.
    /// </summary>
    private bool CardFilterFunc(CardState cardState)
    {
        if (excludeEphemeralCopies && sourceCardState != null && sourceCardState.GetID() == cardState.GetID() && cardState.HasTrait<CardTraitEphemeral>())
        {
            return true;
        }
        return cardState.HasTrait<CardTraitInfusion>();
    }

    private IEnumerator HandleChooseCard(CardState chosenCard, CardManager cardManager)
    {
        // wasPlayed is false, so this counts as a discard caused by a card effect rather than a
        // play of the chosen card. triggeredCard ties the discard to the source card.
        var discardParams = new CardManager.DiscardCardParams
        {
            discardCard = chosenCard,
            triggeredByCard = true,
            triggeredCard = sourceCardState,
            wasPlayed = false
        };
        yield return cardManager.DiscardCard(discardParams);
        // Runs only after the discard coroutine has finished, so the refresh sees the hand without
        // the discarded card.
        cardManager.RefreshHandCards();
    }
}
