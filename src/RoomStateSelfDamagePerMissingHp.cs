/*
 * Room modifier that grants bonus attack damage equal to the character's missing HP times the
 * data's int parameter. It applies only while the character carries this modifier, has a spawn
 * point and is in a room, and is reported only for character-stat requests.
 */
using UnityEngine;

public sealed class RoomStateSelfDamagePerMissingHp : RoomStateModifierBase, IRoomStateDamageModifier, IRoomStateModifier, ILocalizationParamInt, ILocalizationParameterContext
{
	private int missingHpAmount;

	private int additionalDamagePerMissingHp;

	public override void Initialize(RoomModifierData roomModifierData, ICoreGameManagers coreGameManagers)
	{
		base.Initialize(roomModifierData, coreGameManagers);
		additionalDamagePerMissingHp = roomModifierData.GetParamInt();
		missingHpAmount = roomModifierData.GetParamInt2();
	}

	public int GetModifiedMagicPowerDamage(ICoreGameManagers coreGameManagers)
	{
		return 0;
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
		if (characterContext.GetRoomStateModifiers().Contains(this) && characterContext.GetSpawnPoint() != null && (bool)characterContext.GetCurrentRoom())
		{
			// For example, max HP 20, HP 14 and a parameter of 2 give 12.
			return (characterContext.GetMaxHP() - characterContext.GetHP()) * additionalDamagePerMissingHp;
		}
		return 0;
	}
}
