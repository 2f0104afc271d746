// Stand-in for DOTween (DG.Tweening): a timeline of tweens, intervals and callbacks played as one tween.
using System.Collections.Generic;

namespace DG.Tweening
{
	public sealed class Sequence : Tween
	{
		private sealed class Entry
		{
			public float at;
			public Tween tween;
			public TweenCallback callback;
			public bool fired;
		}

		private readonly List<Entry> entries = new List<Entry>();
		private float lastStart;

		internal Sequence()
		{
			ease = Ease.Linear;
		}

		public Sequence Append(Tween t)
		{
			return Insert(duration, t);
		}

		/// <summary>
		/// Starts <paramref name="t"/> together with the last tween appended, joined or inserted.
		/// </summary>
		public Sequence Join(Tween t)
		{
			return Insert(lastStart, t);
		}

		public Sequence Insert(float atPosition, Tween t)
		{
			if (t == null || t.isNested)
			{
				return this;
			}
			t.isNested = true;
			DOTween.Remove(t);
			entries.Add(new Entry { at = atPosition, tween = t });
			lastStart = atPosition;
			duration = System.Math.Max(duration, atPosition + t.duration);
			return this;
		}

		public Sequence AppendInterval(float interval)
		{
			duration += interval;
			return this;
		}

		public Sequence AppendCallback(TweenCallback callback)
		{
			entries.Add(new Entry { at = duration, callback = callback });
			return this;
		}

		/// <summary>
		/// The ease set on the sequence is never applied here, unlike DOTween, which eases the
		/// whole timeline.
		/// </summary>
		protected override void ApplyAt(float time)
		{
			foreach (Entry entry in entries.ToArray())
			{
				if (time < entry.at)
				{
					continue;
				}
				if (entry.tween != null)
				{
					if (entry.tween.active && !entry.tween.isComplete)
					{
						entry.tween.Goto(System.Math.Min(time - entry.at, entry.tween.duration));
					}
				}
				else if (!entry.fired)
				{
					entry.fired = true;
					entry.callback?.Invoke();
				}
			}
		}

		internal override void OnKilled()
		{
			foreach (Entry entry in entries)
			{
				entry.tween?.Kill();
			}
		}
	}
}
