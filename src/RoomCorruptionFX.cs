using UnityEngine;

/// <summary>
/// The look of a corrupted room, driven by its animation's events; nothing is drawn here, the last
/// event is kept.
/// </summary>
public class RoomCorruptionFX : MonoBehaviour
{
	private string lastAnimEvent;

	public void OnAnimEvent(string eventName)
	{
		lastAnimEvent = eventName;
	}
}
