// Stand-in for DOTween (DG.Tweening): the DO* tweens of engine objects.
using UnityEngine;

namespace DG.Tweening
{
	public static class ShortcutExtensions
	{
		/// <summary>
		/// Here snapping is ignored, unlike DOTween, which rounds the position to whole numbers
		/// when it is true.
		/// </summary>
		public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
		{
			return DOTween.To(target, duration, () =>
			{
				Vector3 from = target.position;
				return p => target.position = from + (endValue - from) * p;
			});
		}

		public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
		{
			return DOTween.To(target, duration, () =>
			{
				Vector3 from = target.localScale;
				return p => target.localScale = from + (endValue - from) * p;
			});
		}

		public static Tweener DOScale(this Transform target, float endValue, float duration)
		{
			return target.DOScale(new Vector3(endValue, endValue, endValue), duration);
		}

		public static Tweener DOFloat(this Material target, float endValue, string property, float duration)
		{
			return DOTween.To(target, duration, () =>
			{
				float from = target.GetFloat(property);
				return p => target.SetFloat(property, from + (endValue - from) * p);
			});
		}

		public static int DOKill(this Component target, bool complete = false)
		{
			return DOTween.KillTarget(target, complete);
		}

		public static int DOKill(this Material target, bool complete = false)
		{
			return DOTween.KillTarget(target, complete);
		}
	}
}
