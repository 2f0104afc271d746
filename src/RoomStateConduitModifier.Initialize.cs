/// <summary>
/// A conduit carried by a unit's data takes its magic power and the upgrade that carries it to
/// the cards from the data.
/// </summary>
public sealed partial class RoomStateConduitModifier
{
	public override void Initialize(RoomModifierData roomModifierData, ICoreGameManagers coreGameManagers)
	{
		base.Initialize(roomModifierData, coreGameManagers);
		MagicPower = roomModifierData.GetParamInt();
		CardUpgradeData = roomModifierData.GetParamCardUpgradeData();
	}
}
