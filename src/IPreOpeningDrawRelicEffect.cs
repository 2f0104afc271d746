/*
 * A bool test paired with an apply coroutine, both taking relic parameters and core managers.
 */
using System.Collections;

public interface IPreOpeningDrawRelicEffect : IRelicEffect
{
	bool TestEffectOnPreOpeningDraw(RelicEffectParams relicEffectParams, ICoreGameManagers coreGameManagers);

	IEnumerator ApplyEffectOnPreOpeningDraw(RelicEffectParams relicEffectParams, ICoreGameManagers coreGameManagers);
}
