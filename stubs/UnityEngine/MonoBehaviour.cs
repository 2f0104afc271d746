// Stand-in for the game engine (UnityEngine): the base of game scripts, with coroutines.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal bool m_Awoken;
		internal bool m_Started;
		internal bool m_StartQueued;
		// OnEnable was sent and OnDisable not yet: the behaviour takes part in the loop.
		internal bool m_Active;
		internal readonly List<Coroutine> m_Coroutines = new List<Coroutine>();

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			return EngineRuntime.StartCoroutine(this, routine);
		}

		public void StopCoroutine(Coroutine routine)
		{
			EngineRuntime.StopCoroutine(routine);
		}

		public void StopAllCoroutines()
		{
			EngineRuntime.StopAllCoroutines(this);
		}
	}
}
