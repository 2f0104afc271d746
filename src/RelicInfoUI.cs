using UnityEngine;

public class RelicInfoUI : MonoBehaviour
{
}
