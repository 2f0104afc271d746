using UnityEngine;

public class TooltipContainer : MonoBehaviour
{
}
