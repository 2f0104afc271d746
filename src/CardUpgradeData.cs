/*
 * Holds the authored settings of one card upgrade asset: flat stat and cost changes, status
 * effects, traits, triggers, room modifiers, filters and visual effects. Most members are getters
 * read by the code that applies upgrades. GetCardText builds the upgrade's description by
 * appending status effects, non-special triggers, a granted unit ability and room modifiers, in
 * that order, to one pooled builder. The indexed lookups and localization-parameter methods let
 * text replacement treat the upgrade like a card effect. They resolve tokens through
 * CardTextReplacements and format the result in GetCardTextReplacementValueForCardUpgrade.
 */
using System;
using System.Collections.Generic;
using I2.Loc;
using LansaLix;
using UnityEngine;
[CreateAssetMenu(fileName = "CardUpgradeData", menuName = "Hades/CardUpgrade", order = 2004)]
public sealed class CardUpgradeData : GameData, IUnlockableData, IHasRarity, ILocalizationEffectPower
{
	[SerializeField]
	[LocalizedTextKey(false, true)]
	private string upgradeTitleKey;

	[SerializeField]
	[LocalizedTextKey(false, true)]
	private string upgradeDescriptionKey;

	[SerializeField]
	[LocalizedTextKey(false, true)]
	private string upgradeNotificationKey;

	[SerializeField]
	private Sprite upgradeIcon;

	[SerializeField]
	private bool allowSecondaryTooltipPlacement = true;

	[SerializeField]
	private bool hideUpgradeIconOnCard;

	[SerializeField]
	[Tooltip("Upgrades will be displayed in green text when this is true. Also affects tooltips showing that this upgrade was added to the card.")]
	private bool useUpgradeHighlightTextTags = true;

	[SerializeField]
	[Tooltip("Upgrades will be displayed on cards this is true.")]
	private bool showUpgradeDescriptionOnCards;

	[SerializeField]
	[Tooltip("This upgrade can only be added to a CardStateModifiers once.")]
	private bool isUnique;

	[SerializeField]
	[Tooltip("This upgrade can't be applied to Clone units")]
	private bool excludeFromClones;

	[SerializeField]
	private int bonusDamage;

	[SerializeField]
	private int bonusHP;

	[SerializeField]
	private int costReduction;

	[SerializeField]
	private int xCostReduction;

	[SerializeField]
	private int bonusHeal;

	[SerializeField]
	private int bonusSize;

	[SerializeField]
	[Tooltip("If true, the upgrade will only be applied if the room has enough capacity to fit the unit.")]
	private bool restrictSizeToRoomCapacity;

	[SerializeField]
	private int bonusEquipment;

	[SerializeField]
	private CardData unitAbilityUpgrade;

	[SerializeField]
	private bool doNotReplaceExistingUnitAbility;

	[SerializeField]
	private List<StatusEffectStackData> statusEffectUpgrades;

	[SerializeField]
	private List<CardTraitData> traitDataUpgrades;

	[SerializeField]
	private List<string> removeTraitUpgrades;

	/// <summary>
	/// Triggers whose trigger is a special-ability trigger stay in this list but are left out of
	/// GetCardText.
	/// </summary>
	[SerializeField]
	private List<CharacterTriggerData> triggerUpgrades = new List<CharacterTriggerData>();

	[SerializeField]
	private List<CardTriggerEffectData> cardTriggerUpgrades = new List<CardTriggerEffectData>();

	[SerializeField]
	private List<RoomModifierData> roomModifierUpgrades = new List<RoomModifierData>();

	/// <summary>
	/// CardUpgradeHelper.TryApplyUpgradeToCard rejects the upgrade unless every filter in this list
	/// accepts the target card.
	/// </summary>
	[SerializeField]
	private List<CardUpgradeMaskData> filters = new List<CardUpgradeMaskData>();

