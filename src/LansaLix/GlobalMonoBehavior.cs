using UnityEngine;

namespace LansaLix
{
	/// <summary>
	/// A behaviour that outlives screens and scenes, for coroutines that must go on after their starter is gone.
	/// Made on first use, and again after it was destroyed.
	/// </summary>
	public sealed class GlobalMonoBehavior : MonoBehaviour
	{
		private static GlobalMonoBehavior inst;

		public static GlobalMonoBehavior Inst
		{
			get
			{
				if (inst == null)
				{
					GameObject holder = new GameObject(nameof(GlobalMonoBehavior));
					Object.DontDestroyOnLoad(holder);
					inst = holder.AddComponent<GlobalMonoBehavior>();
				}
				return inst;
			}
		}
	}
}
