/// <summary>
/// Reads one integer at Initialize and returns it unchanged from GetModifiedEnergy; it stays 0 if
/// queried before Initialize.
/// </summary>
public sealed class RoomStateEnergyModifier : RoomStateModifierBase, IRoomStateEnergyModifier
{
    private int modifiedEnergy;

    public override void Initialize(RoomModifierData roomModifierData, ICoreGameManagers coreGameManagers)
    {
        base.Initialize(roomModifierData, coreGameManagers);

        modifiedEnergy = roomModifierData.GetParamInt();
    }

    public int GetModifiedEnergy()
    {
        return modifiedEnergy;
    }
}
