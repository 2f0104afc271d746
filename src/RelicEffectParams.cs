/*
 * Defines the argument objects passed to relic effect hooks. The base class carries the relic,
 * save and screen managers. Each derived class has only a constructor taking an existing
 * RelicEffectParams, which copies those three manager fields, and it adds public fields for one
 * kind of event. CharacterRelicEffectParams is the one non-sealed derived class, adding a
 * character state that its three subclasses share.
 */
using System.Collections.Generic;

public class RelicEffectParams
{
    public RelicManager relicManager;
    public SaveManager saveManager;
    public ScreenManager screenManager;
    /// <summary>
    /// Leaves all three managers null until they are assigned directly.
    /// </summary>
    public RelicEffectParams() { }
    /// <summary>
    /// Copies the three manager references from relicParams, which must not be null because it is
    /// dereferenced. Event-specific fields of a derived source are not carried over.
    /// </summary>
    public RelicEffectParams(RelicEffectParams relicParams)
    {
        relicManager = relicParams.relicManager;
        saveManager = relicParams.saveManager;
        screenManager = relicParams.screenManager;
    }
}

public class CharacterRelicEffectParams : RelicEffectParams
{
    public CharacterState characterState;
    /// <summary>
    /// The constructor only copies managers, so characterState must be assigned separately after
    /// construction.
    /// </summary>
    public CharacterRelicEffectParams(RelicEffectParams relicParams) : base(relicParams) { }
}

public sealed class CharacterTriggerRelicEffectParams : CharacterRelicEffectParams
{
    public CharacterTriggerData.Trigger trigger;
    public int paramInt;
    public int paramInt2;
    public string paramString;
    public CharacterTriggerRelicEffectParams(RelicEffectParams relicParams) : base(relicParams) { }
}

public sealed class CardPlayedRelicEffectParams : RelicEffectParams
{
    public CardState cardState;
    public int roomIndex;
    /// <summary>
    /// Defaults to true when the creator does not set it.
    /// </summary>
    public bool fromDirectPlay = true;
    public CardStatistics cardStatistics;
    public List<CharacterState> targets;
    public CardPlayedRelicEffectParams(RelicEffectParams relicParams) : base(relicParams) { }
}

public sealed class DiscardModifierRelicEffectParams : RelicEffectParams
{
    public CardState playedCard;
    public bool triggeredByCard;
    public CardState triggeredCard;
    public DiscardModifierRelicEffectParams(RelicEffectParams relicParams) : base(relicParams) { }
}

public sealed class CardDrawnRelicEffectParams : RelicEffectParams
{
    public CardState cardState;
    public CardStatistics cardStatistics;
    public CardDrawnRelicEffectParams(RelicEffectParams relicParams) : base(relicParams) { }
}


public sealed class CardAddedToDeckRelicEffectParams : RelicEffectParams
{
    public CardState cardState;
    /// <summary>
    /// Starts false. As a writable public field, its value after handlers run can differ from what
    /// the creator set.
    /// </summary>
    public bool outRelicTriggered;
    public CardAddedToDeckRelicEffectParams(RelicEffectParams relicParams) : base(relicParams) { }
}

public sealed class CardAddedToHandRelicEffectParams : RelicEffectParams
{
    public CardState cardState;
    public CardAddedToHandRelicEffectParams(RelicEffectParams relicParams) : base(relicParams) { }
}

public sealed class CardDiscardedRelicEffectParams : RelicEffectParams
{
    /// <summary>
    /// Holds the card manager's own discard parameters rather than the card itself, so the
    /// discarded card is reached as discardCardParams.discardCard.
    /// </summary>
    public CardManager.DiscardCardParams discardCardParams;
    public CardDiscardedRelicEffectParams(RelicEffectParams relicParams) : base(relicParams) { }
}

public sealed class CardPostDiscardRelicEffectParams : RelicEffectParams
{
    public CardState cardState;
    public CardPostDiscardRelicEffectParams(RelicEffectParams relicParams) : base(relicParams) { }
}

