/*
 * Relic effect applied as a coroutine with corruption parameters and core managers.
 */
using System.Collections;

public interface ICorruptionRelicEffect : IRelicEffect
{
	IEnumerator ApplyCorruptionAddedEffect(CorruptionRelicEffectParams relicEffectParams, ICoreGameManagers coreGameManagers);
}
