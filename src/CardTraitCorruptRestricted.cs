/// <summary>
/// The card can be played only in a room whose corruption has room for its param int more.
/// </summary>
public sealed class CardTraitCorruptRestricted : CardTraitState
{
	public override bool GetIsPlayableFromHand(CardManager cardManager, RoomManager roomManager, out CommonSelectionBehavior.SelectionError selectionError)
	{
		selectionError = CommonSelectionBehavior.SelectionError.None;
		RoomState room = roomManager.GetRoom(roomManager.GetSelectedRoom());
		if (room != null && room.GetCurrentCorruption() + GetParamInt() > room.GetMaxCorruption())
		{
			selectionError = CommonSelectionBehavior.SelectionError.Unplayable;
			return false;
		}
		return true;
	}
}
