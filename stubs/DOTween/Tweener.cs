// Stand-in for DOTween (DG.Tweening): a tween that animates one value from its start to an end value.
using System;

namespace DG.Tweening
{
	public class Tweener : Tween
	{
		private readonly Func<Action<float>> startup;
		private Action<float> apply;

		/// <param name="startup">Reads the start value when the tween begins and returns the setter for an eased progress (0 to 1, beyond for overshooting eases).</param>
		internal Tweener(object target, float duration, Func<Action<float>> startup)
		{
			this.target = target;
			this.duration = duration;
			this.startup = startup;
		}

		protected override void Startup()
		{
			apply = startup();
		}

		protected override void ApplyAt(float time)
		{
			apply(Evaluate(ease, duration > 0f ? time / duration : 1f));
		}
	}
}
