/*
 * Relic effect on character triggers: a bool test and an IEnumerator apply step both take the
 * trigger params and the core game managers.
 */
using System.Collections;

public interface ICharacterActionRelicEffect : IRelicEffect
{
	bool TestCharacterTriggerEffect(CharacterTriggerRelicEffectParams relicEffectParams, ICoreGameManagers coreGameManagers);

	IEnumerator ApplyCharacterTriggerEffect(CharacterTriggerRelicEffectParams relicEffectParams, ICoreGameManagers coreGameManagers);
}
