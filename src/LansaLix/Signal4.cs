/*
 * Four-argument signal, dispatched under SignalBase's rules; the clone holds the same listener
 * delegates in lists of its own, so later additions to either stay apart.
 */
using System;

namespace LansaLix
{
	public class Signal<T1, T2, T3, T4> : SignalBase<Action<T1, T2, T3, T4>>
	{
		public void Dispatch(T1 arg1, T2 arg2, T3 arg3, T4 arg4)
		{
			DispatchTo(listener => listener(arg1, arg2, arg3, arg4));
		}

		public Signal<T1, T2, T3, T4> Clone()
		{
			Signal<T1, T2, T3, T4> clone = new Signal<T1, T2, T3, T4>();
			CopyListenersTo(clone);
			return clone;
		}
	}
}
