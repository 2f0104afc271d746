using UnityEngine;

/// <summary>
/// This class will be added to the room corruption swirl portal VFX prefab and will
/// relay any of the anim events from spawning.ricepad.boss that contain "corruption" in the event name
/// to the RoomCorruptionFX MonoBehavior script.
/// This is only needed because unity does not allow anim events to be send from a parent
/// game object. In this case, the anim component is on the parent game object.
/// </summary>
public class SendRoomCorruptionAnimEvents : MonoBehaviour
{
    private RoomCorruptionFX _roomCorruptionFX;

    private void Start()
    {
        // Looked up once, in Start. If no RoomCorruptionFX sits above this object, it stays null.
        _roomCorruptionFX = GetComponentInParent<RoomCorruptionFX>();
    }

    public void OnAnimEvent(string eventName)
    {
        // With no RoomCorruptionFX found, the guard drops the event silently.
        _roomCorruptionFX.OrNull()?.OnAnimEvent(eventName);
    }
}
