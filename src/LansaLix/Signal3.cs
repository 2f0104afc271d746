/*
 * Three-argument signal: Dispatch hands the arguments to listeners under SignalBase's rules; Clone
 * copies the regular and one-time listener lists.
 */
using System;

namespace LansaLix
{
	public class Signal<T1, T2, T3> : SignalBase<Action<T1, T2, T3>>
	{
		public void Dispatch(T1 arg1, T2 arg2, T3 arg3)
		{
			DispatchTo(listener => listener(arg1, arg2, arg3));
		}

		public Signal<T1, T2, T3> Clone()
		{
			Signal<T1, T2, T3> clone = new Signal<T1, T2, T3>();
			CopyListenersTo(clone);
			return clone;
		}
	}
}
