// Stand-in for the game engine (UnityEngine): a colour gradient through keys; with none it is white, as in the engine.
using System;

namespace UnityEngine
{
	[Serializable]
	public class Gradient
	{
		[Serializable]
		public struct Key
		{
			public float time;
			public Color color;
		}

		[SerializeField]
		private Key[] m_Keys = new Key[0];

		public Color Evaluate(float time)
		{
			if (m_Keys.Length == 0)
			{
				return Color.white;
			}
			if (time <= m_Keys[0].time)
			{
				return m_Keys[0].color;
			}
			for (int i = 1; i < m_Keys.Length; i++)
			{
				Key a = m_Keys[i - 1];
				Key b = m_Keys[i];
				if (time <= b.time)
				{
					return Color.Lerp(a.color, b.color, (time - a.time) / (b.time - a.time));
				}
			}
			return m_Keys[m_Keys.Length - 1].color;
		}
	}
}
