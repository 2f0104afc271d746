/*
 * Holds one status effect's authored settings behind read-only getters, read by
 * StatusEffectManager when it indexes, creates and runs effects, and by StatusEffectState, duality
 * and the helper that merges stacks.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A status effect: its state class by type name, when it acts, and how it is shown. The asset's
/// ID is the status ID that stacks refer to (for example "armor").
/// </summary>
[CreateAssetMenu(fileName = "StatusEffectData", menuName = "Hades/StatusEffectsData", order = 2402)]
public sealed class StatusEffectData : GameData
{
	public const string IDNewMoon = "new_moon";

	public const string IDFullMoon = "full_moon";

	public enum TriggerStage
	{
		None,
		OnAlmostPostRoomCombat,
		OnAmbush,
		OnAttacked,
		OnAttractDamage,
		OnCombatTurnDazed,
		OnCombatTurnInert,
		OnCombatTurnSpark,
		OnDeath,
		OnHealed,
		OnHit,
		OnMonsterTeamTurnBegin,
		OnMultistrike,
		OnPostAttacking,
		OnPostCombatPoison,
		OnPostCombatRegen,
		OnPostRoomCombat,
		OnPostSpawn,
		OnPreAttacked,
		OnPreAttackedArmor,
		OnPreAttackedDamageShield,
		OnPreAttackedFragile,
		OnPreAttackedLifeLink,
		OnPreAttackedSpellShield,
		OnPreAttackedTitanSkin,
		OnPreAttacking,
		OnPreCharacterTrigger,
		OnPreFlatDamageIncrease,
		OnPreMovement,
		OnRelentless
	}

	public enum DisplayCategory
	{
		Positive,
		Negative,
		Persistent
	}

	public enum VFXDisplayType
	{
		Default,
		LastStack
	}

	/// <summary>
	/// Resolved with Type.GetType; an empty name, or one that call can't find, leaves the plain
	/// StatusEffectState, which acts at no stage.
	/// </summary>
	[SerializeField]
	private string statusEffectStateName;

	/// <summary>
	/// Each effect acts at this one stage only: the manager keeps just the unit's stacks whose
	/// stage equals the one being triggered.
	/// </summary>
	[SerializeField]
	private TriggerStage triggerStage;

	[SerializeField]
	private DisplayCategory displayCategory;

	[SerializeField]
	private VFXDisplayType vfxDisplayType;

	/// <summary>
	/// Duality doubles only stackable, visible, non-persistent effects, so clearing this or setting
	/// hidden keeps an effect from being doubled.
	/// </summary>
	[SerializeField]
	private bool isStackable = true;

	[SerializeField]
	private bool hidden;

	[SerializeField]
	private bool removeStackAtEndOfTurn;

	public string GetStatusEffectStateName()
	{
		return statusEffectStateName;
	}

	public TriggerStage GetTriggerStage()
	{
		return triggerStage;
	}

	public DisplayCategory GetDisplayCategory()
	{
		return displayCategory;
	}

	public VFXDisplayType GetVFXDisplayType()
	{
		return vfxDisplayType;
	}

	public bool IsStackable()
	{
		return isStackable;
	}

	public bool IsHidden()
	{
		return hidden;
	}

	public bool GetRemoveStackAtEndOfTurn()
	{
		return removeStackAtEndOfTurn;
	}
}
