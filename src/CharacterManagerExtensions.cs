using System.Collections;

/// <summary>
/// The removal that combat and despawn effects ask for in their own words: a unit taken out of
/// its room, and whether it died on its team this turn.
/// </summary>
public static class CharacterManagerExtensions
{
	public static IEnumerator RemoveCharacter(this ICharacterManager characterManager, CharacterState character, bool removeFromRoom = true, bool diedOnTeamThisTurn = false, bool isTeamRemoveLast = false, bool ignoreTriggers = false, bool doNotFullyRemove = false)
	{
		return characterManager.RemoveCharacter(character, death: diedOnTeamThisTurn, vanishUnit: removeFromRoom, isLastDeathInSet: isTeamRemoveLast, ignoreTriggers: ignoreTriggers, doNotFullyRemove: doNotFullyRemove);
	}
}
