/*
 * A bool test paired with an apply coroutine, both taking relic parameters and core managers.
 */
using System.Collections;

public interface IPostHeroGroupSpawnRelicEffect : IRelicEffect
{
	bool TestPostHeroGroupSpawnEffect(RelicEffectParams relicEffectParams, ICoreGameManagers coreGameManagers);

	IEnumerator ApplyPostHeroGroupSpawnEffect(RelicEffectParams relicEffectParams, ICoreGameManagers coreGameManagers);
}
