using UnityEngine;

public class ChallengeDetailsAndLaunchUI : MonoBehaviour
{
}
