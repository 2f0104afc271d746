/*
 * Adds pool cards to the saved deck at the start of a run: either one random card from the
 * SetupRun stream or every pool choice. It then queues a relic notification and applies the
 * optional upgrade. Only the last card added receives the upgrade. With getAllCardsInPool set and
 * three choices, only the third card gets cardUpgradeData.
 */
using LansaLix;

[RelicEffectGroup(RelicEffectFieldGroup.CardAddGiveRemove)]
public sealed class RelicEffectAddCardsStartOfRun : RelicEffectAddCardBase, ITurnPhaseStartOfRunRelicEffect
{
    #region Fields ~

    private CardUpgradeData cardUpgradeData;

    #endregion

    #region Public API ~

    public override PropDescriptions CreateEditorInspectorDescriptions()
    {
        var builder = new PropDescriptionBuilder();
        builder.Add(RelicEffectFieldNames.ParamBool, "Get All Cards In Pool?");
        builder.Add(RelicEffectFieldNames.ParamCardPool, "Card Pool");
        builder.Add(RelicEffectFieldNames.ParamCardUpgradeData, "Optional Card Upgrade");
        return builder.Build();
    }

    public override void Initialize(RelicState relicState, RelicData relicData, RelicEffectData relicEffectData)
    {
        base.Initialize(relicState, relicData, relicEffectData);

        getAllCardsInPool = relicEffectData.GetParamBool();
        cardUpgradeData = relicEffectData.GetParamCardUpgradeData();
    }

    public void ApplyEffect(RelicEffectParams relicEffectParams)
    {
        // Holds the most recently added card state. It stays null when nothing was added.
        CardState lastillyAddedCardState = null;

        if (cardPool != null)
        {
            if (!getAllCardsInPool)
            {
                var cardData = cardPool.GetRandomChoice(RngId.SetupRun);
                lastillyAddedCardState = relicEffectParams.saveManager.AddCardToDeck(cardData);
            }
            else
            {
                using var _allChoicesPoolContext = GenericPools.GetList<CardData>(out var allChoices);
                foreach (var cardData in cardPool.GetAllChoices(allChoices))
                {
                    lastillyAddedCardState = relicEffectParams.saveManager.AddCardToDeck(cardData);
                }
            }
        }

        // No notification or upgrade happens when the pool is null, has no choices, or
        // AddCardToDeck returned null.
        if (lastillyAddedCardState != null)
        {
            relicEffectParams.relicManager.AddPendingNotification(this);

            if (cardUpgradeData != null && relicEffectParams.saveManager != null)
            {
                var cardUpgradeState = new CardUpgradeState();
                cardUpgradeState.Setup(cardUpgradeData);
                // The upgrade is applied to a card that is already in the deck, through the save
                // manager.
                lastillyAddedCardState.Upgrade(cardUpgradeState, relicEffectParams.saveManager);
            }
        }
    }

    #endregion
}
