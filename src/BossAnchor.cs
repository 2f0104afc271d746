using UnityEngine;

/// <summary>
/// The place a boss stands at while it is anchored to a room; active while the room is selected
/// as the selection mode says.
/// </summary>
public class BossAnchor : MonoBehaviour
{
	public void ActivateAnchor(RoomState.SelectionMode mode)
	{
	}

	public void DeactivateAnchor()
	{
	}

	public Vector3 GetAnchorPosition()
	{
		return transform.position;
	}
}
