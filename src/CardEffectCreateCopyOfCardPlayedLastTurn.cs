/*
 * Adds to the hand a new copy of a randomly chosen card that was played last turn. Setup caches
 * the optional upgrade and card filter. TestEffect reports whether any card played last turn
 * passes the filter. ApplyEffect rebuilds the eligible list and picks one entry using the CardDraw
 * random stream. HandleChooseCard looks up that card's data by ID and adds a fresh card to the
 * hand pile, carrying over the chosen card's modifiers and marking the optional upgrade as
 * temporary. CardFilterFunc returns true for cards that must be left out.
 */
using System.Collections;
using System.Collections.Generic;
using LansaLix;

[SearchWindowPath("Cards")]
public sealed class CardEffectCreateCopyOfCardPlayedLastTurn : CardEffectBase
{
    public override bool CanPlayAfterBossDead => false;
    public override bool CanApplyInPreviewMode => false;
    
    // Card upgrade data to apply to the copied card
    private CardUpgradeData upgradeData = null;
    /// <summary>
    /// Mask deciding which cards may be copied. When null, only champion cards and cards that
    /// cannot be copied are excluded.
    /// </summary>
    private CardUpgradeMaskData cardFilter = null;
    
    public override PropDescriptions CreateEditorInspectorDescriptions()
    {
        return new PropDescriptions
        {
            {
                CardEffectFieldNamesHelper.GetFieldName(CardEffectFieldNames.ParamCardFilter),
                new PropDescription("Card Filter", "")
            },
            {
                CardEffectFieldNamesHelper.GetFieldName(CardEffectFieldNames.ParamCardUpgradeData),
                new PropDescription("Card Upgrade","Optional upgrade to apply to the new card copy")
            }
        };
    }

    public override void Setup(CardEffectState cardEffectState)
    {
        upgradeData = cardEffectState.GetParamCardUpgradeData();
        cardFilter = cardEffectState.GetParamCardFilter();
    }

    public override bool TestEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams, ICoreGameManagers coreGameManagers)
    {
        var cardManager = coreGameManagers.GetCardManager();
        var relicManager = coreGameManagers.GetRelicManager();
        if (cardManager == null || relicManager == null)
        {
            return false;
        }
        // Need to re-get the card played last turn, in case its changed
        var cardsPlayedLastTurn = cardManager.GetCardsPlayedLastTurn();
        if (cardManager != null && relicManager != null)
        {
            foreach (var cardState in cardsPlayedLastTurn)
            {
                if (cardState == null)
                {
                    continue;
                }
                
                // Stops at the first null-free card the filter accepts; one eligible card is
                // enough for the effect to be playable.
                if (!CardFilterFunc(cardState, cardFilter, relicManager))
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Fills the caller's list, clearing it first, with the same eligible cards that TestEffect
    /// counts.
    /// </summary>
    private void GetCardsPlayedLastTurn(CardManager cardManager, RelicManager relicManager, List<CardState> cardsPlayedLastTurn)
    {
        cardsPlayedLastTurn.Clear();
        foreach (var tempCard in cardManager.GetCardsPlayedLastTurn())
        {
            if (tempCard == null)
            {
                continue;
            }
            
            if (CardFilterFunc(tempCard, cardFilter, relicManager))
            {
                continue;
            }
        
            cardsPlayedLastTurn.Add(tempCard);
        }
    }

    public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams, ICoreGameManagers coreGameManagers, ISystemManagers sysManagers)
    {
        if (cardFilter == null)
        {
            cardFilter = cardEffectState.GetParamCardFilter();
        }
        
        // This could be calling after the card has been discarded
        var relicManager = coreGameManagers.GetRelicManager();
        var cardManager = coreGameManagers.GetCardManager();
        if (relicManager == null || cardManager == null)
        {
            yield break;
        }
        
        using var poolHandle = GenericPools.GetList<CardState>(out var cardsPlayedLastTurn);
        GetCardsPlayedLastTurn(cardManager, relicManager, cardsPlayedLastTurn);
        
        // The index is drawn from the filtered list, so only eligible cards can be picked.
        int randomCardIndex = RandomManager.Range(0, cardsPlayedLastTurn.Count, RngId.CardDraw);
        yield return HandleChooseCard(cardsPlayedLastTurn[randomCardIndex], coreGameManagers);
    }

    private IEnumerator HandleChooseCard(CardState chosenCard, ICoreGameManagers coreGameManagers)
    {
        var cardManager = coreGameManagers.GetCardManager();
        if (cardManager == null)
        {
            yield break;
        }

        using var cardUpgrades = GenericPools.GetList<CardUpgradeData>(out var cardUpgradeList);
        // Make a list of all of the upgrades to be applied
        if(upgradeData != null)
        {
            cardUpgradeList.Add(upgradeData);
        }
        
        // copyModifiersFromCard carries the chosen card's modifiers onto the new card, and
        // tempCardUpgrade marks the listed upgrades as temporary. The list is empty when no
        // upgrade is configured.
        var upgradingInfo = new CardManager.AddCardUpgradingInfo
        {
            upgradeDatas = cardUpgradeList,
            tempCardUpgrade = true,
            copyModifiersFromCard = chosenCard
        };
        
        // The copy is built from the card data found by the chosen card's data ID, not by cloning
        // the card state.
        string cardDataId = chosenCard.GetCardDataID();
        CardData cardData = coreGameManagers.GetAllGameData().FindCardData(cardDataId);
        
        var cardState = cardManager.AddCard(cardData, CardPile.HandPile, 1, 1, false, false, upgradingInfo, true);
        // AddCard can return null, so the text refresh runs only when a card was actually created.
        if (cardState != null)
        {
            cardState.UpdateDamageText();
            cardState.UpdateCardBodyText();
        }
    }
    
    /// <summary>
    /// A card passes the mask when FilterCard returns true; the negation turns that into an
    /// exclusion. Even a card that passes the mask is excluded if it is a champion card or cannot
    /// be copied. Example: a champion card is always rejected, with or without a mask.
    /// </summary>
    private bool CardFilterFunc(CardState checkCard, CardUpgradeMaskData mask, RelicManager relicManager)
    {
        if (mask != null)
        {
            return !mask.FilterCard(checkCard, relicManager) || checkCard.IsChampionCard() || !checkCard.CanBeCopied();
        }

        return checkCard.IsChampionCard() || !checkCard.CanBeCopied();
    }
}
