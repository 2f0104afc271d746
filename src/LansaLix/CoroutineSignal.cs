using System.Collections;

namespace LansaLix
{
	/// <summary>
	/// A signal whose listeners are coroutines: the routine Invoke returns runs them one after another, so the
	/// dispatcher that yields on it waits for all of them.
	/// </summary>
	public class CoroutineSignal : SignalBase<CoroutineSignal.SignalCallback>
	{
		public delegate IEnumerator SignalCallback();

		public IEnumerator Invoke()
		{
			return RunEach(listener => listener());
		}

		public CoroutineSignal Clone()
		{
			CoroutineSignal clone = new CoroutineSignal();
			CopyListenersTo(clone);
			return clone;
		}
	}
}
