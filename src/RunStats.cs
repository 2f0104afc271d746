using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The stats of one run, or the player's lifetime bests: one entry per stat and kind.
/// </summary>
[Serializable]
public sealed class RunStats
{
	[SerializeField] private List<RunStat> stats = new List<RunStat>();

	private sealed class LocalComparison : IStatComparisonResult
	{
		private readonly RunStat stat;
		private readonly int compareValue;
		private readonly StatResultType resultType;

		public LocalComparison(RunStat stat, int compareValue, StatResultType resultType)
		{
			this.stat = stat;
			this.compareValue = compareValue;
			this.resultType = resultType;
		}

		public string GetStatName() => stat.GetStatName();
		public string GetCompareFriend() => string.Empty;
		public StatComparisonType GetComparisonType() => StatComparisonType.Local;
		public StatResultType GetResultType() => resultType;
		public int GetValue() => stat.GetValue();
		public int GetCompareValue() => compareValue;
	}

	public RunStat Find(RunStat.StatType statType, string subType)
	{
		foreach (RunStat stat in stats)
		{
			if (stat.Matches(statType, subType))
			{
				return stat;
			}
		}
		return null;
	}

	public int GetValue(RunStat.StatType statType, string subType)
	{
		return Find(statType, subType)?.GetValue() ?? 0;
	}

	public void Increment(RunStat.StatType statType, int value, string subType)
	{
		RunStat stat = Find(statType, subType);
		if (stat == null)
		{
			stats.Add(new RunStat(statType, value, subType));
		}
		else
		{
			stat.SetValue(stat.GetValue() + value);
		}
	}

	/// <summary>
	/// Keeps the higher of the stored and given values, and reports whether it changed.
	/// </summary>
	public bool SetRunStatValue(RunStat.StatType statType, int value, string subType)
	{
		RunStat stat = Find(statType, subType);
		if (stat == null)
		{
			stats.Add(new RunStat(statType, value, subType));
			return true;
		}
		if (value > stat.GetValue())
		{
			stat.SetValue(value);
			return true;
		}
		return false;
	}

	/// <summary>
	/// The stats of this run that the saved bests don't hold yet or that beat them.
	/// </summary>
	public List<RunStat> GetStatsThatAreNewOrChanging(RunStats savedRunStats)
	{
		List<RunStat> result = new List<RunStat>();
		foreach (RunStat stat in stats)
		{
			RunStat saved = savedRunStats?.Find(stat.GetStatType(), stat.GetSubType());
			if (saved == null || stat.GetValue() > saved.GetValue())
			{
				result.Add(stat);
			}
		}
		return result;
	}

	public List<IStatComparisonResult> GetStatsForComparison(RunStats savedRunStats)
	{
		List<IStatComparisonResult> result = new List<IStatComparisonResult>();
		foreach (RunStat stat in stats)
		{
			RunStat saved = savedRunStats?.Find(stat.GetStatType(), stat.GetSubType());
			int savedValue = saved?.GetValue() ?? 0;
			StatResultType resultType = stat.GetValue() > savedValue ? StatResultType.Better : stat.GetValue() < savedValue ? StatResultType.Worse : StatResultType.Same;
			result.Add(new LocalComparison(stat, savedValue, resultType));
		}
		return result;
	}

	/// <summary>
	/// Merges entries of the same stat and kind, keeping the highest value; true when any was
	/// merged.
	/// </summary>
	public bool Dedupe()
	{
		bool changed = false;
		for (int i = stats.Count - 1; i >= 0; i--)
		{
			for (int j = 0; j < i; j++)
			{
				if (stats[j].Matches(stats[i].GetStatType(), stats[i].GetSubType()))
				{
					stats[j].SetValue(Math.Max(stats[j].GetValue(), stats[i].GetValue()));
					stats.RemoveAt(i);
					changed = true;
					break;
				}
			}
		}
		return changed;
	}
}
