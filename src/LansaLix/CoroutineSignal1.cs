using System.Collections;

namespace LansaLix
{
	/// <summary>
	/// A signal whose listeners are coroutines taking one argument; see CoroutineSignal.
	/// </summary>
	public class CoroutineSignal<T> : SignalBase<CoroutineSignal<T>.SignalCallback>
	{
		public delegate IEnumerator SignalCallback(T arg);

		public IEnumerator Invoke(T arg)
		{
			return RunEach(listener => listener(arg));
		}

		public CoroutineSignal<T> Clone()
		{
			CoroutineSignal<T> clone = new CoroutineSignal<T>();
			CopyListenersTo(clone);
			return clone;
		}
	}
}
