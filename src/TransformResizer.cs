using UnityEngine;

public class TransformResizer : MonoBehaviour
{
}
