/*
 * Relic effect on card play: a bool test and an IEnumerator apply step both take the played card
 * params and the core managers.
 */
using System.Collections;

public interface ICardPlayedRelicEffect : IRelicEffect
{
	bool TestEffectOnCardPlayed(CardPlayedRelicEffectParams relicEffectParams, ICoreGameManagers coreGameManagers);

	IEnumerator ApplyEffectOnCardPlayed(CardPlayedRelicEffectParams relicEffectParams, ICoreGameManagers coreGameManagers);
}