	[SerializeField]
	private List<CardUpgradeData> upgradesToRemove = new List<CardUpgradeData>();

	[SerializeField]
	[VfxAtLoc(VfxAtLoc.LocAttr.Character, false, false)]
	private VfxAtLoc appliedVFX;

	[SerializeField]
	[VfxAtLoc(VfxAtLoc.LocAttr.Character, false, false)]
	private VfxAtLoc removedVFX;

	[SerializeField]
	[VfxAtLoc(VfxAtLoc.LocAttr.Character, false, false)]
	private VfxAtLoc persistentVFX;

	public string Cheat_GetNameEnglish()
	{
		return GetUpgradeTitleKey().LocalizeEnglish();
	}

	/// <summary>
	/// The asset key is the Unity object name, which GetDebugName also returns.
	/// </summary>
	public string GetAssetKey()
	{
		return name;
	}

	public string GetUpgradeTitleKey()
	{
		return upgradeTitleKey;
	}

	public string GetUpgradeDescriptionKey()
	{
		return upgradeDescriptionKey;
	}

	public string GetUpgradeNotificationKey()
	{
		return upgradeNotificationKey;
	}

	public Sprite GetUpgradeIcon()
	{
		return upgradeIcon;
	}

	public bool GetAllowSecondaryTooltipPlacement()
	{
		return allowSecondaryTooltipPlacement;
	}

	public bool GetHideUpgradeIconOnCard()
	{
		return hideUpgradeIconOnCard;
	}

	public bool GetUseUpgradeHighlightTextTags()
	{
		return useUpgradeHighlightTextTags;
	}

	public bool GetExcludeFromClones()
	{
		return excludeFromClones;
	}

	public bool GetShowUpgradeDescriptionOnCards()
	{
		return showUpgradeDescriptionOnCards;
	}

	public bool IsUnique()
	{
		return isUnique;
	}

	public int GetBonusDamage()
	{
		return bonusDamage;
	}

	public int GetBonusHP()
	{
		return bonusHP;
	}

	public int GetCostReduction()
	{
		return costReduction;
	}

	public int GetXCostReduction()
	{
		return xCostReduction;
	}

	public int GetBonusHeal()
	{
		return bonusHeal;
	}

	public int GetBonusSize()
	{
		return bonusSize;
	}

	public bool GetRestrictSizeToRoomCapacity()
	{
		return restrictSizeToRoomCapacity;
	}

	public int GetBonusEquipment()
	{
		return bonusEquipment;
	}

	public CardData GetUnitAbilityUpgrade()
	{
		return unitAbilityUpgrade;
	}

	public bool GetDoNotReplaceExistingUnitAbility()
	{
		return doNotReplaceExistingUnitAbility;
	}

	public List<StatusEffectStackData> GetStatusEffectUpgrades()
	{
		return statusEffectUpgrades;
	}

	/// <summary>
	/// Only damage, HP and size count as unit stat changes. A negative value such as -2 damage
	/// counts too, while heal, equipment and cost reductions do not.
	/// </summary>
	public bool HasUnitStatUpgrade()
	{
		if (bonusDamage != 0 || bonusHP != 0 || bonusSize != 0)
		{
			return true;
		}
		return false;
	}

	public List<CardTraitData> GetTraitDataUpgrades()
	{
		return traitDataUpgrades;
	}

	public List<string> GetRemoveTraitUpgrades()
	{
		return removeTraitUpgrades;
	}

	public List<CharacterTriggerData> GetCharacterTriggerUpgrades()
	{
		return triggerUpgrades;
	}

	public List<CardTriggerEffectData> GetCardTriggerUpgrades()
	{
		return cardTriggerUpgrades;
	}

	public List<RoomModifierData> GetRoomModifierUpgrades()
	{
		return roomModifierUpgrades;
	}

	public List<CardUpgradeMaskData> GetFilters()
	{
		return filters;
	}

