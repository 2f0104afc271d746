/// <summary>
/// Changes how a played card is discarded (discardCardParams), e.g. where it goes.
/// </summary>
public interface IDiscardModifierRelicEffect : IRelicEffect
{
	/// <summary>
	/// True when the effect changed the discard.
	/// </summary>
	bool ApplyDiscardModification(DiscardModifierRelicEffectParams relicEffectParams, CardManager.DiscardCardParams discardCardParams);
}
