using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix
{
	/// <summary>
	/// Runs routines to their end within one call, for simulations such as previews: Run steps the routine on top
	/// (the last pushed), nested routines running in place, and goes on with the one below when it ends. Waits are
	/// not waited on: a yielded null, time or custom instruction is passed over.
	/// </summary>
	public class EnumeratorStack
	{
		private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();

		public void Push(IEnumerator routine)
		{
			if (routine != null)
			{
				stack.Push(routine);
			}
		}

		public void Run()
		{
			while (stack.Count > 0)
			{
				IEnumerator top = stack.Peek();
				bool moved = top.MoveNext();
				if (stack.Count == 0)
				{
					return;
				}
				if (!moved)
				{
					if (stack.Peek() == top)
					{
						stack.Pop();
					}
					continue;
				}
				if (top.Current is IEnumerator nested && !(nested is CustomYieldInstruction))
				{
					stack.Push(nested);
				}
			}
		}

		/// <summary>
		/// Drops every routine; a Run under way returns after the current step.
		/// </summary>
		public void Stop()
		{
			stack.Clear();
		}
	}
}
