// Stand-in for DOTween (DG.Tweening): tweens of a plain value handed to a callback.
namespace DG.Tweening
{
	public static class DOVirtual
	{
		public static Tweener Float(float from, float to, float duration, TweenCallback<float> onVirtualUpdate)
		{
			return DOTween.To(null, duration, () => p => onVirtualUpdate(from + (to - from) * p));
		}
	}
}
