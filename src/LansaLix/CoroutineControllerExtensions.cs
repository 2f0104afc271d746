using System.Collections;
using UnityEngine;

namespace LansaLix
{
	public static class CoroutineControllerExtensions
	{
		/// <summary>
		/// Starts routine on behaviour as a CoroutineController; like StartCoroutine, it runs at once up to its
		/// first wait.
		/// </summary>
		public static CoroutineController StartCoroutineController(this MonoBehaviour behaviour, IEnumerator routine)
		{
			return new CoroutineController(behaviour, routine);
		}
	}
}
