/*
 * Shared base for relic effects that add cards from a CardPool. It reads the pool in Initialize
 * and builds the tooltip card lists lazily. The data list is built once and cached. The state list
 * is built from it and cached as well, so changes to getAllCardsInPool after the first call no
 * longer affect either list.
 */
using System.Collections.Generic;

public abstract class RelicEffectAddCardBase : RelicEffectBase, ICardGeneratingRelicEffect {
    #region Fields ~

    protected CardPool cardPool;
    /// <summary>
    /// Not set here; subclasses assign it in their own Initialize.
    /// </summary>
    protected bool getAllCardsInPool;

    private List<CardData> generatedTooltipCardDataList;
    private List<CardState> generatedTooltipCardStateList;

    #endregion

    #region Public API ~

    public override void Initialize(RelicState relicState, RelicData relicData, RelicEffectData relicEffectData) {
        base.Initialize(relicState, relicData, relicEffectData);

        cardPool = relicEffectData.GetParamCardPool();
    }

    #endregion

    #region ICardGeneratingRelicEffect Interface

        public List<CardData> GetGeneratedCardDataForTooltip() {
        if (generatedTooltipCardDataList != null) {
            return generatedTooltipCardDataList;
        }
        generatedTooltipCardDataList = new List<CardData>();
        if (cardPool != null) {
            // With the flag set, every distinct card in the pool is listed. Without it, a card is
            // shown only when the pool holds exactly one, so a three-card pool yields an empty
            // list.
            if (getAllCardsInPool) {
                for (var i = 0; i < cardPool.GetNumCards(); i++) {
                    var card = cardPool.GetCardAtIndex(i);
                    if (!generatedTooltipCardDataList.Contains(card)) {
                        generatedTooltipCardDataList.Add(card);
                    }
                }
            }
            else if (cardPool.GetNumCards() == 1) {
                generatedTooltipCardDataList.Add(cardPool.GetCardAtIndex(0));
            }
        }
        return generatedTooltipCardDataList;
    }

    public List<CardState> GetGeneratedCardStateForTooltip(out bool showTitle) {
        // showTitle is recomputed on every call, even when the cached list is returned.
        showTitle = !getAllCardsInPool;
        if (generatedTooltipCardStateList != null) {
            return generatedTooltipCardStateList;
        }
        var cardDataList = GetGeneratedCardDataForTooltip();
        generatedTooltipCardStateList = new List<CardState>(cardDataList.Count);
        foreach (var cardData in cardDataList) {
            // The tooltip states are created without a save manager.
            generatedTooltipCardStateList.Add(new CardState(cardData, null, true));
        }
        return generatedTooltipCardStateList;
    }

    #endregion
}
