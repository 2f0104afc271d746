/// <summary>
/// Reads one integer at Initialize and returns it unchanged from GetModifiedCapacity; it stays 0 if
/// queried before Initialize.
/// </summary>
public sealed class RoomStateCapacityModifier : RoomStateModifierBase, IRoomStateCapacityModifier
{
    private int capacityDelta;

    public override void Initialize(RoomModifierData roomModifierData, ICoreGameManagers coreGameManagers)
    {
        base.Initialize(roomModifierData, coreGameManagers);

        capacityDelta = roomModifierData.GetParamInt();
    }

    #region IRoomStateCapacityModifier
    public int GetModifiedCapacity()
    {
        return capacityDelta;
    }
    #endregion // IRoomStateCapacityModifier
}
