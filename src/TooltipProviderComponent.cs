using UnityEngine;

public class TooltipProviderComponent : MonoBehaviour
{
}
