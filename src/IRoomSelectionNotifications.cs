/// <summary>
/// Listener given the previous and new room selection indices and the mode.
/// </summary>
public interface IRoomSelectionNotifications
{
	void RoomSelectionChanged(int prevSelection, int newSelection, RoomState.SelectionMode mode);
}
