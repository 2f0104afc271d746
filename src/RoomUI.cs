using UnityEngine;

public class RoomUI : MonoBehaviour
{
}
