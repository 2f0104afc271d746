/// <summary>
/// An attachment that strengthens its units' attack; losing it makes them take their bonus attack as damage.
/// </summary>
public sealed class BetaTrainUpgradeState : TrainRoomAttachmentState
{
	public BetaTrainUpgradeState(CardUpgradeData upgradeData, string roomDefinitionKey) : base(upgradeData, roomDefinitionKey)
	{
	}
}