public sealed class EndTurnPreHandDiscardRelicEffectParams : RelicEffectParams
{
    /// <summary>
    /// Initialized to true, unlike outRelicTriggered on the deck and purge params, which starts
    /// false.
    /// </summary>
    public bool outDiscardHand = true;
    public EndTurnPreHandDiscardRelicEffectParams(RelicEffectParams relicParams) : base(relicParams) { }
}


public sealed class OnStatusEffectAddedRelicEffectParams : CharacterRelicEffectParams
{
    public int stacksAdded;
    /// <summary>
    /// Initialized to string.Empty, so it is non-null even when the creator does not set it.
    /// </summary>
    public string statusId = string.Empty;
    public System.Type fromEffectType;
    public bool fromCardUpgrade;
    /// <summary>
    /// Created empty along with the params, so code holding the params can add to it without a null
    /// check.
    /// </summary>
    public List<IOnStatusEffectAddedRelicEffect> relicEffects = new List<IOnStatusEffectAddedRelicEffect>();
    public OnStatusEffectAddedRelicEffectParams(RelicEffectParams relicParams) : base(relicParams) { }
}

public sealed class GetShouldRemoveRelicEffectParams : CharacterRelicEffectParams
{
    public string statusId = string.Empty;
    public GetShouldRemoveRelicEffectParams(RelicEffectParams relicParams) : base(relicParams) { }
}

public sealed class OnCardTraitAddedRelicEffectParams : RelicEffectParams
{
    public CardState cardState;
    public CardTraitData cardTraitData;
    public OnCardTraitAddedRelicEffectParams(RelicEffectParams relicParams) : base(relicParams) { }
}

public sealed class PostBattleRewardRelicEffectParams : RelicEffectParams
{
    public List<GrantableRewardData> rewards;
    public PostBattleRewardRelicEffectParams(RelicEffectParams relicParams) : base(relicParams) { }
}

public sealed class OnMonsterCardReturnedRelicEffectParams : RelicEffectParams
{
    public CardState card;
    public CardPile cardPile;
    public CharacterState character;
    public OnMonsterCardReturnedRelicEffectParams(RelicEffectParams relicParams) : base(relicParams) { }
}

public sealed class CardPurgedRelicEffectParams : RelicEffectParams
{
    public CardState purgedCardState;
    /// <summary>
    /// Follows the same pattern as outRelicTriggered on CardAddedToDeckRelicEffectParams and starts
    /// false.
    /// </summary>
    public bool outRelicTriggered;
    public CardPurgedRelicEffectParams(RelicEffectParams relicParams) : base(relicParams) { }
}

public sealed class RuleModifyingRelicAcquiredRelicEffectParams : RelicEffectParams
{
    public RelicModifiedRules relicModifiedRules;
    public RuleModifyingRelicAcquiredRelicEffectParams(RelicEffectParams relicParams) : base(relicParams) { }
}

public sealed class MerchantRelicEffectParams : RelicEffectParams
{
    public MerchantGoodState merchantGoodState;
    public MerchantRelicEffectParams(RelicEffectParams relicParams) : base(relicParams) { }
}

public sealed class EndOfTurnRelicEffectParams : RelicEffectParams
{
    public RoomState roomState;
    public EndOfTurnRelicEffectParams(RelicEffectParams relicParams) : base(relicParams) { }
}

public sealed class CorruptionRelicEffectParams : RelicEffectParams
{
    public int roomIndex;
    public CorruptionRelicEffectParams(RelicEffectParams relicParams) : base(relicParams) { }
}

public sealed class DeckSortingRelicEffectParams : RelicEffectParams
{
    public List<DeckScreen.CardInfo> sortedDeck;
    public DeckScreen.Mode deckScreenMode;
    public DeckSortingRelicEffectParams(RelicEffectParams relicParams) : base(relicParams) {}
}
