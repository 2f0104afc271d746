/*
 * Holds the serialized parameters of one authored relic effect. Each getter returns its field as
 * stored. The effect class reads only the parameters it needs in Initialize;
 * RelicEffectDamageOnUnitAbility, for example, reads paramInt into DamageAmount. Inspector labels
 * come from each effect class's PropDescriptions, keyed by these field names. The list and array
 * getters hand out the stored collections themselves, so a caller that changes them changes this
 * object's data.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One authored effect of a relic: the relic effect class by its type name (for example
/// "RelicEffectAddCardsStartOfRun") and the parameters that class reads when it is initialized.
/// </summary>
[Serializable]
public sealed class RelicEffectData
{
	[SerializeField]
	private string effectClassName;

	[SerializeField]
	[LocalizedTextKey(false, true)]
	private string descriptionKey;

	[SerializeField]
	private Team.Type paramSourceTeam;

	[SerializeField]
	private Team.Type targetTeamType;

	/// <summary>
	/// The field names must match what RelicEffectFieldNamesHelper builds from
	/// RelicEffectFieldNames: ParamInt with its first letter lowered gives paramInt, the key of the
	/// inspector description.
	/// </summary>
	[SerializeField]
	private int paramInt;

	[SerializeField]
	private float paramFloat;

	[SerializeField]
	private bool paramBool;

	[SerializeField]
	private bool paramBool2;

	[SerializeField]
	private bool paramBool3;

	[SerializeField]
	private CharacterTriggerData.Trigger paramTrigger;

	[SerializeField]
	private SubtypeData paramCharacterSubtype;

	[SerializeField]
	private CollectableRarity paramCardRarityType;

	[SerializeField]
	private CardPool paramCardPool;

	[SerializeField]
	private RandomChampionPool paramRandomChampionPool;

	[SerializeField]
	private CardSetBuilder paramCardSetBuilder;

	[SerializeField]
	private CardUpgradeData paramCardUpgradeData;

	[SerializeField]
	private CardUpgradeMaskData paramCardFilter;

	[SerializeField]
	private CardUpgradeMaskData paramCardFilterSecondary;

	/// <summary>
	/// Starts empty rather than null, so a newly created object returns an empty list.
	/// </summary>
	[SerializeField]
	private List<CharacterData> paramCharacters = new List<CharacterData>();

	[SerializeField]
	private CharacterSubstitution paramCharacterSubstitution;

	/// <summary>
	/// Array.Empty gives a shared zero-length array, so a newly created object never returns null
	/// here.
	/// </summary>
	[SerializeField]
	private StatusEffectStackData[] paramStatusEffects = Array.Empty<StatusEffectStackData>();

	[SerializeField]
	private List<CharacterTriggerData> triggers = new List<CharacterTriggerData>();

	public string GetEffectClassOrStateName()
	{
		return effectClassName;
	}

	public string GetDescriptionKey()
	{
		return descriptionKey;
	}

	public Team.Type GetParamSourceTeam()
	{
		return paramSourceTeam;
	}

	public Team.Type GetTargetTeamType()
	{
		return targetTeamType;
	}

	/// <summary>
	/// The damage effects and RelicEffectExtraChampionUpgrades read this in Initialize as their
	/// amount.
	/// </summary>
	public int GetParamInt()
	{
		return paramInt;
	}

	public float GetParamFloat()
	{
		return paramFloat;
	}

	public bool GetParamBool()
	{
		return paramBool;
	}

	public bool GetParamBool2()
	{
		return paramBool2;
	}

	public bool GetParamBool3()
	{
		return paramBool3;
	}

	public CharacterTriggerData.Trigger GetParamTrigger()
	{
		return paramTrigger;
	}

	public SubtypeData GetParamCharacterSubtype()
	{
		return paramCharacterSubtype;
	}

	public CollectableRarity GetParamCardRarityType()
	{
		return paramCardRarityType;
	}

	public CardPool GetParamCardPool()
	{
		return paramCardPool;
	}

	public RandomChampionPool GetParamRandomChampionPool()
	{
		return paramRandomChampionPool;
	}

	public CardSetBuilder GetParamCardSetBuilder()
	{
		return paramCardSetBuilder;
	}

	public CardUpgradeData GetParamCardUpgradeData()
	{
		return paramCardUpgradeData;
	}

	public CardUpgradeMaskData GetParamCardFilter()
	{
		return paramCardFilter;
	}

	public CardUpgradeMaskData GetParamCardFilterSecondary()
	{
		return paramCardFilterSecondary;
	}

	/// <summary>
	/// Returns the stored list itself, not a copy.
	/// </summary>
	public List<CharacterData> GetParamCharacters()
	{
		return paramCharacters;
	}

	public CharacterSubstitution GetParamCharacterSubstitution()
	{
		return paramCharacterSubstitution;
	}

	/// <summary>
	/// Returns the stored array itself, so writes to its elements change this object.
	/// </summary>
	public StatusEffectStackData[] GetParamStatusEffects()
	{
		return paramStatusEffects;
	}

	public List<CharacterTriggerData> GetTriggers()
	{
		return triggers;
	}
}
