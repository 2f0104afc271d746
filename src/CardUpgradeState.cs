using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An upgrade as a card or unit carries it: the stat bonuses, which a card's traits may scale
/// and the game may change, and the traits, triggers, abilities and room modifiers of the
/// CardUpgradeData it came from. Saved with the card; the data is found again by its id.
/// </summary>
[Serializable]
public sealed class CardUpgradeState
{
	[SerializeField]
	private string cardUpgradeDataId = string.Empty;

	[SerializeField]
	private int attackDamage;

	[SerializeField]
	private int additionalHP;

	[SerializeField]
	private int additionalHeal;

	[SerializeField]
	private int costReduction;

	[SerializeField]
	private int xCostReduction;

	[SerializeField]
	private int additionalSize;

	[SerializeField]
	private int additionalEquipmentLimit;

	[SerializeField]
	private int attackDamageBuff;

	[SerializeField]
	private bool removeOnDiscard;

	[SerializeField]
	private List<string> damageSourceKeys = new List<string>();

	[SerializeField]
	private List<int> damageSourceAmounts = new List<int>();

	[NonSerialized]
	private CardUpgradeData sourceCardUpgradeData;

	/// <summary>
	/// A bare upgrade whose stats the caller sets.
	/// </summary>
	public void Setup()
	{
		sourceCardUpgradeData = null;
		cardUpgradeDataId = string.Empty;
	}

	/// <summary>
	/// Takes the data's bonuses. An upgrade given by a hidden trigger (a trait or relic acting on
	/// its own) lasts on a card only until the card is discarded.
	/// </summary>
	public void Setup(CardUpgradeData cardUpgradeData, bool isAdventureStart = false, bool? isFromHiddenTrigger = null)
	{
		sourceCardUpgradeData = cardUpgradeData;
		cardUpgradeDataId = cardUpgradeData != null ? cardUpgradeData.GetID() : string.Empty;
		removeOnDiscard = isFromHiddenTrigger ?? false;
		if (cardUpgradeData == null)
		{
			return;
		}
		attackDamage = cardUpgradeData.GetBonusDamage();
		additionalHP = cardUpgradeData.GetBonusHP();
		additionalHeal = cardUpgradeData.GetBonusHeal();
		costReduction = cardUpgradeData.GetCostReduction();
		xCostReduction = cardUpgradeData.GetXCostReduction();
		additionalSize = cardUpgradeData.GetBonusSize();
		additionalEquipmentLimit = cardUpgradeData.GetBonusEquipment();
	}

	/// <summary>
	/// A copy of another upgrade state, with its current values.
	/// </summary>
	public void Setup(CardUpgradeState other)
	{
		sourceCardUpgradeData = other.sourceCardUpgradeData;
		cardUpgradeDataId = other.cardUpgradeDataId;
		attackDamage = other.attackDamage;
		additionalHP = other.additionalHP;
		additionalHeal = other.additionalHeal;
		costReduction = other.costReduction;
		xCostReduction = other.xCostReduction;
		additionalSize = other.additionalSize;
		additionalEquipmentLimit = other.additionalEquipmentLimit;
		attackDamageBuff = other.attackDamageBuff;
		removeOnDiscard = other.removeOnDiscard;
		damageSourceKeys = new List<string>(other.damageSourceKeys);
		damageSourceAmounts = new List<int>(other.damageSourceAmounts);
	}

	/// <summary>
	/// After loading: finds the upgrade data again by its id. False when it no longer exists.
	/// </summary>
	public bool LoadFromFile(AllGameData allGameData)
	{
		if (string.IsNullOrEmpty(cardUpgradeDataId))
		{
			return true;
		}
		sourceCardUpgradeData = allGameData.FindCardUpgradeData(cardUpgradeDataId);
		return sourceCardUpgradeData != null;
	}

	public CardUpgradeData GetSourceCardUpgradeData()
	{
		return sourceCardUpgradeData;
	}

	public string GetCardUpgradeDataId()
	{
		return cardUpgradeDataId;
	}

	public void SetCardUpgradeDataId(string id)
	{
		cardUpgradeDataId = id;
	}

	public string GetAssetName()
	{
		return sourceCardUpgradeData != null ? sourceCardUpgradeData.GetAssetKey() : cardUpgradeDataId;
	}

	public int GetAttackDamage()
	{
		return attackDamage;
	}

	public void SetAttackDamage(int value)
	{
		attackDamage = value;
	}

	/// <summary>
	/// Damage that a source (a room attachment, by its key) adds or takes back; it counts in the
	/// attack damage and is kept apart per source.
	/// </summary>
	public void AddDamageForSourceType(string sourceKey, int amount)
	{
		attackDamage += amount;
		int index = damageSourceKeys.IndexOf(sourceKey);
		if (index < 0)
		{
			damageSourceKeys.Add(sourceKey);
			damageSourceAmounts.Add(amount);
		}
		else
		{
			damageSourceAmounts[index] += amount;
		}
	}

	public int GetAdditionalHP()
	{
		return additionalHP;
	}

