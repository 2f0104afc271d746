using UnityEngine;

/// <summary>
/// A challenge on the challenge progress screen's map.
/// </summary>
public sealed class ChallengeNode : MonoBehaviour
{
}
