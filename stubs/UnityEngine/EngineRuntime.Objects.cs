// Stand-in for the game engine (UnityEngine): building objects as prefabs would, copying them, and the
// engine's rules for which fields are serialized.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static partial class EngineRuntime
	{
		private const int MaxSerializationDepth = 10;

		private static readonly Dictionary<Type, FieldInfo[]> s_SerializedFields = new Dictionary<Type, FieldInfo[]>();

		private static readonly Dictionary<(Type, string), Object> s_Placeholders = new Dictionary<(Type, string), Object>();

		// Loads an asset by type and name or id (set by the data loader).
		public static Func<Type, string, Object> ResolveAsset { get; set; }

		// ResolveAsset, or else what stands for art that has no data: a blank asset of the type (a blank prefab for a
		// GameObject, a prefab built from the component type for a component), the same one for the same key.
		public static Object LoadAsset(Type type, string key)
		{
			Object asset = ResolveAsset?.Invoke(type, key);
			// In the engine, loading an asset the data lacks gives null and the load fails. Here
			// only Object, ScriptableObject and abstract types still give null. A GameObject, a
			// component or another type with a parameterless constructor gets a placeholder
			// instead, so such an Addressables load succeeds.
			if (asset != null || type == typeof(Object) || typeof(ScriptableObject).IsAssignableFrom(type) || type.IsAbstract)
			{
				return asset;
			}
			if (s_Placeholders.TryGetValue((type, key), out asset) && asset != null)
			{
				return asset;
			}
			if (type == typeof(GameObject))
			{
				GameObject prefab = new GameObject(key);
				prefab.m_IsAsset = true;
				asset = prefab;
			}
			else if (typeof(Component).IsAssignableFrom(type))
			{
				asset = BuildPrefab(type, key, new HashSet<Type>());
			}
			else if (type.GetConstructor(Type.EmptyTypes) != null)
			{
				asset = (Object)Activator.CreateInstance(type);
				asset.name = key;
			}
			s_Placeholders[(type, key)] = asset;
			return asset;
		}

		public static T Create<T>(string name) where T : Component
		{
			T component = (T)BuildPrefab(typeof(T), name, new HashSet<Type>());
			GameObject go = component.gameObject;
			go.m_IsAsset = false;
			HierarchyActivationChanged(go, false);
			return component;
		}

		// A GameObject outside the scene carrying the component, its fields filled.
		private static Component BuildPrefab(Type type, string name, HashSet<Type> chain)
		{
			GameObject go = new GameObject(name);
			go.m_IsAsset = true;
			Component component = AddComponent(go, type);
			Fill(component, chain);
			return component;
		}

		// Gives each unset serialized field of a Component (or GameObject) type a child GameObject named after the
		// field; a field whose name says it is a prefab gets a prefab asset instead, outside the scene.
		private static void Fill(Component owner, HashSet<Type> chain)
		{
			Type ownerType = owner.GetType();
			if (!chain.Add(ownerType))
			{
				return;
			}
			// In the engine an unassigned serialized object reference stays null, but here it is
			// given an object, so game code that checks such a field for null finds it set.
			foreach (FieldInfo field in SerializedFields(ownerType))
			{
				Type type = field.FieldType;
				bool isObject = type == typeof(GameObject);
				if ((!isObject && !typeof(Component).IsAssignableFrom(type)) || type.IsAbstract || chain.Contains(type)
					|| (field.GetValue(owner) as Object) != null)
				{
					continue;
				}
				bool isPrefab = field.Name.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0;
				if (isObject)
				{
					GameObject child = new GameObject(field.Name);
					child.m_IsAsset = isPrefab;
					if (!isPrefab)
					{
						child.transform.SetParent(owner.transform, false);
					}
					field.SetValue(owner, child);
				}
				else if (isPrefab)
				{
					field.SetValue(owner, BuildPrefab(type, field.Name, chain));
				}
				else
				{
					GameObject child = new GameObject(field.Name);
					child.transform.SetParent(owner.transform, false);
					Component c = AddComponent(child, type);
					field.SetValue(owner, c);
					Fill(c, chain);
				}
			}
			chain.Remove(ownerType);
		}

		// The engine's rule: public or [SerializeField] instance fields, not [NonSerialized] nor readonly, of a type
		// it can serialize (no dictionaries, interfaces, delegates, nor classes without [Serializable]).
		internal static FieldInfo[] SerializedFields(Type type)
		{
			if (s_SerializedFields.TryGetValue(type, out FieldInfo[] cached))
			{
				return cached;
			}
			List<FieldInfo> fields = new List<FieldInfo>();
			List<Type> chain = new List<Type>();
			for (Type t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component)
				&& t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
			{
				chain.Insert(0, t);
			}
			foreach (Type t in chain)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if ((f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsDefined(typeof(NonSerializedAttribute), false) && !f.IsInitOnly
						&& IsSerializableType(f.FieldType, true))
					{
						fields.Add(f);
					}
				}
			}
			cached = fields.ToArray();
			s_SerializedFields[type] = cached;
			return cached;
		}

		internal static bool IsSerializableType(Type type, bool allowCollection)
		{
			if (type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type))
			{
				return true;
			}
			Type element = ElementType(type);
			if (element != null)
			{
				return allowCollection && IsSerializableType(element, false);
			}
			if (type.IsInterface || type.IsAbstract || type.IsGenericTypeDefinition || typeof(Delegate).IsAssignableFrom(type))
			{
				return false;
			}
			return type.IsDefined(typeof(SerializableAttribute), false) && (type.Namespace == null || !type.Namespace.StartsWith("System"));
		}

		internal static Type ElementType(Type type)
		{
			if (type.IsArray)
			{
				return type.GetElementType();
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				return type.GetGenericArguments()[0];
			}
			return null;
		}

		// The engine never leaves a serialized string, list, array or serializable class null.
		internal static void InitSerializedDefaults(object target)
		{
			InitSerializedDefaults(target, 0);
		}

		private static void InitSerializedDefaults(object target, int depth)
		{
			if (depth > MaxSerializationDepth)
			{
				return;
			}
			foreach (FieldInfo f in SerializedFields(target.GetType()))
			{
				Type type = f.FieldType;
				object value = f.GetValue(target);
				if (value != null || typeof(Object).IsAssignableFrom(type))
				{
					if (value != null && !type.IsValueType && !(value is Object) && ElementType(type) == null && type != typeof(string))
					{
						InitSerializedDefaults(value, depth + 1);
					}
					continue;
				}
				if (type == typeof(string))
				{
					f.SetValue(target, "");
				}
				else if (type.IsArray)
				{
					f.SetValue(target, Array.CreateInstance(type.GetElementType(), 0));
				}
				else if (!type.IsValueType)
				{
					value = New(type);
					if (ElementType(type) == null)
					{
						InitSerializedDefaults(value, depth + 1);
					}
					f.SetValue(target, value);
				}
			}
		}

		// As the engine does, a class without a parameterless constructor is made without calling one.
		private static object New(Type type)
		{
			if (type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null)
			{
				return System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
			}
			return Activator.CreateInstance(type, true);
		}

		internal static Object Clone(Object original, Transform parent)
		{
			if (original == null)
			{
				throw new ArgumentException("The Object you want to instantiate is null.");
			}
			if (original is GameObject go)
			{
				return CloneGameObject(go, parent);
			}
			if (original is Component c)
			{
				GameObject copy = CloneGameObject(c.m_GameObject, parent);
				return copy.m_Components[c.m_GameObject.m_Components.IndexOf(c)];
			}
			Object clone = (Object)Activator.CreateInstance(original.GetType(), true);
			CopySerializedFields(original, clone, new Dictionary<Object, Object>(), 0);
			clone.name = original.name + "(Clone)";
			SendMessage(clone, "Awake");
			SendMessage(clone, "OnEnable");
			return clone;
		}

		private static GameObject CloneGameObject(GameObject original, Transform parent)
		{
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			GameObject root = CloneStructure(original, map);
			root.name = original.name + "(Clone)";
			root.m_IsAsset = true;
			if (parent != null)
			{
				root.transform.SetParent(parent, false);
			}
			foreach (KeyValuePair<Object, Object> pair in map)
			{
				if (pair.Key is Component && !(pair.Key is Transform))
				{
					CopySerializedFields(pair.Key, pair.Value, map, 0);
				}
			}
			root.m_IsAsset = false;
			HierarchyActivationChanged(root, false);
			return root;
		}

		private static GameObject CloneStructure(GameObject original, Dictionary<Object, Object> map)
		{
			GameObject copy = new GameObject(original.name);
			copy.m_ActiveSelf = original.m_ActiveSelf;
			map[original] = copy;
			Transform from = original.transform;
			Transform to = copy.transform;
			to.localPosition = from.localPosition;
			to.localRotation = from.localRotation;
			to.localScale = from.localScale;
			map[from] = to;
			foreach (Component c in original.m_Components)
			{
				if (c is Transform || c.m_Destroyed)
				{
					continue;
				}
				Component cc = Construct(copy, c.GetType());
				if (c is Behaviour b)
				{
					((Behaviour)cc).m_Enabled = b.m_Enabled;
				}
				map[c] = cc;
			}
			foreach (Transform child in from.m_Children)
			{
				GameObject childCopy = CloneStructure(child.m_GameObject, map);
				childCopy.transform.m_Parent = to;
				to.m_Children.Add(childCopy.transform);
			}
			return copy;
		}

		private static void CopySerializedFields(object from, object to, Dictionary<Object, Object> map, int depth)
		{
			foreach (FieldInfo f in SerializedFields(from.GetType()))
			{
				f.SetValue(to, CopyValue(f.GetValue(from), map, depth));
			}
		}

		private static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
		{
			if (value == null || value is string || value.GetType().IsPrimitive || value.GetType().IsEnum)
			{
				return value;
			}
			if (value is Object o)
			{
				return map.TryGetValue(o, out Object mapped) ? mapped : o;
			}
			if (value is Array array)
			{
				Array copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
				for (int i = 0; i < array.Length; i++)
				{
					copy.SetValue(CopyValue(array.GetValue(i), map, depth), i);
				}
				return copy;
			}
			if (value is IList list)
			{
				IList copy = (IList)Activator.CreateInstance(value.GetType());
				foreach (object item in list)
				{
					copy.Add(CopyValue(item, map, depth));
				}
				return copy;
			}
			if (depth >= MaxSerializationDepth)
			{
				return null;
			}
			object clone = value.GetType().IsValueType ? value : New(value.GetType());
			CopySerializedFields(value, clone, map, depth + 1);
			return clone;
		}
	}
}
