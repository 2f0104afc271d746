/*
 * Room modifier that gives bonus attack damage equal to the current room's corruption times the
 * data's int parameter. This applies only while the character carries this modifier, has a spawn
 * point and is in a room. The bonus is reported only for character-stat requests, and magic power
 * damage is always 0.
 */
using UnityEngine;

public sealed class RoomStateSelfDamagePerCorruptionModifier : RoomStateModifierBase, IRoomStateDamageModifier, IRoomStateModifier, ILocalizationParamInt, ILocalizationParameterContext
{
	private int additionalDamagePerCorrupt;

	public override void Initialize(RoomModifierData roomModifierData, ICoreGameManagers coreGameManagers)
	{
		base.Initialize(roomModifierData, coreGameManagers);
		additionalDamagePerCorrupt = roomModifierData.GetParamInt();
	}

	public int GetModifiedAttackDamage(Damage.Type damageType, CharacterState attackerState, bool requestingForCharacterStats, ICoreGameManagers coreGameManagers)
	{
		if (requestingForCharacterStats)
		{
			return GetDynamicInt(attackerState);
		}
		return 0;
	}

	public override int GetDynamicInt(CharacterState characterContext)
	{
		if (characterContext.GetRoomStateModifiers().Contains(this) && characterContext.GetSpawnPoint() != null)
		{
			RoomState currentRoom = characterContext.GetCurrentRoom();
			if ((bool)currentRoom)
			{
				// For example, corruption 4 with a parameter of 2 gives 8.
				return currentRoom.GetCurrentCorruption() * additionalDamagePerCorrupt;
			}
		}
		return 0;
	}

	public int GetModifiedMagicPowerDamage(ICoreGameManagers coreGameManagers)
	{
		return 0;
	}
}
