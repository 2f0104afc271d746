/*
 * Relic effect for gold changes: a bool test is paired with an IEnumerator step that applies the
 * change. Both take the relic params and the core managers.
 */
using System.Collections;

public interface IAdjustGoldRelicEffect : IRelicEffect
{
	bool TestEffectAdjustGold(RelicEffectParams relicEffectParams, ICoreGameManagers coreGameManagers);

	IEnumerator ApplyEffectAdjustGold(RelicEffectParams relicEffectParams, ICoreGameManagers coreGameManagers);
}
