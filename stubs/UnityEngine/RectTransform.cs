// Stand-in for the game engine (UnityEngine): the transform of a UI element (no layout is computed).
namespace UnityEngine
{
	public sealed class RectTransform : Transform
	{
		public Vector2 offsetMin { get; set; }

		public Vector2 offsetMax { get; set; }

		public Vector2 sizeDelta { get; set; }

		public Rect rect
		{
			get { return new Rect(-sizeDelta.x / 2f, -sizeDelta.y / 2f, sizeDelta.x, sizeDelta.y); }
		}
	}
}
