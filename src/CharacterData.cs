/*
 * Holds an authored unit's settings as serialized fields and returns them through plain getters,
 * with a few derived answers. Those are whether any subtype marks it a champion, which heal effect
 * its post-combat healing trigger carries, and its card text built from described triggers and its
 * ability. Static helpers work on sets of units. One walks the references between units breadth
 * first, so every unit another can bring along gets included. Another adds the units that boxed
 * cards spawn, and a third formats subtype names.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.AddressableAssets;

/// <summary>
/// An authored unit: its attack, health, size, triggers, subtypes and starting status effects,
/// and how it looks. CharacterState is built from it for each unit on the train.
/// </summary>
[CreateAssetMenu(fileName = "CharacterData", menuName = "Hades/CharacterData", order = 2102)]
public sealed class CharacterData : GameData, IAddressableAssetOwner, ICheatSearchable, IHasUnlockCriteria
{
	/// <summary>
	/// Stats that replace the authored ones in endless runs; a negative value keeps the authored
	/// one.
	/// </summary>
	[Serializable]
	public sealed class EndlessBaselineStats
	{
		/// <summary>
		/// The -1 default keeps HasAttack false until a value of zero or more is set. Zero counts
		/// as set, so a baseline attack of 0 makes HasAttack true. Health below works the same way.
		/// </summary>
		[SerializeField]
		private int attack = -1;

		[SerializeField]
		private int health = -1;

		public bool HasAttack()
		{
			return attack >= 0;
		}

		public int GetAttack()
		{
			return attack;
		}

		public bool HasHealth()
		{
			return health >= 0;
		}

		public int GetHealth()
		{
			return health;
		}
	}

	[SerializeField]
	[LocalizedTextKey(false, true)]
	private string nameKey;

	[SerializeField]
	private List<string> characterLoreTooltipKeys = new List<string>();

	[SerializeField]
	private string artistAttribution = string.Empty;

	[SerializeField]
	private int attackDamage;

	[SerializeField]
	private int health;

	[SerializeField]
	private int size = 1;

	[SerializeField]
	private int equipmentLimit = 1;

	[SerializeField]
	private bool canAttack = true;

	[SerializeField]
	private bool canBeHealed = true;

	[SerializeField]
	private bool ascendsTrainAutomatically = true;

	[SerializeField]
	private bool loopsBetweenTrainFloors;

	[SerializeField]
	private bool attackTeleportsToDefender;

	[SerializeField]
	private bool deathSlidesBackwards;

	[SerializeField]
	private bool blockVisualSizeIncrease;

	[SerializeField]
	private bool preventAbilitiesFromEquipment;

	[SerializeField]
	private bool hideInLogbook;

	[SerializeField]
	private bool isOuterTrainBoss;

	[SerializeField]
	private bool isMiniboss;

	[SerializeField]
	private BossState.AttackPhase validBossAttackPhase;

	[SerializeField]
	private BossActionData bossActionData;

	[SerializeField]
	private TitanAffinity bossTitanAffinity;

	[SerializeField]
	private RelicData enemyRelicData;

	[SerializeField]
	private PyreHeartData pyreHeartData;

	[SerializeField]
	private EndlessBaselineStats endlessBaselineStats = new EndlessBaselineStats();

	[SerializeField]
	private List<SubtypeData> subtypes = new List<SubtypeData>();

	[SerializeField]
	private List<CharacterTriggerData> triggers = new List<CharacterTriggerData>();

	[SerializeField]
	private List<RoomModifierData> roomModifiers = new List<RoomModifierData>();

	[SerializeField]
	private List<StatusEffectStackData> startingStatusEffects = new List<StatusEffectStackData>();

	[SerializeField]
	private List<string> statusEffectImmunities = new List<string>();

	[SerializeField]
	private CardData unitAbility;

	[SerializeField]
	private CardData graftedEquipment;

	[SerializeField]
	private CharacterChatterData characterChatterData;

	[SerializeField]
	private Sprite characterSprite;

	[SerializeField]
	private RuntimeAnimatorController animatorController;

	[SerializeField]
	private AssetReferenceGameObject characterPrefabRef;

	[SerializeField]
	private AssetReferenceGameObject visualPrefabRef;

	[SerializeField]
	private CharacterDeathVFX.Type deathType;

	[SerializeField]
	private VfxAtLoc deathVfx;

	[SerializeField]
	private VfxAtLoc impactVfx;

	[SerializeField]
	private VfxAtLoc projectilePrefab;

	[SerializeField]
	private VfxAtLoc bossSpellCastVfx;

	[SerializeField]
	private VfxAtLoc bossRoomSpellCastVfx;

	[SerializeField]
	private AddressableAssetList vfxAddressables;

	/// <summary>
	/// Null both when no list is assigned and when it has no assets, so callers test one value for
	/// both cases.
	/// </summary>
	public IAddressableAssetOwner VfxAddressablesOwner => vfxAddressables != null && vfxAddressables.HasAssets() ? vfxAddressables : null;

	public string GetAssetKey()
	{
		// The asset's own object name serves as its key, so renaming the asset changes the key.
		return name;
	}

	public string Cheat_GetNameEnglish()
	{
		return nameKey.LocalizeEnglish();
	}

	public string GetNameKey()
	{
		return nameKey;
	}

	public string GetName()
	{
		return nameKey.Localize();
	}

	public List<string> GetCharacterLoreTooltipKeys()
	{
		return characterLoreTooltipKeys;
	}

	public string GetArtistAttribution()
	{
		return artistAttribution;
	}

	public int GetAttackDamage()
	{
		return attackDamage;
	}

	public int GetHealth()
	{
		return health;
	}

	public int GetSize()
	{
		return size;
	}

	public int GetEquipmentLimit()
	{
		return equipmentLimit;
	}

	public bool GetCanAttack()
	{
		return canAttack;
	}

	public bool GetCanBeHealed()
	{
		return canBeHealed;
	}

	public bool GetAscendsTrainAutomatically()
	{
		return ascendsTrainAutomatically;
	}

	public bool GetLoopsBetweenTrainFloors()
	{
		return loopsBetweenTrainFloors;
	}

	public bool IsAttackTeleportsToDefender()
	{
		return attackTeleportsToDefender;
	}

	public bool IsDeathSlidesBackwards()
	{
		return deathSlidesBackwards;
	}

	public bool BlockVisualSizeIncrease()
	{
		return blockVisualSizeIncrease;
	}

	public bool GetPreventAblitiesFromEquipment()
	{
		return preventAbilitiesFromEquipment;
	}

	public bool GetHideInLogbook()
	{
		return hideInLogbook;
	}

	public bool IsOuterTrainBoss()
	{
		return isOuterTrainBoss;
	}

	public bool IsMiniboss()
	{
		return isMiniboss;
	}

	public BossState.AttackPhase GetValidBossAttackPhase()
	{
		return validBossAttackPhase;
	}

	public BossActionData GetBossActionData()
	{
		return bossActionData;
	}

	public TitanAffinity GetBossTitanAffinity()
	{
		return bossTitanAffinity;
	}

	public RelicData GetEnemyRelicData()
	{
		return enemyRelicData;
	}

	public PyreHeartData GetPyreHeartData()
	{
		return pyreHeartData;
	}

	/// <summary>
	/// What unlocks the unit as a pyre heart; null for other units.
	/// </summary>
	public UnlockCriteria GetUnlockCriteria()
	{
		return pyreHeartData?.GetUnlockData();
	}

	public EndlessBaselineStats GetEndlessBaselineStats()
	{
		return endlessBaselineStats;
	}

	public List<SubtypeData> GetSubtypes()
	{
		return subtypes;
	}

	public bool IsChampion()
	{
		// One subtype flagged as champion is enough. An empty subtype list gives false.
		foreach (SubtypeData subtype in subtypes)
		{
			if (subtype.IsChampion)
			{
				return true;
			}
		}
		return false;
	}

	public List<CharacterTriggerData> GetTriggers()
	{
		return triggers;
	}

	/// <summary>
	/// The heal effect of the unit's post-combat healing trigger, or null for a unit that does not
	/// heal.
	/// </summary>
	public CardEffectData GetHealerEffect()
	{
		// Triggers are scanned in order and the first matching heal effect wins, so a unit with
		// several healing triggers reports only the earliest one.
		foreach (CharacterTriggerData trigger in triggers)
		{
			if (trigger.GetTrigger() != CharacterTriggerData.Trigger.PostCombatHealing)
			{
				continue;
			}
			foreach (CardEffectData effect in trigger.GetEffects())
			{
				// Matched by comparing the state name with a fixed string, so an effect whose
				// state name differs is not counted as healing.
				if (effect.GetEffectStateName() == "CardEffectHeal")
				{
					return effect;
				}
			}
		}
		return null;
	}

	public bool IsHealer()
	{
		// Runs the whole scan on every call; nothing is cached.
		return GetHealerEffect() != null;
	}

	public List<RoomModifierData> GetRoomModifiersData()
	{
		return roomModifiers;
	}

	public List<StatusEffectStackData> GetStartingStatusEffects()
	{
		// Returns the asset's own list, so edits to it change the asset itself;
		// GetStartingStatusEffectsCopy gives separate stacks instead.
		return startingStatusEffects;
	}

	/// <summary>
	/// Adds a copy of each starting stack, so changes to the copies leave the asset alone.
	/// </summary>
	public void GetStartingStatusEffectsCopy(List<StatusEffectStackData> statusEffects)
	{
		foreach (StatusEffectStackData stack in startingStatusEffects)
		{
			// Only statusId and count are carried over. Any other field of a stack takes its
			// default in the copy. The target list is appended to, not cleared.
			statusEffects.Add(new StatusEffectStackData
			{
				statusId = stack.statusId,
				count = stack.count
			});
		}
	}

	public List<string> GetStatusEffectImmunities()
	{
		return statusEffectImmunities;
	}

	public CardData GetUnitAbilityCardData()
	{
		return unitAbility;
	}

	public CardData GetGraftedEquipment()
	{
		return graftedEquipment;
	}

	public CharacterChatterData GetCharacterChatterData()
	{
		return characterChatterData;
	}

	public Sprite GetCharacterSprite()
	{
		return characterSprite;
	}

	public RuntimeAnimatorController GetAnimatorController()
	{
		return animatorController;
	}

	public AssetReferenceGameObject GetVisualPrefabRef()
	{
		return visualPrefabRef;
	}

	public CharacterDeathVFX.Type GetDeathType()
	{
		return deathType;
	}

	public VfxAtLoc GetDeathVfx()
	{
		return deathVfx;
	}

	public VfxAtLoc GetImpactVfx()
	{
		return impactVfx;
	}

	public VfxAtLoc GetProjectilePrefab()
	{
		return projectilePrefab;
	}

	public VfxAtLoc GetBossSpellCastVfx()
	{
		return bossSpellCastVfx;
	}

	public VfxAtLoc GetBossRoomSpellCastVfx()
	{
		return bossRoomSpellCastVfx;
	}

	public void GetAddressableAssets(List<AssetReference> addressableAssets)
	{
		// Only the character prefab reference is added, and an unset reference adds nothing.
		if (characterPrefabRef != null)
		{
			addressableAssets.Add(characterPrefabRef);
		}
	}

	/// <summary>
	/// The unit's text on its card: each described trigger as "keyword: description", then its
	/// ability, one per line.
	/// </summary>
	public void GetCharacterCardText(out string text, CardState cardState, RelicManager relicManager, SaveManager saveManager)
	{
		StringBuilder content = new StringBuilder();
		foreach (CharacterTriggerData trigger in triggers)
		{
			// Special ability triggers, and triggers whose description key has no translation, are
			// left out of the text entirely.
			if (CharacterTriggerData.IsSpecialAbilityTrigger(trigger.GetTrigger()) || !trigger.GetDescriptionKey().HasTranslation())
			{
				continue;
			}
			// A newline goes before every entry but the first, so the text never starts or ends
			// with a line break.
			if (content.Length > 0)
			{
				content.Append(Environment.NewLine);
			}
			// Localized with the trigger and this card state as context; the second context
			// argument is passed as null.
			string description = trigger.GetDescriptionKey().Localize(new CardEffectLocalizationContext(trigger, null, cardState));
			// The localized colon format receives the keyword text as its first argument and the
			// description as its second.
			content.AppendFormat("TextFormat_Colon".Localize(), trigger.GetKeywordText(true), description);
		}
		if (unitAbility != null)
		{
			if (content.Length > 0)
			{
				content.Append(Environment.NewLine);
			}
			// The ability text comes after all triggers, on its own line when any trigger was
			// written before it.
			content.Append(CardUpgradeData.GenerateUnitAbilityCardText(unitAbility));
		}
		// Empty when no trigger qualifies and there is no ability.
		text = content.ToString();
	}

	/// <summary>
	/// Grows the set with the units that the units in it can bring along: the units their triggers
	/// and room modifiers spawn or name, and the units of their ability and equipment cards, until
	/// nothing new is found.
	/// </summary>
	public static void AddCharactersReferencedByCharacters(HashSet<CharacterData> characters)
	{
		// The queue starts with every unit already in the set, and the set records what has been
		// seen. So each unit is visited at most once, and cycles between units end.
		Queue<CharacterData> toVisit = new Queue<CharacterData>(characters);
		// Reused for every unit and cleared at the start of each visit, so it holds only the
		// current unit's references.
		List<CharacterData> referenced = new List<CharacterData>();
		while (toVisit.Count > 0)
		{
			CharacterData character = toVisit.Dequeue();
			if (character == null)
			{
				continue;
			}
			referenced.Clear();
			foreach (CharacterTriggerData trigger in character.triggers)
			{
				foreach (CardEffectData effect in trigger.GetEffects())
				{
					// Each effect can name a unit, an additional unit and a pool of units. Any of
					// the single slots may be null; the check below drops those.
					referenced.Add(effect.GetParamCharacterData());
					referenced.Add(effect.GetParamAdditionalCharacterData());
					referenced.AddRange(effect.GetParamCharacterDataPool());
				}
			}
			if (character.unitAbility != null)
			{
				character.unitAbility.CollectReferencedCharacters(referenced, null);
			}
			if (character.graftedEquipment != null)
			{
				character.graftedEquipment.CollectReferencedCharacters(referenced, null);
			}
			foreach (CharacterData referencedCharacter in referenced)
			{
				// Add returns false for a unit already present, so only new units are queued.
				// Example: if A spawns B and B spawns A, A's visit adds and queues B. B's visit
				// then finds A present, and the loop ends.
				if (referencedCharacter != null && characters.Add(referencedCharacter))
				{
					toVisit.Enqueue(referencedCharacter);
				}
			}
		}
	}

	public static void CollectReferencedBoxedCardCharacters(HashSet<CharacterData> characters, IReadOnlyList<CardState> boxedCardStates)
	{
		// A null list adds nothing. Null cards and cards that spawn no unit are skipped below.
		if (boxedCardStates == null)
		{
			return;
		}
		foreach (CardState boxedCardState in boxedCardStates)
		{
			CharacterData character = boxedCardState?.GetSpawnCharacterData();
			if (character != null)
			{
				characters.Add(character);
			}
		}
	}

	/// <summary>
	/// Appends the subtypes' names joined by ", ", leaving out None; highlighted wraps each name in
	/// bold.
	/// </summary>
	public static void GetLocalizedSubtypes(List<SubtypeData> subtypes, StringBuilder stringBuilder, bool highlighted)
	{
		// The first flag decides when a separator is needed, so skipped null or None entries never
		// leave a stray ", ". Example: A, None, B gives "A, B", or "<b>A</b>, <b>B</b>" when
		// highlighted.
		bool first = true;
		foreach (SubtypeData subtype in subtypes)
		{
			if (subtype == null || subtype.IsNone)
			{
				continue;
			}
			if (!first)
			{
				stringBuilder.Append(", ");
			}
			// Appends to whatever the builder already holds and never clears it.
			stringBuilder.Append(highlighted ? string.Format("<b>{0}</b>", subtype.LocalizedName) : subtype.LocalizedName);
			first = false;
		}
	}
}
