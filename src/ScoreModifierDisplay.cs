using UnityEngine;

public class ScoreModifierDisplay : MonoBehaviour
{
}
