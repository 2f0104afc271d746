// Stand-in for DOTween (DG.Tweening): the DO* tweens of user interface elements.
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
	public static class DOTweenModuleUI
	{
		public static Tweener DOColor(this Image target, Color endValue, float duration)
		{
			return DOTween.To(target, duration, () =>
			{
				Color from = target.color;
				return p => target.color = new Color(
					from.r + (endValue.r - from.r) * p,
					from.g + (endValue.g - from.g) * p,
					from.b + (endValue.b - from.b) * p,
					from.a + (endValue.a - from.a) * p);
			});
		}

		/// <summary>
		/// Here snapping is ignored, unlike DOTween, which rounds the value to whole numbers when
		/// it is true.
		/// </summary>
		public static Tweener DOValue(this Slider target, float endValue, float duration, bool snapping = false)
		{
			return DOTween.To(target, duration, () =>
			{
				float from = target.value;
				return p => target.value = from + (endValue - from) * p;
			});
		}
	}
}
