// Stand-in for DOTween (DG.Tweening): the list of playing tweens, stepped each frame by a hidden DOTweenComponent.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
	public static class DOTween
	{
		private static readonly List<Tween> tweens = new List<Tween>();
		private static DOTweenComponent runner;

		public static Sequence Sequence()
		{
			return Add(new Sequence());
		}

		internal static Tweener To(object target, float duration, Func<Action<float>> startup)
		{
			return Add(new Tweener(target, duration, startup));
		}

		private static T Add<T>(T tween) where T : Tween
		{
			if (runner == null)
			{
				// No runner (or the engine was reset and destroyed it): tweens left from before can't play on.
				tweens.Clear();
				runner = new GameObject("[DOTween]").AddComponent<DOTweenComponent>();
			}
			tweens.Add(tween);
			return tween;
		}

		internal static void Remove(Tween tween)
		{
			tweens.Remove(tween);
		}

		/// <summary>
		/// Kills the tweens (not those nested in a sequence) animating <paramref name="target"/>; returns how many.
		/// </summary>
		internal static int KillTarget(object target, bool complete)
		{
			int killed = 0;
			foreach (Tween tween in tweens.ToArray())
			{
				if (tween.active && ReferenceEquals(tween.target, target))
				{
					tween.Kill(complete);
					killed++;
				}
			}
			return killed;
		}

		internal static void Update()
		{
			foreach (Tween tween in tweens.ToArray())
			{
				if (!tween.active || !tween.isPlaying)
				{
					continue;
				}
				// As the library's safe mode: a tween whose target was destroyed dies quietly.
				if (tween.target is UnityEngine.Object engineObject && engineObject == null)
				{
					tween.Kill();
					continue;
				}
				tween.Goto(tween.position + Time.deltaTime);
				if (tween.isComplete)
				{
					tween.Kill();
				}
			}
		}
	}
}
