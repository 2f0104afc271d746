/*
 * Adds a card set to the saved deck at the start of a run, giving the class starter upgrade to
 * qualifying cards, and remembers which cards to showcase. ApplyEffect fills showcaseCards.
 * CopyStartOfRunShowcaseCards, called afterwards, appends those cards to the caller's list unless
 * showcasing is turned off.
 */
using System.Collections.Generic;
using LansaLix.Logging;

[RelicEffectGroup(RelicEffectFieldGroup.CardAddGiveRemove)]
public sealed class RelicEffectAddCardSetStartOfRun : RelicEffectBase, ITurnPhaseStartOfRunRelicEffect
{
    #region Fields ~

    private CardSetBuilder cardSetBuilder;
    private bool doNotShowcaseCards;
    private readonly List<CardData> showcaseCards = new List<CardData>(20);

    #endregion

    #region Public API ~

    public override PropDescriptions CreateEditorInspectorDescriptions()
    {
        var builder = new PropDescriptionBuilder();
        builder.Add(RelicEffectFieldNames.ParamBool, "Do not show at start?");
        builder.Add(RelicEffectFieldNames.ParamCardSetBuilder, "Card Set Builder");
        return builder.Build();
    }

    public override void Initialize(RelicState relicState, RelicData relicData, RelicEffectData relicEffectData)
    {
        base.Initialize(relicState, relicData, relicEffectData);
        cardSetBuilder = _srcRelicEffectData.GetParamCardSetBuilder();
        doNotShowcaseCards = _srcRelicEffectData.GetParamBool();
    }

    public void ApplyEffect(RelicEffectParams relicEffectParams)
    {
        // Clearing first means a repeated call, or an early return below, leaves no showcase cards
        // from an earlier run.
        showcaseCards.Clear();

        if (cardSetBuilder == null)
        {
            Log.Error(LogGroups.Gameplay, "Cannot add card set to the deck, CardSetBuilder must be initialized first");
            return;
        }

        // Besides the cached field, the source effect data is checked directly, and an error
        // naming the relic is logged if it has no builder.
        if (_srcRelicEffectData.GetParamCardSetBuilder() == null)
        {
            Log.Error(LogGroups.Gameplay, "Cannot add card set to the deck, CardSetBuilder must be assigned to relic effect on - '" + _srcRelicData.name + "'");
            return;
        }
        
        var cards = new List<CardData>();
        // CollectCards fills both the list of cards to add and the showcase list.
        cardSetBuilder.CollectCards(cards, relicEffectParams.saveManager, showcaseCards);
        var mainClass = relicEffectParams.saveManager.GetMainClass();
        var subClass = relicEffectParams.saveManager.GetSubClass();
        foreach (var cardToAdd in cards)
        {
            CardStateModifiers modifiers = null;
            if (SaveManager.CheckIfCardShouldBeUpgradedByClassStarterUpgrade(cardToAdd, mainClass, subClass))
            {
                // The main class's starter upgrade takes priority, and the subclass's is used only
                // when the main class has none.
                var upgradeToApply = (mainClass.GetStarterCardUpgrade() != null) ? mainClass.GetStarterCardUpgrade() : subClass.GetStarterCardUpgrade();
                if (upgradeToApply != null)
                {
                    var state = new CardUpgradeState();
                    state.Setup(upgradeToApply);
                    modifiers = new CardStateModifiers();
                    modifiers.AddUpgrade(state, null);
                }
            }
            // modifiers stays null when the card does not qualify or no starter upgrade exists.
            relicEffectParams.saveManager.AddCardToDeck(cardToAdd, modifiers);
        }
    }

    public void CopyStartOfRunShowcaseCards(ref List<CardData> startOfRunShowcaseCards)
    {
        // When showcasing is disabled the caller's list is left unchanged.
        if (doNotShowcaseCards)
        {
            return;
        }
        startOfRunShowcaseCards.AddRange(showcaseCards);
    }

    #endregion
}
