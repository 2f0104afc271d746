using UnityEngine;

public class BossAnchor : MonoBehaviour
{
}
