/// <summary>
/// For Monsters-team attackers, returns their unmodified attack damage times the parameter, e.g. 5
/// damage with a multiplier of 2 gives 10. Heroes get 0, and magic power damage is always 0.
/// </summary>
public sealed class RoomStateFriendlyDamageMultiplierModifier : RoomStateModifierBase, IRoomStateDamageModifier
{
    private int damageMultiplier;

    public override void Initialize(RoomModifierData roomModifierData, ICoreGameManagers coreGameManagers)
    {
        base.Initialize(roomModifierData, coreGameManagers);

        damageMultiplier = roomModifierData.GetParamInt();
    }

    public int GetModifiedAttackDamage(Damage.Type damageType, CharacterState attackerState, bool requestingForCharacterStats, ICoreGameManagers coreGameManagers)
    {
        if (attackerState.GetTeamType() == Team.Type.Monsters)
        {
            return attackerState.GetUnmodifiedAttackDamage(true) * damageMultiplier;
        }

        return 0;
    }

    public int GetModifiedMagicPowerDamage(ICoreGameManagers coreGameManagers)
    {
        return 0;
    }
}
