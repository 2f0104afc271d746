using UnityEngine;

/// <summary>
/// Sizes its object to fit a number of elements; there is no layout here.
/// </summary>
public class TransformResizer : MonoBehaviour
{
	public void ApplyDimensions(int count, float duration = 0f)
	{
	}
}
