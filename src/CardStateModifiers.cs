using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// What has changed a card since it was made: its upgrades, the cards merged into it, the
/// equipment grafted onto it, the cards boxed in it, trait replacements and stat increments. A
/// card keeps one set for the run (saved with it) and one for temporary changes. Merged, grafted
/// and boxed cards are kept in the save data and named here by their index there.
/// </summary>
[Serializable]
public sealed class CardStateModifiers
{
	public enum StatType
	{
		Damage,
		HP,
		Cost,
		XCost,
		Size,
		EquipmentLimit
	}

	[Serializable]
	public sealed class CardTraitReplacements
	{
		public string oldTrait;
		public string newTrait;
	}

	[SerializeField]
	private List<CardUpgradeState> cardUpgrades = new List<CardUpgradeState>();

	[SerializeField]
	private List<CardTraitReplacements> traitReplacements = new List<CardTraitReplacements>();

	[SerializeField]
	private List<int> mergedCardIndices = new List<int>();

	[SerializeField]
	private int graftedEquipmentIndex = -1;

	[SerializeField]
	private List<int> boxedCardIndices = new List<int>();

	[SerializeField]
	private List<int> additionalHP = new List<int>();

	[SerializeField]
	private List<int> additionalDamage = new List<int>();

	[SerializeField]
	private int additionalCost;

	[NonSerialized]
	private List<CardState> mergedCardStates = new List<CardState>();

	[NonSerialized]
	private List<CardState> boxedCardStates = new List<CardState>();

	[NonSerialized]
	private List<CardTraitState> temporaryTraits = new List<CardTraitState>();

	[NonSerialized]
	private int combinedTraitsDirtyCount;

	public CardState GraftedEquipmentCardState { get; private set; }

	public List<CardState> BoxedCardStates
	{
		get
		{
			return boxedCardStates;
		}
	}

	/// <summary>
	/// Goes up with every change to the traits these modifiers give, so a card knows to rebuild
	/// its combined traits.
	/// </summary>
	public int CombinedTraitsDirtyCount
	{
		get
		{
			return combinedTraitsDirtyCount;
		}
	}

	/// <summary>
	/// The value with the upgrades of each set applied, floored at 0 unless disableClamp.
	/// </summary>
	public static int GetUpgradedStatValue(int value, StatType statType, params CardStateModifiers[] modifiersList)
	{
		return GetUpgradedStatValue(value, statType, false, modifiersList);
	}

	public static int GetUpgradedStatValue(int value, StatType statType, bool disableClamp, params CardStateModifiers[] modifiersList)
	{
		foreach (CardStateModifiers modifiers in modifiersList)
		{
			if (modifiers != null)
			{
				value += modifiers.GetStatBonus(statType);
			}
		}
		return disableClamp ? value : Mathf.Max(value, 0);
	}

	private int GetStatBonus(StatType statType)
	{
		int bonus = 0;
		foreach (CardUpgradeState upgrade in cardUpgrades)
		{
			switch (statType)
			{
				case StatType.Damage:
					bonus += upgrade.GetAttackDamage();
					break;
				case StatType.HP:
					bonus += upgrade.GetAdditionalHP();
					break;
				case StatType.Cost:
					bonus -= upgrade.GetCostReduction();
					break;
				case StatType.XCost:
					bonus -= upgrade.GetXCostReduction();
					break;
				case StatType.Size:
					bonus += upgrade.GetAdditionalSize();
					break;
				case StatType.EquipmentLimit:
					bonus += upgrade.GetAdditionalEquipmentLimit();
					break;
			}
		}
		switch (statType)
		{
			case StatType.Damage:
				bonus += Sum(additionalDamage);
				break;
			case StatType.HP:
				bonus += Sum(additionalHP);
				break;
			case StatType.Cost:
				bonus += additionalCost;
				break;
		}
		return bonus;
	}

	private static int Sum(List<int> values)
	{
		int sum = 0;
		foreach (int value in values)
		{
			sum += value;
		}
		return sum;
	}

	public bool LoadFromFile(AllGameData allGameData, SaveManager saveManager)
	{
		bool allFound = true;
		for (int i = cardUpgrades.Count - 1; i >= 0; i--)
		{
			if (!cardUpgrades[i].LoadFromFile(allGameData))
			{
				cardUpgrades.RemoveAt(i);
				allFound = false;
			}
		}
		return allFound;
	}

	public List<CardUpgradeState> GetCardUpgrades()
	{
		return cardUpgrades;
	}

	public CardUpgradeState GetMostRecentUpgrade()
	{
		return cardUpgrades.Count > 0 ? cardUpgrades[cardUpgrades.Count - 1] : null;
	}

