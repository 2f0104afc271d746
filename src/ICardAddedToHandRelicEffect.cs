public interface ICardAddedToHandRelicEffect : IRelicEffect
{
	/// <summary>
	/// True when the effect did something.
	/// </summary>
	bool ApplyEffectOnCardAddedToHand(CardAddedToHandRelicEffectParams relicEffectParams, ICoreGameManagers coreGameManagers);
}
