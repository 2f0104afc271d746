/// <summary>
/// Holds one integer read at Initialize and reports it as the buff modifier. Through the
/// status-effect interface it reports that value only for the id "buff", and any other id gets 0.
/// </summary>
public sealed class RoomStateBuffModifier : RoomStateModifierBase, IRoomStateBuffModifier, IRoomStateStatusEffectModifier
{
    private int modifiedBuff;

    public override void Initialize(RoomModifierData roomModifierData, ICoreGameManagers coreGameManagers)
    {
        base.Initialize(roomModifierData, coreGameManagers);

        modifiedBuff = roomModifierData.GetParamInt();
    }
    public int GetModifiedBuff()
    {
        return modifiedBuff;
    }

    public int GetStatusEffectModifier(string id)
    {
        if (id != "buff")
        {
            return 0;
        }

        return modifiedBuff;
    }
}
