using UnityEngine;

public class SpawnPointUI : MonoBehaviour
{
}
