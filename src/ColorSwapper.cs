using UnityEngine;

public class ColorSwapper : MonoBehaviour
{
}
