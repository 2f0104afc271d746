using UnityEngine;

public class ProgressionObjectiveUI : MonoBehaviour
{
}
