using UnityEngine;

public class ChallengeCardMasteryRewardItemUI : MonoBehaviour
{
}
