using UnityEngine;

public class LayoutGroupReplacementElement : MonoBehaviour
{
}
