/// <summary>
/// Relic effect that modifies card drafts with a bonus card. It reports whether only one random
/// card is affected, gives the bonus state for a card, and reacts when a draft card is chosen.
/// </summary>
public interface IAddBonusCardToCardDrafts : IRelicEffect
{
	CardState ApplyRelicDraftModification(CardDrawnRelicEffectParams relicEffectParams);

	bool ApplyToSingleRandomCard { get; }

	void OnDraftCardChosen(CardDrawnRelicEffectParams cardDrawnRelicEffectParams, CardManager cardManager);

	CardState GetRelicDraftBonusCardState(CardState cardState);
}
