/*
 * Authored data for one unit trigger: the serialized fields say which event fires it and how, and
 * the getters hand them to the code that runs the trigger. The class also serves as an
 * ILocalizationEffectPower so its description text can be filled in. Its effects are the only
 * content it exposes; traits, card triggers, room modifiers, upgrades and the cost modifier answer
 * null or zero. Parameter lookups are passed to the card text replacement code with this trigger
 * as the source.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An authored unit trigger: when the trigger fires on the unit, its effects run.
/// </summary>
[Serializable]
public sealed class CharacterTriggerData : ILocalizationEffectPower
{
	/// <summary>
	/// Unity stores enum fields as their integer values, so inserting or reordering members changes
	/// which trigger serialized assets point to; the member names also build localization keys
	/// through ToString.
	/// </summary>
	public enum Trigger
	{
		None,
		CardCorruptPlayed,
		CardExhausted,
		CardMonsterPlayed,
		CardSpellPlayed,
		Die,
		OnAllyDeath,
		OnAnyHeroUnitDeathOnFloor,
		OnAnyMonsterUnitDeathOnFloor,
		OnAnyUnitDeathOnFloor,
		OnArmorAdded,
		OnAttacking,
		OnAttackingBeforeDamage,
		OnDamaged,
		OnDeath,
		OnDeathwish,
		OnDeathwishLost,
		OnEaten,
		OnEquipmentAdded,
		OnEquipmentAddedToAlly,
		OnEquipmentRemoved,
		OnFeed,
		OnGraftEquipmentAdded,
		OnHeal,
		OnHit,
		OnKill,
		OnMoonLit,
		OnMoonShade,
		OnMoonlitLost,
		OnMoonshadeLost,
		OnNewStatusEffectAdded,
		OnOwnAbilityActivated,
		OnPyregelAdded,
		OnQueuedStatusEffectToAdd,
		OnReanimated,
		OnRemoveHatch,
		OnSilence,
		OnSilenceLost,
		OnSpawn,
		OnSpawnNotFromCard,
		OnStatusEffectChanged,
		OnTrainRoomLoop,
		OnTroopAdded,
		OnTroopRemoved,
		OnTurnBegin,
		OnUnitAbilityAvailable,
		OnUnitAbilityUnavailable,
		OnUnscaledSpawn,
		OnValiant,
		PostCombat,
		PostCombatHealing
	}

	/// <summary>
	/// Triggers whose notification is not followed by the usual pause.
	/// </summary>
	public static readonly HashSet<Trigger> TriggersWithoutDelay = new HashSet<Trigger>
	{
		Trigger.OnAttacking,
		Trigger.OnAttackingBeforeDamage,
		Trigger.OnDamaged,
		Trigger.OnHit,
		Trigger.OnQueuedStatusEffectToAdd,
		Trigger.OnStatusEffectChanged,
		Trigger.OnNewStatusEffectAdded
	};

	[SerializeField]
	private Trigger trigger;

	[SerializeField]
	[LocalizedTextKey(false, true)]
	private string descriptionKey;

	/// <summary>
	/// Starts as an empty list, so GetEffects and GetEffectDataOrState also work on a trigger with
	/// no authored effects.
	/// </summary>
	[SerializeField]
	private List<CardEffectData> effects = new List<CardEffectData>();

	[SerializeField]
	private bool onlyTriggerIfEquipped;

	[SerializeField]
	private bool removeOnRelentlessChange;

	[SerializeField]
	private bool showAdditionalTriggerTextOnSuccessOnly;

	[SerializeField]
	[Tooltip("Fires only when the tracked value crosses this threshold; 0 fires every time.")]
	private int triggerAtThreshold;

	[SerializeField]
	private bool triggerOnce;

	[SerializeField]
	private bool suppressTriggerNotification;

	public Trigger GetTrigger()
	{
		return trigger;
	}

	public string GetDescriptionKey()
	{
		return descriptionKey;
	}

	public List<CardEffectData> GetEffects()
	{
		return effects;
	}

	public bool GetOnlyTriggerIfEquipped()
	{
		return onlyTriggerIfEquipped;
	}

	public bool GetRemoveOnRelentlessChange()
	{
		return removeOnRelentlessChange;
	}

	public bool GetShowAdditionalTriggerTextOnSuccessOnly()
	{
		return showAdditionalTriggerTextOnSuccessOnly;
	}

	public int GetTriggerAtThreshold()
	{
		return triggerAtThreshold;
	}

	public bool GetTriggerOnce()
	{
		return triggerOnce;
	}

	public bool IsSuppressTriggerNotification()
	{
		return suppressTriggerNotification;
	}

	/// <summary>
	/// The trigger's keyword, for example "Slay"; highlighted wraps it in the keyword tag.
	/// </summary>
	public string GetKeywordText(bool highlighted)
	{
		// The key is built from the enum name: Trigger.OnKill looks up
		// CharacterTriggerData_OnKill_Name, the same key CharacterTriggerState.GetNotificationKey
		// builds.
		string keyword = GetKeywordText(trigger);
		return highlighted ? string.Format("<b>{0}</b>", keyword) : keyword;
	}

	public static string GetKeywordText(Trigger trigger)
	{
		return ("CharacterTriggerData_" + trigger + "_Name").Localize();
	}

	/// <summary>
	/// Triggers that belong to a unit ability rather than to the unit's own text.
	/// </summary>
	public static bool IsSpecialAbilityTrigger(Trigger trigger)
	{
		// Exactly these three triggers count; CharacterTriggerState relies on this test to hide
		// such triggers and let them fire while silenced.
		return trigger == Trigger.OnOwnAbilityActivated || trigger == Trigger.OnUnitAbilityAvailable || trigger == Trigger.OnUnitAbilityUnavailable;
	}

	public string GetDebugName()
	{
		return trigger.ToString();
	}

	public ICardEffectDataOrState GetEffectDataOrState(int effectIdx)
	{
		// Only the upper bound is checked: an index at or past the effect count yields null rather
		// than throwing.
		if (effectIdx < effects.Count)
		{
			return effects[effectIdx];
		}
		return null;
	}

	/// <summary>
	/// A character trigger has no traits, card triggers, room modifiers, cost modifier or upgrade
	/// data, so the members from here on answer zero or null and shared text code finds nothing to
	/// read from them.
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
		// Token parsing and value lookup reuse the card text code, with this trigger passed in as
		// the effect source.
		return CardState.ParseCardTextReplacementParam(this, param);
	}

	public string GetLocalizationParameterValue(TranslationToken token, RelicManager relicManager, SaveManager saveManager, CharacterState characterContext, CardState cardContext)
	{
		return CardState.GetCardTextReplacementValue(this, relicManager, saveManager, characterContext, token, cardContext);
	}

	public int? GetLocalizationParameterPluralAmount(TranslationToken token, RelicManager relicManager, SaveManager saveManager, CharacterState characterContext, CardState cardContext)
	{
		// The out flag from the integer lookup is discarded; only the number, or null, is returned
		// for pluralization.
		return CardTextReplacements.GetCardTextReplacementIntegerValue(this, relicManager, saveManager, characterContext, token, cardContext, out bool _);
	}
}
