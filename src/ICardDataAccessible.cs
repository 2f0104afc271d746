/*
 * Read access to a card's identity, rarity, spawn character, effects, status effects, traits,
 * triggers, size, cost, type, targeting mode and linked class ID.
 */
using System.Collections.Generic;

public interface ICardDataAccessible
{
	string GetID();

	CollectableRarity GetRarity();

	bool IsSpawnerCard();

	CharacterData GetSpawnCharacterData();

	List<CardEffectData> GetEffects();

	/// <summary>
	/// Fills the list the caller supplies, and returns a bool instead of a new list.
	/// </summary>
	bool TryGetStatusEffects(List<StatusEffectStackData> statusEffects);

	List<CardTraitData> GetTraits();

	List<CardTriggerEffectData> GetCardTriggers();

	/// <summary>
	/// Size ignores temporary upgrades by default, unlike GetCostWithoutTraits below, which
	/// includes them unless told otherwise.
	/// </summary>
	int GetSize(bool ignoreTempUpgrade = true);

	int GetCostWithoutTraits(bool ignoreTempUpgrade = false);

	bool IsConsumeRemainingEnergyCostType();

	CardType GetCardType();

	CardTargetMode GetCardTargetMode();

	string GetLinkedClassID();
}
