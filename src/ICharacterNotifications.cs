/*
 * Event callbacks for a character being added, removed, moved between spawn points or given a
 * status effect, and for no heroes remaining. Added, removed and no-heroes return IEnumerators;
 * the other two return at once.
 */
using System.Collections;

public interface ICharacterNotifications
{
	IEnumerator CharacterAdded(CharacterState character, CardState fromCard);

	IEnumerator CharacterRemoved(CharacterState character, SpawnPoint usedPoint);

	void CharacterSpawnPointChanged(CharacterState character, SpawnPoint prev, SpawnPoint current);

	void CharacterStatusEffectApplied(CharacterState character, StatusEffectState statusEffect, bool spawnEffect);

	IEnumerator NoMoreHeroes();
}
