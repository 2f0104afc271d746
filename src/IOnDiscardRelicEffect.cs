using System.Collections;

/// <summary>
/// Runs when a card is discarded, if the relic's conditions hold.
/// </summary>
public interface IOnDiscardRelicEffect : IRelicEffect
{
	bool TestEffectOnCardDiscarded(CardDiscardedRelicEffectParams relicEffectParams, ICoreGameManagers coreGameManagers);

	IEnumerator ApplyEffectOnCardDiscarded(CardDiscardedRelicEffectParams relicEffectParams, ICoreGameManagers coreGameManagers);
}
