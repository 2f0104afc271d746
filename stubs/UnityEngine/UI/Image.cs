// Stand-in for the game engine (UnityEngine.UI): a UI image (nothing is drawn; its state is kept).
namespace UnityEngine.UI
{
	public class Image : Behaviour
	{
		[SerializeField]
		private Sprite m_Sprite;
		[SerializeField]
		private Color m_Color = Color.white;
		[SerializeField]
		private Material m_Material;

		public Sprite sprite
		{
			get { return m_Sprite; }
			set { m_Sprite = value; }
		}

		public Color color
		{
			get { return m_Color; }
			set { m_Color = value; }
		}

		public Material material
		{
			get { return m_Material; }
			set { m_Material = value; }
		}
	}
}
