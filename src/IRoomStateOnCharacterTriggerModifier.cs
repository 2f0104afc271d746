/*
 * Coroutine run on a character trigger, given the trigger, affected character and fire data.
 */
using System.Collections;

public interface IRoomStateOnCharacterTriggerModifier : IRoomStateModifier
{
	IEnumerator ApplyCharacterTriggerModification(CharacterTriggerData.Trigger trigger, CharacterState affectedCharacter, CharacterState.FireTriggersData fireTriggersData, ICoreGameManagers coreGameManagers);
}
