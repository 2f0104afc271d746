using UnityEngine;

/// <summary>
/// The place a boss stands at while it is anchored to a room; active while the room is selected
/// as the selection mode says.
/// </summary>
public class BossAnchor : MonoBehaviour
{
	private bool anchorActive;
	private RoomState.SelectionMode selectionMode;

	public void ActivateAnchor(RoomState.SelectionMode mode)
	{
		anchorActive = true;
		selectionMode = mode;
	}

	public void DeactivateAnchor()
	{
		anchorActive = false;
	}

	public Vector3 GetAnchorPosition()
	{
		return transform.position;
	}
}
