using System;
using System.Collections;
using System.Collections.Generic;

namespace LansaLix
{
	/// <summary>
	/// The listener list shared by the signals. A listener is held once; a dispatch calls the listeners present
	/// when it starts, in the order they were added, skipping any removed meanwhile; a one-time listener is
	/// dropped before it is called.
	/// </summary>
	public abstract class SignalBase<TListener> where TListener : Delegate
	{
		private readonly List<TListener> listeners = new List<TListener>();
		private readonly List<TListener> onceListeners = new List<TListener>();

		protected bool IsDispatching
		{
			get { return dispatchDepth > 0; }
		}

		private int dispatchDepth;

		public void AddListener(TListener listener)
		{
			if (listener != null && !listeners.Contains(listener))
			{
				listeners.Add(listener);
			}
		}

		public void AddOnce(TListener listener)
		{
			AddListener(listener);
			if (listener != null && !onceListeners.Contains(listener))
			{
				onceListeners.Add(listener);
			}
		}

		public void AddOneTimeListener(TListener listener)
		{
			AddOnce(listener);
		}

		public void RemoveListener(TListener listener)
		{
			listeners.Remove(listener);
			onceListeners.Remove(listener);
		}

		public void RemoveAllListeners()
		{
			listeners.Clear();
			onceListeners.Clear();
		}

		protected void DispatchTo(Action<TListener> call)
		{
			if (listeners.Count == 0)
			{
				OnDispatchFinished();
				return;
			}

			TListener[] current = listeners.ToArray();
			dispatchDepth++;
			try
			{
				foreach (TListener listener in current)
				{
					if (!listeners.Contains(listener))
					{
						continue;
					}
					if (onceListeners.Remove(listener))
					{
						listeners.Remove(listener);
					}
					call(listener);
				}
			}
			finally
			{
				dispatchDepth--;
			}
			OnDispatchFinished();
		}

		/// <summary>
		/// For listeners that are coroutines: runs each listener's routine in turn, the next starting when the one
		/// before it ends.
		/// </summary>
		protected IEnumerator RunEach(Func<TListener, IEnumerator> call)
		{
			TListener[] current = listeners.ToArray();
			foreach (TListener listener in current)
			{
				if (!listeners.Contains(listener))
				{
					continue;
				}
				if (onceListeners.Remove(listener))
				{
					listeners.Remove(listener);
				}
				IEnumerator routine = call(listener);
				if (routine != null)
				{
					yield return routine;
				}
			}
		}

		protected virtual void OnDispatchFinished()
		{
		}

		protected void CopyListenersTo(SignalBase<TListener> other)
		{
			other.listeners.AddRange(listeners);
			other.onceListeners.AddRange(onceListeners);
		}
	}
}
