/*
 * Describes a rectangle or circle cutout around a target, scaled per axis.
 */
using UnityEngine;

public class CutoutOverlay : MonoBehaviour
{
	public enum Shape
	{
		Rectangle,
		Circle,
	}

	public class Data
	{
		public RectTransform targetRectTransform;
		public Shape shape;
		public Vector2 sizeFactor = Vector2.one;
	}
}
