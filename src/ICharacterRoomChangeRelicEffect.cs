/*
 * Relic effect tied to a character changing rooms: a bool test and an IEnumerator apply step take
 * the same relic params, character, trigger and core managers.
 */
using System.Collections;

public interface ICharacterRoomChangeRelicEffect : IRelicEffect
{
	bool TestCharacterRoomChangeEffect(RelicEffectParams relicEffectParams, CharacterState character, CharacterTriggerData.Trigger trigger, ICoreGameManagers coreGameManagers);

	IEnumerator ApplyCharacterRoomChangeEffect(RelicEffectParams relicEffectParams, CharacterState character, CharacterTriggerData.Trigger trigger, ICoreGameManagers coreGameManagers);
}
