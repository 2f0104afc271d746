/*
 * Contract for a team's character roster. It covers indexed access, filling caller lists by tower,
 * room, subtype or spawning card, preview state control, and removal with notifications. Adding
 * notifications and removal return IEnumerators, so they can run over several steps.
 */
using System.Collections;
using System.Collections.Generic;
using LansaLix;

public interface ICharacterManager {
	int GetNumCharacters();

	CharacterState GetCharacter(int atIndex);

	/// <summary>
	/// Looks a character up by integer id, unlike the position index used by GetCharacter.
	/// </summary>
	CharacterState Cheat_GetCharacterById(int id);

	void AddCharactersInTowerToList(List<CharacterState> outCharacters);

	void AddCharactersInRoomToList(List<CharacterState> outCharacters, int roomIndex);

	bool DoesCharacterPassSubtypeCheck(CharacterState character, SubtypeData subtype);

	void AddCharactersWithSubtypeToList(List<CharacterState> outCharacters, SubtypeData subtype);

	void AddCharactersSpawnedByCardToList(List<CharacterState> outCharacters, CardState cardState);

	void SetCharacterPreviewState(CharacterState.CombatPreviewState previewState);

	void ClearPreviewList();

	IEnumerator SendAddedNotifications(CharacterState character, CardState fromCard);

	/// <summary>
	/// Five of the seven parameters are optional and all default to false, so a plain call runs
	/// without those extra modes.
	/// </summary>
	IEnumerator RemoveCharacter(CharacterState removeCharacter, bool death, bool vanishUnit, bool isLastDeathInSet = false, bool ignoreTriggers = false, bool doNotFullyRemove = false, bool fireRemovedSignal = false);

	/// <summary>
	/// Returns nothing, so any filtering happens on the list that is passed in.
	/// </summary>
	void FilterIgnoredCharacters(List<CharacterState> otherList);

	Team.Type GetTeamType();

	void OnSpawnPointChanged(CharacterState characterState, SpawnPoint prevPoint, SpawnPoint newPoint);

	void SendStatusEffectAppliedNotifications(CharacterState characterState, StatusEffectState statusEffectState, bool spawnEffect = false);

	Ediface GetEdiface();

	void SpawnVfxAtPosition(CharacterState characterState, UnityEngine.Vector3 deathVFXPos);

	void ProcessRemovals();
}
