// Stand-in for the game engine (UnityEngine.UI): a UI layout group (no layout is computed). Not abstract here, so
// that a field of this type can be given one when an object is built from its component type.
namespace UnityEngine.UI
{
	public class LayoutGroup : Behaviour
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
