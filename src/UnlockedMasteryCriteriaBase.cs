using System;
using UnityEngine;

/// <summary>
/// A card frame's unlock goal: a count the player works up to. Once reached it stays unlocked,
/// even if the target later grows (new clans or content).
/// </summary>
[Serializable]
public abstract class UnlockedMasteryCriteriaBase : IUnlockedMasteryCriteria
{
	[SerializeField] private int currentCount;
	[SerializeField] private int targetCount;
	[SerializeField] private bool unlocked;

	protected abstract string InstructionsKey { get; }

	/// <summary>
	/// Stores the new count and target; true when either changed or the goal was just reached.
	/// </summary>
	protected bool SetCounts(int newCurrentCount, int newTargetCount)
	{
		bool changed = newCurrentCount != currentCount || newTargetCount != targetCount;
		currentCount = newCurrentCount;
		targetCount = newTargetCount;
		if (!unlocked && targetCount > 0 && currentCount >= targetCount)
		{
			unlocked = true;
			changed = true;
		}
		return changed;
	}

	public bool IsUnlocked()
	{
		return unlocked;
	}

	public string GetUnlockInstructions()
	{
		return string.Format(InstructionsKey.Localize(), targetCount);
	}

	public string GetProgressString()
	{
		return $"{Math.Min(currentCount, targetCount)}/{targetCount}";
	}

	public int GetTargetUnlockCount()
	{
		return targetCount;
	}

	public int GetCurrentCount()
	{
		return currentCount;
	}
}
