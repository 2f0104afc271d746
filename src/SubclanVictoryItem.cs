using UnityEngine;

public class SubclanVictoryItem : MonoBehaviour
{
}
