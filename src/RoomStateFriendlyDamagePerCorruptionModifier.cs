/// <summary>
/// Adds attack damage to Monsters-team units standing in a room, equal to that room's current
/// corruption times the parameter. It does so only when the request is for character stats, and
/// magic power damage is always 0.
/// </summary>
public sealed class RoomStateFriendlyDamagePerCorruptionModifier : RoomStateModifierBase, IRoomStateDamageModifier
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
        // Non-monsters, units without a spawn point, and units in a null room all give 0. For
        // example, corruption 3 with a parameter of 2 gives 6.
        if (characterContext.GetTeamType() == Team.Type.Monsters && characterContext.GetSpawnPoint(false) != null)
        {
            RoomState room = characterContext.GetCurrentRoom(false);
            if (room != null)
            {
                return room.GetCurrentCorruption() * additionalDamagePerCorrupt;
            }
            else
            {
                return 0;
            }
        }

        return 0;
    }

    public int GetModifiedMagicPowerDamage(ICoreGameManagers coreGameManagers)
    {
        return 0;
    }
}
