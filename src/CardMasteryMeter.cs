using UnityEngine;

public class CardMasteryMeter : MonoBehaviour
{
}
