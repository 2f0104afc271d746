/*
 * Two-argument signal: Dispatch hands both arguments to listeners under SignalBase's rules; Clone
 * copies both listener lists.
 */
using System;

namespace LansaLix
{
	public class Signal<T1, T2> : SignalBase<Action<T1, T2>>
	{
		public void Dispatch(T1 arg1, T2 arg2)
		{
			DispatchTo(listener => listener(arg1, arg2));
		}

		public Signal<T1, T2> Clone()
		{
			Signal<T1, T2> clone = new Signal<T1, T2>();
			CopyListenersTo(clone);
			return clone;
		}
	}
}
