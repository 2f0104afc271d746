using System.Collections;

/// <summary>
/// Playing the card adds its param int of corruption to the room it is played in.
/// </summary>
public sealed class CardTraitCorruptState : CardTraitState
{
	public override IEnumerator OnCardPlayed(CardState cardState, ICoreGameManagers coreGameManagers)
	{
		RoomManager roomManager = coreGameManagers.GetRoomManager();
		RoomState room = roomManager.GetRoom(roomManager.GetSelectedRoom());
		if (room == null || coreGameManagers.GetSaveManager().PreviewMode)
		{
			yield break;
		}
		yield return room.AdjustCorruption(coreGameManagers.GetCombatManager(), coreGameManagers.GetRelicManager(), room.GetCurrentCorruption() + GetParamInt(), room.GetMaxCorruption());
	}
}
