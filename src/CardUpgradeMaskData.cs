/*
 * Decides whether a card, or a unit on the train, passes a set of configured rules. FilterCard
 * checks the card rules in order and returns false at the first one that fails. FilterCharacter
 * checks the unit rules (subtypes and status effects) and then runs FilterCard on the card that
 * spawned the unit, so both sets of rules apply. The status effect lists are read only by
 * FilterCharacter.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A filter over cards (and the units they spawn) that upgrades, effects and rewards use to pick
/// the cards they may act on. Empty lists and negative bounds leave a rule out.
/// </summary>
public sealed class CardUpgradeMaskData : GameData
{
	[SerializeField]
	private List<CardType> allowedCardTypes = new List<CardType>();

	[SerializeField]
	private List<CollectableRarity> allowedRarities = new List<CollectableRarity>();

	[SerializeField]
	[Tooltip("The card must have every one of these traits, by trait state class name.")]
	private List<string> requiredTraits = new List<string>();

	[SerializeField]
	[Tooltip("The card must have none of these traits, by trait state class name.")]
	private List<string> excludedTraits = new List<string>();

	[SerializeField]
	[Tooltip("The spawned unit must have one of these subtypes.")]
	private List<SubtypeData> requiredSubtypes = new List<SubtypeData>();

	[SerializeField]
	private List<SubtypeData> excludedSubtypes = new List<SubtypeData>();

	[SerializeField]
	[Tooltip("The unit must have one of these status effects, by status ID.")]
	private List<string> requiredStatusEffects = new List<string>();

	[SerializeField]
	private List<string> excludedStatusEffects = new List<string>();

	/// <summary>
	/// With -1 there is no lower bound. Both bounds are inclusive, so minCost 1 with maxCost 2
	/// accepts costs 1 and 2 and rejects 0 and 3.
	/// </summary>
	[SerializeField]
	private int minCost = -1;

	[SerializeField]
	private int maxCost = -1;

	[SerializeField]
	private bool excludeChampions;

	[SerializeField]
	private bool excludeUnitAbilities;

	[SerializeField]
	private List<CardData> excludedCards = new List<CardData>();

	public string GetName()
	{
		return name;
	}

	public bool FilterCard(CardState cardState, RelicManager relicManager)
	{
		if (cardState == null)
		{
			return false;
		}
		if (allowedCardTypes.Count > 0 && !allowedCardTypes.Contains(cardState.GetCardType()))
		{
			return false;
		}
		if (allowedRarities.Count > 0 && !allowedRarities.Contains(cardState.GetRarity()))
		{
			return false;
		}
		if ((excludeChampions && cardState.IsChampionCard()) || (excludeUnitAbilities && cardState.IsUnitAbility()))
		{
			return false;
		}
		// Matching is by card data ID, so every CardState of an excluded card is rejected. Null
		// entries in the list are skipped.
		if (excludedCards.Exists(card => card != null && card.GetID() == cardState.GetCardDataID()))
		{
			return false;
		}
		int cost = cardState.GetCostWithoutTraits();
		// For example, minCost 2 with maxCost -1 rejects a card whose cost is 1 and accepts one
		// whose cost is 5.
		if ((minCost >= 0 && cost < minCost) || (maxCost >= 0 && cost > maxCost))
		{
			return false;
		}
		// Every required trait must be present. A name that TypeNameCache cannot resolve counts as
		// absent (see HasTrait), so it fails a required rule and never matches an excluded one.
		foreach (string trait in requiredTraits)
		{
			if (!HasTrait(cardState, trait))
			{
				return false;
			}
		}
		foreach (string trait in excludedTraits)
		{
			if (HasTrait(cardState, trait))
			{
				return false;
			}
		}
		// Any one of the required subtypes is enough, and the check is left to CardManager
		// together with the relic manager.
		if (requiredSubtypes.Count > 0 && !requiredSubtypes.Exists(subtype => CardManager.DoesCardStatePassSubtypeCheck(cardState, subtype, relicManager)))
		{
			return false;
		}
		foreach (SubtypeData subtype in excludedSubtypes)
		{
			// Subtypes are compared by Key against the spawned character's data. Null and None
			// entries are skipped, and a card that spawns no character never fails this rule.
			if (subtype != null && !subtype.IsNone && cardState.GetSpawnCharacterData() != null && cardState.GetSpawnCharacterData().GetSubtypes().Exists(owned => owned.Key == subtype.Key))
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Applies the unit rules (subtypes, status effects) to a unit on the train, and the card rules
	/// to the card that spawned it.
	/// </summary>
	public bool FilterCharacter(CharacterState character, RelicManager relicManager)
	{
		if (character == null)
		{
			return false;
		}
		// The check uses the unit's source character data and its team, not the card that spawned
		// it.
		if (requiredSubtypes.Count > 0 && !requiredSubtypes.Exists(subtype => CardManager.DoesCharacterPassSubtypeCheck(character.GetSourceCharacterData(), subtype, character.GetTeamType(), relicManager)))
		{
			return false;
		}
		foreach (SubtypeData subtype in excludedSubtypes)
		{
			if (subtype != null && !subtype.IsNone && character.GetHasSubtype(subtype))
			{
				return false;
			}
		}
		// One matching required status is enough, and any excluded status rejects the unit.
		if (requiredStatusEffects.Count > 0 && !requiredStatusEffects.Exists(character.HasStatusEffect))
		{
			return false;
		}
		if (excludedStatusEffects.Exists(character.HasStatusEffect))
		{
			return false;
		}
		CardState spawnerCard = character.GetSpawnerCard();
		// A unit with no spawner card passes once the unit rules hold. Otherwise its card must
		// also pass FilterCard.
		return spawnerCard == null || FilterCard(spawnerCard, relicManager);
	}

	private static bool HasTrait(CardState cardState, string traitStateName)
	{
		Type traitType = TypeNameCache.GetType(traitStateName);
		return traitType != null && cardState.HasTrait(traitType);
	}
}
