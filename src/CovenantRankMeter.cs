using UnityEngine;

public class CovenantRankMeter : MonoBehaviour
{
}
