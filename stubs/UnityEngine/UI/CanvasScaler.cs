// Stand-in for the game engine (UnityEngine.UI): how a UI canvas scales with the screen (no layout is computed).
namespace UnityEngine.UI
{
	public class CanvasScaler : Behaviour
	{
		[SerializeField]
		private float m_MatchWidthOrHeight;

		public float matchWidthOrHeight
		{
			get { return m_MatchWidthOrHeight; }
			set { m_MatchWidthOrHeight = value; }
		}
	}
}
