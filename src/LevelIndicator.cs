using UnityEngine;

public class LevelIndicator : MonoBehaviour
{
}