	/// <summary>
	/// A unique upgrade replaces the one with the same id, here or in the other set given.
	/// </summary>
	public void AddUpgrade(CardUpgradeState upgrade, CardStateModifiers otherModifiers = null)
	{
		if (upgrade.IsUnique())
		{
			cardUpgrades.RemoveAll(existing => existing.GetCardUpgradeDataId() == upgrade.GetCardUpgradeDataId());
			otherModifiers?.cardUpgrades.RemoveAll(existing => existing.GetCardUpgradeDataId() == upgrade.GetCardUpgradeDataId());
		}
		cardUpgrades.Add(upgrade);
		combinedTraitsDirtyCount++;
	}

	public void RemoveUpgrade(CardUpgradeState upgrade)
	{
		if (cardUpgrades.Remove(upgrade))
		{
			combinedTraitsDirtyCount++;
		}
	}

	public void ClearAllUpgrades()
	{
		cardUpgrades.Clear();
		combinedTraitsDirtyCount++;
	}

	/// <summary>
	/// Puts the new upgrade in the old one's place, as a later upgrade of a tree replaces an
	/// earlier one.
	/// </summary>
	public void TryMoveAndReplaceUpgradeState(CardUpgradeState newUpgrade, CardUpgradeState oldUpgrade)
	{
		int index = cardUpgrades.IndexOf(oldUpgrade);
		if (index < 0)
		{
			return;
		}
		cardUpgrades.Remove(newUpgrade);
		index = cardUpgrades.IndexOf(oldUpgrade);
		cardUpgrades[index] = newUpgrade;
		combinedTraitsDirtyCount++;
	}

	public bool HasModifiedDamage()
	{
		return GetStatBonus(StatType.Damage) != 0;
	}

	/// <summary>
	/// Adds these upgrades (except those whose id is ignored) to the destination's own, and gives it
	/// these merged, grafted and boxed cards, trait replacements and stat increments.
	/// </summary>
	public void CopyUpgradesTo(CardStateModifiers destination, AllGameData allGameData, List<string> ignoreUpgrades = null)
	{
		AppendUpgradesTo(destination, allGameData, ignoreUpgrades);
		destination.mergedCardIndices = new List<int>(mergedCardIndices);
		destination.mergedCardStates = new List<CardState>(mergedCardStates);
		destination.boxedCardIndices = new List<int>(boxedCardIndices);
		destination.boxedCardStates = new List<CardState>(boxedCardStates);
		destination.graftedEquipmentIndex = graftedEquipmentIndex;
		destination.GraftedEquipmentCardState = GraftedEquipmentCardState;
		destination.traitReplacements = new List<CardTraitReplacements>(traitReplacements);
		destination.additionalHP = new List<int>(additionalHP);
		destination.additionalDamage = new List<int>(additionalDamage);
		destination.additionalCost = additionalCost;
	}

	public void AppendUpgradesTo(CardStateModifiers destination, AllGameData allGameData, List<string> ignoreUpgrades = null)
	{
		foreach (CardUpgradeState upgrade in cardUpgrades)
		{
			if (ignoreUpgrades != null && ignoreUpgrades.Contains(upgrade.GetCardUpgradeDataId()))
			{
				continue;
			}
			CardUpgradeState copy = new CardUpgradeState();
			copy.Setup(upgrade);
			copy.LoadFromFile(allGameData);
			destination.cardUpgrades.Add(copy);
		}
		destination.combinedTraitsDirtyCount++;
	}

	public List<CardTraitReplacements> GetTraitReplacements()
	{
		return traitReplacements;
	}

	public void AddTraitReplacement(Type sourceTraitType, Type targetTraitType)
	{
		traitReplacements.Add(new CardTraitReplacements
		{
			oldTrait = sourceTraitType.ToString(),
			newTrait = targetTraitType.ToString()
		});
		combinedTraitsDirtyCount++;
	}

	public List<CardTraitState> GetTemporaryTraits()
	{
		return temporaryTraits;
	}

	public void AddTemporaryTrait(CardTraitState traitState)
	{
		temporaryTraits.Add(traitState);
		combinedTraitsDirtyCount++;
	}

	public void RemoveTemporaryTrait(CardTraitState traitState)
	{
		if (temporaryTraits.Remove(traitState))
		{
			combinedTraitsDirtyCount++;
		}
	}

	public void ClearTemporaryTraits()
	{
		temporaryTraits.Clear();
		combinedTraitsDirtyCount++;
	}

	public void IncrementAdditionalHP(int amount)
	{
		additionalHP.Add(amount);
	}

	public void IncrementAdditionalCost(int amount)
	{
		additionalCost += amount;
	}

	public List<int> GetAdditionalHP()
	{
		return additionalHP;
	}

	public List<int> GetAdditionalDamage()
	{
		return additionalDamage;
	}

