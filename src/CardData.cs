/*
 * Authored card values are held as serialized fields and exposed through plain getters. Most list
 * getters return the stored list itself, so a caller that modifies one changes the asset's data.
 * Beyond the getters, the card walks its effects to answer three questions: which character it
 * spawns, which characters it references, and which cards can be reached from a set of cards.
 * EnumerateEffects is the shared walk for the last two and covers direct effects, card trigger
 * effects and character trigger effects, in that order. GetSpawnCharacterData walks only the first
 * two groups. The two prefab references are reported for loading, and the prefab getters return
 * the loaded assets.
 */
using System;
using System.Collections.Generic;
using LansaLix;
using UnityEngine;
using UnityEngine.AddressableAssets;

/// <summary>
/// An authored card: its cost, type, effects, traits and triggers, the unit it spawns and how it
/// is shown. CardState is built from it for each copy in play.
/// </summary>
[CreateAssetMenu(fileName = "CardData", menuName = "Hades/CardData", order = 2001)]
public sealed class CardData : GameData, IUnlockableData, IHasRarity, IAddressableAssetOwner
{
	public enum CostType
	{
		Default,
		ConsumeRemainingEnergy,
		NonPlayable
	}

	/// <summary>
	/// GetName localizes this key, and GetNameKey returns it raw.
	/// </summary>
	[SerializeField]
	[LocalizedTextKey(false, true)]
	private string nameKey;

	[SerializeField]
	[LocalizedTextKey(false, true)]
	private string overrideDescriptionKey;

	[SerializeField]
	private List<string> cardLoreTooltipKeys = new List<string>();

	[SerializeField]
	private string artistAttribution = string.Empty;

	[SerializeField]
	private int cost;

	[SerializeField]
	private CostType costType;

	[SerializeField]
	private CardType cardType;

	[SerializeField]
	private CollectableRarity rarity;

	[SerializeField]
	private bool targetsRoom;

	[SerializeField]
	private bool targetless;

	[SerializeField]
	private CardInitialKeyboardTarget initialKeyboardTarget;

	[SerializeField]
	private ClassData linkedClass;

	[SerializeField]
	private int unlockLevel;

	[SerializeField]
	private DLC requiredDLC;

	/// <summary>
	/// Starts as true, so a new card counts towards mastery unless it is switched off.
	/// </summary>
	[SerializeField]
	private bool countsTowardsMastery = true;

	/// <summary>
	/// When this is unset, GetMasteryCardDataID falls back to the card's own ID.
	/// </summary>
	[SerializeField]
	[Tooltip("Mastery is recorded on this card instead when set.")]
	private CardData masteryCard;

	[SerializeField]
	private List<CardData> sharedMasteryCards = new List<CardData>();

	[SerializeField]
	private List<CardData> sharedDiscoveryCards = new List<CardData>();

	/// <summary>
	/// AddCardsReferencedByCards also follows this reference, so a card's level-up joins the
	/// referenced set.
	/// </summary>
	[SerializeField]
	private CardData leveledUpCard;

	[SerializeField]
	private bool isUnitAbility;

	[SerializeField]
	private bool abilityCanTargetOtherFloors;

	[SerializeField]
	private int cooldownAtSpawn;

	[SerializeField]
	private int cooldownAfterActivated;

	[SerializeField]
	private List<CardEffectData> effects = new List<CardEffectData>();

	[SerializeField]
	private List<CardTraitData> traits = new List<CardTraitData>();

	[SerializeField]
	private List<CardTriggerEffectData> cardTriggers = new List<CardTriggerEffectData>();

	[SerializeField]
	private List<CharacterTriggerData> effectTriggers = new List<CharacterTriggerData>();

	[SerializeField]
	private List<CardUpgradeData> startingUpgrades = new List<CardUpgradeData>();

	[SerializeField]
	private Sprite sprite;

	/// <summary>
	/// Reported by GetAddressableAssets; GetCardArtPrefabVariant reads its Asset, which is null
	/// until it has been loaded.
	/// </summary>
	[SerializeField]
	private AssetReferenceGameObject cardArtPrefabVariantRef;

	[SerializeField]
	private AssetReferenceGameObject specialEdgeVfxPrefabRef;

	/// <summary>
	/// Reached through VfxAddressablesOwner rather than through GetAddressableAssets.
	/// </summary>
	[SerializeField]
	private AddressableAssetList vfxAddressables;

	/// <summary>
	/// Gives null both when the list is unassigned and when it holds no assets, so callers can skip
	/// an empty owner with a single null check.
	/// </summary>
	public IAddressableAssetOwner VfxAddressablesOwner => vfxAddressables != null && vfxAddressables.HasAssets() ? vfxAddressables : null;

