/*
 * Holds the serialized settings of one room modifier: the name of the class it is created from,
 * its localization keys, tooltip data, an icon and the typed parameters that class reads. Besides
 * plain getters, it implements ILocalizationEffectPower so card-text replacement can read its
 * parameters, passing this object itself to the helpers in CardState and CardTextReplacements.
 * Only the effect list and index 0 of the room-modifier lookup return anything. The trait,
 * trigger, upgrade and cost lookups are fixed to null or 0.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One authored room modifier: the room state modifier class by its type name (for example
/// "RoomStateCapacityModifier") and the parameters it reads when it is initialized.
/// </summary>
[Serializable]
public sealed class RoomModifierData : ILocalizationEffectPower
{
	/// <summary>
	/// Name of the room state modifier class this entry stands for; GetDebugName returns it as
	/// well.
	/// </summary>
	[SerializeField]
	private string roomStateModifierClassName;

	[SerializeField]
	[LocalizedTextKey(false, true)]
	private string descriptionKey;

	[SerializeField]
	[LocalizedTextKey(false, true)]
	private string descriptionKeyInPlay;

	[SerializeField]
	[LocalizedTextKey(false, true)]
	private string extraTooltipTitleKey;

	[SerializeField]
	[LocalizedTextKey(false, true)]
	private string extraTooltipBodyKey;

	[SerializeField]
	private List<AdditionalTooltipData> additionalTooltips = new List<AdditionalTooltipData>();

	[SerializeField]
	[Tooltip("Card text shows the modifier's localized class name instead of its description.")]
	private bool useTitleForCardDescription;

	[SerializeField]
	private bool disallowedInDeploymentPhase;

	[SerializeField]
	private Sprite icon;

	/// <summary>
	/// Generic parameters whose meaning depends on the modifier class that reads them.
	/// </summary>
	[SerializeField]
	private int paramInt;

	[SerializeField]
	private int paramInt2;

	[SerializeField]
	private SubtypeData paramSubtype;

	[SerializeField]
	private CharacterTriggerData.Trigger paramTrigger;

	[SerializeField]
	private CardData paramCardData;

	[SerializeField]
	private CardUpgradeData paramCardUpgradeData;

	[SerializeField]
	private List<CardEffectData> paramCardEffectData = new List<CardEffectData>();

	/// <summary>
	/// Starts as an empty array, so a new instance reports no status effects instead of null.
	/// </summary>
	[SerializeField]
	private StatusEffectStackData[] paramStatusEffects = Array.Empty<StatusEffectStackData>();

	[SerializeField]
	[VfxAtLoc(VfxAtLoc.LocAttr.Character, false, false)]
	private VfxAtLoc triggeredVFX;

	public bool DisallowedInDeploymentPhase => disallowedInDeploymentPhase;

	public string GetRoomStateModifierClassName()
	{
		return roomStateModifierClassName;
	}

	public string GetDescriptionKey()
	{
		return descriptionKey;
	}

	public string GetDescriptionKeyInPlay()
	{
		return descriptionKeyInPlay;
	}

	public string GetExtraTooltipTitleKey()
	{
		return extraTooltipTitleKey;
	}

	public string GetExtraTooltipBodyKey()
	{
		return extraTooltipBodyKey;
	}

	public List<AdditionalTooltipData> GetAdditionalTooltips()
	{
		return additionalTooltips;
	}

	public bool GetUseTitleForCardDescription()
	{
		return useTitleForCardDescription;
	}

	public Sprite GetIcon()
	{
		return icon;
	}

	public int GetParamInt()
	{
		return paramInt;
	}

	public int GetParamInt2()
	{
		return paramInt2;
	}

	public SubtypeData GetParamSubtype()
	{
		return paramSubtype;
	}

	public CharacterTriggerData.Trigger GetParamTrigger()
	{
		return paramTrigger;
	}

	public CardData GetParamCardData()
	{
		return paramCardData;
	}

	public CardUpgradeData GetParamCardUpgradeData()
	{
		return paramCardUpgradeData;
	}

	public List<CardEffectData> GetParamCardEffectData()
	{
		return paramCardEffectData;
	}

	public StatusEffectStackData[] GetParamStatusEffects()
	{
		return paramStatusEffects;
	}

	public VfxAtLoc GetTriggeredVFX()
	{
		return triggeredVFX;
	}

	public string GetDebugName()
	{
		return roomStateModifierClassName;
	}

	/// <summary>
	/// Indices at or past the end give null; with two effects, index 1 returns the second and index
	/// 2 returns null.
	/// </summary>
	public ICardEffectDataOrState GetEffectDataOrState(int effectIdx)
	{
		if (effectIdx < paramCardEffectData.Count)
		{
			return paramCardEffectData[effectIdx];
		}
		return null;
	}

	/// <summary>
	/// A room modifier carries no traits, card triggers, character triggers, upgrades or cost
	/// change, so these lookups report none.
	/// </summary>
	public int GetNumTraits()
	{
		return 0;
	}

	public ICardTraitDataOrState GetCardTraitDataOrState(int traitIdx)
	{
		return null;
	}

	public ILocalizationEffectPower GetCardTriggerDataOrState(int triggerIdx)
	{
		return null;
	}

	public CharacterTriggerData GetCharacterTriggerData(int triggerIdx)
	{
		return null;
	}

	/// <summary>
	/// The modifier acts as its own single room-modifier entry: index 0 returns this and any other
	/// index null, so text that refers to the first room modifier resolves here.
	/// </summary>
	public RoomModifierData GetRoomModifierData(int index)
	{
		return index == 0 ? this : null;
	}

	public int GetCardPlayedCostStatModifier()
	{
		return 0;
	}

	public IReadOnlyList<CardUpgradeData> GetUpgradeData()
	{
		return null;
	}

	/// <summary>
	/// Parsing and value lookup go to the card-text helpers with this object as the effect power,
	/// so tokens resolve against this modifier's parameters.
	/// </summary>
	public TranslationToken ParseLocalizationParameter(string param)
	{
		return CardState.ParseCardTextReplacementParam(this, param);
	}

	public string GetLocalizationParameterValue(TranslationToken token, RelicManager relicManager, SaveManager saveManager, CharacterState characterContext, CardState cardContext)
	{
		return CardState.GetCardTextReplacementValue(this, relicManager, saveManager, characterContext, token, cardContext);
	}

	public int? GetLocalizationParameterPluralAmount(TranslationToken token, RelicManager relicManager, SaveManager saveManager, CharacterState characterContext, CardState cardContext)
	{
		// The helper's out flag is discarded; only its integer result, used for plural forms, is
		// passed back.
		return CardTextReplacements.GetCardTextReplacementIntegerValue(this, relicManager, saveManager, characterContext, token, cardContext, out bool _);
	}
}