	public List<int> GetStatModifiers(global::StatType statType)
	{
		return statType == global::StatType.HP ? additionalHP : additionalDamage;
	}

	/// <summary>
	/// Stat increments last one battle.
	/// </summary>
	public void ResetScenarioModifiers()
	{
		additionalHP.Clear();
		additionalDamage.Clear();
	}

	public bool HasMergedCards()
	{
		return mergedCardIndices.Count > 0;
	}

	/// <summary>
	/// Keeps a card merged into this one in the save data's merged cards.
	/// </summary>
	public void AddSourceMergeCard(CardState cardState, SaveManager saveManager)
	{
		List<CardState> saved = saveManager.ActiveSaveData.GetMergedCardStates();
		saved.Add(cardState);
		mergedCardIndices.Add(saved.Count - 1);
		mergedCardStates.Add(cardState);
		combinedTraitsDirtyCount++;
	}

	public void SetupMergeCardStates(SaveManager saveManager)
	{
		ResolveIndices(mergedCardIndices, saveManager?.ActiveSaveData?.GetMergedCardStates(), mergedCardStates);
	}

	public void SetupBoxedCardStates(SaveManager saveManager)
	{
		ResolveIndices(boxedCardIndices, saveManager?.ActiveSaveData?.GetBoxedCardStates(), boxedCardStates);
	}

	public void SetupGraftedCardStates(SaveManager saveManager)
	{
		List<CardState> grafted = saveManager?.ActiveSaveData?.GetGraftedCardStates();
		if (grafted != null && graftedEquipmentIndex >= 0 && graftedEquipmentIndex < grafted.Count)
		{
			GraftedEquipmentCardState = grafted[graftedEquipmentIndex];
		}
	}

	/// <summary>
	/// Grafts the equipment kept at this index of the save data's grafted cards.
	/// </summary>
	public void GraftEquipment(int index, SaveManager saveManager)
	{
		graftedEquipmentIndex = index;
		SetupGraftedCardStates(saveManager);
	}

	private static void ResolveIndices(List<int> indices, List<CardState> saved, List<CardState> resolved)
	{
		if (saved == null)
		{
			return;
		}
		resolved.Clear();
		foreach (int index in indices)
		{
			if (index >= 0 && index < saved.Count)
			{
				resolved.Add(saved[index]);
			}
		}
	}

	public List<CardEffectData> GetMergeCardEffects(SaveManager saveManager)
	{
		List<CardEffectData> effects = new List<CardEffectData>();
		foreach (CardData cardData in GetMergeCardDatas(saveManager))
		{
			effects.AddRange(cardData.GetEffects());
		}
		return effects;
	}

	public List<CardTraitData> GetMergeCardTraits(SaveManager saveManager)
	{
		List<CardTraitData> traits = new List<CardTraitData>();
		foreach (CardData cardData in GetMergeCardDatas(saveManager))
		{
			traits.AddRange(cardData.GetTraits());
		}
		return traits;
	}

	public List<CardTriggerEffectData> GetMergeCardTriggers(SaveManager saveManager)
	{
		List<CardTriggerEffectData> triggers = new List<CardTriggerEffectData>();
		foreach (CardData cardData in GetMergeCardDatas(saveManager))
		{
			triggers.AddRange(cardData.GetCardTriggers());
		}
		return triggers;
	}

	/// <summary>
	/// The texts of the merged cards that give their own description.
	/// </summary>
	public List<string> GetMergeCardOverrideDescriptions(SaveManager saveManager)
	{
		List<string> descriptions = new List<string>();
		foreach (CardData cardData in GetMergeCardDatas(saveManager))
		{
			string key = cardData.GetOverrideDescriptionKey();
			if (key.HasTranslation())
			{
				descriptions.Add(key.Localize());
			}
		}
		return descriptions;
	}

	public void GetMergeCardMasteryIds(SaveManager saveManager, List<string> masteryIds)
	{
		foreach (CardData cardData in GetMergeCardDatas(saveManager))
		{
			string masteryId = cardData.GetMasteryCardDataID();
			masteryIds.Add(string.IsNullOrEmpty(masteryId) ? cardData.GetID() : masteryId);
		}
	}

	private List<CardData> GetMergeCardDatas(SaveManager saveManager)
	{
		List<CardData> cardDatas = new List<CardData>();
		AllGameData allGameData = saveManager?.GetAllGameData();
		if (allGameData == null)
		{
			return cardDatas;
		}
		SetupMergeCardStates(saveManager);
		foreach (CardState mergedCard in mergedCardStates)
		{
			CardData cardData = allGameData.FindCardData(mergedCard.GetCardDataID());
			if (cardData != null)
			{
				cardDatas.Add(cardData);
			}
		}
		return cardDatas;
	}
}