	public void SetAdditionalHP(int value)
	{
		additionalHP = value;
	}

	public int GetAdditionalHeal()
	{
		return additionalHeal;
	}

	public void SetAdditionalHeal(int value)
	{
		additionalHeal = value;
	}

	public int GetCostReduction()
	{
		return costReduction;
	}

	public void SetCostReduction(int value)
	{
		costReduction = value;
	}

	public int GetXCostReduction()
	{
		return xCostReduction;
	}

	public void SetXCostReduction(int value)
	{
		xCostReduction = value;
	}

	public int GetAdditionalSize()
	{
		return additionalSize;
	}

	public int GetAdditionalEquipmentLimit()
	{
		return additionalEquipmentLimit;
	}

	public int GetAttackDamageBuff()
	{
		return attackDamageBuff;
	}

	public void SetAttackDamageBuff(int value)
	{
		attackDamageBuff = value;
	}

	public bool GetRemoveOnDiscard()
	{
		return removeOnDiscard;
	}

	/// <summary>
	/// Takes in the stat bonuses of an earlier upgrade of the same tree, which this one replaces.
	/// </summary>
	public void MergePreviousUpgrade(CardUpgradeState previous)
	{
		attackDamage += previous.attackDamage;
		additionalHP += previous.additionalHP;
		additionalHeal += previous.additionalHeal;
		costReduction += previous.costReduction;
		xCostReduction += previous.xCostReduction;
		additionalSize += previous.additionalSize;
		additionalEquipmentLimit += previous.additionalEquipmentLimit;
		attackDamageBuff += previous.attackDamageBuff;
	}

	public bool IsUnique()
	{
		return sourceCardUpgradeData != null && sourceCardUpgradeData.IsUnique();
	}

	public bool ShouldShowIcon()
	{
		return sourceCardUpgradeData != null && sourceCardUpgradeData.GetUpgradeIcon() != null && !sourceCardUpgradeData.GetHideUpgradeIconOnCard();
	}

	public bool GetUseUpgradeHighlightTextTags()
	{
		return sourceCardUpgradeData == null || sourceCardUpgradeData.GetUseUpgradeHighlightTextTags();
	}

	public bool GetShowUpgradeDescriptionOnCards()
	{
		return sourceCardUpgradeData != null && sourceCardUpgradeData.GetShowUpgradeDescriptionOnCards();
	}

	public string GetUpgradeDescriptionKey()
	{
		return sourceCardUpgradeData != null ? sourceCardUpgradeData.GetUpgradeDescriptionKey() : string.Empty;
	}

	public bool GetRestrictSizeToRoomCapacity()
	{
		return sourceCardUpgradeData != null && sourceCardUpgradeData.GetRestrictSizeToRoomCapacity();
	}

	public CardData GetUnitAbilityUpgrade()
	{
		return sourceCardUpgradeData?.GetUnitAbilityUpgrade();
	}

	public bool GetDoNotReplaceExistingUnitAbility()
	{
		return sourceCardUpgradeData != null && sourceCardUpgradeData.GetDoNotReplaceExistingUnitAbility();
	}

	public List<StatusEffectStackData> GetStatusEffectUpgrades()
	{
		return sourceCardUpgradeData?.GetStatusEffectUpgrades() ?? EmptyList<StatusEffectStackData>.Value;
	}

	public bool HasStatusEffect(string statusId)
	{
		return GetStatusEffectUpgrades().Exists(stack => stack.statusId == statusId);
	}

	public List<CardTraitData> GetTraitDataUpgrades()
	{
		return sourceCardUpgradeData?.GetTraitDataUpgrades() ?? EmptyList<CardTraitData>.Value;
	}

	public List<string> GetRemoveTraitUpgrades()
	{
		return sourceCardUpgradeData?.GetRemoveTraitUpgrades() ?? EmptyList<string>.Value;
	}

	public List<CharacterTriggerData> GetTriggerUpgrades()
	{
		return sourceCardUpgradeData?.GetCharacterTriggerUpgrades() ?? EmptyList<CharacterTriggerData>.Value;
	}

	public List<CardTriggerEffectData> GetCardTriggerUpgrades()
	{
		return sourceCardUpgradeData?.GetCardTriggerUpgrades() ?? EmptyList<CardTriggerEffectData>.Value;
	}

	public List<RoomModifierData> GetRoomModifierUpgrades()
	{
		return sourceCardUpgradeData?.GetRoomModifierUpgrades() ?? EmptyList<RoomModifierData>.Value;
	}

	public List<CardUpgradeData> GetUpgradesToRemove()
	{
		return sourceCardUpgradeData?.GetUpgradesToRemove() ?? EmptyList<CardUpgradeData>.Value;
	}

	public List<CardUpgradeMaskData> GetFilters()
	{
		return sourceCardUpgradeData?.GetFilters() ?? EmptyList<CardUpgradeMaskData>.Value;
	}

	/// <summary>
	/// What an upgrade with no data gives for its lists; callers only read it.
	/// </summary>
	private static class EmptyList<T>
	{
		public static readonly List<T> Value = new List<T>();
	}
}
