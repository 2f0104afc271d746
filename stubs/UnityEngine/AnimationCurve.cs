// Stand-in for the game engine (UnityEngine): a curve through keyframes (flat tangents: eased between keys).
using System;

namespace UnityEngine
{
	[Serializable]
	public class AnimationCurve
	{
		[Serializable]
		public struct Key
		{
			public float time;
			public float value;
		}

		[SerializeField]
		private Key[] m_Keys = new Key[0];

		public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			AnimationCurve curve = new AnimationCurve();
			curve.m_Keys = new[]
			{
				new Key { time = timeStart, value = valueStart },
				new Key { time = timeEnd, value = valueEnd }
			};
			return curve;
		}

		public float Evaluate(float time)
		{
			if (m_Keys.Length == 0)
			{
				return 0f;
			}
			if (time <= m_Keys[0].time)
			{
				return m_Keys[0].value;
			}
			for (int i = 1; i < m_Keys.Length; i++)
			{
				Key a = m_Keys[i - 1];
				Key b = m_Keys[i];
				if (time <= b.time)
				{
					// Always flat easing; Unity shapes segments by key tangents.
					return Mathf.SmoothStep(a.value, b.value, (time - a.time) / (b.time - a.time));
				}
			}
			return m_Keys[m_Keys.Length - 1].value;
		}
	}
}
