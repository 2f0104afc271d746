/*
 * Holds the runtime state of one card. It copies static card data into fields, builds trait,
 * effect and trigger state objects, and layers two modifier sets on top: a serialized permanent
 * set and a temporary set that is reset for each battle. Setup must run first: it fills the base
 * lists, replays the upgrades the modifier sets already hold, and then caches the body text and
 * damage text. Traits live in a base list, in the temporary modifiers, and in a combined list that
 * is rebuilt lazily whenever a dirty flag or a modifier set's dirty counter changes. Cost, health,
 * size and damage are computed on demand from base values passed through traits, upgrades, grafted
 * equipment and room or hand modifiers.
 */
#define LANSALIX_LOGGING_ENABLED
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using LansaLix;

using LansaLix.Audio;
using LansaLix.Logging;
using LansaLix.Analytics;

/// <summary>
/// Unity serializes only the fields marked SerializeField: the two event-cache flags, the card data
/// ID and the permanent modifiers. Every other field starts at its initializer and is filled by
/// Setup, so a deserialized card needs Setup before its traits, effects, text or stats mean
/// anything.
/// </summary>
[Serializable]
public sealed class CardState : ILocalizationEffectPower, IFromFileLoadable, ICardDataAccessible
{
    /// <summary>
    /// Shared sentinel for "no card". It is built with the parameterless constructor, so Setup has
    /// not run on it: its type is Invalid, its lists are empty and its strings hold their
    /// initializer values. Every holder shares this one instance, so changing it changes it for all
    /// of them.
    /// </summary>
    public static readonly CardState None = new CardState()
    {
        cardType = CardType.Invalid,
    };
    /// <summary>
    /// Asset name a card reports until Setup copies the real asset key from its data; GetDebugName
    /// and log messages fall back to it.
    /// </summary>
    public static readonly string NameNone = "(None)";
    /// <summary>
    /// Bounds used by GetCost. The room-adjusted cost and the final cost are both clamped into
    /// 0..99, so a discount larger than the cost yields 0 rather than a negative price.
    /// </summary>
    public const int CostFloor = 0;
    public const int CostCeiling = 99;
    public const int HealFloor = 0;

    /// <summary>
    /// Rich-text tag names wrapped around text that comes from upgrades. Permanent upgrades use the
    /// first name and temporary ones the second, so a temporary description comes out as
    /// &lt;tempUpgradeHighlight&gt;text&lt;/tempUpgradeHighlight&gt;.
    /// </summary>
    private const string HighlightTextTag = "upgradeHighlight";
    private const string TempHighlightTextTag = "tempUpgradeHighlight";

    // this is only used if this card has the field IsEventCachedCard in the card data descriptor - we need to set this card state back into it's
    // 'default' state.
    [SerializeField, HideInInspector]
    private bool isEventCachedCard = false;
    /// <summary>
    /// Companion flag to isEventCachedCard. It is serialized like that flag, and this class only
    /// stores and returns it.
    /// </summary>
    [SerializeField, HideInInspector]
    private bool isEventCachedCardDuplicate = false;
    /// <summary>
    /// Base cost copied from the card data. Every cost query starts from this value, and
    /// GetCostWithoutAnyModifications returns it unchanged.
    /// </summary>
    private int cost;
    private CardData.CostType costType;
    /// <summary>
    /// Play counter raised by IncrementPlayCount and set back to zero by ResetPlayCount; nothing
    /// else in this class changes it.
    /// </summary>
    private int scenarioPlayCount = 0;
    private Sprite sprite;
    private GameObject cardArtPrefabVariant;
    private GameObject specialEdgeVfxPrefab;
    private CollectableRarity rarityType;
    private ClassCardStyle classStyle;
    private int unlockLevel;
    private bool targetsRoom;
    /// <summary>
    /// Starts from the card data on each Setup; SetTargetlessFromMutator can later force it to
    /// true, and the next Setup puts back the data's value.
    /// </summary>
    private bool targetless;
    private CardInitialKeyboardTarget initialKeyboardTarget;
    private bool isUnitAbility;
    /// <summary>
    /// Optional pile override. The bool records whether removeFromStandByPileOverride holds a real
    /// choice, because CardPile.None is also the value stored when the override is cleared.
    /// </summary>
    private bool useRemoveFromStandByPileOverride = false;
    private CardPile removeFromStandByPileOverride = CardPile.None;
    /// <summary>
    /// Snapshots of each modifier set's CombinedTraitsDirtyCount, taken at the last combined-trait
    /// rebuild. A mismatch tells RefreshCombinedCardTraits that a modifier set changed its traits
    /// without going through this class, so the combined list is stale.
    /// </summary>
    private int refreshCombinedTraitsCardModifiersDirtyCount;
    private int refreshCombinedTraitsTempCardModifiersDirtyCount;

    /// <summary>
    /// Persisted ID of the source card data; GetID and GetCardDataID both return it.
    /// </summary>
    [SerializeField, HideInInspector]
    private string cardDataID = string.Empty;
    /// <summary>
    /// Permanent modifiers: upgrades, merged, grafted and boxed card states, and trait
    /// replacements. Of the two modifier sets this is the one that is serialized and that
    /// LoadFromFile restores.
    /// </summary>
    [SerializeField, HideInInspector]
    private CardStateModifiers cardModifiers = new CardStateModifiers();
    // Mods added Temporarily like with the Equalizer trait on handdump that lasts for battle only
    private CardStateModifiers temporaryCardModifiers = new CardStateModifiers();
    /// <summary>
    /// Stays Invalid until Setup copies the data's type; TestValidity logs an error when it is
    /// still Invalid at the end of Setup.
    /// </summary>
    private CardType cardType = CardType.Invalid;
    private string titleKey = string.Empty;
    private string assetName = CardState.NameNone;
    private string cardText = string.Empty;
    private string damageText = string.Empty;
    /// <summary>
    /// When this key has a translation, GenerateCardEffectText replaces most effect text with the
    /// localized override, and GenerateTraitAndStatusEffectText hides traits with multi-word
    /// descriptions.
    /// </summary>
    private string overrideDescriptionKey = string.Empty;
    private string linkedClassID = string.Empty;
    private string masteryCardDataID = string.Empty;
    private List<CardData> sharedMasteryCards = new List<CardData>();
    /// <summary>
    /// Language the body text was last generated in. RefreshCardBodyTextLocalization compares it
    /// with the current language to decide whether the cached cardText is stale.
    /// </summary>
    private string lastUpdateCardTextLanguage = string.Empty;
    /// <summary>
    /// Starts true so that the first GetTraitStates call builds the combined list. AddTrait and
    /// RemoveTrait set it again whenever they change the base list.
    /// </summary>
    private bool refreshCombinedTraitsDirty = true;
    /// <summary>
    /// Scratch list reused by each text generation. It is cleared before collection, so entries
    /// never carry over between calls.
    /// </summary>
    private List<CardTraitTextInfo> combinedCollectedCardTraitTextInfos = new List<CardTraitTextInfo>();
    /// <summary>
    /// Base traits from the card data, merged cards and permanent upgrades. When a removable trait
    /// is removed, a dummy usually takes its slot so that list positions stay aligned.
    /// </summary>
    private List<CardTraitState> traits = new List<CardTraitState>();
    private List<CardEffectState> effects = new List<CardEffectState>();
    /// <summary>
    /// Character triggers taken as-is from the card data and returned unchanged by
    /// GetEffectTriggers.
    /// </summary>
    private List<CharacterTriggerData> effectTriggers = new List<CharacterTriggerData>();

    /// <summary>
    /// Copy of the card data's upgrade list, exposed read-only through GetUpgradeData. Setup
    /// applies these upgrades separately through Upgrade when it is asked to.
    /// </summary>
    private List<CardUpgradeData> startingUpgrades = new List<CardUpgradeData>();
    /// <summary>
    /// Card triggers from the card data and from merged cards. Triggers added by upgrades go to
    /// upgradeTriggers instead.
    /// </summary>
    private List<CardTriggerEffectState> triggers = new List<CardTriggerEffectState>();

    // Combined card trait list
    // Used for gameplay and ui
    private List<CardTraitState> combinedTraits = new List<CardTraitState>();

    /// <summary>
    /// Holds an attribution override if one is set and otherwise holds an empty string
    /// </summary>
    private string artistAttribution = string.Empty;

    /// <summary>
    /// Trigger states added by upgrades. They are kept apart from the base triggers so that
    /// RemoveUpgrade can take them out again and MergeUpgradeTriggers can fold duplicates into one.
    /// </summary>
    private List<CardTriggerEffectState> upgradeTriggers = new List<CardTriggerEffectState>();
    /// <summary>
    /// Taken from a CoreSoundEffectHolder on the card art prefab during Setup; it stays null when
    /// the prefab or the component is missing.
    /// </summary>
    private CoreSoundEffectData soundEffectData;

    private bool isGraftSevered = false; // If a champion card's grafted equipment card is destroyed. The card can no longer play graft effects after being set to true.

    /// <summary>
    /// Cost recorded by SetLastPlayedCost; this class only stores and returns it.
    /// </summary>
    private int lastPlayedCost = 0;

    /// <summary>
    /// Set by callers; this class never assigns it. IsCurrentlyDisabled treats every value other
    /// than NONE as disabled.
    /// </summary>
    public UpgradeDisabledReason CurrentDisabledReason { get; set; } = UpgradeDisabledReason.NONE;
    public bool IsCurrentlyDisabled() => CurrentDisabledReason != UpgradeDisabledReason.NONE;

    /// <summary>
    /// Set by SetEquippedCharacter and cleared by RemoveEquippedCharacterState; null means no
    /// character.
    /// </summary>
    private CharacterState equippedCharacter = null;

    public CharacterState EquippedCharacter
    {
        get { return this.equippedCharacter; }
    }

    /// <summary>
    /// Filled by CacheRoomStateCharactersAtTimeOfCardPlay with the monsters and heroes in the room,
    /// and checked by CharacterInRoomAtTimeOfCardPlay.
    /// </summary>
    private WeakRefList<CharacterState> charactersInRoomAtTimeOfCardPlay = new WeakRefList<CharacterState>();

    /// <summary>
    /// Tooltip keys copied from the card data during Setup and returned as the same list.
    /// </summary>
    private List<string> cardLoreTooltipKeys = new List<string>();

    /// <summary>
    /// Format keys chosen by UpdateDamageText. The single-strike key is used when the multistrike
    /// contribution is 1 and the multistrike key otherwise; both receive damage as argument 0 and
    /// strike count as argument 1.
    /// </summary>
    private const string DamageTextSinglestrikeKey = "CardState_DamageText_Singlestrike";
    private const string DamageTextMultistrikeKey = "CardState_DamageText_Multistrike";

    /// <summary>
    /// Reasons an upgrade cannot currently apply to this card. NONE (0) is the only value that
    /// means enabled.
    /// </summary>
    public enum UpgradeDisabledReason
    {
        NONE = 0,
        CardType = 1,
        NoSlots = 2,
        NotEligible = 3,
        AnimationActive = 4,
        DoesNotApplyStatusEffects = 5,
    }

    /// <summary>
    /// One pending line of upgrade trait text. It holds the trait state built only for its text,
    /// the upgrade it came from, whether it is temporary (which decides the highlight style), and
    /// isDup, which SetupBodyTraitUpgradeText sets when it folds this entry into an earlier one
    /// with the same trait name.
    /// </summary>
    private class CardTraitTextInfo
    {
        public CardTraitState cardTraitState;
        public CardUpgradeState cardUpgradeState;
        public bool fromTempModifier;
        public bool isDup;

        public CardTraitTextInfo(CardTraitState setCardTraitState, CardUpgradeState setCardUpgradeState, bool setFromTempModifier, bool setIsDup)
        {
            cardTraitState = setCardTraitState;
            cardUpgradeState = setCardUpgradeState;
            fromTempModifier = setFromTempModifier;
            isDup = setIsDup;
        }
    }

    /// <summary>
    /// Leaves every field at its initializer. Setup must be called before use; the None sentinel
    /// and the grafted equipment built by TryGetGraftedEquipment start this way.
    /// </summary>
    public CardState()
    {

    }


    /// <summary>
    /// Convenience constructor that runs Setup at once; setupStartingUpgrades controls whether the
    /// data's starting upgrades are applied.
    /// </summary>
    public CardState(CardData cardData, SaveManager saveManager, bool setupStartingUpgrades = true)
    {
        Setup(cardData, saveManager, setupStartingUpgrades);
    }


    /// <summary>
    /// Rebuilds the card from data, and the order of the steps matters. Merge, graft and boxed card
    /// states are set up first because SetupTraits and SetupEffects read merged cards. Traits and
    /// effects exist before upgrades are replayed, because Upgrade scales damage by the traits'
    /// magic power. Body and damage text come last so they reflect everything. Calling Setup again
    /// clears the base lists but keeps both modifier sets and replays their upgrades.
    /// </summary>
    public void Setup(CardData setCardData, SaveManager saveManager, bool setupStartingUpgrades = true)
    {
        cardDataID = setCardData.GetID();
        titleKey = setCardData.GetNameKey();
        assetName = setCardData.GetAssetKey();
        cost      = setCardData.GetCost();
        costType  = setCardData.GetCostType();
        overrideDescriptionKey = setCardData.GetOverrideDescriptionKey();
        cardType = setCardData.GetCardType();
        targetsRoom = setCardData.GetTargetsRoom();
        targetless = setCardData.GetTargetless();
        setCardData.GetCardArtPrefabVariant(out cardArtPrefabVariant);
        setCardData.GetSpecialEdgeVfxPrefab(out specialEdgeVfxPrefab);
        sprite = setCardData.GetSprite();
        rarityType = setCardData.GetRarity();
        initialKeyboardTarget = setCardData.GetInitialKeyboardTarget();
        isUnitAbility = setCardData.IsUnitAbility();
        // A card with no linked class gets ClassCardStyle.None instead of failing on the null
        // class.
        classStyle = setCardData.GetLinkedClass()?.GetCardStyle() ?? ClassCardStyle.None;
        linkedClassID = setCardData.GetLinkedClassID();
        unlockLevel = setCardData.GetUnlockLevel();
        masteryCardDataID = setCardData.GetMasteryCardDataID();
        // A new list is built here, so adding to or removing from this card's shared mastery list
        // leaves the data's own list unchanged.
        sharedMasteryCards = new List<CardData>(setCardData.GetSharedMasteryCards());
        artistAttribution = setCardData.GetArtistAttribution();
        traits.Clear();
        effects.Clear();
        triggers.Clear();
        startingUpgrades.Clear();
        upgradeTriggers.Clear();
        combinedTraits.Clear();
        // Forces the first trait query after Setup to rebuild the combined list, whatever the
        // modifier counters say.
        refreshCombinedTraitsDirty = true;
        cardModifiers.SetupMergeCardStates(saveManager);
        cardModifiers.SetupGraftedCardStates(saveManager);
        cardModifiers.SetupBoxedCardStates(saveManager);
        SetupTraits(setCardData, saveManager);
        SetupEffects(setCardData, saveManager);
        SetupStartingUpgrades(setCardData);
        effectTriggers = setCardData.GetEffectTriggers();
        // Triggers from the card data go in first, then triggers from merged cards, so
        // GenerateTriggerText lists them in that order.
        SetupTriggers(setCardData.GetCardTriggers(), triggers, saveManager);
        SetupTriggers(cardModifiers.GetMergeCardTriggers(saveManager), triggers, saveManager);
        // The first call replays upgrades the permanent modifiers already hold, for example after
        // LoadFromFile, and then applies the data's starting upgrades when setupStartingUpgrades
        // is true. The second call replays the temporary set only.
        SetupCardModifierUpgrades(cardModifiers, setCardData, setupStartingUpgrades, saveManager);
        SetupCardModifierUpgrades(temporaryCardModifiers);
        UpdateCardBodyText(saveManager);
        UpdateDamageText();
        cardLoreTooltipKeys = setCardData.GetCardLoreTooltipKeys();

        // The optional sound data lives on the art prefab variant, so a card with no prefab or no
        // holder component keeps soundEffectData as null.
        if (cardArtPrefabVariant != null)
        {
            CoreSoundEffectHolder soundEffectHolder = cardArtPrefabVariant.GetComponent<CoreSoundEffectHolder>();

            if (soundEffectHolder != null)
            {
                this.soundEffectData = soundEffectHolder.SoundEffectData;
            }
        }

        // Runs last and only logs; an Invalid card type does not stop Setup.
        TestValidity();
    }

    public bool IsEventCachedCard
    {
        get { return this.isEventCachedCard; }
    }

    public void SetIsEventCachedCard(bool setIsEventCachedCard)
    {
        this.isEventCachedCard = setIsEventCachedCard;
    }

    public bool IsEventCachedCardDuplicate
    {
        get { return this.isEventCachedCardDuplicate; }
    }

    public void SetIsEventCachedCardDuplicate(bool setIsEventCachedCardDuplicate)
    {
        this.isEventCachedCardDuplicate = setIsEventCachedCardDuplicate;
    }

    /// <summary>
    /// Restores only the permanent modifiers. Traits, effects, triggers and text are not rebuilt
    /// here; Setup is what turns the stored upgrades into live trait and trigger state.
    /// </summary>
    public bool LoadFromFile(AllGameData allGameData, SaveManager saveManager)
    {
        return cardModifiers.LoadFromFile(allGameData, saveManager);
    }

    // Loads modifiers using the passed in cardmodifiers and copies them into the new cardstate after doing any app session setup stuff
    public void CopyPermanentUpgrades(CardStateModifiers srcMods, AllGameData allGameData, SaveManager saveManager, List<String> ignoreUpgrades = null)
    {
        srcMods.CopyUpgradesTo(cardModifiers, allGameData, ignoreUpgrades);
        foreach(CardUpgradeState upgrade in srcMods.GetCardUpgrades())
        {
            string name = upgrade.GetCardUpgradeDataId();
            if (ignoreUpgrades == null || !ignoreUpgrades.Contains(name))
            {
                RemoveRelevantUpgrades(upgrade, cardModifiers);
                SetupTraitUpgrades(upgrade);
                SetupTriggers(upgrade.GetCardTriggerUpgrades(), upgradeTriggers, saveManager);
            }
        }
        SetupMergeCards(srcMods, saveManager);
        UpdateCardBodyText(saveManager);
    }

