using UnityEngine;

public class WinStreakIncreaseUI : MonoBehaviour
{
}
