/*
 * Authored data for a card trigger: the trigger type that fires it, a description key, trigger
 * effect entries and card effects. As an ILocalizationEffectPower, it exposes its card effects by
 * index, so that the description's parameters can be filled. It reports no traits, nested
 * triggers, character triggers, room modifiers, upgrades or cost modifier. Parsing and filling
 * those parameters go to CardState and CardTextReplacements, with this object as the source.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An authored card trigger: when the card trigger fires, its trigger effects and card effects
/// run.
/// </summary>
[Serializable]
public sealed class CardTriggerEffectData : ILocalizationEffectPower
{
	[SerializeField]
	private CardTriggerType trigger;

	[SerializeField]
	[LocalizedTextKey(false, true)]
	private string descriptionKey;

	/// <summary>
	/// Both lists start empty, so a new instance reports 0 effects instead of failing on a null
	/// list.
	/// </summary>
	[SerializeField]
	private List<CardTriggerData> triggerEffects = new List<CardTriggerData>();

	[SerializeField]
	private List<CardEffectData> cardEffects = new List<CardEffectData>();

	public CardTriggerType GetTrigger()
	{
		return trigger;
	}

	public string GetDescriptionKey()
	{
		return descriptionKey;
	}

	public List<CardTriggerData> GetTriggerEffects()
	{
		return triggerEffects;
	}

	public List<CardEffectData> GetCardEffects()
	{
		return cardEffects;
	}

	public int GetNumEffects()
	{
		return cardEffects.Count;
	}

	/// <summary>
	/// Example: with two card effects, index 1 gives the second and index 2 gives null.
	/// </summary>
	public ICardEffectDataOrState GetEffectDataOrState(int effectIdx)
	{
		if (effectIdx < cardEffects.Count)
		{
			return cardEffects[effectIdx];
		}
		return null;
	}

	/// <summary>
	/// The debug name is the trigger's enum name.
	/// </summary>
	public string GetDebugName()
	{
		return trigger.ToString();
	}

	/// <summary>
	/// Reports no traits, and the lookups below return null for any index, since this data holds
	/// only card effects.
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

	public RoomModifierData GetRoomModifierData(int index)
	{
		return null;
	}

	public int GetCardPlayedCostStatModifier()
	{
		return 0;
	}

	public IReadOnlyList<CardUpgradeData> GetUpgradeData()
	{
		return null;
	}

	public TranslationToken ParseLocalizationParameter(string param)
	{
		return CardState.ParseCardTextReplacementParam(this, param);
	}

	public string GetLocalizationParameterValue(TranslationToken token, RelicManager relicManager, SaveManager saveManager, CharacterState characterContext, CardState cardContext)
	{
		return CardState.GetCardTextReplacementValue(this, relicManager, saveManager, characterContext, token, cardContext);
	}

	/// <summary>
	/// The out flag from the replacement lookup is discarded; only the integer result is used for
	/// plural forms.
	/// </summary>
	public int? GetLocalizationParameterPluralAmount(TranslationToken token, RelicManager relicManager, SaveManager saveManager, CharacterState characterContext, CardState cardContext)
	{
		return CardTextReplacements.GetCardTextReplacementIntegerValue(this, relicManager, saveManager, characterContext, token, cardContext, out bool _);
	}
}