    /// <summary>
    /// Temporary counterpart of CopyPermanentUpgrades. Upgrades go into the temporary modifiers;
    /// their traits and triggers are applied without removing other upgrades or adding merge
    /// content, and the body text is regenerated.
    /// </summary>
    public void CopyTemporaryUpgrades(CardStateModifiers srcMods, AllGameData allGameData, SaveManager saveManager, List<String> ignoreUpgrades = null)
    {
        srcMods.CopyUpgradesTo(temporaryCardModifiers, allGameData, ignoreUpgrades);
        foreach (CardUpgradeState upgrade in srcMods.GetCardUpgrades())
        {
            string name = upgrade.GetCardUpgradeDataId();
            if (ignoreUpgrades == null || !ignoreUpgrades.Contains(name))
            {
                SetupTraitUpgrades(upgrade);
                SetupTriggers(upgrade.GetCardTriggerUpgrades(), upgradeTriggers, saveManager);
            }
        }
        UpdateCardBodyText();
    }

    /// <summary>
    /// Looks for the duality status among the spawned character's starting and upgraded status
    /// effects, gathered without doubling. A non-spawner card always returns false because
    /// TryGetStatusEffects fails for it.
    /// </summary>
    public bool HasDualityStatusEffect()
    {
        using var usingList = GenericPools.GetList(out List<StatusEffectStackData> returnList);
        if (!TryGetStatusEffects(returnList))
        {
            return false;
        }

        foreach (StatusEffectStackData effect in returnList)
        {
            if (effect.statusId == StatusEffectDualityState.StatusEffectId)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Skips the add when a base trait already has the same state name, so merging two cards that
    /// share a trait keeps one copy of it.
    /// </summary>
    public void AddMergedTrait(CardTraitData traitData)
    {
        if (traits.Find(state => state.GetCardTraitData()?.GetTraitStateName() == traitData.GetTraitStateName()) == null)
            AddTrait(traitData);
    }

    /// <summary>
    /// Adds one state to both the base list and the combined list. When a permanent or temporary
    /// upgrade removes this trait type, a CardTraitDummy takes its place so that positions stay
    /// aligned. The combined list is marked dirty so the next query rebuilds it.
    /// </summary>
    public void AddTrait(CardTraitData traitData, int? insertPosition = null)
    {
        // If this type is supposed to be removed by an upgrade, convert it to a dummy
        CardTraitState state;
        Type traitType = TypeNameCache.GetType(traitData.GetTraitStateName());
        if (IsUpgradeRemovedTrait(traitType, cardModifiers) || IsUpgradeRemovedTrait(traitType, temporaryCardModifiers))
        {
            state = new CardTraitDummy();
        }
        else
        {
            state = GetNewCardTraitState(traitData);
        }

        // An insertPosition beyond either list's count appends to both. For example, with 3 base
        // and 2 combined traits, position 3 appends because 2 < 3; a position equal to both counts
        // inserts at the end, which List.Insert allows.
        if (!insertPosition.HasValue || traits.Count < insertPosition.Value || combinedTraits.Count < insertPosition.Value)
        {
            traits.Add(state);
            combinedTraits.Add(state);
        }
        else
        {
            traits.Insert(insertPosition.Value, state);
            combinedTraits.Insert(insertPosition.Value, state);
        }
        refreshCombinedTraitsDirty = true;
    }

    /// <summary>
    /// Acts on at most one trait per list: the first removable trait with the given name.
    /// Non-removable traits stay. RemoveTraitUpgrades passes false so the slot disappears instead
    /// of being filled with a dummy.
    /// </summary>
    void RemoveTrait(string traitStateName, bool replaceWithDummyTrait = true)
    {
        // Remove this type from the deck traits. If removable, replace with a dummy to maintain this list
        for (int i = 0; i < traits.Count; ++i)
        {
            if (traits[i].GetTraitStateName() == traitStateName && traits[i].GetTraitIsRemovable())
            {
                traits.RemoveAt(i);

                if (replaceWithDummyTrait)
                {
                    traits.Insert(i, new CardTraitDummy());
                }
                break;
            }
        }

        // Remove from the combined list, since this can be recreated later
        foreach (CardTraitState combinedState in combinedTraits)
        {
            if (combinedState.GetTraitStateName() == traitStateName && combinedState.GetTraitIsRemovable())
            {
                // The loop breaks right after Remove, so it never goes on enumerating the list it
                // has just changed.
                combinedTraits.Remove(combinedState);
                break;
            }
        }
        refreshCombinedTraitsDirty = true;
    }

    /// <summary>
    /// Battle-only traits go into the temporary modifiers, never the base list, and are appended
    /// straight to the combined list so they apply at once. OnTraitAdded runs last, after the trait
    /// is visible. If a permanent or temporary upgrade removes this type, nothing is added unless
    /// ignoreUpgrade is true.
    /// </summary>
    public void AddTemporaryTrait(CardTraitData traitData, ICoreGameManagers coreGameManagers, bool ignoreUpgrade = false)
    {
        Type traitType = TypeNameCache.GetType(traitData.GetTraitStateName());

        if (!ignoreUpgrade) {
            if (IsUpgradeRemovedTrait(traitType, cardModifiers) || IsUpgradeRemovedTrait(traitType, temporaryCardModifiers))
            {
                // Cannot add this as it is being removed by upgrades
                return;
            }
        }

        CardTraitState traitState = GetNewCardTraitState(traitData);

        temporaryCardModifiers.AddTemporaryTrait(traitState);

        combinedTraits.Add(traitState);

        traitState.OnTraitAdded(this, coreGameManagers);
    }

    /// <summary>
    /// Removes every temporary trait whose runtime type equals the type named by the data. Matches
    /// are collected first so the modifiers' list is not changed while it is being enumerated.
    /// </summary>
    public void RemoveTemporaryTrait(CardTraitData traitData)
    {
        List<CardTraitState> traitStatesToRemove = new List<CardTraitState>();
        foreach (CardTraitState traitState in temporaryCardModifiers.GetTemporaryTraits())
        {
            if (TypeNameCache.GetType(traitData.GetTraitStateName()) == traitState.GetType())
            {
                traitStatesToRemove.Add(traitState);
            }
        }

        foreach (CardTraitState traitState in traitStatesToRemove)
        {
            RemoveTemporaryTrait(traitState);
        }
    }

    /// <summary>
    /// Removes the exact instance from both the temporary modifiers and the combined list so that
    /// neither keeps a stale reference.
    /// </summary>
    public void RemoveTemporaryTrait(CardTraitState cardTraitState)
    {
        temporaryCardModifiers.RemoveTemporaryTrait(cardTraitState);
        combinedTraits.Remove(cardTraitState);
    }

    /// <summary>
    /// Regenerates the cached text only when the language differs from the one recorded at the last
    /// generation, so repeated calls in the same language do no work.
    /// </summary>
    public void RefreshCardBodyTextLocalization()
    {
        if (this.lastUpdateCardTextLanguage != LocalizationUtil.CurrentLanguage)
        {
            UpdateCardBodyText();
        }
    }

    /// <summary>
    /// Builds six sections in a fixed order: traits and status effects, effects, spawned unit
    /// ability, triggers, upgrades, and supplemental trait text. Each section is trimmed. The
    /// language is recorded first so that RefreshCardBodyTextLocalization can tell later when the
    /// text is stale. The result goes to the out parameter and is not cached here.
    /// </summary>
    public void GenerateCardBodyText(out string generatedText, bool highlightEntireUpgrades=false, string traitText="", CharacterState associatedCharacterState = null, CardState parentCardState = null)
    {
        lastUpdateCardTextLanguage = LocalizationUtil.CurrentLanguage;
        using var list = GenericPools.GetList(out List<string> returnList);
        returnList.Add(GenerateTraitAndStatusEffectText());
        returnList.Add(GenerateCardEffectText(traitText, associatedCharacterState, parentCardState));
        returnList.Add(GenerateUnitAbilityText());
        // When the card has merged cards, spell OnCast triggers are left out of the trigger
        // section.
        returnList.Add(GenerateTriggerText(GetCardStateModifiers().HasMergedCards()));
        returnList.Add(GenerateUpgradeText(highlightEntireUpgrades));
        returnList.Add(GenerateTraitSupplementalText());

        using var usingStringBuilder = GenericPools.GetStringBuilder(out StringBuilder stringBuilder);
        foreach (var li in returnList)
        {
            // A separator goes in only when text already exists and the next section is non-empty,
            // so empty sections leave no blank lines. If the language has no separator for card
            // text sections, the sections are joined directly.
            if (stringBuilder.Length > 0 && li.Length > 0 && LocalizationUtil.TryGetLanguageDependentLineBreakForCardTextSections(out string lineBreak))
            {
                stringBuilder.Append(lineBreak);
            }
            stringBuilder.Append(li.Trim());
        }

        generatedText = stringBuilder.ToString().Trim();
    }

    /// <summary>
    /// Only spawner cards get this section: the spawned character's initial unit ability, written
    /// through the upgrade-style formatter with the temporary and highlight flags set. Any missing
    /// link in the chain yields an empty string.
    /// </summary>
    private string GenerateUnitAbilityText()
    {
        using var usingStringBuilder = GenericPools.GetStringBuilder(out StringBuilder stringBuilder);
        if (IsSpawnerCard())
        {
            var spawnCharacterData = GetSpawnCharacterData();
            if (spawnCharacterData != null)
            {
                var abilityCard = CharacterState.GetInitialUnitAbility(spawnCharacterData, this, out bool _);
                if (abilityCard != null)
                {
                    SetupUnitAbilityUpgradeText(stringBuilder, abilityCard, true, true, true);
                }
            }
        }

        return stringBuilder.ToString();
    }

    /// <summary>
    /// Each trait's supplemental text goes on its own line, and empty ones are skipped. Trimming in
    /// GenerateCardBodyText removes the final newline.
    /// </summary>
    private string GenerateTraitSupplementalText()
    {
        using var usingStringBuilder = GenericPools.GetStringBuilder(out StringBuilder stringBuilder);

        // need to build up this string every time in case anything in the language changes
        foreach (CardTraitState trait in GetTraitStates())
        {
            string traitSupplementalText = trait.GetCardSupplementalText();

            if (!string.IsNullOrEmpty(traitSupplementalText))
            {
                stringBuilder.AppendLine(traitSupplementalText);
            }
        }

        return stringBuilder.ToString();
    }

    /// <summary>
    /// Lists trait text in order: the base and combined traits first, then effects described as
    /// traits, then traits granted by upgrades (collected separately so that they can be
    /// highlighted), then starting and upgraded status effects.
    /// </summary>
    private string GenerateTraitAndStatusEffectText()
    {
        using var usingStringBuilder = GenericPools.GetStringBuilder(out StringBuilder stringBuilder);

        bool hasCustomDescKey = overrideDescriptionKey.HasTranslation();

        {
            // move Corrupt Trait to the front if applicable so it's text goes first
            List<CardTraitState> currTraits = GetTraitStates();
            // Reorders only the copy that GetTraitStates returned; the combined list itself keeps
            // its order.
            for (int i = 0; i < currTraits.Count; ++i)
            {
                var currTrait = currTraits[i];
                if (currTrait is CardTraitCorruptState)
                {
                    currTraits.RemoveAt(i);
                    currTraits.Insert(0, currTrait);
                    break;
                }
            }

            // need to build up this string every time in case anything in the language changes
            foreach (CardTraitState trait in currTraits)
            {
                // Traits that an upgrade supplies are skipped here because
                // CollectBodyTraitUpgradeText writes their text with highlighting. The corrupt
                // trait is the exception, because that collector skips it.
                if (IsUpgradeTrait(trait.GetType(), cardModifiers) && (trait.GetType() != typeof(CardTraitCorruptState))
                    || IsUpgradeTrait(trait.GetType(), temporaryCardModifiers) && (trait.GetType() != typeof(CardTraitCorruptState)))
                {
                    continue;
                }

                // With an override description, traits that have multi-word descriptions are
                // hidden; the override text is expected to cover them.
                if(hasCustomDescKey && trait.HasMultiWordDesc())
                {
                    continue;
                }

                // A trait counts as temporary when it sits in the temporary trait list or is a
                // temporary replacement; such traits are never hidden by upgrade removals below
                // and get upgrade formatting.
                bool isOnlyFromTempModifiers = temporaryCardModifiers.GetTemporaryTraits()?.Contains(trait) ?? false; // Is this showing due to an effect or relic
                isOnlyFromTempModifiers = isOnlyFromTempModifiers || trait.IsTemporaryReplacement();

                // A permanent, removable trait that some upgrade removes is hidden. Temporary
                // traits stay visible, because the check applies only when isOnlyFromTempModifiers
                // is false.
                if (!isOnlyFromTempModifiers && trait.GetTraitIsRemovable()
                    && (IsUpgradeRemovedTrait(trait.GetType(), cardModifiers) || IsUpgradeRemovedTrait(trait.GetType(), temporaryCardModifiers)))
                {
                    // trait is removed by an upgrade - do not show it
                    continue;
                }

                string traitCardText = trait.GetCardText();
                if (!String.IsNullOrEmpty(traitCardText))
                {
                    if(trait.HasMultiWordDesc())
                    {
                        traitCardText = LocalizationUtil.ProcessGeneratedText(traitCardText);
                    }

                    if (isOnlyFromTempModifiers || IsUpgradeTrait(trait.GetType(), temporaryCardModifiers) && !IsUpgradeTrait(trait.GetType(), cardModifiers))
                    {
                        CardTextHelper.AppendCardTraitOrAbility(stringBuilder, CardTextHelper.FormatTextAsUpgrade(traitCardText, true, true));
                    }
                    else if (!String.IsNullOrWhiteSpace(traitCardText))
                    {
                        CardTextHelper.AppendCardTraitOrAbility(stringBuilder, traitCardText);
                    }
                }
            }
        }

        // Effects can also describe themselves as a trait line; these follow the real traits.
        foreach (CardEffectState cardEffectState in this.effects)
        {
            if (!String.IsNullOrEmpty(cardEffectState.GetDescriptionAsTrait()))
            {
                CardTextHelper.AppendCardTraitOrAbility(stringBuilder, cardEffectState.GetDescriptionAsTrait());
            }
        }

        using var usingRemovedTraits = GenericPools.GetHashSet(out HashSet<Type> removedTraits);
        GetAllUpgradeRemovedTraits(removedTraits);

        // Permanent upgrades are collected before temporary ones, so when both add the same trait
        // name, duplicate folding keeps the permanent entry and its highlight style.
        combinedCollectedCardTraitTextInfos.Clear();
        CollectBodyTraitUpgradeText(cardModifiers, false, combinedCollectedCardTraitTextInfos, removedTraits);
        CollectBodyTraitUpgradeText(temporaryCardModifiers, true, combinedCollectedCardTraitTextInfos, removedTraits);
        SetupBodyTraitUpgradeText(stringBuilder, combinedCollectedCardTraitTextInfos);

        SetupBodyStatusEffectsText(stringBuilder, cardModifiers, temporaryCardModifiers);

        return stringBuilder.ToString();
    }

    /// <summary>
    /// Builds the effect paragraph. Effect texts come first, then the override description when it
    /// has a translation, then merged cards' override descriptions, and finally traitText. The sort
    /// works on a copy, so the live effects list keeps its order.
    /// </summary>
    private string GenerateCardEffectText(string traitText, CharacterState associatedCharacterState, CardState parentCardState)
    {
        bool hasCustomDescKey = overrideDescriptionKey.HasTranslation();

        using var usingStringBuilder = GenericPools.GetStringBuilder(out StringBuilder stringBuilder);

        var relicManager = AllGameManagers.Instance?.GetRelicManager();
        var saveManager = AllGameManagers.Instance?.GetSaveManager();
        using var usingEffects = GenericPools.GetList(out List<CardEffectState> outEffects, this.effects);
        // Effects whose upgrade parameter carries a unit ability upgrade sort ahead of the rest,
        // and the comparer treats all other pairs as equal.
        outEffects.Sort(static (i, j) =>
        {
            bool ifrom = i.GetParamCardUpgradeData() != null && i.GetParamCardUpgradeData().GetUnitAbilityUpgrade() != null;
            bool jfrom = j.GetParamCardUpgradeData() != null && j.GetParamCardUpgradeData().GetUnitAbilityUpgrade() != null;

            if (ifrom && !jfrom) 
            {
                return -1;
            }
            else if(!ifrom && jfrom)
            {
                return 1;
            }

            return 0;
        });

        foreach (CardEffectState effect in outEffects)
        {
            bool effectIsSpawnMonster = IsCharacterSpawnEffect(effect.GetCardEffect());
            bool isAttachEquipment = (effect.GetCardEffect() is CardEffectAttachEquipment);
            bool isAttachTrainRoomAttachment = (effect.GetCardEffect() is CardEffectAttachTrainRoomAttachment);
            // Spawn, attach-equipment and room-attachment effects keep their own text even when an
            // override description exists, and their text skips ProcessGeneratedText.
            bool doAppend = effectIsSpawnMonster || isAttachEquipment || isAttachTrainRoomAttachment;

            if (!hasCustomDescKey || doAppend)
            {
                string cardEffectText = effect.GetCardText(relicManager).Trim();

                if (!doAppend)
                {
                    cardEffectText = LocalizationUtil.ProcessGeneratedText(cardEffectText);
                }

                if (!string.IsNullOrEmpty(cardEffectText))
                {
                    stringBuilder.Append(cardEffectText);
                    stringBuilder.Append(Environment.NewLine);
                }
            }
        }

        if (hasCustomDescKey)
        {
            // The override is localized with a context that holds this card, the associated
            // character and any parent card, so its parameters resolve against them.
            stringBuilder.Append(this.overrideDescriptionKey.Localize(new CardEffectLocalizationContext(this, associatedCharacterState, parentCardState)));
            stringBuilder.Append(Environment.NewLine);
        }

        if (GetCardStateModifiers().HasMergedCards())
        {
            foreach (string mergeCardOverrideDescription in GetCardStateModifiers().GetMergeCardOverrideDescriptions(saveManager))
            {
                stringBuilder.Append(mergeCardOverrideDescription);
                stringBuilder.Append(Environment.NewLine);
            }
        }

        // traitText comes last. GetCardText passes the current trait effect text here when
        // includeCurrentTraitEffectText is true.
        stringBuilder.Append(traitText);

        return stringBuilder.ToString();
    }

    /// <summary>
    /// Order: permanent upgrade descriptions, then temporary ones, then spell OnCast upgrade
    /// triggers.
    /// </summary>
    private string GenerateUpgradeText(bool highlightEntireUpgrades=false)
    {
        using var usingStringBuilder = GenericPools.GetStringBuilder(out StringBuilder stringBuilder);

        SetupBodyUpgradeText(stringBuilder, cardModifiers, false, highlightEntireUpgrades);
        SetupBodyUpgradeText(stringBuilder, temporaryCardModifiers, true, highlightEntireUpgrades);
        SetupOnCastTriggerUpgradeText(stringBuilder, highlightEntireUpgrades);

        return stringBuilder.ToString();
    }

    /// <summary>
    /// Returns the attach-equipment upgrade text of the grafted equipment, written with this card
    /// as context. It returns empty for non-spawners, after SeverGraft, or when no graft or no
    /// primary upgrade is found.
    /// </summary>
    public string GenerateGraftText()
    {
        if (IsSpawnerCard() && !isGraftSevered)
        {
            SaveManager saveManager = GameObjectUtil.OrNull(AllGameManagers.Instance)?.GetSaveManager();
            if (TryGetGraftedEquipment(out CardState graftCard, saveManager))
            {
                if(graftCard.TryGetPrimaryUpgradeForEquipment(out CardUpgradeData usedUpgrade))
                {
                    string graftText = string.Empty;
                    usedUpgrade.GetCardText(out graftText, this, null);
                    return graftText;
                }
            }
        }
        return String.Empty;
    }

    /// <summary>
    /// Writes one "name: description" line per trigger with a translated description. When
    /// ignoreOnCastTrigger is true, spell OnCast triggers are left out; every other card type and
    /// trigger type still prints.
    /// </summary>
    private string GenerateTriggerText(bool ignoreOnCastTrigger = false)
    {
        using var usingStringBuilder = GenericPools.GetStringBuilder(out StringBuilder stringBuilder);
        foreach (CardTriggerEffectState trigger in triggers)
        {
            if ((!ignoreOnCastTrigger || GetCardType() != CardType.Spell || trigger.GetTrigger() != CardTriggerType.OnCast)
                && trigger.GetDescriptionKey().HasTranslation())
            {
                CardTriggerTypeMethods.GetLocalizedName(trigger.GetTrigger(), out string triggerName, true);
                // The colon format comes from localization, so the separator and word order follow
                // the language.
                stringBuilder.AppendFormat(ScriptLocalization.TextFormat.Colon.Localize(), triggerName, trigger.GetDescriptionKey().Localize(new CardEffectLocalizationContext(trigger, null, this)));
                stringBuilder.Append(Environment.NewLine);
            }
        }

        return stringBuilder.ToString();
    }

    /// <summary>
    /// Stores the regenerated text in cardText, which GetCardText returns when
    /// includeCurrentTraitEffectText is false.
    /// </summary>
    public void UpdateCardBodyText(SaveManager saveManager = null)
    {
        GenerateCardBodyText(out this.cardText);
    }

    /// <summary>
    /// True only when a spawn effect exists and its character data is a champion; cards with no
    /// spawned character are not champions.
    /// </summary>
    public bool IsChampionCard()
    {
        CharacterData characterData = GetSpawnCharacterData();
        return characterData != null && characterData.IsChampion();
    }

    public bool IsMonsterCard()
    {
        return this.cardType == CardType.Monster;
    }

    public bool IsSpawnerCard()
    {
        // spawning is decided by the card type; mechanics that look at monster spawning
        // should check this rather than the card type directly
        return IsMonsterCard();
    }

    /// <summary>
    /// Only a spell with a monster-spawner effect qualifies, and a null room always fails. Spawn
    /// feasibility is checked with just the played card and the room index, without a targeted
    /// character.
    /// </summary>
    public bool IsSpawnerSpellEffectForRoom(RoomState roomState, ICoreGameManagers coreGameManagers)
    {
        if((this.cardType == CardType.Spell) && this.TryGetCardEffect(out ICardEffectMonsterSpawner spawnEffect))
        {
            if (roomState == null)
            {
                return false;
            }

            CardEffectParams cardEffectParams = new CardEffectParams()
            {
                playedCard = this,
                selectedRoom = roomState.GetRoomIndex()
            };
            // NOTE! we could pass in the targeted character from players selection - regardless we are ensuring we have a valid room to drop the card on
            // post canTarget lasso params - which caused the spoiled egg to drop when playing spawner spell on empty room
            // also cannot pass in a targeted character because the retarget card effect will show as 'Cannot drop here' when spell is dragged to another room
            if (spawnEffect.CanSpawnMonster(cardEffectParams, coreGameManagers))
            {
                return true;
            }
        }

        return false;
    }

    public bool IsTeleportCard()
    {
        return HasCardEffect<CardEffectUnitAbilityTeleport>();
    }

    public bool IsSacrificeCard()
    {
        return HasCardEffect<CardEffectSacrifice>();
    }

    /// <summary>
    /// Either attaching or removing a train room attachment counts as an attachment card.
    /// </summary>
    public bool IsTrainRoomAttachmentCard()
    {
        return HasCardEffect<CardEffectAttachTrainRoomAttachment>() || HasCardEffect<CardEffectRemoveTrainRoomAttachment>();
    }

    //### ICardDataAccessible interface implementation
    public string GetID()
    {
        return GetCardDataID();
    }
    public string GetCardDataID()
    {
        return cardDataID;
    }
    public string GetTitleKey()
    {
        return titleKey;
    }
    public string GetTitle()
    {
        return titleKey.Localize();
    }
    public string GetAssetName()
    {
        return assetName;
    }
    /// <summary>
    /// Raw data cost with no traits, upgrades, room or hand changes applied.
    /// </summary>
    public int GetCostWithoutAnyModifications()
    {
        return cost;
    }
    public string GetOverrideDescriptionKey()
    {
        return overrideDescriptionKey;
    }
    public CardInitialKeyboardTarget GetInitialKeyboardTarget()
    {
        return initialKeyboardTarget;
    }
    public bool IsUnitAbility()
    {
        return isUnitAbility;
    }

    public void SetLastPlayedCost(int cost)
    {
        this.lastPlayedCost = cost;
    }

    public int GetLastPlayedCost()
    {
        return this.lastPlayedCost;
    }

    public string GetArtistAttribution()
    {
        return artistAttribution;
    }

    /// <summary>
    /// Applies the cost stat of the upgrades only, skipping traits, room and hand. With
    /// ignoreTempUpgrade only permanent upgrades count. This method applies no clamp of its own.
    /// </summary>
    public int GetCostWithoutTraits(bool ignoreTempUpgrade = false)
    {
        if (ignoreTempUpgrade)
            return CardStateModifiers.GetUpgradedStatValue(cost, CardStateModifiers.StatType.Cost, cardModifiers);
        return CardStateModifiers.GetUpgradedStatValue(cost, CardStateModifiers.StatType.Cost, cardModifiers, temporaryCardModifiers);
    }

    /// <summary>
    /// Runs the same base cost through the XCost stat type of both modifier sets instead of the
    /// Cost stat.
    /// </summary>
    public int GetCardPlayedCostStatModifier()
    {
        return CardStateModifiers.GetUpgradedStatValue(cost, CardStateModifiers.StatType.XCost, cardModifiers, temporaryCardModifiers);
    }

    /// <summary>
    /// Cost pipeline: traits in combined order, then upgrades, then the room (clamped), then the
    /// hand, then a final clamp. Example: base 2, a trait makes it 1, upgrades add 1 to give 2, the
    /// room adds -3 to give -1, which is clamped to 0; the hand leaves 0, and 0 is returned.
    /// </summary>
    public int GetCost(CardStatistics cardStats, MonsterManager monsterManager = null, RelicManager relicManager = null, RoomState roomState = null)
    {
        int modifiedCost = cost;

        foreach (var trait in GetTraitStates())
        {
            modifiedCost = trait.GetModifiedCost(modifiedCost, this, cardStats, monsterManager);
        }

        modifiedCost = CardStateModifiers.GetUpgradedStatValue(modifiedCost, CardStateModifiers.StatType.Cost, cardModifiers, temporaryCardModifiers);

        // The room step runs only when a room is passed; its result is clamped straight away so
        // the hand step never sees a negative or oversized cost.
        if (roomState != null)
        {
            int roomStateCardCost = roomState.GetRoomStateModifiedCost(this, cardStats, relicManager);
            modifiedCost = Mathf.Clamp(modifiedCost + roomStateCardCost, CostFloor, CostCeiling);
        }

        // Hand modifiers apply only when a monster manager is passed and provides a card manager.
        CardManager cardManager = GameObjectUtil.OrNull(monsterManager)?.GetCardManager();
        if (cardManager != null)
        {
            modifiedCost = cardManager.GetHandModifiedCost(modifiedCost, this, cardStats, monsterManager);
        }

        return Mathf.Clamp(modifiedCost, CostFloor, CostCeiling);
    }

    public IReadOnlyList<CardUpgradeData> GetUpgradeData()
    {
        return startingUpgrades;
    }

    /// <summary>
    /// Cards of this cost type count as affordable at any energy; see IsAffordable.
    /// </summary>
    public bool IsConsumeRemainingEnergyCostType()
    {
        return costType == CardData.CostType.ConsumeRemainingEnergy;
    }

    public bool IsNonPlayableEnergyCostType()
    {
        return costType == CardData.CostType.NonPlayable;
    }

    /// <summary>
    /// For example, with energy 2 and a computed cost 3 the card is unaffordable, unless it
    /// consumes remaining energy, in which case the cost is not computed at all.
    /// </summary>
    public bool IsAffordable(int energy, CardStatistics cardStatistics, MonsterManager monsterManager, RelicManager relicManager, RoomState roomState)
    {
        return IsConsumeRemainingEnergyCostType() || (energy >= GetCost(cardStatistics, monsterManager, relicManager, roomState));
    }

    /// <summary>
    /// Walks the temporary upgrades backwards so removing an entry does not shift the ones still to
    /// be checked.
    /// </summary>
    public void OnCardDiscarded()
    {
        // reset any temporary upgrades - like the equalizer trait that lasts 1 battle or until discarded
        for (int i = temporaryCardModifiers.GetCardUpgrades().Count - 1; i >= 0; --i)
        {
            CardUpgradeState upgradeState = temporaryCardModifiers.GetCardUpgrades()[i];
            if (upgradeState.GetRemoveOnDiscard())
            {
                temporaryCardModifiers.RemoveUpgrade(upgradeState);
            }
        }
    }

    /// <summary>
    /// With includeCurrentTraitEffectText the text is regenerated with the live trait effect text
    /// appended and is not cached. Otherwise the cached cardText from the last UpdateCardBodyText
    /// is returned.
    /// </summary>
    public string GetCardText(CardStatistics cardStatistics, SaveManager saveManager = null, bool includeCurrentTraitEffectText = false)
    {
       if (includeCurrentTraitEffectText)
          {
              GenerateCardBodyText(out string text, false, GetCurrentTraitEffectText(cardStatistics, saveManager));
            return text;
        }
        return cardText;
    }

    /// <summary>
    /// Regenerates the full body text on every call and does not store it.
    /// </summary>
    public string GetCardText(CardUpgradeState upgradeState)
    {
        GenerateCardBodyText(out string text);
        return text;
    }

    public bool GetTargetsRoom()
    {
        return targetsRoom;
    }
    public bool GetTargetless()
    {
        return targetless;
    }
    /// <summary>
    /// One-way switch: nothing here sets targetless back to false except the next Setup, which
    /// copies it from the data again.
    /// </summary>
    public void SetTargetlessFromMutator()
    {
        targetless = true;
    }

    /// <summary>
    /// Maps the combined traits to their data and skips traits that return no data.
    /// </summary>
    public List<CardTraitData> GetTraits()
    {
        List<CardTraitState> traitStates = GetTraitStates();
        List<CardTraitData> traitDatas = new List<CardTraitData>(traitStates.Count);

        foreach (CardTraitState traitState in traitStates)
        {
            CardTraitData traitData = traitState.GetCardTraitData();
            if (traitData != null)
            {
                traitDatas.Add(traitData);
            }
        }

        return traitDatas;
    }

    /// <summary>
    /// Brings the combined list up to date, then returns a copy, so callers may reorder or edit the
    /// result without touching internal state.
    /// </summary>
    public List<CardTraitState> GetTraitStates()
    {
        RefreshCombinedCardTraits();
        return new List<CardTraitState>(combinedTraits);
    }

    /// <summary>
    /// Uses an is-test, so subclasses and interfaces match. For example
    /// HasTrait&lt;IMoonPhaseCardTrait&gt;() matches any trait implementing that interface.
    /// </summary>
    public bool HasTrait<T>() where T : ICardTraitDataOrState
    {
        List<CardTraitState> checkTraits = GetTraitStates();

        foreach (CardTraitState trait in checkTraits)
        {
            if (trait is T)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Requires an exact runtime type match. Passing CardTraitState itself returns false because
    /// IsSubclassOf is false for the same type.
    /// </summary>
    public bool HasTrait(Type cardTraitType)
    {
        if (!cardTraitType.IsSubclassOf(typeof(CardTraitState)))
        {
            return false;
        }

        List<CardTraitState> checkTraits = GetTraitStates();
        foreach (CardTraitState trait in checkTraits)
        {
            if (trait.GetType() == cardTraitType)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Checks only the temporary trait list, not traits granted by temporary upgrades.
    /// </summary>
    public bool HasTemporaryTrait(Type cardTraitType)
    {
        if (!cardTraitType.IsSubclassOf(typeof(CardTraitState)))
        {
            return false;
        }

        List<CardTraitState> checkTraits = GetTemporaryCardStateModifiers().GetTemporaryTraits();
        foreach (CardTraitState trait in checkTraits)
        {
            if (trait.GetType() == cardTraitType)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Product of every combined trait's multiplier, starting at 1. Two traits with multiplier 2
    /// give 4; any trait returning 0 makes the result 0.
    /// </summary>
    public int GetMagicPowerMultiplierFromTraits()
    {
        int multiplier = 1;
        foreach (var trait in GetTraitStates())
        {
            multiplier *= trait.GetMagicPowerMultiplier();
        }
            return multiplier;
    }

    /// <summary>
    /// Sum of each trait's additive magic power, starting at 0.
    /// </summary>
    public int GetMagicPowerAdditiveFromTraits(CardManager cardManager)
    {
        int modifier = 0;
        foreach (var trait in GetTraitStates())
        {
            modifier += trait.GetMagicPowerAdditive(cardManager);
        }
        return modifier;
    }

    /// <summary>
    /// Recomputes upgrade damage and heal from the source upgrade data times the current
    /// multiplier, so repeated calls do not compound. For example, a source bonus damage of 3 with
    /// multiplier 2 is set to 6, and a second call sets 6 again. Upgrades without source data, or
    /// with zero bonuses, keep their current values.
    /// </summary>
    public void ReapplyMagicPowerScalingFromTraitsToAllExistingUpgrades(RoomManager roomManager, CardManager cardManager, RelicManager relicManager)
    {
        int traitModifier = GetMagicPowerMultiplierFromTraits();

        foreach (CardUpgradeState upgrade in GetCardStateModifiers().GetCardUpgrades())
        {
            CardUpgradeData sourceUpgradeData = upgrade.GetSourceCardUpgradeData();
            if (sourceUpgradeData != null)
            {
                if (sourceUpgradeData.GetBonusDamage() > 0)
                {
                    upgrade.SetAttackDamage(sourceUpgradeData.GetBonusDamage() * GetMagicPowerMultiplierFromTraits());
                }

                if (sourceUpgradeData.GetBonusHeal() > 0)
                {
                    upgrade.SetAdditionalHeal(sourceUpgradeData.GetBonusHeal() * GetMagicPowerMultiplierFromTraits());
                }
            }
        }

        foreach (CardUpgradeState upgrade in GetTemporaryCardStateModifiers().GetCardUpgrades())
        {
            CardUpgradeData sourceUpgradeData = upgrade.GetSourceCardUpgradeData();
            if (sourceUpgradeData != null)
            {
                if (sourceUpgradeData.GetBonusDamage() > 0)
                {
                    upgrade.SetAttackDamage(sourceUpgradeData.GetBonusDamage() * GetMagicPowerMultiplierFromTraits());
                }

                if (sourceUpgradeData.GetBonusHeal() > 0)
                {
                    upgrade.SetAdditionalHeal(sourceUpgradeData.GetBonusHeal() * GetMagicPowerMultiplierFromTraits());
                }
            }
        }

        // The selected room refreshes its cost modifiers for this card only when all three
        // managers are given; ResetTemporaryCardModifiers passes nulls to skip this step.
        if (roomManager != null && cardManager != null && relicManager != null)
        {
            var room = roomManager.GetRoom(roomManager.GetSelectedRoom());
            if(room != null)
            {
                room.UpdateCardManagerRoomStateModifiers(this, cardManager, relicManager, IRoomStateCardManagerModifier.CardAction.Updated);
            }
        }
    }

    /// <summary>
    /// The first matching trait in combined order decides the result: exhaust counts only when it
    /// will exhaust on this play, then ephemeral, then self-purge. Monster cards without such
    /// traits report PlayedMonster. A trait of suppressTraitOnDiscard's exact type is ignored.
    /// </summary>
    public HandUI.DiscardEffect GetDiscardEffectWhenPlayed(RelicManager relicManager, Type suppressTraitOnDiscard = null)
    {
        foreach (CardTraitState cardTraitState in GetTraitStates())
        {
            if (cardTraitState.GetType() == suppressTraitOnDiscard)
            {
                continue;
            }

            if (cardTraitState is CardTraitExhaustState cardTraitExhaustState)
            {
                if (cardTraitExhaustState.WillExhaustOnNextPlay(this, relicManager))
                {
                    return HandUI.DiscardEffect.Exhausted;
                }
            }

            if (cardTraitState is CardTraitEphemeral)
            {
                return HandUI.DiscardEffect.Ephemeral;
            }

            if (cardTraitState is CardTraitSelfPurge)
            {
                return HandUI.DiscardEffect.Purged;
            }
        }

        if (IsMonsterCard())
        {
            return HandUI.DiscardEffect.PlayedMonster;
        }

        return HandUI.DiscardEffect.Default;
    }

    /// <summary>
    /// Records a permanent replacement from one trait type to another. Both types must derive from
    /// CardTraitState, otherwise nothing happens. When the card currently has the source trait, a
    /// forced rebuild swaps it in the base list and the body text is regenerated; otherwise the
    /// replacement waits for later rebuilds.
    /// </summary>
    public void ConvertTraits(Type sourceTraitType, Type targetTraitType)
    {
        if (!sourceTraitType.IsSubclassOf(typeof(CardTraitState)) || !targetTraitType.IsSubclassOf(typeof(CardTraitState)))
            return;

        this.GetCardStateModifiers().AddTraitReplacement(sourceTraitType, targetTraitType);
        if (this.HasTrait(sourceTraitType))
        {
            RefreshCombinedCardTraits(true);
            this.UpdateCardBodyText();
        }
    }

    /// <summary>
    /// Maps each live effect state back to the data it was set up from, in list order.
    /// </summary>
    public List<CardEffectData> GetEffects()
    {
        List<CardEffectState> effectStates = GetEffectStates();
        List<CardEffectData> datas = new List<CardEffectData>(effectStates.Count);

        foreach (CardEffectState effectState in effectStates)
        {
            datas.Add(effectState.GetSourceCardEffectData());
        }

        return datas;
    }

    /// <summary>
    /// Returns the live list, so changes made by callers affect the card directly.
    /// </summary>
    public List<CardEffectState> GetEffectStates()
    {
        return effects;
    }

    /// <summary>
    /// The first merged effect that targets a dropped-on character keeps that mode, and every later
    /// one switches to the last targeted characters. For example, merged effects A and B that both
    /// drop-target: A stays as it is and B hits whatever A targeted. The flag changes after A is
    /// added, which is why A keeps its mode.
    /// </summary>
    private void AddAllMergeEffects(SaveManager saveManager)
    {
        bool changeTargeting = false;
        List<CardEffectData> mergeEffects = cardModifiers.GetMergeCardEffects(saveManager);
        foreach (CardEffectData mergeEffect in mergeEffects)
        {
            AddMergeEffect(mergeEffect, saveManager, changeTargeting);
            if (changeTargeting == false && mergeEffect.GetTargetMode() == TargetMode.DropTargetCharacter)
            {
                changeTargeting = true;
            }
        }
    }

    /// <summary>
    /// Every merged effect ignores bosses as targets, whatever its data says.
    /// </summary>
    private void AddMergeEffect(CardEffectData effectData, SaveManager saveManager, bool changeTargeting)
    {
        // set up as normal
        var cardEffect = new CardEffectState();
        cardEffect.Setup(effectData, this, saveManager);

        cardEffect.SetTargetIgnoreBosses(true);
        if (changeTargeting == true && cardEffect.GetTargetMode() == TargetMode.DropTargetCharacter)
        {
            cardEffect.SetTargetMode(TargetMode.LastTargetedCharacters);
        }

        effects.Add(cardEffect);
    }

    /// returns the card name for json trail logging so it has fallback to an identifiable value
    public string GetDebugName()
    {
        return this.GetAssetName();
    }

    /// <summary>
    /// Indexes the live effects list directly, with no range handling.
    /// </summary>
    public ICardEffectDataOrState GetEffectDataOrState(int effectIdx)
    {
        return effects[effectIdx];
    }

    public int GetNumTraits()
    {
        return GetTraitStates().Count;
    }

    /// <summary>
    /// An index at or past the trait count logs an error and returns null instead of throwing.
    /// </summary>
    public ICardTraitDataOrState GetCardTraitDataOrState(int traitIdx)
    {
        var traitStateList = GetTraitStates();

        if (traitIdx < traitStateList.Count) {
            return traitStateList[traitIdx];
        }
        Log.Error(LogGroups.Gameplay, $"[CardState] {assetName} - Attempting to access index ({traitIdx}) of traits list (size: {traitStateList.Count}) ");

        return null;
    }

    /// <summary>
    /// Covers only the base triggers, not the upgrade triggers.
    /// </summary>
    public ILocalizationEffectPower GetCardTriggerDataOrState(int triggerIdx)
    {
        if (triggerIdx < triggers.Count) {
            return triggers[triggerIdx];
        }
        Log.Error(LogGroups.Gameplay, $"[CardState] {assetName} - Attempting to access index ({triggerIdx}) of triggers list (size: {triggers.Count}) ");

        return null;
    }

    /// <summary>
    /// Always returns null.
    /// </summary>
    public CharacterTriggerData GetCharacterTriggerData(int triggerIdx)
    {
        return null;
    }

    /// <summary>
    /// Health is the spawned character's base HP, plus the bonus HP of each attach-equipment
    /// upgrade on the card, plus the grafted equipment's health while the graft is intact, all then
    /// passed through the HP stat of both modifier sets. A card with no spawned character starts
    /// from 0.
    /// </summary>
    public float GetHealth()
    {
        CharacterData characterData = GetSpawnCharacterData();
        int health = characterData != null ? characterData.GetHealth() : 0;

        // find the upgrade datas for all upgrades modifying character data - this is more expensive than what is below in GetDamageString() because
        // the upgrade datas are stored in the CardEffectStates here so we have to use another two methods to grab and parse them
        using var usingUpgrades = GenericPools.GetList(out List<CardUpgradeData> cardUpgradeDatas);
        this.GetUpgradeCharacterDatas(cardUpgradeDatas);
        foreach (CardUpgradeData upgradeData in cardUpgradeDatas)
        {
            health += upgradeData.GetBonusHP();
        }

        if (this.IsSpawnerCard() && !isGraftSevered)
        {
            SaveManager saveManager = AllGameManagers.Instance?.GetSaveManager();
            if(TryGetGraftedEquipment(out CardState equipmentCardState, saveManager))
            {
                health += UnityEngine.Mathf.RoundToInt(equipmentCardState.GetHealth());
            }
        }

        // Every card type passes true for disableHealthClamp except equipment, which passes false.
        bool disableHealthClamp = true;
        if (this.cardType == CardType.Equipment)
        {
            disableHealthClamp = false;
        }

        return CardStateModifiers.GetUpgradedStatValue(
            health,
            CardStateModifiers.StatType.HP,
            disableHealthClamp,
            cardModifiers,
            temporaryCardModifiers);
    }

    /// <summary>
    /// Non-spawners have size 0. Otherwise the character size goes through the upgrades and is
    /// clamped into 1..6. For example, size 2 with +5 from upgrades gives 7, which is returned as
    /// 6. With ignoreTempUpgrade only permanent upgrades count.
    /// </summary>
    public int GetSize(bool ignoreTempUpgrade = false)
    {
        if (!IsSpawnerCard())
        {
            return 0;
        }

        CharacterData characterData = GetSpawnCharacterData();
        int size = characterData != null ? characterData.GetSize() : 0;

        int sizeReturn;
        if (ignoreTempUpgrade)
            sizeReturn = CardStateModifiers.GetUpgradedStatValue(size, CardStateModifiers.StatType.Size, false, cardModifiers);
        else
            sizeReturn = CardStateModifiers.GetUpgradedStatValue(size, CardStateModifiers.StatType.Size, false, cardModifiers, temporaryCardModifiers);

        // validate and/or sanity check the resultant size after all modifiers have been applied
        sizeReturn = Mathf.Clamp(sizeReturn, 1, 6);
        return sizeReturn;
    }


    /// <summary>
    /// Damage is the spawned character's attack, plus the bonus damage of each attach-equipment
    /// upgrade, plus the grafted equipment's total damage while the graft is intact, then the
    /// damage stat of both modifier sets.
    /// </summary>
    public int GetTotalAttackDamage()
    {
        bool isEqualizer = false;

        // check for equalizer
        using (var usingList = GenericPools.GetList(out List<StatusEffectStackData> statusEffects))
        {
            if (TryGetStatusEffects(statusEffects))
            {
                // The equalizer status is checked first because it replaces the whole result
                // below.
                isEqualizer = statusEffects.Exists(effect => effect.statusId == StatusEffectEqualizerState.StatusEffectId);
            }
        }

        int damage = GetSpawnCharacterData()?.GetAttackDamage() ?? 0;

        // find the upgrade datas for all upgrades modifying character data - this is more expensive than what is below in GetDamageString() because
        // the upgrade datas are stored in the CardEffectStates here so we have to use another two methods to grab and parse them
        using var usingUpgrades = GenericPools.GetList(out List<CardUpgradeData> cardUpgradeDatas);
        this.GetUpgradeCharacterDatas(cardUpgradeDatas);
        foreach (CardUpgradeData upgradeData in cardUpgradeDatas)
        {
            damage += upgradeData.GetBonusDamage();
        }

        if (IsSpawnerCard() && !isGraftSevered)
        {
            SaveManager saveManager = AllGameManagers.Instance?.GetSaveManager();
            if (TryGetGraftedEquipment(out CardState equipmentCardState, saveManager))
            {
                // grafted damage spell is the damage shown on the monster card itself
                damage += equipmentCardState.GetTotalAttackDamage();
            }
        }

        // Under equalizer the result is the card's health truncated to an integer, and the damage
        // upgrades are not applied.
        return isEqualizer ? (int)GetHealth() : CardStateModifiers.GetUpgradedStatValue(damage, CardStateModifiers.StatType.Damage, cardModifiers, temporaryCardModifiers);
    }

    /// <summary>
    /// Only spawner and equipment cards get damage text; other cards keep their previous
    /// damageText. Status effects are read with duality doubling when the card itself has duality.
    /// </summary>
    public void UpdateDamageText()
    {
        if (!IsSpawnerCard() && cardType != CardType.Equipment)
        {
            return;
        }

        int modifiedDamage = GetTotalAttackDamage();
        int multistrikeContribution = 1;
        var relicManager = AllGameManagers.Instance?.GetRelicManager();
        using var usingList = GenericPools.GetList(out List<StatusEffectStackData> statusEffects);

        if (TryGetStatusEffects(statusEffects, HasDualityStatusEffect()))
        {
            foreach (StatusEffectStackData effect in statusEffects)
            {
                if (effect.statusId == StatusEffectMultistrikeState.StatusEffectId)
                {
                    int effectCount = effect.count;
                    if (relicManager != null)
                    {
                        // With a relic manager the multistrike stacks come from its relic-modified
                        // count instead of the raw stack count.
                        effectCount = relicManager.GetStatusEffectStacksModifiedByRelics(effect);
                    }

                    multistrikeContribution += effectCount;
                    // We assume no defendo here which is not great - but works for data authoring
                    break;
                }
            }
        }

        // build string here, because it will depend on language setting
        string damageTextKey = multistrikeContribution > 1 ? DamageTextMultistrikeKey : DamageTextSinglestrikeKey;
        // For example, damage 8 with 2 multistrike stacks gives contribution 3, so the multistrike
        // format receives (8, 3). Negative damage is shown as 0.
        this.damageText = string.Format(damageTextKey.Localize(), Mathf.Max(modifiedDamage, 0), multistrikeContribution);
    }

    public string GetDamageString()
    {
        return this.damageText;
    }

    public CardStateModifiers GetCardStateModifiers()
    {
        return this.cardModifiers;
    }

    public CardStateModifiers GetTemporaryCardStateModifiers()
    {
        return this.temporaryCardModifiers;
    }

    /// <summary>
    /// Counts upgrades from both modifier sets that ask for an icon.
    /// </summary>
    public int GetVisibleUpgradeCount()
    {
        int count = 0;
        foreach (CardUpgradeState upgradeState in GetCardStateModifiers().GetCardUpgrades())
        {
            if (upgradeState.ShouldShowIcon())
            {
                ++count;
            }
        }

        foreach (CardUpgradeState upgradeState in GetTemporaryCardStateModifiers().GetCardUpgrades())
        {
            if (upgradeState.ShouldShowIcon())
            {
                ++count;
            }
        }

        return count;
    }

    /// <summary>
    /// True when any permanent or temporary upgrade carries a unit ability upgrade.
    /// </summary>
    public bool HasUnitAbilityUpgrade()
    {
        foreach (CardUpgradeState upgradeState in GetCardStateModifiers().GetCardUpgrades())
        {
            if (upgradeState.GetUnitAbilityUpgrade() != null)
            {
                return true;
            }
        }

        foreach (CardUpgradeState upgradeState in GetTemporaryCardStateModifiers().GetCardUpgrades())
        {
            if (upgradeState.GetUnitAbilityUpgrade() != null)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Replaces the temporary set with a new empty one, then clears the pile override and refreshes
    /// the traits. Upgrade scaling is reapplied so permanent upgrade damage reflects the multiplier
    /// without temporary traits, and the text is regenerated to match.
    /// </summary>
    public void ResetTemporaryCardModifiers(SaveManager saveManager)
    {
        // Reset the card upgrades that only last the battle, such as those gained from Mending Moon, etc.
        temporaryCardModifiers = new CardStateModifiers();
        ClearRemoveFromStandByPileOverride();
        RefreshCombinedCardTraits();
        ReapplyMagicPowerScalingFromTraitsToAllExistingUpgrades(null, null, null);
        UpdateCardBodyText(saveManager);
    }

    /// <summary>
    /// Clears only the temporary traits; temporary upgrades stay in place.
    /// </summary>
    public void ResetTemporaryCardModifierTraits(SaveManager saveManager)
    {
        // Reset the card trait modifiers that only last the battle, such as those gained from Barb from Mawcripple, etc.
        temporaryCardModifiers.ClearTemporaryTraits();
        RefreshCombinedCardTraits();
        UpdateCardBodyText(saveManager);
    }

    /// <summary>
    /// A missing sprite is logged as a warning and null is still returned.
    /// </summary>
    public Sprite GetSprite()
    {
        if (sprite == null)
        {
            Log.Warning(LogGroups.Gameplay, $"Card missing card art sprite - {GetTitle()}");
        }

        return sprite;
    }

    public GameObject GetCardArtPrefabVariant()
    {
        return cardArtPrefabVariant;
    }

    public GameObject GetSpecialEdgeVfxPrefab()
    {
        return specialEdgeVfxPrefab;
    }

    /// <summary>
    /// Calls each combined trait's reset hook and leaves the trait lists unchanged.
    /// </summary>
    public void ResetTraits()
    {
        foreach (var traitState in GetTraitStates())
        {
            traitState.OnTraitStateReset();
        }
    }

    /// <summary>
    /// For each single-battle trigger parameter, every effect whose type equals that parameter's
    /// buff effect type is rebuilt from its source data, which discards changes made to the old
    /// state. Boxed cards are reset the same way, and the graft is restored.
    /// </summary>
    public void ResetEffects()
    {
        foreach (var triggerState in triggers)
        {
            foreach(var trigger in triggerState.GetTriggerEffectParams())
            {
                if(trigger.GetPersistenceMode() == PersistenceMode.SingleBattle)
                {
                    // Find the effects to rebuild
                    List<CardEffectState> effectsToReplace = new List<CardEffectState>();
                    Type buffEffectType = trigger.GetBuffEffectType();
                    // Scenario modifiers on the permanent set are reset whenever the trigger's
                    // effect is something other than a plain buff effect.
                    if(trigger.GetCardTriggerEffect().GetType() != typeof(CardTriggerBuffEffect))
                    {
                        cardModifiers.ResetScenarioModifiers();
                    }
                    // Walking backwards keeps removal indexes valid. The rebuilt states are
                    // appended at the end in reverse of their original relative order.
                    for(int i = effects.Count - 1; i >= 0; --i)
                    {
                        var cardEffect = effects[i];
                        if(cardEffect.GetCardEffect().GetType() == buffEffectType)
                        {
                            var newCardEffectState = new CardEffectState();
                            newCardEffectState.Setup(cardEffect.GetSourceCardEffectData(), this);
                            effectsToReplace.Add(newCardEffectState);
                            effects.RemoveAt(i);
                        }
                    }

                    // Rebuild the post battle effects back into the effects
                    foreach(CardEffectState cardEffect in effectsToReplace)
                    {
                        effects.Add(cardEffect);
                    }
                }
            }
        }

        // Recurses into boxed cards so that their single-battle effects reset together with this
        // card's.
        foreach (CardState boxedCardState in cardModifiers.BoxedCardStates)
        {
            boxedCardState.ResetEffects();
        }

        // Reset object level variables
        this.isGraftSevered = false;
    }

    public override string ToString()
    {
        return GetTitle();
    }

    /// <summary>
    /// GetRarity and GetRarityType return the same field.
    /// </summary>
    public CollectableRarity GetRarity()
    {
        return rarityType;
    }

    public CollectableRarity GetRarityType()
    {
        return rarityType;
    }

    public string GetLinkedClassID()
    {
        return linkedClassID;
    }

    public int GetUnlockLevel()
    {
        return unlockLevel;
    }

    public ClassCardStyle GetClassStyle()
    {
        return classStyle;
    }

    public string GetMasteryCardDataID()
    {
        return masteryCardDataID;
    }

    public List<CardData> GetSharedMasteryCards()
    {
        return sharedMasteryCards;
    }

    /// <summary>
    /// Returns a new list with base triggers first and upgrade triggers after, so callers can
    /// change it freely.
    /// </summary>
    public List<CardTriggerEffectState> GetTriggers()
    {
        var triggersList = new List<CardTriggerEffectState>(this.triggers);
        triggersList.AddRange(this.upgradeTriggers);
        return triggersList;
    }

    public List<CardTriggerEffectData> GetCardTriggers()
    {
        List<CardTriggerEffectData> datas = new List<CardTriggerEffectData>();
        foreach (CardTriggerEffectState effectState in GetTriggers())
        {
            datas.Add(effectState.GetCardTriggerEffectData());
        }
        return datas;
    }

    public List<CharacterTriggerData> GetEffectTriggers()
    {
        return this.effectTriggers;
    }

    /// <summary>
    /// Yields lazily in the same order as GetTriggers without allocating a combined list.
    /// </summary>
    public IEnumerator<CardTriggerEffectState> GetTriggersEnumerator()
    {
        foreach (var trigger in triggers)
        {
            yield return trigger;
        }
        foreach (var trigger in upgradeTriggers)
        {
            yield return trigger;
        }
    }

    /// <summary>
    /// Null entries are skipped. Either unplayed trigger type, positive or negative, counts.
    /// </summary>
    public bool TriggersOnUnplayed()
    {
        var triggersEnumerator = GetTriggersEnumerator();
        while (triggersEnumerator.MoveNext())
        {
            var trigger = triggersEnumerator.Current;
            if (trigger == null) continue;

            CardTriggerType triggerType = trigger.GetTrigger();
            if (triggerType == CardTriggerType.OnUnplayedNegative || triggerType == CardTriggerType.OnUnplayedPositive)
            {
                return true;
            }
        }

        return false;
    }

    public bool HasTriggerType(CardTriggerType triggerType)
    {
        var triggersEnumerator = GetTriggersEnumerator();
        while (triggersEnumerator.MoveNext())
        {
            var trigger = triggersEnumerator.Current;
            if (trigger.GetTrigger() == triggerType)
            {
                return true;
            }
        }

        return false;
    }

    public CardType GetCardType()
    {
        return cardType;
    }

    /// <summary>
    /// Only the first effect's data decides the mode; a card with no effects reports Other.
    /// </summary>
    public CardTargetMode GetCardTargetMode()
    {
        CardTargetMode cardTargetMode = CardTargetMode.Other;

        List<CardEffectData> effects = GetEffects();
        if (effects != null && effects.Count > 0)
        {
            cardTargetMode = effects[0].GetTargetMode().GetCardTargetMode();
        }

        return cardTargetMode;
    }

    public bool CanBeDrawn()
    {
        bool isExhausted = true;
        foreach (CardTraitState traitState in GetTraitStates())
        {
            if (traitState is CardTraitExhaustState)
            {
                isExhausted = false;
            }
        }

        return isExhausted;
    }

    /// <summary>
    /// True as soon as any combined trait says to ignore the draw count.
    /// </summary>
    public bool IgnoreDrawCount()
    {
        foreach (CardTraitState cardTraitState in GetTraitStates())
        {
            if (cardTraitState.IgnoreDraw())
            {
                return true;
            }
        }
        return false;
    }

    public void IncrementPlayCount()
    {
        scenarioPlayCount++;
    }

    public void ResetPlayCount()
    {
        scenarioPlayCount = 0;
    }

    public int GetCurrentScenarioPlayCount()
    {
        return scenarioPlayCount;
    }

    /// <summary>
    /// ORs every effect's team flags into defaultTeam, so a card hitting both monsters and heroes
    /// reports both.
    /// </summary>
    public Team.Type GetTargetedTeamType(Team.Type defaultTeam = Team.Type.None)
    {
        Team.Type teamType = defaultTeam;
        foreach (var effectData in this.effects)
        {
            teamType |= effectData.GetTargetTeamType();
        }
        return teamType;
    }

    /// <summary>
    /// Precedence: spawner, then teleport, then character versus room by drop target. The room
    /// default applies only if none of the branches are taken.
    /// </summary>
    public TargetHighlightType GetTargetHighlightType()
    {
        TargetHighlightType targetHighlightType = TargetHighlightType.Room;

        var cardType = GetCardType();
        bool cardDropTargetRoom = TargetHelper.IsCardDropTargetRoom(this, false);

        if (IsSpawnerCard())
        {
            targetHighlightType = TargetHighlightType.MonsterSpawnArea;
        }
        else if (IsTeleportCard())
        {
            targetHighlightType = TargetHighlightType.TeleportArea;
        }
        else if (!cardDropTargetRoom)
        {
            targetHighlightType = TargetHighlightType.Character;
        }
        else if (cardDropTargetRoom)
        {
            targetHighlightType = TargetHighlightType.Room;
        }

        return targetHighlightType;
    }

    /// <summary>
    /// fromEffectData compares the mode from the original data instead of the current mode, which
    /// AddMergeEffect may have switched.
    /// </summary>
    public bool DoesAnyEffectTarget(TargetMode testTargetMode, bool fromEffectData = false)
    {
        foreach (CardEffectState effect in this.effects)
        {
            TargetMode cardTargetMode = fromEffectData ? effect.GetTargetModeFromData() : effect.GetTargetMode();
            if (cardTargetMode == testTargetMode)
            {
                return true;
            }
        }

        return false;
    }

    public bool HasCardEffect<T>() where T : ICardEffect
    {
        foreach (CardEffectState cardEffectState in effects)
        {
            if (cardEffectState.GetCardEffect() is T)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// True for a direct dragon's hoard effect, or for a Pyreborne grafted equipment whose first
    /// effect's upgrade has character trigger effects named as hoard adjustments.
    /// </summary>
    public bool HasDragonsHoardCardEffect()
    {
        foreach (CardEffectState cardEffectState in effects)
        {
            if (cardEffectState.GetCardEffect() is IDragonsHoardCardEffect)
            {
                return true;
            }
        }

        CardState graftCardState = GetCardStateModifiers().GraftedEquipmentCardState;
        if (graftCardState != null && graftCardState.GetClassStyle() == ClassCardStyle.Pyreborne)
        {
            List<CardEffectState> equipmentCardEffects = graftCardState.GetEffectStates();
            if (equipmentCardEffects.Count > 0)
            {
                CardUpgradeData dataFromEquipment = equipmentCardEffects.First().GetParamCardUpgradeData();
                if (dataFromEquipment != null)
                {
                    foreach (CharacterTriggerData cardTriggerEffectData in dataFromEquipment.GetCharacterTriggerUpgrades())
                    {
                        foreach (CardEffectData cardEffectData in cardTriggerEffectData.GetEffects())
                        {
                            if (cardEffectData.GetEffectStateName() == nameof(CardEffectAdjustDragonsHoard) ||
                                cardEffectData.GetEffectStateName() == nameof(CardEffectAdjustDragonsHoardPerStatusEffect))
                            {
                                return true;
                            }
                        }
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// True for a moon-phase trait, a moon-phase effect, an effect upgrade with a moon-phase
    /// trigger or an always-active new moon modifier, a spawned character with a moon-phase
    /// trigger, or a LunaCoven grafted equipment whose upgrade has a moon-phase trigger.
    /// </summary>
    public bool HasMoonPhaseCardEffect()
    {
        bool hasMoonPhaseTrait = this.HasTrait<IMoonPhaseCardTrait>();
        if(hasMoonPhaseTrait)
        {
            return true;
        }

        foreach (CardEffectState cardEffectState in effects)
        {
            if (cardEffectState.GetCardEffect() is IMoonPhaseCardEffect)
            {
                return true;
            }

            CardUpgradeData cardEffectUpgradeData = cardEffectState.GetParamCardUpgradeData();
            if (cardEffectUpgradeData != null)
            {
                bool hasMoonPhaseUpgrade = cardEffectUpgradeData.HasMoonPhaseCharacterTrigger();
                if (hasMoonPhaseUpgrade)
                {
                    return true;
                }

                bool hasNewMoonUpgrade = cardEffectUpgradeData.HasRoomStateModifier<RoomStateNewMoonAlwaysActiveModifier>();
                if (hasNewMoonUpgrade)
                {
                    return true;
                }
            }

            CharacterData cardEffectCharacterData = cardEffectState.GetParamCharacterData();
            if (cardEffectCharacterData != null)
            {
                foreach (CharacterTriggerData charTrigger in cardEffectCharacterData.GetTriggers())
                {
                    bool creatureIsMoonPhase = charTrigger.GetTrigger().GetIsMoonPhaseShiftTrigger();
                    if (creatureIsMoonPhase)
                    {
                        return true;
                    }
                }
            }
        }

        CardState graftCardState = GetCardStateModifiers().GraftedEquipmentCardState;
        if (graftCardState != null)
        {
            if (graftCardState.GetClassStyle() == ClassCardStyle.LunaCoven){
                List<CardEffectState> equipmentCardEffects = graftCardState.GetEffectStates();
                if (equipmentCardEffects.Count > 0)
                {
                    CardUpgradeData dataFromEquipment = equipmentCardEffects.First().GetParamCardUpgradeData();
                    if (dataFromEquipment != null)
                    {
                        foreach (CharacterTriggerData cardTriggerEffectData in dataFromEquipment.GetCharacterTriggerUpgrades())
                        {
                            if (cardTriggerEffectData.GetTrigger().GetIsMoonPhaseShiftTrigger())
                            {
                                return true;
                            }
                        }
                    }
                }
            }
        }

        return false;
    }


    /// <summary>
    /// Returns the first effect of type T in list order; out is default when none match.
    /// </summary>
    public bool TryGetCardEffect<T>(out T cardEffectOut) where T : ICardEffect
    {
        cardEffectOut = default(T);
        foreach (CardEffectState cardEffectState in effects)
        {
            ICardEffect cardEffect = cardEffectState.GetCardEffect();
            if (cardEffect is T)
            {
                T castedCardEffect = (T)cardEffect;
                cardEffectOut = castedCardEffect;
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Like TryGetCardEffect, but also returns the state that owns the effect; both outs are null
    /// or default on failure.
    /// </summary>
    public bool TryGetCardEffectState<T>(out T cardEffectOut, out CardEffectState cardEffectStateOut) where T : ICardEffect
    {
        cardEffectStateOut = null;
        cardEffectOut = default(T);
        foreach (CardEffectState cardEffectState in effects)
        {
            ICardEffect cardEffect = cardEffectState.GetCardEffect();
            if (cardEffect is T)
            {
                T castedCardEffect = (T)cardEffect;
                cardEffectStateOut = cardEffectState;
                cardEffectOut = castedCardEffect;
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Sacrifice cards return empty. Every other non-suppressed trait's current text is wrapped in
    /// the localized period format and followed by a space; the result is used as traitText in
    /// GetCardText.
    /// </summary>
    public string GetCurrentTraitEffectText(CardStatistics cardStatistics, SaveManager saveManager)
    {
        if (IsSacrificeCard())
        {
            return string.Empty;
        }

        StringBuilder stringBuilder = new StringBuilder();
        var relicManager = GameObjectUtil.OrNull(AllGameManagers.Instance)?.GetRelicManager();
        foreach (CardTraitState trait in GetTraitStates())
        {
            if (!trait.GetEffectTextSuppressed())
            {
                string traitString = trait.GetCurrentEffectText(cardStatistics, saveManager, relicManager);
                if (!string.IsNullOrEmpty(traitString))
                {
                    traitString = String.Format(ScriptLocalization.TextFormat.Period.Localize(), traitString);
                    stringBuilder.Append(traitString);
                    stringBuilder.Append(" ");
                }
            }
        }

        return stringBuilder.ToString();
    }

    /// <summary>
    /// Non-monster cards show their type text. Monster cards show the subtypes of the first plain
    /// spawn-monster effect's character, and show nothing when none exists.
    /// </summary>
    public void GetCardTypeCardText(out string outCardText)
    {
        using var usingStringBuilder = GenericPools.GetStringBuilder(out StringBuilder stringBuilder);

        // Display whatever type the card has unless it has an explicit sub-type i.e. Monster
        // If it's a monster card, Get the Character from the spawn effect and display the Character subtype

        // Cards always have a single type for now
        if (cardType != CardType.Monster)
        {
            stringBuilder = new StringBuilder(cardType.GetCardText());
        }
        else
        {
            foreach (CardEffectState cardEffectState in this.effects)
            {
                // Changed to allow us to display the character type for monster spells that spawn a monster
                if (cardEffectState.GetCardEffect() is CardEffectSpawnMonster)
                {
                    CharacterData.GetLocalizedSubtypes(cardEffectState.GetParamCharacterData().GetSubtypes(), stringBuilder, false);
                    break;
                }
            }
        }

        outCardText = stringBuilder.ToString();
    }

    /// <summary>
    /// The first spawner effect in the effect list wins; only if none exists are trigger effects
    /// searched, in trigger order. Null means no spawned character.
    /// </summary>
    public CharacterData GetSpawnCharacterData()
    {
        if (this.effects != null)
        {
            foreach (CardEffectState cardEffectState in this.effects)
            {
                if (IsCharacterSpawnEffect(cardEffectState.GetCardEffect()))
                {
                    return cardEffectState.GetParamCharacterData();
                }
            }
        }

        if ((this.triggers != null) // guard against effects being null early during the setup step - e.g. client showing opponent hands
            && (this.triggers.Count > 0))
        {
            foreach (CardTriggerEffectState trigger in this.triggers) 
            {
                foreach (CardEffectState effect in trigger.GetCardEffectParams()) 
                {
                    if (IsCharacterSpawnEffect(effect.GetCardEffect()))
                    {
                        return effect.GetParamCharacterData();
                    }
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Prefers the grafted state stored in the permanent modifiers. Otherwise a fresh state is
    /// built from the spawned character's grafted equipment data, without starting upgrades and
    /// anew on every call, so changes made to it are not kept.
    /// </summary>
    public bool TryGetGraftedEquipment(out CardState value, SaveManager saveManager)
    {
        value = null;
        var graftCard = cardModifiers.GraftedEquipmentCardState;
        if(graftCard != null)
        {
            value = graftCard;
        }
        else
        {
            CharacterData characterData = GetSpawnCharacterData();
            if(characterData != null)
            {
                CardData graftedEquipment = characterData.GetGraftedEquipment();
                if (graftedEquipment != null)
                {
                    CardState graftedEquipmentCardState = new CardState();
                    graftedEquipmentCardState.Setup(graftedEquipment, saveManager, false);
                    value = graftedEquipmentCardState;
                }
            }
        }

        return value != null;
    }

    /// <summary>
    /// Clears the list, then adds the upgrade data parameter of each attach-equipment effect;
    /// GetHealth and GetTotalAttackDamage sum bonuses from it.
    /// </summary>
    public void GetUpgradeCharacterDatas(List<CardUpgradeData> upgradeDatasResult)
    {
        upgradeDatasResult.Clear();

        if (this.effects != null)
        {
            foreach (CardEffectState cardEffectState in this.effects)
            {
                ICardEffect cardEffect = cardEffectState.GetCardEffect();
                if (cardEffect is CardEffectAttachEquipment)
                {
                    upgradeDatasResult.Add(cardEffectState.GetParamCardUpgradeData());
                }
            }
        }
    }

    public CoreSoundEffectData GetCoreSoundEffectData()
    {
        return this.soundEffectData;
    }

    public List<string> GetCardLoreTooltipKeys()
    {
        return this.cardLoreTooltipKeys;
    }

    /// <summary>
    /// Refreshes only the art prefab and the edge effect prefab; the sprite and sound data keep
    /// their Setup values.
    /// </summary>
    public void RefetchAssets(CardData cardData)
    {
        if (cardData != null)
        {
            // these can change at runtime, especially if the card with assets 
            // has mutliple versions to account for xp progressions
            cardData.GetCardArtPrefabVariant(out cardArtPrefabVariant);
            cardData.GetSpecialEdgeVfxPrefab(out specialEdgeVfxPrefab);
        }
    }

    /// <summary>
    /// Applies a permanent upgrade. It queues the upgrade animation unless suppressed, adds traits
    /// and triggers (tagged with id), scales damage and heal by the trait multiplier, and stores
    /// the upgrade. It then refreshes the damage text if damage is modified, drops the upgrades
    /// this one replaces, and regenerates the body text.
    /// </summary>
    public void Upgrade(CardUpgradeState upgradeState, SaveManager saveManager, bool ignoreUpgradeAnimation = false, string id = null)
    {
        Log.Info(LogGroups.Gameplay, $"Card upgrade {upgradeState.GetAssetName()} for {GetAssetName()}");
        CardAnimator.CardUpgradeAnimationInfo info = new CardAnimator.CardUpgradeAnimationInfo(this, upgradeState, CardPile.None);
        if (!ignoreUpgradeAnimation)
        {
            CardAnimator.DoAddRecentCardUpgrade.Dispatch(info);
        }

        SetupTraitUpgrades(upgradeState);
        SetupTriggers(upgradeState.GetCardTriggerUpgrades(), upgradeTriggers, saveManager, id);
        var cardStateModifiers = GetCardStateModifiers();
        if (cardStateModifiers != null)
        {
            // Traits are added first so the multiplier includes them. For example, attack damage 5
            // with two traits of multiplier 2 is stored as 20.
            upgradeState.SetAttackDamage(upgradeState.GetAttackDamage() * GetMagicPowerMultiplierFromTraits());
            upgradeState.SetAdditionalHeal(upgradeState.GetAdditionalHeal() * GetMagicPowerMultiplierFromTraits());
            cardStateModifiers.AddUpgrade(upgradeState);
            if(cardStateModifiers.HasModifiedDamage())
            {
                UpdateDamageText();
            }

            RemoveRelevantUpgrades(upgradeState, cardStateModifiers);

            // Update the body text to reflect the card modifiers
            UpdateCardBodyText();
        }
    }

    /// <summary>
    /// Matches by upgrade data ID and removes only the first match. Traits are removed using the
    /// passed upgrade's list, and triggers only where the id matches when one is given. Returns
    /// false when nothing matched.
    /// </summary>
    public bool RemoveUpgrade(CardUpgradeState upgradeStateToRemove, CardStateModifiers modifiers, string id = null)
    {
        foreach (CardUpgradeState currentUpgradeState in modifiers.GetCardUpgrades())
        {
            if (currentUpgradeState.GetCardUpgradeDataId() == upgradeStateToRemove.GetCardUpgradeDataId())
            {
                RemoveTraitUpgrades(upgradeStateToRemove);
                RemoveTriggers(currentUpgradeState.GetCardTriggerUpgrades(), upgradeTriggers, id);
                modifiers.RemoveUpgrade(currentUpgradeState);
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Each listed upgrade is matched by asset name against the data's asset key, and only the
    /// first match is removed, along with its triggers. The break also stops enumerating the list
    /// just changed.
    /// </summary>
    public void RemoveRelevantUpgrades( CardUpgradeState upgradeState, CardStateModifiers modifiers)
    {
        if (upgradeState.GetUpgradesToRemove().Count > 0)
        {
            foreach (CardUpgradeData upgradeToRemove in upgradeState.GetUpgradesToRemove())
            {
                foreach (CardUpgradeState otherUpgrade in modifiers.GetCardUpgrades())
                {
                    if (otherUpgrade.GetAssetName() == upgradeToRemove.GetAssetKey())
                    {
                        RemoveTriggers(otherUpgrade.GetCardTriggerUpgrades(), upgradeTriggers);
                        modifiers.RemoveUpgrade(otherUpgrade);
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Works on a pooled copy of the upgrade list so that the real list can change during the
    /// backward walk. Each earlier upgrade found in the tree is handed to
    /// TryMoveAndReplaceUpgradeState with the new upgrade.
    /// </summary>
    public void RemoveEarlierTreeUpgrades( CardUpgradeState upgradeState, CardUpgradeTreeData upgradeTree)
    {
        var cardStateModifiers = GetCardStateModifiers();
        if (cardStateModifiers != null)
        {
            using var usingModifiedUpgrades = GenericPools.GetList(out List<CardUpgradeState> modifiedUpgrades, cardStateModifiers.GetCardUpgrades());
            using var usingIds = GenericPools.GetList(out List<string> ids);
            upgradeTree.GetIdsOfPreviousUpgrades(ids, upgradeState);

            for (int i = modifiedUpgrades.Count - 1; i >= 0; --i)
            {
                string upgradeId = modifiedUpgrades[i].GetCardUpgradeDataId();
                if (ids.Contains(upgradeId))
                {
                    CardUpgradeState toRemove = modifiedUpgrades[i];
                    cardStateModifiers.TryMoveAndReplaceUpgradeState(upgradeState, modifiedUpgrades[i]);
                }
            }
        }
    }

    /// <summary>
    /// Folds each earlier tree upgrade present on the card into upgradeState, walking a copy
    /// backwards; the earlier upgrades stay in the modifier list.
    /// </summary>
    public void MergeEarlierTreeUpgrades(CardUpgradeState upgradeState, CardUpgradeTreeData upgradeTree)
    {
        var cardStateModifiers = GetCardStateModifiers();
        if (cardStateModifiers != null)
        {
            using var usingModifiedUpgrades = GenericPools.GetList(out List<CardUpgradeState> modifiedUpgrades, cardStateModifiers.GetCardUpgrades());
            using var usingIds = GenericPools.GetList(out List<string> ids);
            upgradeTree.GetIdsOfPreviousUpgrades(ids, upgradeState);

            for (int i = modifiedUpgrades.Count - 1; i >= 0; --i)
            {
                string upgradeId = modifiedUpgrades[i].GetCardUpgradeDataId();
                if (ids.Contains(upgradeId))
                {
                    upgradeState.MergePreviousUpgrade(modifiedUpgrades[i]);
                }
            }
        }
    }

    /// <summary>
    /// A new trait type is added. An existing one stacks by mode: ParamInt bumps every matching
    /// trait by 1, and ParamIntLargest keeps whichever value is larger. The upgrade's trait
    /// removals run after its additions.
    /// </summary>
    public void SetupTraitUpgrades(CardUpgradeState upgradeState)
    {
        foreach (CardTraitData cardTraitData in upgradeState.GetTraitDataUpgrades())
        {
            if (!HasTrait(TypeNameCache.GetType(cardTraitData.GetTraitStateName())))
                AddTrait(cardTraitData);
            else if (cardTraitData.GetStackMode() == CardTraitData.StackMode.ParamInt)
            {
                foreach (CardTraitState trait in GetTraitStates())
                {
                    if (trait.GetTraitStateName() == cardTraitData.GetTraitStateName())
                    {
                        int paramInt = trait.GetParamInt();
                        trait.SetParamInt(paramInt + 1);
                    }
                }
            }
            else if (cardTraitData.GetStackMode() == CardTraitData.StackMode.ParamIntLargest)
            {
                int upgradeDataParamInt = cardTraitData.GetParamInt();
                foreach (CardTraitState trait in GetTraitStates())
                {
                    if (trait.GetTraitStateName() == cardTraitData.GetTraitStateName())
                    {
                        int paramInt = trait.GetParamInt();
                        if (upgradeDataParamInt <= paramInt)
                        {
                            break;
                        }

                        RemoveTrait(trait.GetTraitStateName());
                        AddTrait(cardTraitData);
                        break;
                    }
                }
            }
        }

        foreach (string removedTrait in upgradeState.GetRemoveTraitUpgrades())
        {
            if (HasTrait(TypeNameCache.GetType(removedTrait)))
            {
                RemoveTrait(removedTrait);
            }
        }

        RefreshCombinedCardTraits();
    }

    /// <summary>
    /// Removes the traits that the upgrade added, dropping their slots entirely.
    /// </summary>
    public void RemoveTraitUpgrades(CardUpgradeState upgradeState)
    {
        foreach (CardTraitData cardTraitData in upgradeState.GetTraitDataUpgrades())
        {
            if (HasTrait(TypeNameCache.GetType(cardTraitData.GetTraitStateName())))
                RemoveTrait(cardTraitData.GetTraitStateName(), false);
        }

        RefreshCombinedCardTraits();
    }

    /// <summary>
    /// Builds one trigger state per data entry into the given list. The optional id tags them so
    /// RemoveTriggers can remove just this upgrade's copies.
    /// </summary>
    private void SetupTriggers(List<CardTriggerEffectData> triggersData, List<CardTriggerEffectState> triggersList, SaveManager saveManager = null, string triggerId = null)
    {
        foreach (var effectData in triggersData) {
            var triggerEffect = new CardTriggerEffectState();
            triggerEffect.Setup(effectData, this, saveManager);
            triggersList.Add(triggerEffect);

            if (triggerId != null) {
                triggerEffect.SetTriggerId(triggerId);
            }
        }
    }

    /// <summary>
    /// Removes every trigger built from the given data. With an id, only triggers carrying that id
    /// are removed; they are collected first so the list is not changed while it is enumerated.
    /// </summary>
    private void RemoveTriggers(List<CardTriggerEffectData> triggersData, List<CardTriggerEffectState> triggersList, string triggerId = null)
    {
        foreach (var characterTriggerData in triggersData)
        {
            List<CardTriggerEffectState> removeTriggers = new List<CardTriggerEffectState>();
            foreach (var trigger in triggersList)
            {
                if (trigger.IsTriggerData(characterTriggerData))
                {
                    if (triggerId == null || triggerId == trigger.GetTriggerId())
                    {
                        removeTriggers.Add(trigger);
                    }
                }
            }
            foreach (CardTriggerEffectState trigger in removeTriggers)
            {
                triggersList.Remove(trigger);
            }
        }
    }

    /// <summary>
    /// Replays the traits and triggers of upgrades already stored in the modifiers; the upgrades
    /// themselves are not re-added. Starting upgrades from the data are then applied through
    /// Upgrade, with the animation suppressed.
    /// </summary>
    private void SetupCardModifierUpgrades(CardStateModifiers cardStateModifiers, CardData cardData = null, bool setupStartingUpgrade = false, SaveManager saveManager = null)
    {
        var cardUpgradeStates = cardStateModifiers.GetCardUpgrades();
        foreach (CardUpgradeState upgradeState in cardUpgradeStates)
        {
            SetupTraitUpgrades(upgradeState);
            SetupTriggers(upgradeState.GetCardTriggerUpgrades(), upgradeTriggers, saveManager);
        }

        if (setupStartingUpgrade && cardData != null)
        {
            foreach (CardUpgradeData upgradeData in cardData.GetUpgradeData())
            {
                CardUpgradeState upgradeState = new CardUpgradeState();
                upgradeState.Setup(upgradeData);
                this.Upgrade(upgradeState, saveManager, true);
            }
        }
    }

    /// <summary>
    /// Data traits come first, then merged card traits deduplicated by name, and then the combined
    /// list is rebuilt.
    /// </summary>
    private void SetupTraits(CardData cardData, SaveManager saveManager)
    {
        List<CardTraitData> cardTraits = cardData.GetTraits();
        for (int i = 0; i < cardTraits.Count; ++i)
        {
            CardTraitData trait = cardTraits[i];
            AddTrait(trait);
        }

        foreach (var trait in cardModifiers.GetMergeCardTraits(saveManager))
        {
            AddMergedTrait(trait);
        }

        // Rebuild the list to ensure proper ordering is preserved
        RefreshCombinedCardTraits();
    }

    /// <summary>
    /// Creates the trait by its state name through reflection, so the name must resolve to a
    /// CardTraitState subclass with a parameterless constructor.
    /// </summary>
    private CardTraitState GetNewCardTraitState(CardTraitData traitData, bool isTempReplacement = false)
    {
        CardTraitState newTrait = (CardTraitState)Activator.CreateInstance(TypeNameCache.GetType(traitData.GetTraitStateName()));
        newTrait.Setup(traitData, this, isTempReplacement);
        return newTrait;
    }

    private void SetupStartingUpgrades( CardData cardData)
    {
        foreach (CardUpgradeData upgradeData in cardData.GetUpgradeData())
        {
            startingUpgrades.Add(upgradeData);
        }
    }

    /// <summary>
    /// Data effects come first in data order; merged card effects are appended after them with the
    /// adjusted targeting.
    /// </summary>
    private void SetupEffects(CardData cardData, SaveManager saveManager)
    {
        // Add the effects defined on the card data
        List<CardEffectData> cardEffects = cardData.GetEffects(); 
        for (int i = 0; i < cardEffects.Count; ++i)
        {
            var cardEffect = new CardEffectState();
            cardEffect.Setup(cardEffects[i], this, saveManager);
            effects.Add(cardEffect);
        }
        
        AddAllMergeEffects(saveManager);
    }

    /// <summary>
    /// Adds merge effects, deduplicated merge traits and merge triggers after copied upgrades.
    /// Traits come from the source modifiers, while effects and triggers come from this card's own
    /// modifiers.
    /// </summary>
    private void SetupMergeCards(CardStateModifiers cardStateModifiers, SaveManager saveManager)
    {
        AddAllMergeEffects(saveManager);

        foreach (var trait in cardStateModifiers.GetMergeCardTraits(saveManager))
        {
            AddMergedTrait(trait);
        }

        foreach (var trigger in cardModifiers.GetMergeCardTriggers(saveManager))
        {
            var triggerEffect = new CardTriggerEffectState();
            triggerEffect.Setup(trigger, this, saveManager);
            triggers.Add(triggerEffect);
        }

        // Rebuild the list to ensure proper ordering is preserved
        RefreshCombinedCardTraits();
    }

    /// <summary>
    /// Builds text-only trait states for traits granted by upgrades. It skips removable traits that
    /// something removes and skips the corrupt trait. It applies trait replacements, skips a
    /// replaced trait the card already has, skips traits the same upgrade removes, and for
    /// permanent upgrades also skips traits removed elsewhere.
    /// </summary>
    private void CollectBodyTraitUpgradeText(CardStateModifiers modifiers, bool areTempModifiers, List<CardTraitTextInfo> collectedCardTraitTextInfos, HashSet<Type> removedTraits)
    {
        if (modifiers == null)
        {
            return;
        }

        List<CardUpgradeState> cardUpgrades = modifiers.GetCardUpgrades();

        if (cardUpgrades == null)
        {
            return;
        }

        foreach (CardUpgradeState cardUpgradeState in cardUpgrades)
        {
            foreach (CardTraitData traitData in cardUpgradeState.GetTraitDataUpgrades())
            {
                Type type = TypeNameCache.GetType(traitData.GetTraitStateName());

                // Do not show the overriden trait, this upgrade will remove that trait
                if (traitData.GetTraitIsRemovable() && removedTraits.Contains(type))
                {
                    continue;
                }

                if(type == typeof(CardTraitCorruptState))
                {
                    continue;
                }

                Type traitStateType = TypeNameCache.GetType(traitData.GetTraitStateName());

                // A replacement turns the upgrade's trait into its target type, so the text
                // describes the trait the card actually gets.
                foreach (CardStateModifiers.CardTraitReplacements pathData in cardModifiers.GetTraitReplacements())
                {
                    string source = pathData.oldTrait;
                    string target = pathData.newTrait;

                    if (traitData.GetTraitStateName() == source)
                    {
                        traitStateType = TypeNameCache.GetType(target);
                        break;
                    }
                }
                if (traitStateType == type && areTempModifiers)
                {
                    foreach (CardStateModifiers.CardTraitReplacements pathData in GetCardStateModifiers().GetTraitReplacements())
                    {
                        string source = pathData.oldTrait;
                        string target = pathData.newTrait;

                        if (traitData.GetTraitStateName() == source)
                        {
                            traitStateType = TypeNameCache.GetType(target);
                            break;
                        }
                    }
                }
                // When the replacement type is already on the card, its text is already shown by
                // the normal trait pass, so the line is skipped.
                if (traitStateType != type && HasTrait(traitStateType))
                {
                    continue;
                }
                type = traitStateType;

                // Do not show the removed upgrade traits, the related upgrades removing the relevant statuses will be showing that
                if (!cardUpgradeState.GetRemoveTraitUpgrades().Contains(traitData.GetTraitStateName()))
                {
                    // Do not show if it is already removed
                    if (areTempModifiers || (!IsUpgradeRemovedTrait(type, cardModifiers) && !IsUpgradeRemovedTrait(type, temporaryCardModifiers)))
                    {
                        // This instance exists only to produce text; it is never added to any
                        // trait list.
                        CardTraitState newTrait = (CardTraitState)Activator.CreateInstance(type);
                        newTrait.Setup(traitData, this, false);
                        if (!string.IsNullOrEmpty(newTrait.GetCardText()))
                        {
                            collectedCardTraitTextInfos.Add(new CardTraitTextInfo(newTrait, cardUpgradeState, areTempModifiers, false));
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Folds entries that share a trait name into the first one. For ParamInt traits each duplicate
    /// raises the first entry's value by 1, so three identical entries display the first with +2
    /// and hide the other two. Surviving entries are written with the highlight style of their
    /// upgrade.
    /// </summary>
    private void SetupBodyTraitUpgradeText(StringBuilder stringBuilder, List<CardTraitTextInfo> collectedCardTraitTextInfos)
    {
        // Mark duplicates so we don't show the same trait multiple times
        for (int i = 0; i < collectedCardTraitTextInfos.Count; ++i)
        {
            // Skip already duplicated
            if (collectedCardTraitTextInfos[i].isDup)
                continue;

            CardTraitState traitState1 = collectedCardTraitTextInfos[i].cardTraitState;
            for (int j = 0; j < collectedCardTraitTextInfos.Count; ++j)
            {
                // Skip already duplicated
                if (collectedCardTraitTextInfos[j].isDup)
                    continue;

                CardTraitState traitState2 = collectedCardTraitTextInfos[j].cardTraitState;

                if (i != j && traitState1.GetTraitStateName() == traitState2.GetTraitStateName())
                {
                    if (traitState1.GetStackMode() == CardTraitData.StackMode.ParamInt)
                    {
                        int paramInt = traitState1.GetParamInt();
                        traitState1.SetParamInt(paramInt + 1);
                    }
                    collectedCardTraitTextInfos[j].isDup = true;
                }
            }
        }
        foreach (CardTraitTextInfo info in collectedCardTraitTextInfos)
        {
            if (info.isDup)
                continue;

            bool useUpgradeHighlightTextTags = info.cardUpgradeState != null ? info.cardUpgradeState.GetUseUpgradeHighlightTextTags() : false;
            CardTextHelper.AppendCardTraitOrAbility(stringBuilder, CardTextHelper.FormatTextAsUpgrade(info.cardTraitState.GetCardText(), info.fromTempModifier, useUpgradeHighlightTextTags));
        }
    }

    private bool CheckStatusEffectInModifiers(StatusEffectStackData checkStatus, CardStateModifiers stateModifiers, out bool useUpgradeHighlightTextTags)
    {
        List<CardUpgradeState> upgrades = stateModifiers.GetCardUpgrades();
        foreach (CardUpgradeState cardUpgradeState in upgrades)
        {
            if (cardUpgradeState.HasStatusEffect(checkStatus.statusId))
            {
                useUpgradeHighlightTextTags = cardUpgradeState.GetUseUpgradeHighlightTextTags();
                return true;
            }
        }
        useUpgradeHighlightTextTags = false;
        return false;
    }

    /// <summary>
    /// Spawner cards only. Each status effect is written highlighted as permanent when a permanent
    /// upgrade grants it, otherwise as temporary when a temporary upgrade does, otherwise as plain
    /// text.
    /// </summary>
    private void SetupBodyStatusEffectsText(StringBuilder stringBuilder, CardStateModifiers modifiers, CardStateModifiers temporaryModifiers)
    {
        if (!IsSpawnerCard())
        {
            return;
        }

        using var usingList = GenericPools.GetList(out List<StatusEffectStackData> statusEffects);
        if (!TryGetStatusEffects(statusEffects, HasDualityStatusEffect()))
        {
            return;
        }

        foreach (StatusEffectStackData effect in statusEffects)
        {
            bool useUpgradeHighlightTextTags;
            if (CheckStatusEffectInModifiers(effect, modifiers, out useUpgradeHighlightTextTags))
            {
                CardTextHelper.SetStatusEffectsUpgradeText(this, stringBuilder, effect, false, useUpgradeHighlightTextTags);
            }
            else if (CheckStatusEffectInModifiers(effect, temporaryModifiers, out useUpgradeHighlightTextTags))
            {
                CardTextHelper.SetStatusEffectsUpgradeText(this, stringBuilder, effect, true, useUpgradeHighlightTextTags);
            }
            else
            {
                CardTextHelper.SetUnupgradedStatusEffectText(this, stringBuilder, effect);
            }
        }
    }

    /// <summary>
    /// Gathers status effects without duality doubling.
    /// </summary>
    public bool TryGetStatusEffects(List<StatusEffectStackData> result)
    {
        return TryGetStatusEffects(result, false);
    }

    /// <summary>
    /// For spawner cards with a character, copies the starting statuses, doubles those affected by
    /// duality when asked, and merges in permanent and then temporary upgrade statuses. Results are
    /// appended to the list, which is not cleared. Other cards return false and leave the list
    /// untouched.
    /// </summary>
    public bool TryGetStatusEffects(List<StatusEffectStackData> result, bool applyDuality)
    {
        CharacterData cardCharacterData = GetSpawnCharacterData();
        if (IsSpawnerCard() && cardCharacterData != null)
        {
            List<StatusEffectStackData> statusEffectStackDatas = new List<StatusEffectStackData>();

            cardCharacterData.GetStartingStatusEffectsCopy(statusEffectStackDatas);

            StatusEffectManager statusEffectManager = GameObjectUtil.OrNull(AllGameManagers.Instance)?.GetStatusEffectManager();

            // Apply duality here so the game code decides when (and if) duality should be applied
            foreach (StatusEffectStackData statusEffect in statusEffectStackDatas)
            {
                if (applyDuality && StatusEffectDualityState.IsStatusEffectedByDuality(statusEffect.statusId, statusEffectManager)) 
                {
                    // For example, a starting status of 3 stacks becomes 6 when duality applies to
                    // it.
                    statusEffect.count *= 2;
                }
            }

            // now apply card upgrade effects
            var cardUpgradeStates = GetCardStateModifiers().GetCardUpgrades();
            var mergedStatusEffectDatas = StatusEffectHelper.MergeStatusEffectDatas(applyDuality, statusEffectStackDatas, cardUpgradeStates);

            // now apply temporary upgrade effects
            var tempModsizeUpgradeStates = GetTemporaryCardStateModifiers().GetCardUpgrades();
            var finalStatusEffectDatas = StatusEffectHelper.MergeStatusEffectDatas(applyDuality, mergedStatusEffectDatas, tempModsizeUpgradeStates);

            result.AddRange(finalStatusEffectDatas);

            return true;
        }
        return false; // return empty list
    }

    /// <summary>
    /// Returns the first matching entry's count without duality, or 0 when the card has no status
    /// effects or the status is absent.
    /// </summary>
    private int GetStatusEffectCount(string statusId)
    {
        using var usingList = GenericPools.GetList(out List<StatusEffectStackData> statusEffects);
        if (TryGetStatusEffects(statusEffects))
        {
            foreach (var effect in statusEffects)
            {
                if (effect.statusId == statusId)
                {
                    return effect.count;
                }
            }
        }
        return 0;
    }

    /// <summary>
    /// Setting the override also raises the flag, so even CardPile.None counts as an active
    /// override here.
    /// </summary>
    public void SetRemoveFromStandByPileOverride(CardPile setOverride)
    {
        this.useRemoveFromStandByPileOverride = true;
        this.removeFromStandByPileOverride = setOverride;
    }

    public bool GetRemoveFromStandByPileOverride(out CardPile getOverride)
    {
        getOverride = this.removeFromStandByPileOverride;
        return this.useRemoveFromStandByPileOverride;
    }

    /// <summary>
    /// Also called by ResetTemporaryCardModifiers, so the override lasts only until that reset.
    /// </summary>
    public void ClearRemoveFromStandByPileOverride()
    {
        this.removeFromStandByPileOverride = CardPile.None;
        this.useRemoveFromStandByPileOverride = false;
    }

    /// <summary>
    /// For each upgrade, the description is shown when the upgrade allows it, the key is
    /// translated, the upgrade changes statuses, traits, triggers, room modifiers or a unit
    /// ability, and upgrade data can be looked up. Character trigger, card trigger and room
    /// modifier lines follow for every upgrade.
    /// </summary>
    private void SetupBodyUpgradeText(StringBuilder stringBuilder, CardStateModifiers modifiers, bool areTempModifiers, bool highlightEntireUpgrade)
    {
        if (modifiers != null)
        {
            SaveManager saveManager = GameObjectUtil.OrNull(AllGameManagers.Instance)?.GetSaveManager();
            var cardUpgrades = modifiers.GetCardUpgrades();
            foreach (CardUpgradeState upgradeState in cardUpgrades)
            {
                if (upgradeState.GetShowUpgradeDescriptionOnCards()
                    && upgradeState.GetUpgradeDescriptionKey().HasTranslation()
                    && (upgradeState.GetStatusEffectUpgrades().Count > 0 || upgradeState.GetTraitDataUpgrades().Count > 0 ||
                        upgradeState.GetCardTriggerUpgrades().Count > 0 || upgradeState.GetTriggerUpgrades().Count > 0 ||
                        upgradeState.GetRoomModifierUpgrades().Count > 0 || upgradeState.GetUnitAbilityUpgrade() != null)
                    && saveManager != null)
                {
                    CardUpgradeData upgradeData = saveManager.GetAllGameData().FindCardUpgradeData(upgradeState.GetCardUpgradeDataId());
                    if (upgradeData != null)
                    {
                        this.AppendTextAsUpgrade(stringBuilder, upgradeState.GetUpgradeDescriptionKey().Localize(new CardEffectLocalizationContext(upgradeData, null, this)), areTempModifiers, upgradeState.GetUseUpgradeHighlightTextTags());
                        stringBuilder.Append(Environment.NewLine);
                    }
                }

                bool useUpgradeHighlightTextTags = upgradeState.GetUseUpgradeHighlightTextTags();
                List<CharacterTriggerData> triggerUpgrades = upgradeState.GetTriggerUpgrades();
                // Character triggers from the upgrades this one replaces; they let the new trigger
                // text highlight only what was added.
                IEnumerable<CharacterTriggerData> removedTriggers = upgradeState.GetUpgradesToRemove().SelectMany(u => u.GetCharacterTriggerUpgrades());

                SetupCharacterTriggerBodyUpgradeText(stringBuilder, triggerUpgrades, areTempModifiers, useUpgradeHighlightTextTags, highlightEntireUpgrade, removedTriggers);

                List<CardTriggerEffectData> triggerCardUpgrades = upgradeState.GetCardTriggerUpgrades();
                SetupCardTriggerBodyUpgradeText(stringBuilder, triggerCardUpgrades, areTempModifiers, useUpgradeHighlightTextTags, highlightEntireUpgrade);

                List<RoomModifierData> roomModifierUpgrades = upgradeState.GetRoomModifierUpgrades();
                SetupRoomModifierBodyUpgradeText(stringBuilder, roomModifierUpgrades, areTempModifiers, useUpgradeHighlightTextTags);
            }
        }
    }

    private void SetupCharacterTriggerBodyUpgradeText(StringBuilder stringBuilder, List<CharacterTriggerData> triggerUpgrades, bool areTempModifiers, bool useUpgradeHighlightTextTags, bool highlightEntireUpgrade, IEnumerable<CharacterTriggerData> removedTriggers)
    {
        var relicManager = GameObjectUtil.OrNull(AllGameManagers.Instance)?.GetRelicManager();
        foreach (CharacterTriggerData effectData in triggerUpgrades)
        {
            if (effectData.GetDescriptionKey().HasTranslation())
            {
                var keyword = CharacterTriggerData.GetKeywordText(effectData.GetTrigger());
                var description = effectData.GetDescriptionKey().Localize(new CardEffectLocalizationContext(effectData, null, this));

                // check for part of the new text to highlight if applicable
                int newContentIndex = 0;
                // When the new description starts with the replaced trigger's text, only the rest
                // is new. For example, a removed "Deal 5" and a new "Deal 5 and heal 2" give index
                // 6, so only " and heal 2" gets highlighted.
                foreach (CharacterTriggerData removedTrigger in removedTriggers)
                {
                    if (removedTrigger.GetTrigger() == effectData.GetTrigger())
                    {
                        var removedDesc = removedTrigger.GetDescriptionKey().Localize(new CardEffectLocalizationContext(removedTrigger, null, this));
                        if (description.StartsWith(removedDesc))
                        {
                            newContentIndex = removedDesc.Length;
                        }
                    }
                }

                AppendTriggerTextAsUpgrade(stringBuilder, keyword, description, areTempModifiers, useUpgradeHighlightTextTags, highlightEntireUpgrade, newContentIndex);
                stringBuilder.Append(Environment.NewLine);
            }
        }
    }

    private void SetupCardTriggerBodyUpgradeText(StringBuilder stringBuilder, List<CardTriggerEffectData> triggerUpgrades, bool areTempModifiers, bool useUpgradeHighlightTextTags, bool highlightEntireUpgrade)
    {
        var relicManager = GameObjectUtil.OrNull(AllGameManagers.Instance)?.GetRelicManager();
        foreach (CardTriggerEffectData triggerData in triggerUpgrades)
        {
            string triggerName = string.Empty;
            CardTriggerTypeMethods.GetLocalizedName(triggerData.GetTrigger(), out triggerName, true);

            string descriptionKey = triggerData.GetDescriptionKey();
            // Untranslated keys show a fixed placeholder, but spell OnCast triggers are skipped
            // here and are written by SetupOnCastTriggerUpgradeText.
            string descriptionText = descriptionKey.HasTranslation() ? descriptionKey.Localize(new CardEffectLocalizationContext(triggerData, null, this)) : "NO DESCRIPTION PROVIDED";
            if (GetCardType() != CardType.Spell || triggerData.GetTrigger() != CardTriggerType.OnCast)
            {
                AppendTriggerTextAsUpgrade(stringBuilder, triggerName, descriptionText, areTempModifiers, useUpgradeHighlightTextTags, highlightEntireUpgrade);
                stringBuilder.Append(Environment.NewLine);
            }
        }
    }

    /// <summary>
    /// Builds the ability text from the card data itself and writes it through the upgrade
    /// formatter.
    /// </summary>
    private void SetupUnitAbilityUpgradeText(StringBuilder stringBuilder, CardData unitAbility, bool areTempModifiers, bool useUpgradeHighlightTextTags, bool highlightEntireUpgrade)
    {
        // setup the card text using the card data directly instead of going through the upgrade data
        // method normally used in SetupCardBodyUpgradeText because we need to go through the state's
        // card data directly in order to highlight the text in the proper places
        string cardText = CardUpgradeData.GenerateUnitAbilityCardText(unitAbility);
        
        // insert into upgrade string
        this.AppendTextAsUpgrade(stringBuilder, cardText, areTempModifiers, useUpgradeHighlightTextTags);
        stringBuilder.Append(Environment.NewLine);
    }

    /// <summary>
    /// Writes spell OnCast upgrade triggers that have a translated description. A trigger forced to
    /// highlight, for example by MergeUpgradeTriggers, is written as temporary and highlighted.
    /// </summary>
    private void SetupOnCastTriggerUpgradeText(StringBuilder stringBuilder, bool useUpgradeHighlightTextTags)
    {
        var relicManager = GameObjectUtil.OrNull(AllGameManagers.Instance)?.GetRelicManager();
        foreach (CardTriggerEffectState trigger in upgradeTriggers)
        {
            string descriptionKey = trigger.GetDescriptionKey();
            string descriptionText = descriptionKey.HasTranslation() ? descriptionKey.Localize(new CardEffectLocalizationContext(trigger, null, this)) : "NO DESCRIPTION PROVIDED";

            if (GetCardType() == CardType.Spell && trigger.GetTrigger() == CardTriggerType.OnCast && descriptionKey.HasTranslation())
            {
                AppendTextAsUpgrade(stringBuilder, descriptionText, trigger.GetForceUpgradeHighlightOnCardText(), useUpgradeHighlightTextTags || trigger.GetForceUpgradeHighlightOnCardText());
                stringBuilder.Append(Environment.NewLine);
            }
        }
    }

    private void SetupRoomModifierBodyUpgradeText(StringBuilder stringBuilder, List<RoomModifierData> roomModifiers, bool areTempModifiers, bool useUpgradeHighlightTextTags)
    {
        for (int i = 0; i < roomModifiers.Count; ++i)
        {
            RoomModifierData roomModifier = roomModifiers[i];

            if (roomModifier.GetUseTitleForCardDescription())
            {
                // Modifiers flagged to use their title localize their class name as the key.
                string text = LocalizationExtensions.Localize(roomModifier.GetRoomStateModifierClassName());
                AppendTextAsUpgrade(stringBuilder, text, areTempModifiers, useUpgradeHighlightTextTags);
                stringBuilder.Append(Environment.NewLine);
            }
            else if (roomModifier.GetDescriptionKey().HasTranslation())
            {
                string descriptionText = roomModifier.GetDescriptionKey().Localize(new CardEffectLocalizationContext(roomModifier, null, this));
                AppendTextAsUpgrade(stringBuilder, descriptionText, areTempModifiers, useUpgradeHighlightTextTags);
                stringBuilder.Append(Environment.NewLine);
            }

            // A comma goes after every modifier except the last, even one that wrote no text.
            if (i < roomModifiers.Count - 1) // no comma on last effect
            {
                stringBuilder.Append(", ");
            }
        }
    }
    
    private void TestValidity()
    {
        if (cardType == CardType.Invalid)
        {
            Log.Error(LogGroups.Gameplay, "Invalid card data, card must have a valid type when set up.");
        }
    }

    /// <summary>
    /// Any effect implementing the monster spawner interface counts as a spawn effect.
    /// </summary>
    private static bool IsCharacterSpawnEffect(ICardEffect cardEffect)
    {
        if (cardEffect is ICardEffectMonsterSpawner)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// True when any upgrade in the set grants a trait of exactly this type.
    /// </summary>
    private static bool IsUpgradeTrait(Type traitType, CardStateModifiers checkModifiers)
    {
        foreach (CardUpgradeState upgradeState in checkModifiers.GetCardUpgrades())
        {
            foreach (CardTraitData cardTraitData in upgradeState.GetTraitDataUpgrades())
            {
                if (TypeNameCache.GetType(cardTraitData.GetTraitStateName()) == traitType)
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// True when any upgrade in the set lists this type for removal.
    /// </summary>
    private static bool IsUpgradeRemovedTrait(Type traitType, CardStateModifiers checkModifiers)
    {
        foreach (CardUpgradeState upgradeState in checkModifiers.GetCardUpgrades())
        {
            foreach (string removedTrait in upgradeState.GetRemoveTraitUpgrades())
            {
                if (TypeNameCache.GetType(removedTrait) == traitType)
                {
                    return true;
                }
            }
        }
        return false;
    }

    // Generally should only be used for generating text it involves the creation of a HashSet and there is probably a better, faster way to check for this
    public void GetAllUpgradeRemovedTraits(HashSet<Type> removedTraitTypes)
    {
        // Adds to the caller's set without clearing it, permanent upgrades first, then temporary
        // ones.
        foreach (CardUpgradeState upgradeState in cardModifiers.GetCardUpgrades())
        {
            foreach (string removedTrait in upgradeState.GetRemoveTraitUpgrades())
            {
                removedTraitTypes.Add(TypeNameCache.GetType(removedTrait));
            }
        }

        foreach (CardUpgradeState upgradeState in temporaryCardModifiers.GetCardUpgrades())
        {
            foreach (string removedTrait in upgradeState.GetRemoveTraitUpgrades())
            {
                removedTraitTypes.Add(TypeNameCache.GetType(removedTrait));
            }
        }
    }

    /// <summary>
    /// Replaces the previous snapshot with the room's current monsters and heroes.
    /// </summary>
    public void CacheRoomStateCharactersAtTimeOfCardPlay(RoomState roomState)
    {
        charactersInRoomAtTimeOfCardPlay.Clear();
        roomState.AddCharactersToList(
            charactersInRoomAtTimeOfCardPlay,
            Team.Type.Monsters | Team.Type.Heroes);
    }

    /// <summary>
    /// Null, destroyed or dead characters always fail, even if they were present when the card was
    /// played.
    /// </summary>
    public bool CharacterInRoomAtTimeOfCardPlay(CharacterState character)
    {
        if (character == null) {
            return false;
        }

        if (character.IsDestroyed || character.IsDead) {
            return false;
        }
        return charactersInRoomAtTimeOfCardPlay.Contains(character);
    }

    /// <summary>
    /// Skips the rebuild when neither the local flag nor either modifier set's counter has changed.
    /// Otherwise it applies trait replacements to the base list, rebuilds the combined list from
    /// base and temporary traits, adds traits from temporary upgrades, applies the exhaust rules,
    /// and records new counter snapshots.
    /// </summary>
    private void RefreshCombinedCardTraits(bool forceRefresh = false)
    {
        if(!forceRefresh 
            && !refreshCombinedTraitsDirty 
            && refreshCombinedTraitsCardModifiersDirtyCount == cardModifiers.CombinedTraitsDirtyCount 
            && refreshCombinedTraitsTempCardModifiersDirtyCount == temporaryCardModifiers.CombinedTraitsDirtyCount)
        {
            return;
        }

        List<CardStateModifiers.CardTraitReplacements> traitReplacements = cardModifiers.GetTraitReplacements();
        foreach (var pathData in traitReplacements)
        {
            string source = pathData.oldTrait;
            string target = pathData.newTrait;

            CardTraitState traitState = traits.Find(t => t.GetType().ToString() == source);
            if (traitState != null)
            {
                CardTraitData oldTrait = traitState.GetCardTraitData().Copy();
                int index = traits.IndexOf(traitState);
                traits.Remove(traitState);

                oldTrait.traitStateName = target;
                // AddTrait also appends to the old combined list and sets the dirty flag, but the
                // list is rebuilt below and the flag is cleared at the end, so only the base list
                // insertion lasts.
                AddTrait(oldTrait, index);
            }
        }

        List<CardTraitState> tempTraits = temporaryCardModifiers.GetTemporaryTraits();
        // A new list is assigned instead of clearing the old one, so copies handed out earlier
        // stay unchanged.
        combinedTraits = new List<CardTraitState>(traits.Count + tempTraits.Count);
        combinedTraits.AddRange(traits);
        combinedTraits.AddRange(tempTraits);

        using var usingTraitTypes = GenericPools.GetHashSet(out HashSet<Type> traitTypes);
        foreach (CardTraitState state in combinedTraits)
        {
            traitTypes.Add(state.GetType());
        }

        using var usingRemovedTraits = GenericPools.GetHashSet(out HashSet<Type> removedTraits);
        GetAllUpgradeRemovedTraits(removedTraits);

        foreach (CardUpgradeState temporaryUpgrade in temporaryCardModifiers.GetCardUpgrades())
        {
            foreach (CardTraitData traitData in temporaryUpgrade.GetTraitDataUpgrades())
            {
                // Types already present or removed by an upgrade are skipped, so a temporary
                // upgrade never duplicates an existing trait.
                Type type = TypeNameCache.GetType(traitData.GetTraitStateName());
                if (traitTypes.Contains(type) || removedTraits.Contains(type))
                    continue;
                {
                    bool foundPath = false;
                    foreach (var pathData in traitReplacements)
                    {
                        string source = pathData.oldTrait;
                        string target = pathData.newTrait;


                        if (traitData.traitStateName == source)
                        {
                            foundPath = true;
                            CardTraitData pathTrait = traitData.Copy();
                            pathTrait.traitStateName = target;

                            // Ensure we don't duplicate a trait
                            if (traitTypes.Contains(TypeNameCache.GetType(target)))
                                break;

                            // A replaced temporary upgrade trait is built as a temporary
                            // replacement, which makes trait text format it as temporary.
                            CardTraitState tempState = GetNewCardTraitState(pathTrait, true);
                            combinedTraits.Add(tempState);
                            traitTypes.Add(tempState.GetType());
                            break;
                        }
                    }

                    if (!foundPath)
                    {
                        CardTraitState tempState = GetNewCardTraitState(traitData);
                        combinedTraits.Add(tempState);
                        traitTypes.Add(tempState.GetType());
                    }
                }
            }
        }

        // Reorder the exhausted state traits, so emit the corrected text
        if (traitTypes.Contains(typeof(CardTraitExhaustState)) && traitTypes.Contains(typeof(CardTraitSelfPurge)))
        {
            // When self-purge is present, every exhaust trait is swapped in place for a dummy so
            // that only the self-purge text and behaviour remain. Using a dummy keeps list indexes
            // unchanged.
            for (int i = 0; i < combinedTraits.Count; ++i)
            {
                if (combinedTraits[i].GetType() == typeof(CardTraitExhaustState))
                {
                    combinedTraits.Insert(i, new CardTraitDummy());
                    combinedTraits.RemoveAt(i + 1);
                }
            }
            // Should no longer have exhaust or single use traits present
            traitTypes.RemoveWhere(type => type == typeof(CardTraitExhaustState));
        }

        // Multiple exhaust traits should only show one
        if (traitTypes.Contains(typeof(CardTraitExhaustState)))
        {
            bool firstFound = false;
            // The walk runs backwards, so the last exhaust trait is kept and earlier ones become
            // dummies. For example, exhaust traits at positions 1 and 4 leave position 4.
            for (int i = combinedTraits.Count - 1; i >= 0; --i)
            {
                if (combinedTraits[i].GetType() == typeof(CardTraitExhaustState))
                {
                    if (!firstFound)
                    {
                        firstFound = true;
                    }
                    else
                    {
                        combinedTraits.Insert(i, new CardTraitDummy());
                        combinedTraits.RemoveAt(i + 1);
                    }
                }
            }
        }

        // The snapshots let the next call skip the rebuild until something changes again.
        refreshCombinedTraitsDirty = false;
        this.refreshCombinedTraitsCardModifiersDirtyCount = this.cardModifiers.CombinedTraitsDirtyCount;
        this.refreshCombinedTraitsTempCardModifiersDirtyCount = this.temporaryCardModifiers.CombinedTraitsDirtyCount;
    }

    private void AppendTextAsUpgrade(StringBuilder stringBuilder, string text, bool isTempModifier, bool useUpgradeHighlightTextTags)
    {
        stringBuilder.Append(CardTextHelper.FormatTextAsUpgrade(text, isTempModifier, useUpgradeHighlightTextTags));
    }

    /// <summary>
    /// Writes "trigger: description", optionally highlighted. With highlightEntireUpgrade and a
    /// positive index, only the text after the index is wrapped in the tag. Otherwise the localized
    /// highlighted formats place the tag. Without highlighting, the plain colon format or the bare
    /// description is used.
    /// </summary>
    private void AppendTriggerTextAsUpgrade(StringBuilder stringBuilder, string trigger, string description, bool isTempModifier, bool useUpgradeHighlightTextTags, bool highlightEntireUpgrade, int newContentIndex=0)
    {
        if (useUpgradeHighlightTextTags)
        {
            string textTagName = isTempModifier ? TempHighlightTextTag : HighlightTextTag;

            // if we have a value for highlighting, then do inline highlighting of only that part
            if (highlightEntireUpgrade && newContentIndex > 0)
            {
                // The index must not exceed the description length; callers derive it from a
                // prefix of the description.
                string firstHalf = description.Substring(0, newContentIndex);
                string secondHalf = description.Substring(newContentIndex);
                string singleFullHighlighted = $"{firstHalf}<{textTagName}>{secondHalf}</{textTagName}>";

                if (!string.IsNullOrEmpty(trigger))
                {
                    stringBuilder.AppendFormat(ScriptLocalization.TextFormat.Colon.Localize(), trigger, singleFullHighlighted);
                }
                else
                {
                    stringBuilder.Append(singleFullHighlighted);
                }
                return;
            }

            if (!string.IsNullOrEmpty(trigger))
            {
                var format = highlightEntireUpgrade ? ScriptLocalization.TextFormat.Colon_Highlighted_Entire : ScriptLocalization.TextFormat.Colon_Highlighted;

                stringBuilder.AppendFormat(format.Localize(), textTagName, trigger, description);
            }
            else
            {
                stringBuilder.AppendFormat(ScriptLocalization.TextFormat.Highlighted.Localize(), textTagName, description);
            }
        }
        else
        {
            if (!string.IsNullOrEmpty(trigger))
            {
                stringBuilder.AppendFormat(ScriptLocalization.TextFormat.Colon.Localize(), trigger, description);
            }
            else
            {
                stringBuilder.Append(description);
            }
        }
    }

    /// <summary>
    /// Static version used for replacement values; it wraps the whole string when highlighting is
    /// on and leaves it unchanged otherwise.
    /// </summary>
    private static void AppendTextAsUpgrade(ref string text, bool isTempModifier, bool useUpgradeHighlightTextTags)
    {
        if (useUpgradeHighlightTextTags)
        {
            string textTagName = isTempModifier ? TempHighlightTextTag : HighlightTextTag;
            text = $"<{textTagName}>{text}</{textTagName}>";
        }
    }

    /// <summary>
    /// The card exposes itself as its own localization source through the shared static parsers.
    /// </summary>
    public TranslationToken ParseLocalizationParameter(string param)
    {
        return CardState.ParseCardTextReplacementParam(this, param);
    }

    /// <summary>
    /// Always returns null.
    /// </summary>
    public RoomModifierData GetRoomModifierData(int index)
    {
        return null;
    }

    public string GetLocalizationParameterValue(TranslationToken token, RelicManager relicManager, SaveManager saveManager, CharacterState characterContext, CardState cardContext)
    {
        return CardState.GetCardTextReplacementValue(this, relicManager, saveManager, characterContext, token, cardContext);
    }

    public int? GetLocalizationParameterPluralAmount(TranslationToken token, RelicManager relicManager, SaveManager saveManager, CharacterState characterContext, CardState cardContext)
    {
        return CardTextReplacements.GetCardTextReplacementIntegerValue(this, relicManager, saveManager, characterContext, token, cardContext, out bool _);
    }

    /// <summary>
    /// A parameter is tried first as a string replacement and then as an integer replacement; null
    /// means neither form recognized it.
    /// </summary>
    public static TranslationToken ParseCardTextReplacementParam(ILocalizationEffectPower cardData, string param)
    {
        TranslationToken translationToken = CardTextReplacements.ParseCardTextReplacementStringParam(param);
        if(translationToken == null)
        {
            translationToken = CardTextReplacements.ParseCardTextReplacementIntegerParam(cardData, param);
        }

        return translationToken;
    }

    /// <summary>
    /// The string value is tried first, then the integer value, then the name value, which is
    /// returned unformatted. A modified value is put in the modified-power format and wrapped in
    /// the temporary highlight tag unless suppressHighlight is set.
    /// </summary>
    public static string GetCardTextReplacementValue(ILocalizationEffectPower cardData, RelicManager relicManager, SaveManager saveManager, CharacterState characterContext, TranslationToken token, CardState cardState, bool suppressHighlight=false)
    {
        string returnString = CardTextReplacements.GetCardTextReplacementStringValue(cardData, relicManager, token, out bool isModified);
        bool isNegative = false;
        if (string.IsNullOrEmpty(returnString))
        {
            int? intValue = CardTextReplacements.GetCardTextReplacementIntegerValue(cardData, relicManager, saveManager, characterContext, token, cardState, out isModified);
            if (!intValue.HasValue)
            {
                return CardTextReplacements.GetCardTextReplacementNameValue(cardData, relicManager, saveManager, characterContext, token, cardState);
            }
            returnString = intValue.Value.ToString();
            isNegative = intValue.Value < 0;
        }

        if (isModified)
        {
            if (suppressHighlight)
            {
                returnString = returnString ?? "";
            }
            else
            {
                returnString = string.Format(ScriptLocalization.TextFormat.ModifiedPower.Localize(), returnString);
                AppendTextAsUpgrade(ref returnString, true, true);
            }
        }

        // Prevent the negative integer from breaking lines
        string NoWrapStart = (isNegative || isModified) ? "<nobr>" : string.Empty;
        // Negative or modified values are wrapped in nobr. For example, -3 becomes <nobr>-3</nobr>
        // so the sign cannot wrap away from the digits.
        string NoWrapEnd = (isNegative || isModified) ? "</nobr>" : string.Empty;
        returnString = $"{NoWrapStart}{returnString}{NoWrapEnd}";

        return returnString;
    }

    /// <summary>
    /// The card's own effects are searched first, then merged card effects; the first
    /// attach-equipment effect with upgrade data wins.
    /// </summary>
    public bool TryGetPrimaryUpgradeForEquipment(out CardUpgradeData value)
    {
        bool success = false;
        value = null;

        foreach (var effect in GetEffects())
        {
            if (TryGetAttachEquipmentCardUpgradeData(effect, out value))
            {
                success = true;
                break;
            }
        }

        if(!success)
        {
            SaveManager saveManager = GameObjectUtil.OrNull(AllGameManagers.Instance)?.GetSaveManager();
            foreach (var effect in cardModifiers.GetMergeCardEffects(saveManager))
            {
                if(TryGetAttachEquipmentCardUpgradeData(effect, out value))
                {
                    success = true;
                    break;
                }
            }
        }

        return success;
    }

    /// <summary>
    /// Matches on the effect state name, so only effects named exactly as CardEffectAttachEquipment
    /// count.
    /// </summary>
    private bool TryGetAttachEquipmentCardUpgradeData(CardEffectData effect, out CardUpgradeData value)
    {
        bool success = false;
        value = null;

        if (effect.GetEffectStateName() == nameof(CardEffectAttachEquipment))
        {
            CardUpgradeData upgradeData = effect.GetParamCardUpgradeData();
            if (upgradeData != null)
            {
                value = upgradeData;
                success = true;
            }
        }

        return success;
    }

    /// <summary>
    /// Collapses upgrade triggers built from the same data into one state whose integer and status
    /// parameters are multiplied by the copy count. For example, three copies with param 2 and 1
    /// stack become one trigger with 6 and 3. When a given upgrade supplies the data, the merged
    /// trigger is forced to show highlighted.
    /// </summary>
    public void MergeUpgradeTriggers(SaveManager saveManager, CardUpgradeState upgradeToHighlight = null)
    {
        using var usingTriggerMap = GenericPools.GetDictionary(out Dictionary<CardTriggerEffectData, int> triggerMap);

        foreach (CardTriggerEffectState trigger in upgradeTriggers)
        {
            var data = trigger.GetCardTriggerEffectData();
            if (!triggerMap.ContainsKey(data))
            {
                triggerMap.Add(data, 0);
            }

            triggerMap[data] += 1;
        }

        var mergedTriggers = new List<CardTriggerEffectState>();
        foreach (var trigger in triggerMap)
        {
            var data = trigger.Key;
            var stackCount = trigger.Value;
            var cardState = new CardTriggerEffectState();
            cardState.Setup(data, this, saveManager);
            // Parameters are scaled from the original data values, not the current state values,
            // so merging again does not compound them.
            for (int i = 0; i < cardState.GetCardEffectParams().Count; i++)
            {
                var originalEffectData = data.GetCardEffects()[i];
                var cardState2 = cardState.GetCardEffectParams()[i];
                cardState2.SetParamInt(originalEffectData.GetParamInt() * stackCount);

                if (cardState2.GetParamStatusEffectStackData() != null)
                {
                    // The new stack array is sized from the data's array and filled by index from
                    // the state's count, so both arrays are expected to have the same length.
                    StatusEffectStackData[] newStacks = new StatusEffectStackData[originalEffectData.GetParamStatusEffectStackData().Length];
                    for (int j = 0; j < cardState2.GetParamStatusEffectStackData().Length; j++)
                    {
                        StatusEffectStackData originalStack = originalEffectData.GetParamStatusEffectStackData()[j];
                        StatusEffectStackData newStack = new StatusEffectStackData();
                        newStack.statusId = originalStack.statusId;
                        newStack.count = originalStack.count * stackCount;
                        newStacks[j] = newStack;
                    }
                    cardState2.SetParamStatusEffects(newStacks);
                }
            }

            if (upgradeToHighlight != null && upgradeToHighlight.GetCardTriggerUpgrades().Contains(data))
            {
                cardState.SetForceUpgradeHighlightOnCardText(true);
            }

            mergedTriggers.Add(cardState);
        }

        // The list is refilled in place, so existing references to upgradeTriggers see the merged
        // triggers.
        upgradeTriggers.Clear();
        upgradeTriggers.AddRange(mergedTriggers);
    }

    /// <summary>
    /// After severing, the graft's text, health and damage no longer count; ResetEffects restores
    /// it.
    /// </summary>
    public void SeverGraft()
    {
        this.isGraftSevered = true;

        // ensure card body text is updated now that the grafted effects are no longer applicable
        this.UpdateCardBodyText();
    }

    public bool IsGraftSevered()
    {
        return this.isGraftSevered;
    }

    /// <summary>
    /// Every combined trait must allow copying; a card with no traits can be copied.
    /// </summary>
    public bool CanBeCopied()
    {
        foreach (var cardTrait in GetTraitStates())
        {
            if (!cardTrait.GetIsCopyable())
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Every combined trait must allow discarding; a card with no traits can be discarded.
    /// </summary>
    public bool CanBeDiscarded()
    {
        foreach (var cardTraitState in GetTraitStates())
        {
            if (!cardTraitState.GetIsDiscardable())
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// True as soon as any combined trait asks to suppress camera shake.
    /// </summary>
    public bool ShouldSuppressCameraShake()
    {
        foreach (CardTraitState trait in GetTraitStates())
        {
            if (trait.ShouldSuppressCameraShake())
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Every effect must allow playing with a full hand; a card with no effects qualifies.
    /// </summary>
    public bool CanBePlayedWhenHandFull()
    {
        foreach (var cardEffectState in effects)
        {
            if(!cardEffectState.GetCardEffect().CanPlayWhenHandFull) {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// True for a direct damage effect, or for a permanent upgrade adding an OnCast trigger with a
    /// damage effect; temporary upgrades are not checked.
    /// </summary>
    public bool GetIsDamageCard()
    {
        foreach (var effect in effects)
        {
            if (effect.GetCardEffect() is CardEffectDamage)
            {
                return true;
            }
        }

        if (GetCardStateModifiers() != null)
        {
            foreach (CardUpgradeState upgradeState in GetCardStateModifiers().GetCardUpgrades())
            {
                foreach (CardTriggerEffectData trigger in upgradeState.GetCardTriggerUpgrades())
                {
                    if (trigger.GetTrigger() == CardTriggerType.OnCast)
                    {
                        foreach (CardEffectData cardEffectData in trigger.GetCardEffects())
                        {
                            if (cardEffectData.GetEffectStateName() == nameof(CardEffectDamage))
                            {
                                return true;
                            }
                        }
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Only a damage effect aimed at the pyre counts.
    /// </summary>
    private bool CardDamagesPyre()
    {
        foreach (var effect in GetEffectStates())
        {
            if (effect.GetTargetMode() == TargetMode.Pyre && effect.GetCardEffect() is CardEffectDamage)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Only spells scale, and spells that damage the pyre are excluded.
    /// </summary>
    public bool CanScaleWithMagicPower()
    {
        if(this.GetCardType() != CardType.Spell)
        {
            return false;
        }

        // don't scale cards that directly damage the pyre
        if(CardDamagesPyre())
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Overwrites any previous character; RemoveEquippedCharacterState sets it back to null.
    /// </summary>
    public void SetEquippedCharacter(CharacterState characterState)
    {
        this.equippedCharacter = characterState;
    }

    public void RemoveEquippedCharacterState()
    {
        this.equippedCharacter = null;
    }
}
