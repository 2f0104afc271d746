using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace LansaLix
{
	/// <summary>
	/// A coroutine that can be asked whether it still runs, stopped, and printed: it keeps the stack of nested
	/// routines itself and hands the engine only what they wait on.
	/// </summary>
	public class CoroutineController
	{
		/// <summary>
		/// The controller whose routine code is running right now, or null between steps.
		/// </summary>
		public static CoroutineController CurrentExecuting { get; private set; }

		private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		private readonly MonoBehaviour owner;
		private Coroutine coroutine;
		private bool running;
		private int executingDepth;

		internal CoroutineController(MonoBehaviour owner, IEnumerator routine)
		{
			this.owner = owner;
			stack.Push(routine);
			running = true;
			coroutine = owner.StartCoroutine(Drive());
			if (coroutine == null)
			{
				running = false;
				stack.Clear();
			}
		}

		public bool IsRunning()
		{
			return running;
		}

		public bool IsExecuting()
		{
			return executingDepth > 0;
		}

		public void Stop()
		{
			if (!running)
			{
				return;
			}
			running = false;
			stack.Clear();
			if (coroutine != null && owner != null)
			{
				owner.StopCoroutine(coroutine);
			}
		}

		/// <summary>
		/// The names of the nested routines, innermost first.
		/// </summary>
		public string PrintStack(string separator = ", ")
		{
			StringBuilder text = new StringBuilder();
			foreach (IEnumerator routine in stack)
			{
				if (text.Length > 0)
				{
					text.Append(separator);
				}
				text.Append(RoutineName(routine));
			}
			return text.ToString();
		}

		private static string RoutineName(IEnumerator routine)
		{
			string name = routine.GetType().Name;
			int open = name.IndexOf('<');
			int close = name.IndexOf('>');
			return open >= 0 && close > open ? name.Substring(open + 1, close - open - 1) : name;
		}

		private IEnumerator Drive()
		{
			while (running && stack.Count > 0)
			{
				IEnumerator top = stack.Peek();
				bool moved;
				CoroutineController previous = CurrentExecuting;
				CurrentExecuting = this;
				executingDepth++;
				try
				{
					moved = top.MoveNext();
				}
				catch (Exception)
				{
					running = false;
					stack.Clear();
					throw;
				}
				finally
				{
					executingDepth--;
					CurrentExecuting = previous;
				}

				if (!running)
				{
					yield break;
				}
				if (!moved)
				{
					stack.Pop();
					continue;
				}
				if (top.Current is IEnumerator nested)
				{
					stack.Push(nested);
					continue;
				}
				yield return top.Current;
			}
			running = false;
		}
	}
}
