/*
 * Relic effect coroutine run with the returned monster card's parameters and managers.
 */
using System.Collections;

public interface IOnMonsterCardReturnedRelicEffect : IRelicEffect
{
	IEnumerator OnMonsterCardReturned(OnMonsterCardReturnedRelicEffectParams relicEffectParams, ICoreGameManagers coreGameManagers);
}
