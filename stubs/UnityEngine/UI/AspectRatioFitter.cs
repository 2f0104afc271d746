// Stand-in for the game engine (UnityEngine.UI): keeps an element at an aspect ratio (no layout is computed).
namespace UnityEngine.UI
{
	public class AspectRatioFitter : Behaviour
	{
		public enum AspectMode
		{
			None,
			WidthControlsHeight,
			HeightControlsWidth,
			FitInParent,
			EnvelopeParent
		}

		[SerializeField]
		private AspectMode m_AspectMode = AspectMode.None;

		public AspectMode aspectMode
		{
			get { return m_AspectMode; }
			set { m_AspectMode = value; }
		}
	}
}
