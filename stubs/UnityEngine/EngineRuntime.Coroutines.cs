// Stand-in for the game engine (UnityEngine): the coroutine scheduler of the player loop.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public static partial class EngineRuntime
	{
		private static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
		private static readonly object s_WaitFrame = new object();

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			if (routine == null)
			{
				throw new NullReferenceException("routine is null");
			}
			if (!owner.m_GameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine();
			c.m_Owner = owner;
			c.m_Stack.Push(routine);
			owner.m_Coroutines.Add(c);
			s_Coroutines.Add(c);
			Step(c);
			return c;
		}

		internal static void StopCoroutine(Coroutine c)
		{
			if (c != null && !c.m_Done)
			{
				Finish(c);
			}
		}

		internal static void StopAllCoroutines(MonoBehaviour owner)
		{
			foreach (Coroutine c in owner.m_Coroutines.ToArray())
			{
				StopCoroutine(c);
			}
		}

		// Runs the coroutine until it yields something to wait on; a yielded IEnumerator (a nested routine, a
		// CustomYieldInstruction, an async operation) runs in place, its parent going on when it ends.
		private static void Step(Coroutine c)
		{
			while (!c.m_Done)
			{
				IEnumerator top = c.m_Stack.Peek();
				bool moved;
				try
				{
					moved = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					Finish(c);
					return;
				}
				if (c.m_Done)
				{
					return;
				}
				if (!moved)
				{
					c.m_Stack.Pop();
					if (c.m_Stack.Count == 0)
					{
						Finish(c);
						return;
					}
					continue;
				}
				object current = top.Current;
				c.m_WaitFrame = Time.frameCount;
				if (current is IEnumerator nested)
				{
					c.m_Stack.Push(nested);
					continue;
				}
				if (current is Coroutine other)
				{
					if (other.m_Done)
					{
						continue;
					}
					other.m_Waiters.Add(c);
					c.m_Wait = other;
					return;
				}
				if (current is WaitForSeconds seconds)
				{
					c.m_WaitUntil = Time.time + seconds.m_Seconds;
				}
				c.m_Wait = current is WaitForSeconds || current is WaitForEndOfFrame ? current : s_WaitFrame;
				return;
			}
		}

		private static void Finish(Coroutine c)
		{
			c.m_Done = true;
			c.m_Stack.Clear();
			c.m_Owner.m_Coroutines.Remove(c);
			s_Coroutines.Remove(c);
			foreach (Coroutine waiter in c.m_Waiters.ToArray())
			{
				if (!waiter.m_Done && waiter.m_Wait == c)
				{
					waiter.m_Wait = null;
					Step(waiter);
				}
			}
			c.m_Waiters.Clear();
		}

		// After Update: routines waiting a frame or for seconds; at the end of the frame: those waiting for it.
		private static void StepCoroutines(bool endOfFrame)
		{
			foreach (Coroutine c in s_Coroutines.ToArray())
			{
				if (c.m_Done)
				{
					continue;
				}
				bool resume;
				if (endOfFrame)
				{
					resume = c.m_Wait is WaitForEndOfFrame;
				}
				else if (c.m_Wait is WaitForSeconds)
				{
					resume = c.m_WaitFrame < Time.frameCount && Time.time >= c.m_WaitUntil;
				}
				else
				{
					resume = c.m_Wait == s_WaitFrame && c.m_WaitFrame < Time.frameCount;
				}
				if (resume)
				{
					c.m_Wait = null;
					Step(c);
				}
			}
		}
	}
}
