// Stand-in for DOTween (DG.Tweening): easing curves.
namespace DG.Tweening
{
	public enum Ease
	{
		Linear,
		OutQuad,
		InOutQuad,
		InOutCubic,
		OutBack
	}
}