	public List<CardUpgradeData> GetUpgradesToRemove()
	{
		return upgradesToRemove;
	}

	public VfxAtLoc GetAppliedVFX()
	{
		return appliedVFX;
	}

	public VfxAtLoc GetRemovedVFX()
	{
		return removedVFX;
	}

	public VfxAtLoc GetPersistentVFX()
	{
		return persistentVFX;
	}

	/// <summary>
	/// Builds the description shown for this upgrade on cardState, passing the card into each
	/// status effect and trigger so their values can be localized against it.
	/// </summary>
	public void GetCardText(out string text, CardState cardState, RelicManager relicManager = null, SaveManager saveManager = null, bool dualityAlreadyApplied = true)
	{
		using (GenericPools.GetStringBuilder(out var content))
		{
			bool showGeneratedText = LocalizationUtil.ShouldShowGeneratedText();
			// Tracks whether anything precedes the next trigger entry, so a newline goes only
			// between entries and never before the first.
			bool hasWrittenEntry = false;
			foreach (StatusEffectStackData statusEffectUpgrade in statusEffectUpgrades)
			{
				// The helper appends the status text itself and reports through statusApplied
				// whether it wrote one.
				CardTextHelper.SetUnupgradedStatusEffectText(cardState, content, statusEffectUpgrade, out var statusApplied, dualityAlreadyApplied);
				if (statusApplied)
				{
					hasWrittenEntry = true;
				}
			}
			foreach (CharacterTriggerData triggerUpgrade in triggerUpgrades)
			{
				// Special-ability triggers are skipped. Other triggers appear when their
				// description key has a translation or when generated text is enabled.
				if (!CharacterTriggerData.IsSpecialAbilityTrigger(triggerUpgrade.GetTrigger()))
				{
					bool hasDescription = triggerUpgrade.GetDescriptionKey().HasTranslation();
					if (hasDescription || showGeneratedText)
					{
						if (hasWrittenEntry)
						{
							content.Append(Environment.NewLine);
						}
						string keywordText = triggerUpgrade.GetKeywordText(true);
						if (hasDescription)
						{
							// The description is localized with a context holding this trigger and
							// the card, so its parameters can resolve against cardState.
							string description = triggerUpgrade.GetDescriptionKey().Localize(new CardEffectLocalizationContext(triggerUpgrade, null, cardState));
							content.AppendFormat("TextFormat_Colon".Localize(), keywordText, description);
						}
						// Set whenever the entry passed the check above, including when no
						// description was translated and only the separator, if any, was appended.
						hasWrittenEntry = true;
					}
				}
			}
			// A granted unit ability adds one line from GenerateUnitAbilityCardText, always
			// preceded by a newline.
			if (unitAbilityUpgrade != null)
			{
				content.Append(Environment.NewLine);
				content.Append(GenerateUnitAbilityCardText(unitAbilityUpgrade));
			}
			// Room modifiers are joined with a comma and space between entries. With three
			// modifiers, the separator follows only the first and second. A flagged modifier shows
			// its localized class name; otherwise its description appears only if translated.
			for (int index = 0; index < roomModifierUpgrades.Count; index++)
			{
				if (roomModifierUpgrades[index].GetUseTitleForCardDescription())
				{
					content.Append(roomModifierUpgrades[index].GetRoomStateModifierClassName().Localize());
				}
				else if (roomModifierUpgrades[index].GetDescriptionKey().HasTranslation())
				{
					content.Append(roomModifierUpgrades[index].GetDescriptionKey().Localize());
				}
				if (index < roomModifierUpgrades.Count - 1)
				{
					content.Append(", ");
				}
			}
			// The string is copied out inside the using block, while the pooled builder is still
			// held.
			text = content.ToString();
		}
	}

