using System.Collections.Generic;
using DG.Tweening;

/// <summary>
/// The tweens an owner started, so that it can kill those still running when it goes.
/// </summary>
public class TweenList
{
	private readonly List<Tween> tweens = new List<Tween>();

	/// <summary>
	/// debugLabel names the sequence in logs.
	/// </summary>
	public Sequence CreateSequence(string debugLabel)
	{
		Sequence sequence = DOTween.Sequence();
		tweens.Add(sequence);
		return sequence;
	}

	/// <summary>
	/// Forgets the tweens that have finished.
	/// </summary>
	public void Prune()
	{
		tweens.RemoveAll(tween => !tween.IsActive());
	}

	public void KillAll()
	{
		foreach (Tween tween in tweens)
		{
			tween.Kill();
		}
		tweens.Clear();
	}
}
