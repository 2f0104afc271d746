/*
 * Room modifier that grants bonus attack damage for each whole step of gold, read from the card
 * statistics' tracked gold value. It applies only while the character carries this modifier, has a
 * spawn point and is in a room, and the global game managers exist. The bonus is reported only for
 * character-stat requests, and no magic power damage is added.
 */
using UnityEngine;

public sealed class RoomStateSelfDamagePerGoldModifier : RoomStateModifierBase, IRoomStateDamageModifier, IRoomStateModifier, ILocalizationParamInt, ILocalizationParameterContext
{
	private int additionalDamagePerGold;

	private int goldDamageDivisor;

	private CardStatistics.StatValueData statValueData = new CardStatistics.StatValueData
	{
		trackedValue = CardStatistics.TrackedValueType.Gold
	};

	public override void Initialize(RoomModifierData roomModifierData, ICoreGameManagers coreGameManagers)
	{
		base.Initialize(roomModifierData, coreGameManagers);
		additionalDamagePerGold = roomModifierData.GetParamInt();
		// The divisor is clamped to at least 1, so a zero or negative second parameter can't cause
		// division by zero.
		goldDamageDivisor = Mathf.Max(roomModifierData.GetParamInt2(), 1);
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
		if (characterContext.GetRoomStateModifiers().Contains(this) && characterContext.GetSpawnPoint() != null && (bool)characterContext.GetCurrentRoom() && (bool)AllGameManagers.Instance)
		{
			int statValue = AllGameManagers.Instance.GetCardStatistics().GetStatValue(statValueData);
			// Integer division drops the remainder first: 25 gold with divisor 10 and parameter 3
			// gives 3 * 2 = 6.
			return additionalDamagePerGold * (statValue / goldDamageDivisor);
		}
		return 0;
	}
}