	/// <summary>
	/// The "ability" replacement translation and the ability's localized name are joined through
	/// the localized colon format, and the result is then passed through the period format.
	/// </summary>
	public static string GenerateUnitAbilityCardText(CardData unitAbility)
	{
		string replacementTranslation = LocalizationManager.GetReplacementTranslation("ability");
		string abilityName = unitAbility.GetNameKey().Localize();
		string abilityText = string.Format("TextFormat_Colon".Localize(), replacementTranslation, abilityName);
		return string.Format("TextFormat_Period".Localize(), abilityText);
	}

	/// <summary>
	/// Upgrades have no class link, unlock level or rarity of their own, so these four methods
	/// return fixed values.
	/// </summary>
	public ClassData GetLinkedClass()
	{
		return null;
	}

	public string GetLinkedClassID()
	{
		return string.Empty;
	}

	public int GetUnlockLevel()
	{
		return 0;
	}

	public CollectableRarity GetRarity()
	{
		return CollectableRarity.Common;
	}

	/// <summary>
	/// Compares the simple type name of T with each trait's state name, so namespaces play no part.
	/// A null trait list yields false.
	/// </summary>
	public bool HasTrait<T>() where T : ICardTraitDataOrState
	{
		if (traitDataUpgrades != null)
		{
			foreach (CardTraitData traitDataUpgrade in traitDataUpgrades)
			{
				if (traitDataUpgrade.GetTraitStateName() == typeof(T).Name)
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Returns true as soon as one trigger upgrade is a moon phase shift trigger.
	/// </summary>
	public bool HasMoonPhaseCharacterTrigger()
	{
		foreach (CharacterTriggerData triggerUpgrade in triggerUpgrades)
		{
			if (triggerUpgrade.GetTrigger().GetIsMoonPhaseShiftTrigger())
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Uses the same name matching as HasTrait, against each room modifier's state class name.
	/// </summary>
	public bool HasRoomStateModifier<T>() where T : IRoomStateModifier
	{
		foreach (RoomModifierData roomModifierUpgrade in roomModifierUpgrades)
		{
			if (roomModifierUpgrade.GetRoomStateModifierClassName() == typeof(T).Name)
			{
				return true;
			}
		}
		return false;
	}

	public string GetDebugName()
	{
		return GetAssetKey();
	}

	/// <summary>
	/// Upgrades expose no indexed card effects to text replacement, so every index yields null.
	/// </summary>
	public ICardEffectDataOrState GetEffectDataOrState(int effectIdx)
	{
		return null;
	}

	public int GetNumTraits()
	{
		return traitDataUpgrades.Count;
	}

	/// <summary>
	/// Indexed lookups used while resolving text tokens. An index at or past the end of its list
	/// yields null.
	/// </summary>
	public ICardTraitDataOrState GetCardTraitDataOrState(int traitIdx)
	{
		if (traitIdx < traitDataUpgrades.Count)
		{
			return traitDataUpgrades[traitIdx];
		}
		return null;
	}

	/// <summary>
	/// Card trigger upgrades are handed out as ILocalizationEffectPower for the same token lookups.
	/// </summary>
	public ILocalizationEffectPower GetCardTriggerDataOrState(int triggerIdx)
	{
		if (triggerIdx < cardTriggerUpgrades.Count)
		{
			return cardTriggerUpgrades[triggerIdx];
		}
		return null;
	}

	public CharacterTriggerData GetCharacterTriggerData(int triggerIdx)
	{
		if (triggerIdx < triggerUpgrades.Count)
		{
			return triggerUpgrades[triggerIdx];
		}
		return null;
	}

	/// <summary>
	/// Token parsing is delegated to CardTextReplacements, with this upgrade as the source.
	/// </summary>
	public TranslationToken ParseLocalizationParameter(string param)
	{
		return CardTextReplacements.ParseCardTextReplacementIntegerParam(this, param);
	}

	public RoomModifierData GetRoomModifierData(int index)
	{
		if (index < roomModifierUpgrades.Count)
		{
			return roomModifierUpgrades[index];
		}
		return null;
	}

	public string GetLocalizationParameterValue(TranslationToken token, RelicManager relicManager, SaveManager saveManager, CharacterState characterContext, CardState cardContext)
	{
		return GetCardTextReplacementValueForCardUpgrade(this, relicManager, saveManager, characterContext, token, cardContext);
	}

	public int? GetLocalizationParameterPluralAmount(TranslationToken token, RelicManager relicManager, SaveManager saveManager, CharacterState characterContext, CardState cardContext)
	{
		// Gives the integer replacement for the token, or null when there is none. Whether that
		// value was modified is discarded.
		return CardTextReplacements.GetCardTextReplacementIntegerValue(this, relicManager, saveManager, characterContext, token, cardContext, out var _);
	}

	/// <summary>
	/// Upgrades add no played-cost modifier and carry no nested upgrades, so these return 0 and
	/// null.
	/// </summary>
	public int GetCardPlayedCostStatModifier()
	{
		return 0;
	}

	public IReadOnlyList<CardUpgradeData> GetUpgradeData()
	{
		return null;
	}

	/// <summary>
	/// A null or empty status list yields an empty array without calling the helper. Otherwise a
	/// fresh array copy of the list goes to GameEffectHelper with the caller's flags.
	/// </summary>
	public StatusEffectStackData[] GetParamStatusEffectStackDataModified(RelicManager relicManager, CharacterState onCharacter, CardState cardContext, bool includeAdders = true, bool applyDuality = false)
	{
		if (statusEffectUpgrades == null || statusEffectUpgrades.Count == 0)
		{
			return Array.Empty<StatusEffectStackData>();
		}
		return GameEffectHelper.GetParamStatusEffectStackDataModified(statusEffectUpgrades.ToArray(), onCharacter, cardContext, relicManager, includeAdders, applyDuality);
	}

	/// <summary>
	/// Resolves a token to display text. The string replacement is tried first, and the integer
	/// replacement only when that string is null or empty. A modified value is wrapped in the
	/// localized modified-power format and a tempUpgradeHighlight tag, unless suppressHighlight is
	/// set.
	/// </summary>
	public static string GetCardTextReplacementValueForCardUpgrade(CardUpgradeData cardData, RelicManager relicManager, SaveManager saveManager, CharacterState characterContext, TranslationToken token, CardState cardState, bool suppressHighlight = false)
	{
		string text = CardTextReplacements.GetCardTextReplacementStringValue(cardData, relicManager, token, out var modified);
		bool isNegative = false;
		if (text.IsNullOrEmpty())
		{
			int? cardTextReplacementIntegerValue = CardTextReplacements.GetCardTextReplacementIntegerValue(cardData, relicManager, saveManager, characterContext, token, cardState, out modified);
			if (!cardTextReplacementIntegerValue.HasValue)
			{
				// With neither a string nor an integer value, the token renders as nothing, with
				// no nobr tags.
				return string.Empty;
			}
			text = cardTextReplacementIntegerValue.Value.ToString();
			// Only integer values can mark the text negative; a string value never does.
			isNegative = cardTextReplacementIntegerValue.Value < 0;
		}
		if (modified)
		{
			if (suppressHighlight)
			{
				text = text ?? "";
			}
			else
			{
				text = string.Format("TextFormat_ModifiedPower".Localize(), text);
				text = string.Format("<{0}>{1}</{0}>", "tempUpgradeHighlight", text);
			}
		}
		// Negative or modified values are wrapped in nobr tags to keep them on one line. For
		// example, an unmodified -3 gets the tags, while an unmodified 4 stays plain text.
		string nobrOpen = ((isNegative || modified) ? "<nobr>" : string.Empty);
		string nobrClose = ((isNegative || modified) ? "</nobr>" : string.Empty);
		return nobrOpen + text + nobrClose;
	}
}
