/*
 * Dispatch hands arg to listeners under SignalBase's rules; Clone copies both listener lists.
 */
using System;

namespace LansaLix
{
	public class Signal<T> : SignalBase<Action<T>>
	{
		public void Dispatch(T arg)
		{
			DispatchTo(listener => listener(arg));
		}

		public Signal<T> Clone()
		{
			Signal<T> clone = new Signal<T>();
			CopyListenersTo(clone);
			return clone;
		}
	}
}
