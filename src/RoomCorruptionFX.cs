using UnityEngine;

/// <summary>
/// The look of a corrupted room, driven by its animation's events; nothing is drawn here.
/// </summary>
public class RoomCorruptionFX : MonoBehaviour
{
	public void OnAnimEvent(string eventName)
	{
	}
}