	public string GetAssetKey()
	{
		return name;
	}

	public string GetNameKey()
	{
		return nameKey;
	}

	public string GetName()
	{
		return nameKey.Localize();
	}

	public string GetOverrideDescriptionKey()
	{
		return overrideDescriptionKey;
	}

	public List<string> GetCardLoreTooltipKeys()
	{
		return cardLoreTooltipKeys;
	}

	public string GetArtistAttribution()
	{
		return artistAttribution;
	}

	public int GetCost()
	{
		return cost;
	}

	public CostType GetCostType()
	{
		return costType;
	}

	public CardType GetCardType()
	{
		return cardType;
	}

	public CollectableRarity GetRarity()
	{
		return rarity;
	}

	public bool GetTargetsRoom()
	{
		return targetsRoom;
	}

	public bool GetTargetless()
	{
		return targetless;
	}

	public CardInitialKeyboardTarget GetInitialKeyboardTarget()
	{
		return initialKeyboardTarget;
	}

	public ClassData GetLinkedClass()
	{
		return linkedClass;
	}

	/// <summary>
	/// Gives an empty string rather than null when no class is linked.
	/// </summary>
	public string GetLinkedClassID()
	{
		return linkedClass != null ? linkedClass.GetID() : string.Empty;
	}

	public int GetUnlockLevel()
	{
		return unlockLevel;
	}

	public DLC GetRequiredDLC()
	{
		return requiredDLC;
	}

	public bool ShouldCountTowardsMastery()
	{
		return countsTowardsMastery;
	}

	public string GetMasteryCardDataID()
	{
		return masteryCard != null ? masteryCard.GetID() : GetID();
	}

	public List<CardData> GetSharedMasteryCards()
	{
		return sharedMasteryCards;
	}

	public List<CardData> GetSharedDiscoveryCards()
	{
		return sharedDiscoveryCards;
	}

	public CardData GetLeveledUpCard()
	{
		return leveledUpCard;
	}

	public bool IsUnitAbility()
	{
		return isUnitAbility;
	}

	public bool CanAbilityTargetOtherFloors()
	{
		return abilityCanTargetOtherFloors;
	}

	public int GetCooldownAtSpawn()
	{
		return cooldownAtSpawn;
	}

	public int GetCooldownAfterActivated()
	{
		return cooldownAfterActivated;
	}

	public List<CardEffectData> GetEffects()
	{
		return effects;
	}

	public List<CardTraitData> GetTraits()
	{
		return traits;
	}

	public List<CardTriggerEffectData> GetCardTriggers()
	{
		return cardTriggers;
	}

	public List<CharacterTriggerData> GetEffectTriggers()
	{
		return effectTriggers;
	}

	/// <summary>
	/// Returns the startingUpgrades list.
	/// </summary>
	public List<CardUpgradeData> GetUpgradeData()
	{
		return startingUpgrades;
	}

	public Sprite GetSprite()
	{
		return sprite;
	}

	/// <summary>
	/// The card art prefab once the asset loading manager has loaded it, otherwise null.
	/// </summary>
	public void GetCardArtPrefabVariant(out GameObject cardArtPrefabVariant)
	{
		// The ?. turns an unassigned reference into null, and "as GameObject" also gives null when
		// the loaded asset is of another type.
		cardArtPrefabVariant = cardArtPrefabVariantRef?.Asset as GameObject;
	}

	public void GetSpecialEdgeVfxPrefab(out GameObject specialEdgeVfxPrefab)
	{
		specialEdgeVfxPrefab = specialEdgeVfxPrefabRef?.Asset as GameObject;
	}

	/// <summary>
	/// Appends to the caller's list without clearing it. Unassigned references are skipped, and
	/// vfxAddressables is not included.
	/// </summary>
	public void GetAddressableAssets(List<AssetReference> addressableAssets)
	{
		if (cardArtPrefabVariantRef != null)
		{
			addressableAssets.Add(cardArtPrefabVariantRef);
		}
		if (specialEdgeVfxPrefabRef != null)
		{
			addressableAssets.Add(specialEdgeVfxPrefabRef);
		}
	}

	public bool IsSpawnerCard()
	{
		// Only the Monster type counts here. GetSpawnCharacterData does not check the card type.
		return cardType == CardType.Monster;
	}

