// Stand-in for DOTween (DG.Tweening): a tween, advanced each engine frame by DOTween until it completes.
using System;
using UnityEngine;

namespace DG.Tweening
{
	public abstract class Tween
	{
		internal object target;
		internal float duration;
		internal Ease ease = Ease.OutQuad;
		internal TweenCallback onComplete;
		internal TweenCallback onKill;
		// Time since the tween began.
		internal float position;
		internal bool active = true;
		internal bool isPlaying = true;
		internal bool isComplete;
		internal bool isNested;
		private bool started;

		/// <summary>
		/// Called once, as the tween begins; a tweener reads its start value here.
		/// </summary>
		protected virtual void Startup()
		{
		}

		/// <summary>
		/// Shows the state at <paramref name="time"/> seconds into the tween (0 to duration).
		/// </summary>
		protected abstract void ApplyAt(float time);

		internal void Goto(float to)
		{
			position = to;
			if (!started)
			{
				started = true;
				Startup();
			}
			ApplyAt(Math.Min(to, duration));
			if (to >= duration && !isComplete)
			{
				isComplete = true;
				onComplete?.Invoke();
			}
		}

		public void Kill(bool complete = false)
		{
			if (!active)
			{
				return;
			}
			if (complete && !isComplete)
			{
				Goto(duration);
			}
			active = false;
			isPlaying = false;
			DOTween.Remove(this);
			OnKilled();
			onKill?.Invoke();
		}

		internal virtual void OnKilled()
		{
		}

		public bool IsActive()
		{
			return active;
		}

		public CustomYieldInstruction WaitForCompletion()
		{
			return new WaitUntil(() => !active || isComplete);
		}

		internal static float Evaluate(Ease ease, float t)
		{
			switch (ease)
			{
				case Ease.Linear:
					return t;
				case Ease.InOutQuad:
					return t < 0.5f ? 2f * t * t : 1f - (2f - 2f * t) * (2f - 2f * t) / 2f;
				case Ease.InOutCubic:
					return t < 0.5f ? 4f * t * t * t : 1f - (2f - 2f * t) * (2f - 2f * t) * (2f - 2f * t) / 2f;
				case Ease.OutBack:
					const float overshoot = 1.70158f;
					float u = t - 1f;
					return u * u * ((overshoot + 1f) * u + overshoot) + 1f;
				default:
					return 1f - (1f - t) * (1f - t);
			}
		}
	}
}
