// Stand-in for the game engine (UnityEngine.Events): an event whose listeners are added at run time.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	[Serializable]
	public class UnityEvent
	{
		[NonSerialized]
		private List<UnityAction> m_Listeners = new List<UnityAction>();

		private List<UnityAction> Listeners
		{
			get { return m_Listeners ?? (m_Listeners = new List<UnityAction>()); }
		}

		public void AddListener(UnityAction call)
		{
			Listeners.Add(call);
		}

		public void RemoveListener(UnityAction call)
		{
			Listeners.Remove(call);
		}

		public void RemoveAllListeners()
		{
			Listeners.Clear();
		}

		public void Invoke()
		{
			foreach (UnityAction call in Listeners.ToArray())
			{
				call();
			}
		}
	}
}