	/// <summary>
	/// The character of the first effect that spawns one, looking at the card's effects and then
	/// at its triggers' effects, as CardState does.
	/// </summary>
	public CharacterData GetSpawnCharacterData()
	{
		// Direct effects are searched before trigger effects. Character trigger effects are not
		// searched at all, unlike in EnumerateEffects.
		foreach (CardEffectData effect in effects)
		{
			if (IsCharacterSpawnEffect(effect))
			{
				// Returns the first spawner's character even when that character is null; later
				// spawners are not tried in that case.
				return effect.GetParamCharacterData();
			}
		}
		foreach (CardTriggerEffectData trigger in cardTriggers)
		{
			foreach (CardEffectData effect in trigger.GetCardEffects())
			{
				if (IsCharacterSpawnEffect(effect))
				{
					return effect.GetParamCharacterData();
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Adds every character this card's effects spawn or name.
	/// </summary>
	public void CollectReferencedCharacters(ICollection<CharacterData> characters, BalanceData balanceData)
	{
		// Walks direct, card trigger and character trigger effects. balanceData is accepted but
		// not read here.
		foreach (CardEffectData effect in EnumerateEffects())
		{
			// Each effect can name a main character, an additional character and a pool.
			// AddCharacter drops nulls and duplicates.
			AddCharacter(characters, effect.GetParamCharacterData());
			AddCharacter(characters, effect.GetParamAdditionalCharacterData());
			foreach (CharacterData poolCharacter in effect.GetParamCharacterDataPool())
			{
				AddCharacter(characters, poolCharacter);
			}
		}
	}

	/// <summary>
	/// Grows the set with the cards that the cards in it reference (effect parameters, level-ups,
	/// the abilities and equipment of their units) until nothing new is found.
	/// </summary>
	public static void AddCardsReferencedByCards(HashSet<CardData> cards, BalanceData balanceData)
	{
		// Breadth-first walk seeded with every card already in the set. The set also serves as the
		// visited list, so each card is expanded at most once and cycles, such as two cards that
		// level up into each other, still end.
		Queue<CardData> toVisit = new Queue<CardData>(cards);
		while (toVisit.Count > 0)
		{
			CardData card = toVisit.Dequeue();
			// A null in the seed set is skipped rather than dereferenced.
			if (card == null)
			{
				continue;
			}
			// Collected without filtering. Nulls from effects without a card parameter, or from
			// characters without an ability or equipment card, are dropped in the final loop.
			List<CardData> referenced = new List<CardData>();
			foreach (CardEffectData effect in card.EnumerateEffects())
			{
				referenced.Add(effect.GetParamCardData());
				CardUpgradeData upgrade = effect.GetParamCardUpgradeData();
				if (upgrade != null)
				{
					// An upgrade effect contributes the ability card that its upgrade grants, not
					// the upgrade itself.
					referenced.Add(upgrade.GetUnitAbilityUpgrade());
				}
			}
			referenced.Add(card.leveledUpCard);
			HashSet<CharacterData> characters = new HashSet<CharacterData>();
			// Uses a fresh set for each card, so the ability and grafted equipment cards of every
			// character this card names are queued for it.
			card.CollectReferencedCharacters(characters, balanceData);
			foreach (CharacterData character in characters)
			{
				referenced.Add(character.GetUnitAbilityCardData());
				referenced.Add(character.GetGraftedEquipment());
			}
			foreach (CardData referencedCard in referenced)
			{
				// HashSet.Add returns false for a card that is already present, so only new cards
				// are queued. Example: from {A}, where A levels up into B and B's effect names C,
				// dequeuing A adds B, B adds C, and C finds nothing new, leaving {A, B, C}.
				if (referencedCard != null && cards.Add(referencedCard))
				{
					toVisit.Enqueue(referencedCard);
				}
			}
		}
	}

	/// <summary>
	/// A lazy iterator: the lists are read while it is being enumerated, not when it is called.
	/// </summary>
	private IEnumerable<CardEffectData> EnumerateEffects()
	{
		foreach (CardEffectData effect in effects)
		{
			yield return effect;
		}
		foreach (CardTriggerEffectData trigger in cardTriggers)
		{
			foreach (CardEffectData effect in trigger.GetCardEffects())
			{
				yield return effect;
			}
		}
		foreach (CharacterTriggerData trigger in effectTriggers)
		{
			foreach (CardEffectData effect in trigger.GetEffects())
			{
				yield return effect;
			}
		}
	}

	private static void AddCharacter(ICollection<CharacterData> characters, CharacterData character)
	{
		// The Contains check keeps list-based collections free of duplicates, since those would
		// otherwise accept the same character twice.
		if (character != null && !characters.Contains(character))
		{
			characters.Add(character);
		}
	}

	private static bool IsCharacterSpawnEffect(CardEffectData effect)
	{
		// Resolves the effect's state class from its name. An unknown name gives null and counts
		// as not spawning. Any class that implements ICardEffectMonsterSpawner counts as a
		// spawner.
		Type effectType = TypeNameCache.GetType(effect.GetEffectStateName());
		return effectType != null && typeof(ICardEffectMonsterSpawner).IsAssignableFrom(effectType);
	}
}
