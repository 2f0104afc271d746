using UnityEngine;

public class ChecklistEndlessUI : MonoBehaviour
{
}
