using UnityEngine;

public class MultilineTextFitter : MonoBehaviour
{
}
