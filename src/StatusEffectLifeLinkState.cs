using System.Collections.Generic;
using LansaLix;

/// <summary>
/// Damage to the unit is shared with the living allies in its room; the unit is protected while
/// it has any.
/// </summary>
public sealed class StatusEffectLifeLinkState : StatusEffectState
{
	public const string StatusEffectId = "lifelink";

	public static bool ProtectedByLifeLink(CharacterState character, HeroManager heroManager, MonsterManager monsterManager, CombatManager combatManager, bool preview)
	{
		if (character == null || !character.HasStatusEffect(StatusEffectId))
		{
			return false;
		}
		RoomState room = character.GetCurrentRoom();
		if (room == null)
		{
			return false;
		}
		using (GenericPools.GetList(out List<CharacterState> allies))
		{
			room.AddCharactersToList(allies, character.GetTeamType());
			foreach (CharacterState ally in allies)
			{
				if (ally != character && ally.IsAlive)
				{
					return true;
				}
			}
		}
		return false;
	}
}
