using UnityEngine;

public class GoldScoreModifierDisplay : MonoBehaviour
{
}
