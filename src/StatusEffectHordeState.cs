using System.Collections;
using System.Collections.Generic;
using LansaLix;

/// <summary>
/// Units of the same kind with horde join into one when they share a room: the one already there
/// takes the other's health and attack, and its horde stacks count the units it holds.
/// </summary>
public sealed class StatusEffectHordeState : StatusEffectState
{
	public const string StatusEffectId = "horde";

	/// <summary>
	/// The unit in the room this one would join: alive, of the same team and kind, with horde.
	/// </summary>
	public static bool CanMergeCharactersInRoom(CharacterState character, RoomState room, ICoreGameManagers coreGameManagers, out CharacterState roomCharacter)
	{
		roomCharacter = null;
		if (character == null || room == null || !character.HasStatusEffect(StatusEffectId))
		{
			return false;
		}
		using (GenericPools.GetList(out List<CharacterState> characters))
		{
			room.AddCharactersToList(characters, character.GetTeamType());
			foreach (CharacterState other in characters)
			{
				if (other != character && other.IsAlive && other.HasStatusEffect(StatusEffectId) && other.GetSourceCharacterData() == character.GetSourceCharacterData())
				{
					roomCharacter = other;
					return true;
				}
			}
		}
		return false;
	}

	public static IEnumerator MergeCharactersInRoom(CharacterState character, CharacterState roomCharacter, ICardEffect sourceEffect, ICoreGameManagers coreGameManagers)
	{
		if (character == null || roomCharacter == null)
		{
			yield break;
		}
		roomCharacter.BuffDamage(character.GetAttackDamage());
		yield return roomCharacter.BuffMaxHP(character.GetHP(), false);
		roomCharacter.AddStatusEffect(StatusEffectId, character.GetStatusEffectStacks(StatusEffectId));
		yield return character.Sacrifice(null, true);
	}

	/// <summary>
	/// A horde that loses max health loses the units that health held: one stack per unit's worth
	/// of its kind's health, at least one.
	/// </summary>
	public static void OnMaxHpDebuffed(CharacterState character)
	{
		int unitHealth = character.GetSourceCharacterData().GetHealth();
		if (unitHealth <= 0)
		{
			return;
		}
		int units = (character.GetMaxHP() + unitHealth - 1) / unitHealth;
		int stacks = character.GetStatusEffectStacks(StatusEffectId);
		int excess = stacks - (units < 1 ? 1 : units);
		if (excess > 0)
		{
			character.RemoveStatusEffect(StatusEffectId, excess);
		}
	}
}
