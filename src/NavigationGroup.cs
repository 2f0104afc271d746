using UnityEngine;

public class NavigationGroup : MonoBehaviour
{
}
