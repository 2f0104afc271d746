/// <summary>
/// Kinds of recorded replay entries, stored as a byte, so every value has to fit in 0 to 255.
/// </summary>
public enum ReplayEntryType : byte
{
    None,

    ClickMapNode,       // 1
    ClickBattleNode,    // 2
    ChooseMapSide,      // 3
    ChooseTrial,        // 4

    /// <summary>
    /// Implicit numbering continues from 4, so StartBattle is 5 and the merchant buttons run from
    /// 13 to 17.
    /// </summary>
    StartBattle,

    EndTurn,
    PlayCard,

    PlayAbility,

    CardDraftChoice,
    RelicDraftChoice,
    ChampionUpgradeChoice,
    EndlessMutatorChoice,

    MerchantButtonPurge,
    MerchantButtonReroll,
    MerchantButtonMerge,
    MerchantButtonBuyEnhancer,
    MerchantButtonBuyCard,

    ChooseCardInDeck,       // 18
    ChooseCardApplyUpgrade, // 19
    ChooseCardPurge,        // 20
    ChooseCardDuplicate,    // 21
    ChooseCardMerge,        // 22
    /// <summary>
    /// The explicit 24 leaves 23 unassigned; the entries after it count on from there, so
    /// ChooseCardSelection is 25.
    /// </summary>
    CheatCommand = 24,      // 24
    ChooseCardSelection,    // 25

    HandSelectionCard,      // 26

    /// <summary>
    /// The explicit 27 equals its implicit position, so it changes no value.
    /// </summary>
    DragonsHoardConfirm = 27,  //27

    StoryChoiceButton, //28
    ElixirDraftChoice, //29
    GameOver,    // 30
    MerchantButtonBuyRelic,
    AbandonRun,
    BuildChanged,
    RewardScreenChoice,
    MerchantButtonDuplicate,
    DragonsHoardCancel,
    /// <summary>
    /// The explicit 37 also matches its position; after it come Language at 38, IndirectlyPlayCard
    /// at 39 and NoEntries at 40.
    /// </summary>
    MerchantButtonDeployableUpgrade = 37,
    Language,
	IndirectlyPlayCard,
    NoEntries
}
