using UnityEngine;

/// <summary>
/// Swaps its object's colour between a default and an alternative one.
/// </summary>
public class ColorSwapper : MonoBehaviour
{
	[SerializeField]
	private Color defaultColor = Color.white;

	[SerializeField]
	private Color alternativeColor = Color.white;

	public void SetAlternativeColor(bool alternative)
	{
	}
}
