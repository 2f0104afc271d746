/// <summary>
/// Runs once a card has reached the discard pile.
/// </summary>
public interface ICardPostDiscardRelicEffect : IRelicEffect
{
	/// <summary>
	/// True when the effect did something.
	/// </summary>
	bool ApplyEffectOnPostDiscard(CardPostDiscardRelicEffectParams relicEffectParams, ICoreGameManagers coreGameManagers);
}
