using UnityEngine;

public class SpChallengeProgressUI : MonoBehaviour
{
}
