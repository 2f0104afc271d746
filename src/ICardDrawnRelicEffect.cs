/// <summary>
/// Relic effect applied when a card is drawn; it returns a bool result.
/// </summary>
public interface ICardDrawnRelicEffect : IRelicEffect
{
	bool ApplyEffectOnCardDrawn(CardDrawnRelicEffectParams relicEffectParams, ICoreGameManagers coreGameManagers);
}
