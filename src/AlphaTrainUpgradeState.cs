/// <summary>
/// An attachment that grows its units; losing it costs them the health it gave, as damage.
/// </summary>
public sealed class AlphaTrainUpgradeState : TrainRoomAttachmentState
{
	public AlphaTrainUpgradeState(CardUpgradeData upgradeData, string roomDefinitionKey) : base(upgradeData, roomDefinitionKey)
	{
	}
}
