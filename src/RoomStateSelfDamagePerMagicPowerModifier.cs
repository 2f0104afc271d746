/*
 * Room modifier that grants bonus attack damage per point of magic power. The magic power is the
 * room's modified magic power for the character's team plus the relic magic power modification,
 * multiplied by a per-point amount. It applies only while the character carries this modifier, has
 * a spawn point, is in a room and the stored managers exist. CopyForPreview shares those managers
 * with a copy flagged as a preview, and copying a copy logs a warning. The bonus is reported only
 * for character-stat requests, and its tooltip is hidden.
 */
using LansaLix;
using LansaLix.Logging;

public sealed class RoomStateSelfDamagePerMagicPowerModifier : RoomStateModifierBase, IRoomStateDamageModifier, IRoomStateModifier, ILocalizationParamInt, ILocalizationParameterContext
{
	/// <summary>
	/// Stored at Initialize because GetDynamicInt receives only a character. It is null until then,
	/// which makes the bonus 0.
	/// </summary>
	private ICoreGameManagers coreGameManagers;

	public int AdditionalDamagePerMagicPower { get; set; }

	public bool IsPreviewModeCopy { get; set; }

	public override void Initialize(RoomModifierData roomModifierData, ICoreGameManagers coreGameManagers)
	{
		base.Initialize(roomModifierData, coreGameManagers);
		AdditionalDamagePerMagicPower = roomModifierData.GetParamInt();
		this.coreGameManagers = coreGameManagers;
	}

	public RoomStateSelfDamagePerMagicPowerModifier CopyForPreview()
	{
		Log.AssertWarning(!IsPreviewModeCopy, LogGroups.Gameplay, "RoomStateSelfDamagePerMagicPowerModifier is being copied from a preview instance");
		RoomStateSelfDamagePerMagicPowerModifier roomStateSelfDamagePerMagicPowerModifier = new RoomStateSelfDamagePerMagicPowerModifier();
		CopyBaseStateForPreview(roomStateSelfDamagePerMagicPowerModifier);
		roomStateSelfDamagePerMagicPowerModifier.AdditionalDamagePerMagicPower = AdditionalDamagePerMagicPower;
		roomStateSelfDamagePerMagicPowerModifier.IsPreviewModeCopy = true;
		roomStateSelfDamagePerMagicPowerModifier.coreGameManagers = coreGameManagers;
		return roomStateSelfDamagePerMagicPowerModifier;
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
		int num = 0;
		if (characterContext.GetRoomStateModifiers().Contains(this) && characterContext.GetSpawnPoint() != null)
		{
			RoomState currentRoom = characterContext.GetCurrentRoom();
			if ((bool)currentRoom && coreGameManagers != null)
			{
				num = currentRoom.GetRoomStateModifiedMagicPower(characterContext.GetTeamType(), coreGameManagers);
				if (coreGameManagers != null)
				{
					num += coreGameManagers.GetRelicManager().GetMagicPowerModification();
				}
			}
		}
		// When no condition matched, num is still 0, so the result is 0. For example, room magic
		// power 3, relic +1 and a per-point amount of 2 give 8.
		num *= AdditionalDamagePerMagicPower;
		return num;
	}

	public override bool GetShowTooltip()
	{
		return false;
	}
}
