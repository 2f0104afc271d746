using UnityEngine;

/// <summary>
/// How a highlighted target is drawn.
/// </summary>
public sealed class SelectionStyle
{
	public static readonly SelectionStyle DEFAULT = new SelectionStyle(Color.white);

	public Color OutlineColor { get; }

	public SelectionStyle(Color outlineColor)
	{
		OutlineColor = outlineColor;
	}
}
