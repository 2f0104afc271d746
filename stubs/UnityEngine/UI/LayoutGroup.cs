// Stand-in for the game engine (UnityEngine.UI): the base of the UI layout groups (no layout is computed).
namespace UnityEngine.UI
{
	public abstract class LayoutGroup : Behaviour
	{
		[SerializeField]
		private TextAnchor m_ChildAlignment;

		public TextAnchor childAlignment
		{
			get { return m_ChildAlignment; }
			set { m_ChildAlignment = value; }
		}
	}
}
