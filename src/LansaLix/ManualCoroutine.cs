using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix
{
	/// <summary>
	/// A coroutine that advances only when its owner calls Update: each call runs it up to its next wait. Nested
	/// routines run in place; anything else yielded waits for the next Update.
	/// </summary>
	public class ManualCoroutine
	{
		/// <summary>
		/// Waits until the time has passed (scaled time) or the condition holds.
		/// </summary>
		public sealed class WaitForSecondsOrCondition : IEnumerator
		{
			private readonly float seconds;
			private readonly Func<bool> condition;
			private float startTime = -1f;

			public WaitForSecondsOrCondition(float seconds, Func<bool> condition)
			{
				this.seconds = seconds;
				this.condition = condition;
			}

			public object Current
			{
				get { return null; }
			}

			public bool MoveNext()
			{
				if (startTime < 0f)
				{
					startTime = Time.time;
				}
				if (condition != null && condition())
				{
					return false;
				}
				return Time.time - startTime < seconds;
			}

			public void Reset()
			{
				startTime = -1f;
			}
		}

		private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();

		public void Start(IEnumerator routine)
		{
			stack.Clear();
			if (routine != null)
			{
				stack.Push(routine);
			}
		}

		public void Stop()
		{
			stack.Clear();
		}

		public bool IsRunning()
		{
			return stack.Count > 0;
		}

		public void Update()
		{
			while (stack.Count > 0)
			{
				IEnumerator top = stack.Peek();
				bool moved = top.MoveNext();
				if (stack.Count == 0 || stack.Peek() != top)
				{
					// The routine stopped or restarted this coroutine.
					return;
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
				return;
			}
		}
	}
}
