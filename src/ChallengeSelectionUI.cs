using UnityEngine;

public class ChallengeSelectionUI : MonoBehaviour
{
}
