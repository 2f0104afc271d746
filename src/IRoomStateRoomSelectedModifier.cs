/// <summary>
/// Told whether its room is selected; a flag gates it in preview mode.
/// </summary>
public interface IRoomStateRoomSelectedModifier : IRoomStateModifier
{
	bool CanApplyInPreviewMode { get; }

	void RoomSelectionChanged(bool roomSelected, ICoreGameManagers coreGameManagers);
}
