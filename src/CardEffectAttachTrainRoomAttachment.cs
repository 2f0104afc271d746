using System.Collections;

/// <summary>
/// Fits the card's upgrade (ParamCardUpgradeData) to the selected room: every unit in the room has
/// it while it stands there.
/// </summary>
public sealed class CardEffectAttachTrainRoomAttachment : CardEffectBase
{
	public override PropDescriptions CreateEditorInspectorDescriptions() => new() {
		[CardEffectFieldNamesHelper.GetFieldName(CardEffectFieldNames.ParamCardUpgradeData)] = new("Room Upgrade"),
	};

	public override bool TestEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams, ICoreGameManagers coreGameManagers)
	{
		RoomState room = cardEffectParams.GetSelectedRoom(coreGameManagers.GetRoomManager());
		return room != null && !room.GetIsPyreRoom() && cardEffectState.GetParamCardUpgradeData() != null;
	}

	public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams, ICoreGameManagers coreGameManagers, ISystemManagers sysManagers)
	{
		RoomState room = cardEffectParams.GetSelectedRoom(coreGameManagers.GetRoomManager());
		CardUpgradeData upgradeData = cardEffectState.GetParamCardUpgradeData();
		if (room == null || room.GetIsPyreRoom() || upgradeData == null)
		{
			yield break;
		}
		string key = cardEffectParams.playedCard != null ? cardEffectParams.playedCard.GetAssetName() : upgradeData.name;
		room.AddTrainRoomAttachment(CreateAttachment(upgradeData, key));
		yield return room.UpdateTrainRoomAttachments(coreGameManagers);
	}

	/// <summary>
	/// An upgrade that adds health or size takes its health back as damage when lost; one that adds
	/// attack, its attack.
	/// </summary>
	private static TrainRoomAttachmentState CreateAttachment(CardUpgradeData upgradeData, string key)
	{
		if (upgradeData.GetBonusHP() > 0 || upgradeData.GetBonusSize() > 0)
		{
			return new AlphaTrainUpgradeState(upgradeData, key);
		}
		if (upgradeData.GetBonusDamage() > 0)
		{
			return new BetaTrainUpgradeState(upgradeData, key);
		}
		return new TrainRoomAttachmentState(upgradeData, key);
	}
}
