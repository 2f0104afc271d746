/// <summary>
/// Room modifier that stores its data's int parameter as a regen change. GetModifiedRegen returns
/// it directly, and GetStatusEffectModifier returns it only for the id "regen" and 0 for any other
/// id.
/// </summary>
public sealed class RoomStateRegenModifier : RoomStateModifierBase, IRoomStateRegenModifier, IRoomStateModifier, ILocalizationParamInt, ILocalizationParameterContext, IRoomStateStatusEffectModifier
{
	private int modifiedRegen;

	public override void Initialize(RoomModifierData roomModifierData, ICoreGameManagers coreGameManagers)
	{
		base.Initialize(roomModifierData, coreGameManagers);
		modifiedRegen = roomModifierData.GetParamInt();
	}

	public int GetModifiedRegen()
	{
		return modifiedRegen;
	}

	public int GetStatusEffectModifier(string id)
	{
		if (!(id == "regen"))
		{
			return 0;
		}
		return modifiedRegen;
	}
}
