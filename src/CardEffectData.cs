/*
 * Holds one serialized card effect: the name of the effect class to build, how it picks targets,
 * whether and how its test can stop a cast, and a general set of parameters. Each effect class
 * reads only the fields it needs and leaves the others unused. Nearly every member is a plain
 * getter. The exceptions are the random int roll, the relic-modified status stacks, and two
 * setters that change the shared data in place.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One authored effect of a card, trigger or upgrade: the effect class by its type name (for
/// example "CardEffectDamage") and the parameters that class reads through its CardEffectState.
/// </summary>
[Serializable]
public sealed class CardEffectData : ICardEffectDataOrState
{
	/// <summary>
	/// Chooses whether targeting keeps all characters, only damaged ones, or only undamaged ones.
	/// </summary>
	public enum HealthFilter
	{
		Both,
		Damaged,
		Undamaged
	}

	/// <summary>
	/// The type name that GetEffectStateType resolves to an effect class.
	/// </summary>
	[SerializeField]
	private string effectStateName;

	[SerializeField]
	private TargetMode targetMode;

	[SerializeField]
	private Team.Type targetTeamType;

	/// <summary>
	/// Defaults to Invalid rather than to a real card type.
	/// </summary>
	[SerializeField]
	private CardType targetCardType = CardType.Invalid;

	[SerializeField]
	private SubtypeData targetCharacterSubtype;

	/// <summary>
	/// The list is returned by reference, so callers that change it change this data.
	/// </summary>
	[SerializeField]
	private List<string> targetModeStatusEffectsFilter = new List<string>();

	[SerializeField]
	private HealthFilter targetModeHealthFilter;

	[SerializeField]
	private bool targetIgnoreBosses;

	[SerializeField]
	private bool ignoreDropLocation;

	/// <summary>
	/// On by default, so an effect's TestEffect runs unless the data turns it off.
	/// </summary>
	[SerializeField]
	private bool shouldTest = true;

	/// <summary>
	/// The two fields below decide what a failed test does: stop the cast, or cancel the effects
	/// that follow.
	/// </summary>
	[SerializeField]
	private bool shouldFailToCastIfTestFails;

	[SerializeField]
	private bool shouldCancelSubsequentEffectsIfTestFails;

	[SerializeField]
	private int paramInt;

	/// <summary>
	/// When set, GetIntInRange rolls between the min and max below instead of returning paramInt.
	/// </summary>
	[SerializeField]
	private bool useIntRange;

	[SerializeField]
	private int paramMinInt;

	[SerializeField]
	private int paramMaxInt;

	[SerializeField]
	private int additionalParamInt;

	[SerializeField]
	private int additionalParamInt1;

	/// <summary>
	/// Defaults to 1, and its only reader here is GetHealMultiplier.
	/// </summary>
	[SerializeField]
	private float paramMultiplier = 1f;

	[SerializeField]
	private bool paramBool;

	[SerializeField]
	private bool paramBool2;

	[SerializeField]
	private string paramStr;

	[SerializeField]
	private SubtypeData paramSubtype;

	[SerializeField]
	private CardData paramCardData;

	[SerializeField]
	private CardUpgradeData paramCardUpgradeData;

	[SerializeField]
	private CardUpgradeMaskData paramCardFilter;

	[SerializeField]
	private CharacterData paramCharacterData;

	[SerializeField]
	private CharacterData paramAdditionalCharacterData;

	[SerializeField]
	private List<CharacterData> paramCharacterDataPool = new List<CharacterData>();

	/// <summary>
	/// Starts empty rather than null, though serialized data can still replace it.
	/// </summary>
	[SerializeField]
	private StatusEffectStackData[] paramStatusEffects = Array.Empty<StatusEffectStackData>();

	/// <summary>
	/// When set, relics and other status effects leave the stack counts unchanged.
	/// </summary>
	[SerializeField]
	private bool disallowStatusEffectStackModifiers;

	[SerializeField]
	private bool copyModifiersFromSource;

	[SerializeField]
	private bool ignoreTempModifiersFromSource;

	[SerializeField]
	private int additionalMixes;

	[SerializeField]
	private int additionalMixAmount;

	[SerializeField]
	private int mixAmountsForAdditionalMixes;

	[SerializeField]
	private CharacterUI.Anim animToPlay;

	/// <summary>
	/// This VFX is handed on to the effects that play their VFX themselves, such as damage and
	/// heal.
	/// </summary>
	[SerializeField]
	[VfxAtLoc(VfxAtLoc.LocAttr.Character, false, false)]
	private VfxAtLoc appliedVFX;

	/// <summary>
	/// Used when the data is read, so that the field defaults above apply.
	/// </summary>
	private CardEffectData()
	{
	}

	/// <summary>
	/// An effect made in code rather than authored, aimed at a team with a character and an
	/// upgrade as its parameters.
	/// </summary>
	public CardEffectData(string effectStateName, CharacterData paramCharacterData, Team.Type targetTeamType, CardUpgradeData paramCardUpgradeData)
	{
		// Only these four fields are set; the rest keep their declared defaults, such as
		// shouldTest true and a multiplier of 1.
		this.effectStateName = effectStateName;
		this.paramCharacterData = paramCharacterData;
		this.targetTeamType = targetTeamType;
		this.paramCardUpgradeData = paramCardUpgradeData;
	}

	public string GetEffectStateName()
	{
		return effectStateName;
	}

	/// <summary>
	/// The effect class named by the data, or null when no class has that name.
	/// </summary>
	public Type GetEffectStateType()
	{
		// The name is looked up through a cache, so repeated calls for the same name need no new
		// search.
		return TypeNameCache.GetType(effectStateName);
	}

	public TargetMode GetTargetMode()
	{
		return targetMode;
	}

	/// <summary>
	/// Changes the target mode of this data in place, for everything that shares it.
	/// </summary>
	public void Cheat_SetTargetMode(TargetMode setTargetMode)
	{
		targetMode = setTargetMode;
	}

	public Team.Type GetTargetTeamType()
	{
		return targetTeamType;
	}

	public CardType GetTargetCardType()
	{
		return targetCardType;
	}

	public SubtypeData GetTargetCharacterSubtype()
	{
		return targetCharacterSubtype;
	}

	public List<string> GetTargetModeStatusEffectsFilter()
	{
		return targetModeStatusEffectsFilter;
	}

	public HealthFilter GetTargetModeHealthFilter()
	{
		return targetModeHealthFilter;
	}

	public bool GetTargetIgnoreBosses()
	{
		return targetIgnoreBosses;
	}

	public bool GetIgnoreDropLocation()
	{
		return ignoreDropLocation;
	}

	public bool GetShouldTest()
	{
		return shouldTest;
	}

	public bool GetShouldFailToCastIfTestFails()
	{
		return shouldFailToCastIfTestFails;
	}

	public bool GetShouldCancelSubsequentEffectsIfTestFails()
	{
		return shouldCancelSubsequentEffectsIfTestFails;
	}

	public bool GetUseIntRange()
	{
		return useIntRange;
	}

	public int GetParamInt()
	{
		return paramInt;
	}

	/// <summary>
	/// Here the unmodified getters return the same fields as the plain getters.
	/// </summary>
	public int GetUnmodifiedParamInt()
	{
		return paramInt;
	}

	public int GetParamMinInt()
	{
		return paramMinInt;
	}

	public int GetUnmodifiedParamMinInt()
	{
		return paramMinInt;
	}

	public int GetParamMaxInt()
	{
		return paramMaxInt;
	}

	public int GetUnmodifiedParamMaxInt()
	{
		return paramMaxInt;
	}

	/// <summary>
	/// With an int range, a roll between min and max inclusive from the given stream; otherwise
	/// paramInt.
	/// </summary>
	public int GetIntInRange(RngId rngId)
	{
		if (!useIntRange)
		{
			return paramInt;
		}
		// The upper bound is raised by one so that max can be rolled; for example, min 2 and max 4
		// call Range(2, 5) and give 2, 3 or 4.
		return RandomManager.Range(paramMinInt, paramMaxInt + 1, rngId);
	}

	public int GetAdditionalParamInt()
	{
		return additionalParamInt;
	}

	public int GetAdditionalParamInt1()
	{
		return additionalParamInt1;
	}

	/// <summary>
	/// Returns paramMultiplier.
	/// </summary>
	public float GetHealMultiplier()
	{
		return paramMultiplier;
	}

	public bool GetParamBool()
	{
		return paramBool;
	}

	public bool GetParamBool2()
	{
		return paramBool2;
	}

	public string GetParamStr()
	{
		return paramStr;
	}

	public SubtypeData GetParamSubtype()
	{
		return paramSubtype;
	}

	public CardData GetParamCardData()
	{
		return paramCardData;
	}

	/// <summary>
	/// The card an add-ability effect gives; null takes the unit's ability away.
	/// </summary>
	public void SetCardOnActiveUnitAbilities(CardData cardData)
	{
		paramCardData = cardData;
	}

	public CardUpgradeData GetParamCardUpgradeData()
	{
		return paramCardUpgradeData;
	}

	public CardUpgradeMaskData GetParamCardFilter()
	{
		return paramCardFilter;
	}

	public CharacterData GetParamCharacterData()
	{
		return paramCharacterData;
	}

	public CharacterData GetParamAdditionalCharacterData()
	{
		return paramAdditionalCharacterData;
	}

	/// <summary>
	/// Returned by reference, like the other lists here.
	/// </summary>
	public List<CharacterData> GetParamCharacterDataPool()
	{
		return paramCharacterDataPool;
	}

	/// <summary>
	/// This getter and the next return the same array itself, not a copy.
	/// </summary>
	public StatusEffectStackData[] GetParamStatusEffects()
	{
		return paramStatusEffects;
	}

	public StatusEffectStackData[] GetParamStatusEffectStackData()
	{
		return paramStatusEffects;
	}

	public StatusEffectStackData[] GetParamStatusEffectStackDataModified(RelicManager relicManager, CharacterState onCharacter, CardState cardContext, bool includeAdders = true, bool applyDuality = false)
	{
		// Null or empty stacks give a new empty array, so callers can loop without a null check.
		if (paramStatusEffects == null || paramStatusEffects.Length == 0)
		{
			return Array.Empty<StatusEffectStackData>();
		}
		// The helper applies relics and adders on the given character and card; the two flags pass
		// through unchanged.
		return GameEffectHelper.GetParamStatusEffectStackDataModified(paramStatusEffects, onCharacter, cardContext, relicManager, includeAdders, applyDuality);
	}

	public bool GetDisallowStatusEffectStackModifiers()
	{
		return disallowStatusEffectStackModifiers;
	}

	public bool GetCopyModifiersFromSource()
	{
		return copyModifiersFromSource;
	}

	public bool GetIgnoreTempModifiersFromSource()
	{
		return ignoreTempModifiersFromSource;
	}

	public int GetAdditionalMixes()
	{
		return additionalMixes;
	}

	public int GetAdditionalMixAmount()
	{
		return additionalMixAmount;
	}

	public int GetMixAmountsForAdditionalMixes()
	{
		return mixAmountsForAdditionalMixes;
	}

	public CharacterUI.Anim GetAnimToPlay()
	{
		return animToPlay;
	}

	public VfxAtLoc GetAppliedVFX()
	{
		return appliedVFX;
	}
}
