/// <summary>
/// Reads one integer at Initialize and returns it unchanged from GetModifiedHandSize; it stays 0 if
/// queried before Initialize.
/// </summary>
public sealed class RoomStateHandSizeModifier : RoomStateModifierBase, IRoomStateHandSizeModifier
{
    private int modifiedHandSize;

    public override void Initialize(RoomModifierData roomModifierData, ICoreGameManagers coreGameManagers)
    {
        base.Initialize(roomModifierData, coreGameManagers);

        modifiedHandSize = roomModifierData.GetParamInt();
    }

    public int GetModifiedHandSize()
    {
        return modifiedHandSize;
    }
}
