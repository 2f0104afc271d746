// Stand-in for the game engine (UnityEngine.UI): a UI slider, its value kept within its range.
namespace UnityEngine.UI
{
	public class Slider : Behaviour
	{
		[SerializeField]
		private float m_MinValue;
		[SerializeField]
		private float m_MaxValue = 1f;
		[SerializeField]
		private float m_Value;

		public float value
		{
			get { return m_Value; }
			set { m_Value = Mathf.Clamp(value, m_MinValue, m_MaxValue); }
		}
	}
}
