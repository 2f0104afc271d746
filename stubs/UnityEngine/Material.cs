// Stand-in for the game engine (UnityEngine): a rendering material, keeping its shader and the values set on it.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Material : Object
	{
		private readonly Dictionary<string, float> m_Floats = new Dictionary<string, float>();

		public Material()
		{
		}

		public Material(Shader shader)
		{
			this.shader = shader;
		}

		public Shader shader { get; set; }

		public void CopyPropertiesFromMaterial(Material mat)
		{
			foreach (KeyValuePair<string, float> pair in mat.m_Floats)
			{
				m_Floats[pair.Key] = pair.Value;
			}
		}

		public void SetInteger(string name, int value)
		{
			m_Floats[name] = value;
		}

		public void SetFloat(string name, float value)
		{
			m_Floats[name] = value;
		}

		public float GetFloat(string name)
		{
			m_Floats.TryGetValue(name, out float value);
			return value;
		}
	}
}
