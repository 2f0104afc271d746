using System.Collections;

/// <summary>
/// Runs on every discard, whatever the relic's conditions say.
/// </summary>
public interface IOnDiscardNoConditionsRelicEffect : IRelicEffect
{
	bool TestEffectOnCardDiscarded(CardDiscardedRelicEffectParams relicEffectParams, ICoreGameManagers coreGameManagers);

	IEnumerator ApplyEffectOnCardDiscarded(CardDiscardedRelicEffectParams relicEffectParams, ICoreGameManagers coreGameManagers);
}
