using UnityEngine;

public class SearchFilterUI : MonoBehaviour
{
}
