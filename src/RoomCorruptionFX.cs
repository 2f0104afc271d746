using UnityEngine;

public class RoomCorruptionFX : MonoBehaviour
{
}
