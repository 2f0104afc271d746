using System;
using System.Collections.Generic;

namespace LansaLix
{
	public class Signal : SignalBase<Action>
	{
		/// <summary>
		/// A listener that says after each call whether it stays: returning false removes it.
		/// </summary>
		public struct ListenerInfo
		{
			public Func<Signal, bool> listener;
		}

		private readonly List<ListenerInfo> conditionalListeners = new List<ListenerInfo>();
		private readonly List<ListenerInfo> pendingConditionalListeners = new List<ListenerInfo>();

		public void Dispatch()
		{
			DispatchTo(listener => listener());
		}

		/// <summary>
		/// Registers info.listener for the coming dispatches; a dispatch already under way does not call it.
		/// </summary>
		public void CallbackOnceIfNotProcessing(ListenerInfo info)
		{
			if (info.listener == null)
			{
				return;
			}
			if (IsDispatching)
			{
				pendingConditionalListeners.Add(info);
			}
			else
			{
				conditionalListeners.Add(info);
			}
		}

		protected override void OnDispatchFinished()
		{
			if (IsDispatching)
			{
				return;
			}
			foreach (ListenerInfo info in conditionalListeners.ToArray())
			{
				if (!info.listener(this))
				{
					conditionalListeners.Remove(info);
				}
			}
			conditionalListeners.AddRange(pendingConditionalListeners);
			pendingConditionalListeners.Clear();
		}

		public Signal Clone()
		{
			Signal clone = new Signal();
			CopyListenersTo(clone);
			clone.conditionalListeners.AddRange(conditionalListeners);
			return clone;
		}
	}
}
