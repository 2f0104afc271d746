/*
 * A bool test paired with an apply coroutine, both taking relic parameters and core managers.
 */
using System.Collections;

public interface IPostOpeningDrawRelicEffect : IRelicEffect
{
	bool TestEffectOnPostOpeningDraw(RelicEffectParams relicEffectParams, ICoreGameManagers coreGameManagers);

	IEnumerator ApplyEffectOnPostOpeningDraw(RelicEffectParams relicEffectParams, ICoreGameManagers coreGameManagers);
}
