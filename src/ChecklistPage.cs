using UnityEngine;

public class ChecklistPage : MonoBehaviour
{
}
