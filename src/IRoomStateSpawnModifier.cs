/*
 * Two coroutines, one for its own character's spawn and one for another character's spawn.
 */
using System.Collections;

public interface IRoomStateSpawnModifier : IRoomStateModifier
{
	IEnumerator OnThisCharacterSpawned(CharacterState thisCharacter, ICoreGameManagers coreGameManagers);

	IEnumerator OnOtherCharacterSpawned(CharacterState otherCharacter, ICoreGameManagers coreGameManagers);
}
