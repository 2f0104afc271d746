/*
 * Attaches a random bonus card to cards offered in a draft. ApplyRelicDraftModification picks a
 * card from cardPool with the rewards RNG, builds a CardState for it, and records it in
 * bonusDraftCards together with the draft card it belongs to. GetRelicDraftBonusCardState looks up
 * that pairing. OnDraftCardChosen adds the paired bonus card to the deck once its assets have
 * loaded.
 */
using System.Collections.Generic;
using LansaLix.Loading;
using UnityEngine;

[RelicEffectGroup(RelicEffectFieldGroup.CardAddGiveRemove)]
public sealed class RelicEffectAddBonusCardToCardDrafts : RelicEffectBase, IAddBonusCardToCardDrafts
{
    #region Fields ~

    private CardPool cardPool;
    private bool applyToSingleRandomCard;
    /// <summary>
    /// Each entry pairs one offered draft card state with its bonus card. Lookups compare the
    /// attached card state with ==.
    /// </summary>
    private readonly List<RelicBonusDraftCardData> bonusDraftCards = new List<RelicBonusDraftCardData>();

    #endregion

    #region Public API ~

    public override PropDescriptions CreateEditorInspectorDescriptions()
    {
        var builder = new PropDescriptionBuilder();
        builder.Add(RelicEffectFieldNames.ParamCardPool, "Card Pool");
        builder.Add(RelicEffectFieldNames.ParamBool, "Apply to Single Random Card");
        return builder.Build();
    }

    public override void Initialize(RelicState relicState, RelicData relicData, RelicEffectData relicEffectData)
    {
        base.Initialize(relicState, relicData, relicEffectData);
        cardPool = relicEffectData.GetParamCardPool();
        applyToSingleRandomCard = relicEffectData.GetParamBool();
    }

    public bool ApplyToSingleRandomCard => applyToSingleRandomCard;

    public void OnDraftCardChosen(CardDrawnRelicEffectParams cardDrawnRelicEffectParams, CardManager cardManager)
    {
        if (cardManager == null)
        {
            return;
        }

        // Every matching entry is processed, so a draft card paired twice would add two bonus
        // cards.
        foreach (var bonusDraftCard in bonusDraftCards)
        {
            if (bonusDraftCard.attachedCardState == cardDrawnRelicEffectParams.cardState && bonusDraftCard.bonusCardData != null)
            {
                LoadingScreen.AddTask(new LansaLix.Loading.LoadAdditionalCards(new List<CardData> { bonusDraftCard.bonusCardData }, true, LoadingScreen.DisplayStyle.Spinner, () =>
                {
                    // The card is added inside the loading callback, so the deck changes when
                    // loading completes, not when this method returns.
                    cardManager.AddCard(bonusDraftCard.bonusCardData, CardPile.DeckPile, 1, 1, true, true);
                }), true);
            }
        }
    }

    public CardState GetRelicDraftBonusCardState(CardState cardState)
    {
        foreach (var bonusDraftCard in bonusDraftCards)
        {
            if (bonusDraftCard.attachedCardState == cardState)
            {
                return bonusDraftCard.bonusCardState;
            }
        }
        // Null means the card was never given a bonus by this effect.
        return null;
    }

    public CardState ApplyRelicDraftModification(CardDrawnRelicEffectParams relicEffectParams)
    {
        if (cardPool == null)
        {
            // Without a pool, no bonus is created and nothing is recorded for the card.
            return null;
        }
        
        var bonusCard = cardPool.GetRandomChoice(RngId.Rewards);
        var additionalCardState = new CardState(bonusCard, relicEffectParams.saveManager, true);
        bonusDraftCards.Add(new RelicBonusDraftCardData
        {
            bonusCardData = bonusCard,
            attachedCardState = relicEffectParams.cardState,
            bonusCardState = additionalCardState
        });
        return additionalCardState;
    }

    #endregion

    #region Nested Types ~

    /// <summary>
    /// Links a bonus card's data and state to the draft card state it was attached to.
    /// </summary>
    public class RelicBonusDraftCardData
    {
        public CardData bonusCardData;
        public CardState bonusCardState;
        public CardState attachedCardState;
    }

    #endregion
}
