using System;
using UnityEngine;

/// <summary>
/// One counted statistic of a run. Stats that come in kinds (a status effect, a trigger) carry the
/// kind as subType; the others leave it empty.
/// </summary>
[Serializable]
public sealed class RunStat
{
	/// <summary>
	/// Values are saved by number; add new ones at the end.
	/// </summary>
	public enum StatType
	{
		None = 0,
		CardsDrawn,
		SpellsPlayed,
		ImpsPlayed,
		DamageDone,
		DamageTaken,
		HealingDone,
		MaxUnitDamageDone,
		MaxSpellDamageDone,
		EmberSpentOnXCard,
		EnemiesKilledByPyre,
		EnemiesKilledFirstFloor,
		EnemiesKilledTopFloor,
		UnitsBumped,
		StatusEffectApplied,
		StatusEffectsAppliedTotal,
		TriggerFired
	}

	[SerializeField] private StatType statType;
	[SerializeField] private int value;
	[SerializeField] private string subType;

	public RunStat(StatType statType, int value, string subType)
	{
		this.statType = statType;
		this.value = value;
		this.subType = subType ?? string.Empty;
	}

	public StatType GetStatType()
	{
		return statType;
	}

	public int GetValue()
	{
		return value;
	}

	public void SetValue(int setValue)
	{
		value = setValue;
	}

	public string GetSubType()
	{
		return subType ?? string.Empty;
	}

	public bool Matches(StatType matchType, string matchSubType)
	{
		return statType == matchType && GetSubType() == (matchSubType ?? string.Empty);
	}

	/// <summary>
	/// The localization key of the stat's name, with its kind when it has one.
	/// </summary>
	public string GetStatName()
	{
		return string.IsNullOrEmpty(subType) ? "RunStat_" + statType : "RunStat_" + statType + "_" + subType;
	}
}
