using UnityEngine;

public class ChecklistWinStreakUI : MonoBehaviour
{
}
