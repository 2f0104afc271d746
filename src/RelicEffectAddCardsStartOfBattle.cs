/*
 * Adds cards from the pool to the hand or the deck pile at the start of each battle, with an
 * optional upgrade, waiting for each card's assets to load before adding it. With
 * getAllCardsInPool set it adds every pool choice; otherwise it adds one random card drawn from
 * the SetupRun RNG stream. TestEffectStartOfBattle always returns true, so when the effect fires
 * depends entirely on its caller. The two tooltip methods inspect the upgrade's trigger effects
 * and ask each effect type that implements ICardEffectConvertCard which card it would produce.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LansaLix;
using LansaLix.Logging;
using LansaLix.Loading;
using UnityEngine;

[RelicEffectGroup(RelicEffectFieldGroup.CardAddGiveRemove)]
public sealed class RelicEffectAddCardsStartOfBattle : RelicEffectAddCardBase, ITurnPhaseStartOfBattleRelicEffect, ICardConvertingRelicEffect
{
    private CardUpgradeData cardUpgradeData;
    private bool cardArePermanent;
    private bool addToHand;

    public override PropDescriptions CreateEditorInspectorDescriptions()
    {
        var builder = new PropDescriptionBuilder();
        builder.Add(RelicEffectFieldNames.ParamBool, "Get All Cards In Pool?");
        builder.Add(RelicEffectFieldNames.ParamBool2, "Cards are Permanent?");
        builder.Add(RelicEffectFieldNames.ParamCardPool, "Card Pool");
        builder.Add(RelicEffectFieldNames.ParamCardUpgradeData, "Optional Card Upgrade");
        builder.Add(RelicEffectFieldNames.ParamBool3, "Add to Hand?");
        return builder.Build();
    }

    public override void Initialize(RelicState relicState, RelicData relicData, RelicEffectData relicEffectData)
    {
        base.Initialize(relicState, relicData, relicEffectData);

        getAllCardsInPool = relicEffectData.GetParamBool();
        cardUpgradeData = relicEffectData.GetParamCardUpgradeData();
        cardArePermanent = relicEffectData.GetParamBool2();
        addToHand = relicEffectData.GetParamBool3();
    }

    public IEnumerator ApplyEffectStartOfBattle(RelicEffectParams relicEffectParams, ICoreGameManagers coreGameManagers) {
        // addToHand decides the destination pile for every card added in this call.
        var pile = addToHand ? CardPile.HandPile : CardPile.DeckPile;
        var cardManager = coreGameManagers.GetCardManager();
        // Without a card manager the coroutine ends and no cards are added.
        if (cardManager == null) {
            yield break;
        }
        if (cardPool != null) {
            // A single upgrade info object is built and shared by every card added in this call.
            var cardUpgradeInfo = new CardManager.AddCardUpgradingInfo();
            cardUpgradeInfo.upgradeDatas.Add(cardUpgradeData);

            if (!getAllCardsInPool) {
                // The random pick uses the SetupRun stream rather than the battle stream.
                var cardData = cardPool.GetRandomChoice(RngId.SetupRun);
                bool loadingDone = false;
                LoadingScreen.AddTask(new LansaLix.Loading.LoadAdditionalCards(new List<CardData> { cardData }, true, LoadingScreen.DisplayStyle.Spinner, () => {
                    loadingDone = true;
                }), true);
                yield return new WaitUntil(() => loadingDone);
                // cardArePermanent is passed as the permanence flag. The index and total are both
                // 1, even for a single random card.
                cardManager.AddCard(cardData, pile, 1, 1, true, cardArePermanent, cardUpgradeInfo);
            } else {
                // The pooled list is returned when the iterator finishes or is disposed, because
                // the using declaration lasts until the method's scope ends.
                using var _allChoicesPoolContext = GenericPools.GetList<CardData>(out var allChoices);
                // Cards are loaded one at a time, so a pool of N choices means N loading tasks,
                // each waited on in turn.
                foreach (var currentCard in cardPool.GetAllChoices(allChoices)) {
                    var cardData = currentCard;
                    {
                        bool loadingDone = false;
                        LoadingScreen.AddTask(new LansaLix.Loading.LoadAdditionalCards(new List<CardData> { cardData }, true, LoadingScreen.DisplayStyle.Spinner, () => {
                            loadingDone = true;
                        }), true);
                        yield return new WaitUntil(() => loadingDone);
                    }
                    coreGameManagers.GetCardManager().AddCard(cardData, pile, 1, 1, true, cardArePermanent, cardUpgradeInfo);
                }
            }
        }
    }

    public bool TestEffectStartOfBattle(RelicEffectParams relicEffectParams, ICoreGameManagers coreGameManagers) {
        return true;
    }

    #region ICardConvertingRelicEffect ~

    public void GetConvertedCardDataForTooltip(ref List<CardData> convertedCards) {
        // The list is cleared first, so the caller receives only this effect's results.
        convertedCards.Clear();
        if (cardUpgradeData != null) {
            var cardTriggerEffects = cardUpgradeData.GetCardTriggerUpgrades();
            foreach (var cardTriggerEffect in cardTriggerEffects) {
                var cardEffects = cardTriggerEffect.GetCardEffects();
                foreach (var cardEffect in cardEffects) {
                    var cardEffectStateType = cardEffect.GetEffectStateType();
                    // An effect whose state type cannot be resolved is logged and skipped, and the
                    // remaining effects are still examined.
                    if (cardEffectStateType == null) {
                        Log.Error(LogGroups.Engine, "Cannot get CardEffectState with name: '" + cardEffect.GetEffectStateName() + "', for CardUpgradeData: '" + (cardUpgradeData?.GetDebugName() ?? "(null)") + "' - the CardEffectState class may have been deleted or renamed");
                    } else {
                        var interfaces = cardEffectStateType.GetInterfaces();
                        if (interfaces.Contains(typeof(ICardEffectConvertCard))) {
                            // A fresh instance is created only to query it.
                            // Activator.CreateInstance needs a parameterless constructor on the
                            // type and throws otherwise.
                            var interfaceCardEffect = (ICardEffectConvertCard)System.Activator.CreateInstance(cardEffectStateType);
                            var cardData = interfaceCardEffect.GetGeneratedCardDataForTooltip(cardEffect);
                            // Null results and cards already listed are skipped, so each converted
                            // card appears once.
                            if (cardData != null && !convertedCards.Contains(cardData)) {
                                convertedCards.Add(cardData);
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Mirrors GetConvertedCardDataForTooltip, but collects the generated card states instead of
    /// card data.
    /// </summary>
    public void GetConvertedCardStateForTooltip(ref List<CardState> convertedCards) {
        convertedCards.Clear();
        if (cardUpgradeData != null) {
            var cardTriggerEffects = cardUpgradeData.GetCardTriggerUpgrades();
            foreach (var cardTriggerEffect in cardTriggerEffects) {
                var cardEffects = cardTriggerEffect.GetCardEffects();
                foreach (var cardEffect in cardEffects) {
                    var cardEffectStateType = cardEffect.GetEffectStateType();
                    if (cardEffectStateType == null) {
                        Log.Error(LogGroups.Engine, "Cannot get CardEffectState with name: '" + cardEffect.GetEffectStateName() + "', for CardUpgradeData: '" + (cardUpgradeData?.GetDebugName() ?? "(null)") + "' - the CardEffectState class may have been deleted or renamed");
                    } else {
                        var interfaces = cardEffectStateType.GetInterfaces();
                        if (interfaces.Contains(typeof(ICardEffectConvertCard))) {
                            var interfaceCardEffect = (ICardEffectConvertCard)System.Activator.CreateInstance(cardEffectStateType);
                            var cardState = interfaceCardEffect.GetGeneratedCardStateForTooltip(cardEffect);
                            if (cardState != null && !convertedCards.Contains(cardState)) {
                                convertedCards.Add(cardState);
                            }
                        }
                    }
                }
            }
        }
    }

    #endregion
}
