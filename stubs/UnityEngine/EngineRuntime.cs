// Stand-in for the game engine (UnityEngine): the player loop that the start and the tests drive, one frame a call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static partial class EngineRuntime
	{
		public const float FrameStep = 1f / 60f;

		private static readonly List<GameObject> s_Objects = new List<GameObject>();
		private static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
		private static readonly List<MonoBehaviour> s_PendingStart = new List<MonoBehaviour>();
		private static readonly List<Object> s_PendingDestroy = new List<Object>();
		private static readonly List<Action> s_NextFrameActions = new List<Action>();
		private static readonly Dictionary<(Type, string), MethodInfo> s_Messages = new Dictionary<(Type, string), MethodInfo>();

		public static bool QuitRequested { get; set; }

		public static void RunFrame()
		{
			Time.frameCount++;
			// Time moves by the fixed FrameStep each frame, scaled by timeScale for deltaTime,
			// whatever time really passed; the engine measures real elapsed time instead.
			Time.unscaledDeltaTime = FrameStep;
			Time.deltaTime = FrameStep * Time.timeScale;
			Time.unscaledTime += Time.unscaledDeltaTime;
			Time.time += Time.deltaTime;

			Action[] due = s_NextFrameActions.ToArray();
			s_NextFrameActions.Clear();
			foreach (Action action in due)
			{
				try
				{
					action();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}
			RunPendingStarts();
			foreach (MonoBehaviour mb in s_Behaviours.ToArray())
			{
				if (mb.m_Active && mb.m_Started && !mb.m_Destroyed)
				{
					SendMessage(mb, "Update");
				}
			}
			StepCoroutines(false);
			Animator.Advance();
			RunPendingStarts();
			foreach (MonoBehaviour mb in s_Behaviours.ToArray())
			{
				if (mb.m_Active && mb.m_Started && !mb.m_Destroyed)
				{
					SendMessage(mb, "LateUpdate");
				}
			}
			StepCoroutines(true);
			while (s_PendingDestroy.Count > 0)
			{
				Object[] batch = s_PendingDestroy.ToArray();
				s_PendingDestroy.Clear();
				foreach (Object o in batch)
				{
					DestroyNow(o);
				}
			}
		}

		public static void Reset()
		{
			Application.RaiseQuitting();
			foreach (GameObject go in s_Objects.ToArray())
			{
				if (go.transform.m_Parent == null)
				{
					DestroyNow(go);
				}
			}
			s_Objects.Clear();
			s_Behaviours.Clear();
			s_PendingStart.Clear();
			s_PendingDestroy.Clear();
			s_Coroutines.Clear();
			s_NextFrameActions.Clear();
			s_Placeholders.Clear();
			Animator.Clear();
			Time.timeScale = 1f;
			Time.deltaTime = 0f;
			Time.unscaledDeltaTime = 0f;
			Time.time = 0f;
			Time.unscaledTime = 0f;
			Time.frameCount = 0;
			// Reseeding with 0 makes every reset replay the same random numbers; the engine seeds
			// itself from varying state at startup.
			Random.InitState(0);
			QuitRequested = false;
		}

		internal static void AtNextFrame(Action action)
		{
			s_NextFrameActions.Add(action);
		}

		internal static void Register(GameObject go)
		{
			s_Objects.Add(go);
		}

		private static void RunPendingStarts()
		{
			while (s_PendingStart.Count > 0)
			{
				MonoBehaviour[] batch = s_PendingStart.ToArray();
				s_PendingStart.Clear();
				foreach (MonoBehaviour mb in batch)
				{
					mb.m_StartQueued = false;
					if (mb.m_Active && !mb.m_Started && !mb.m_Destroyed)
					{
						mb.m_Started = true;
						SendMessage(mb, "Start");
					}
				}
			}
		}

		// Sends an engine message (Awake, Start, Update...) if the object's class declares it; a Start that is a
		// coroutine is started as one. Exceptions are logged, as the engine does, and the loop goes on.
		internal static void SendMessage(Object target, string message)
		{
			Type type = target.GetType();
			if (!s_Messages.TryGetValue((type, message), out MethodInfo method))
			{
				for (Type t = type; t != null && method == null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
				{
					method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				}
				s_Messages[(type, message)] = method;
			}
			if (method == null)
			{
				return;
			}
			try
			{
				object result = method.Invoke(target, null);
				if (result is IEnumerator routine && target is MonoBehaviour mb)
				{
					StartCoroutine(mb, routine);
				}
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
			}
		}

		internal static Component AddComponent(GameObject go, Type type)
		{
			if (typeof(Transform).IsAssignableFrom(type))
			{
				return go.transform;
			}
			foreach (RequireComponent required in type.GetCustomAttributes<RequireComponent>(true))
			{
				if (go.GetComponent(required.m_Type0) == null)
				{
					AddComponent(go, required.m_Type0);
				}
			}
			Component c = Construct(go, type);
			InitSerializedDefaults(c);
			if (c is MonoBehaviour mb && go.activeInHierarchy)
			{
				Enable(mb);
			}
			return c;
		}

		private static Component Construct(GameObject go, Type type)
		{
			Component c = (Component)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
			c.m_GameObject = go;
			type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null).Invoke(c, null);
			go.m_Components.Add(c);
			if (c is MonoBehaviour mb)
			{
				s_Behaviours.Add(mb);
			}
			return c;
		}

		// Awake (once), then OnEnable, then queues Start: what the engine sends a behaviour that enters the loop.
		private static void Enable(MonoBehaviour mb)
		{
			if (!mb.m_Awoken)
			{
				mb.m_Awoken = true;
				SendMessage(mb, "Awake");
			}
			if (mb.m_Enabled && !mb.m_Active && !mb.m_Destroyed && mb.m_GameObject.activeInHierarchy)
			{
				mb.m_Active = true;
				SendMessage(mb, "OnEnable");
				if (!mb.m_Started && !mb.m_StartQueued)
				{
					mb.m_StartQueued = true;
					s_PendingStart.Add(mb);
				}
			}
		}

		private static void Disable(MonoBehaviour mb)
		{
			if (mb.m_Active)
			{
				mb.m_Active = false;
				SendMessage(mb, "OnDisable");
			}
		}

		internal static void SetEnabled(Behaviour b, bool value)
		{
			if (b.m_Enabled == value)
			{
				return;
			}
			b.m_Enabled = value;
			if (b is MonoBehaviour mb && b.m_GameObject.activeInHierarchy)
			{
				if (value)
				{
					Enable(mb);
				}
				else
				{
					Disable(mb);
				}
			}
		}

		internal static void SetActive(GameObject go, bool value)
		{
			if (go.m_ActiveSelf == value)
			{
				return;
			}
			bool wasActive = go.activeInHierarchy;
			go.m_ActiveSelf = value;
			HierarchyActivationChanged(go, wasActive);
		}

		internal static void HierarchyActivationChanged(GameObject go, bool wasActive)
		{
			bool isActive = go.activeInHierarchy;
			if (isActive && !wasActive)
			{
				ForEachActive(go, Enable);
			}
			else if (wasActive && !isActive)
			{
				ForEachActive(go, mb =>
				{
					Disable(mb);
					StopAllCoroutines(mb);
				});
			}
		}

		// Visits the behaviours of go and of its descendants that are active themselves, parents first.
		private static void ForEachActive(GameObject go, Action<MonoBehaviour> action)
		{
			ForEachActive(go, action, true);
		}

		private static void ForEachActive(GameObject go, Action<MonoBehaviour> action, bool isRoot)
		{
			if ((!go.m_ActiveSelf && !isRoot) || go.m_Destroyed)
			{
				return;
			}
			foreach (Component c in go.m_Components.ToArray())
			{
				if (c is MonoBehaviour mb && !mb.m_Destroyed)
				{
					action(mb);
				}
			}
			foreach (Transform child in go.transform.m_Children.ToArray())
			{
				ForEachActive(child.m_GameObject, action, false);
			}
		}

		internal static void ScheduleDestroy(Object obj)
		{
			if (obj == null || obj.m_DestroyPending)
			{
				return;
			}
			obj.m_DestroyPending = true;
			s_PendingDestroy.Add(obj);
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj == null)
			{
				return;
			}
			if (obj is GameObject go)
			{
				if (go.activeInHierarchy)
				{
					ForEachActive(go, Disable);
				}
				DestroyHierarchy(go);
				Transform parent = go.transform.m_Parent;
				if (parent != null)
				{
					parent.m_Children.Remove(go.transform);
					go.transform.m_Parent = null;
				}
			}
			else if (obj is Transform)
			{
				Debug.LogError("Destroying the transform component is not allowed.");
			}
			else if (obj is Component c)
			{
				DestroyComponent(c);
				c.m_GameObject.m_Components.Remove(c);
			}
			else
			{
				SendMessage(obj, "OnDisable");
				SendMessage(obj, "OnDestroy");
				obj.m_Destroyed = true;
			}
		}

		private static void DestroyHierarchy(GameObject go)
		{
			foreach (Component c in go.m_Components.ToArray())
			{
				DestroyComponent(c);
			}
			go.m_Destroyed = true;
			s_Objects.Remove(go);
			foreach (Transform child in go.transform.m_Children.ToArray())
			{
				DestroyHierarchy(child.m_GameObject);
			}
		}

		private static void DestroyComponent(Component c)
		{
			if (c.m_Destroyed)
			{
				return;
			}
			if (c is MonoBehaviour mb)
			{
				Disable(mb);
				StopAllCoroutines(mb);
				if (mb.m_Awoken)
				{
					SendMessage(mb, "OnDestroy");
				}
				StopAllCoroutines(mb);
				s_Behaviours.Remove(mb);
			}
			c.m_Destroyed = true;
		}

		internal static Transform TransformOf(Object o)
		{
			if (o is GameObject go)
			{
				return go.transform;
			}
			return (o as Component)?.transform;
		}
	}
}
