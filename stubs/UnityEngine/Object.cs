// Stand-in for the game engine (UnityEngine): the base of every engine object, with the engine's null rules.

namespace UnityEngine
{
	public class Object
	{
		private static int s_NextInstanceId = 1;

		private readonly int m_InstanceId = s_NextInstanceId++;
		private string m_Name = "";

		internal bool m_Destroyed;
		internal bool m_DestroyPending;

		public string name
		{
			get { return this is Component c && c.m_GameObject != null ? c.m_GameObject.name : m_Name; }
			set
			{
				if (this is Component c && c.m_GameObject != null)
				{
					c.m_GameObject.name = value;
				}
				else
				{
					m_Name = value;
				}
			}
		}

		public int GetInstanceID()
		{
			return m_InstanceId;
		}

		public override bool Equals(object other)
		{
			if (other != null && !(other is Object))
			{
				return false;
			}
			return this == (Object)other;
		}

		public override int GetHashCode()
		{
			return m_InstanceId;
		}

		public override string ToString()
		{
			// A component shows an empty name here, since its name lives on its game object; the
			// engine shows that object's name.
			return m_Name + " (" + GetType().FullName + ")";
		}

		private static bool IsNull(Object o)
		{
			return ReferenceEquals(o, null) || o.m_Destroyed;
		}

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = IsNull(a);
			bool bNull = IsNull(b);
			if (aNull || bNull)
			{
				return aNull && bNull;
			}
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public static implicit operator bool(Object o)
		{
			return !IsNull(o);
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)EngineRuntime.Clone(original, null);
		}

		public static T Instantiate<T>(T original, Transform parent) where T : Object
		{
			return (T)EngineRuntime.Clone(original, parent);
		}

		public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace) where T : Object
		{
			// instantiateInWorldSpace is ignored; in the engine it chooses between keeping world
			// and local placement under parent.
			return (T)EngineRuntime.Clone(original, parent);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
		{
			T clone = (T)EngineRuntime.Clone(original, parent);
			Transform t = EngineRuntime.TransformOf(clone);
			if (t != null)
			{
				t.position = position;
				t.rotation = rotation;
			}
			return clone;
		}

		public static void Destroy(Object obj)
		{
			EngineRuntime.ScheduleDestroy(obj);
		}

		// There is one scene here, never unloaded: every object outlives scene loads.
		public static void DontDestroyOnLoad(Object target)
		{
		}
	}
}
