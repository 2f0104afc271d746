// Stand-in for the game engine (UnityEngine): a scene object holding components.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_Components = new List<Component>();
		internal bool m_ActiveSelf = true;
		// A prefab asset: lives outside the scene, gets no messages, is only copied.
		internal bool m_IsAsset;
		private Transform m_Transform;

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name)
		{
			this.name = name;
			// Every new object gets a RectTransform here; in the engine a plain GameObject gets a
			// Transform, and only UI objects get a RectTransform.
			m_Transform = new RectTransform();
			m_Transform.m_GameObject = this;
			m_Components.Add(m_Transform);
			EngineRuntime.Register(this);
		}

		public Transform transform
		{
			get { return m_Transform; }
		}

		public GameObject gameObject
		{
			get { return this; }
		}

		/// <summary>
		/// Any int is kept here; the engine accepts only layers 0 to 31.
		/// </summary>
		public int layer { get; set; }

		public bool activeSelf
		{
			get { return m_ActiveSelf; }
		}

		public bool activeInHierarchy
		{
			get
			{
				if (m_Destroyed)
				{
					return false;
				}
				for (Transform t = m_Transform; t != null; t = t.m_Parent)
				{
					GameObject go = t.m_GameObject;
					if (!go.m_ActiveSelf || go.m_IsAsset)
					{
						return false;
					}
				}
				return true;
			}
		}

		public void SetActive(bool value)
		{
			EngineRuntime.SetActive(this, value);
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type componentType)
		{
			return EngineRuntime.AddComponent(this, componentType);
		}

		public T GetComponent<T>()
		{
			foreach (Component c in m_Components)
			{
				if (!c.m_Destroyed && c is T found)
				{
					return found;
				}
			}
			return default(T);
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in m_Components)
			{
				if (!c.m_Destroyed && type.IsInstanceOfType(c))
				{
					return c;
				}
			}
			return null;
		}

		public bool TryGetComponent<T>(out T component)
		{
			component = GetComponent<T>();
			return component != null;
		}

		public T[] GetComponents<T>()
		{
			List<T> found = new List<T>();
			Collect(this, found, false, false);
			return found.ToArray();
		}

		public T GetComponentInChildren<T>(bool includeInactive = false)
		{
			T[] found = GetComponentsInChildren<T>(includeInactive);
			return found.Length > 0 ? found[0] : default(T);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			List<T> found = new List<T>();
			CollectChildren(this, found, includeInactive);
			return found.ToArray();
		}

		public T GetComponentInParent<T>(bool includeInactive = false)
		{
			for (Transform t = m_Transform; t != null; t = t.m_Parent)
			{
				List<T> found = new List<T>();
				Collect(t.m_GameObject, found, includeInactive, true);
				if (found.Count > 0)
				{
					return found[0];
				}
			}
			return default(T);
		}

		private static void Collect<T>(GameObject go, List<T> into, bool includeInactive, bool checkActive)
		{
			if (checkActive && !includeInactive && !go.activeInHierarchy)
			{
				return;
			}
			foreach (Component c in go.m_Components)
			{
				if (!c.m_Destroyed && c is T found)
				{
					into.Add(found);
				}
			}
		}

		private static void CollectChildren<T>(GameObject go, List<T> into, bool includeInactive)
		{
			if (!includeInactive && !go.m_ActiveSelf)
			{
				return;
			}
			Collect(go, into, includeInactive, false);
			foreach (Transform child in go.m_Transform.m_Children.ToArray())
			{
				CollectChildren(child.m_GameObject, into, includeInactive);
			}
		}
	}
}
