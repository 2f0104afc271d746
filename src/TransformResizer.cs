using UnityEngine;

/// <summary>
/// Sizes its object to fit a number of elements; there is no layout here, the count is kept.
/// </summary>
public class TransformResizer : MonoBehaviour
{
	private int elementCount;

	public void ApplyDimensions(int count, float duration = 0f)
	{
		elementCount = count;
	}
}
