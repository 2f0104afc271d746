/*
 * Puts a champion card into the hand after the player's draw at the start of a turn, when the hand
 * is below its size limit and holds no champion. TestEffectTurnPhaseTiming picks the champion and
 * stores it in championToAdd. ApplyEffectTurnPhaseTiming has to follow it; it adds that card with
 * its granted upgrades and waits for the pile-change signal. Champions already in the saved deck
 * are excluded from the pick, and the remaining ones are shuffled with the battle RNG.
 */
using System.Collections;
using System.Collections.Generic;
using LansaLix;
using LansaLix.Logging;
using UnityEngine;

[RelicEffectGroup(RelicEffectFieldGroup.CardAddGiveRemove)]
public sealed class RelicEffectAddChampionCardToHand : RelicEffectBase,
    ITurnPhaseStartOfPlayerTurnAfterDrawRelicEffect, IRelicGiveCardsEffect
{
    #region Fields ~

    private RandomChampionPool cardPool;
    private RandomChampionPool.GrantedChampionInfo championToAdd;

    #endregion

    #region Public API ~

    public override PropDescriptions CreateEditorInspectorDescriptions()
    {
        var builder = new PropDescriptionBuilder();
        builder.Add(RelicEffectFieldNames.ParamRandomChampionPool, "Champion Card Pool");
        return builder.Build();
    }

    public override void Initialize(RelicState relicState, RelicData relicData, RelicEffectData relicEffectData)
    {
        base.Initialize(relicState, relicData, relicEffectData);
        cardPool = relicEffectData.GetParamRandomChampionPool();
    }

    public List<CardData> GetAllPossibleCardsGivenByRelic(SaveManager saveManager)
    {
        if (cardPool != null)
        {
            return cardPool.GetAllUniqueCards();
        }
        // A missing pool yields an empty list after logging, not null.
        Log.Error(LogGroups.Engine, "[RelicEffectAddChampionCardToHand] Internal initialization error, cardPool field is (null)");
        return new List<CardData>();
    }

    public bool TestEffectTurnPhaseTiming(RelicEffectParams relicEffectParams, ICoreGameManagers coreGameManagers)
    {
        // The pick is reset on every test, so a champion chosen on an earlier turn is never
        // reused.
        championToAdd = null;
        if (coreGameManagers.GetCardManager().GetBelowHandSize() &&
            !DoesHandHaveChampion(coreGameManagers.GetCardManager()))
        {
            championToAdd = GetChampionToAdd(coreGameManagers.GetSaveManager());
        }
        return championToAdd != null;
    }

    public System.Collections.IEnumerator ApplyEffectTurnPhaseTiming(RelicEffectParams relicEffectParams, ICoreGameManagers coreGameManagers)
    {
        if (championToAdd != null)
        {
            var cardManager = coreGameManagers.GetCardManager();
            bool pileUpdated = false;
            // The one-shot listener is registered before AddCard, so a signal raised during the
            // add is not missed.
            cardManager.cardPilesChangedSignal.AddOnce((_) => pileUpdated = true);

            var cardUpgradeData = new CardManager.AddCardUpgradingInfo();
            foreach (var upgrade in championToAdd.upgrades)
            {
                cardUpgradeData.upgradeDatas.Add(upgrade);
            }

            // A null result means no pile-change signal will arrive, so the flag is set directly
            // to keep the wait below from hanging.
            if (cardManager.AddCard(championToAdd.championCard, CardPile.HandPile, 1, 1, true, false, cardUpgradeData) == null)
            {
                pileUpdated = true;
            }

            yield return new WaitUntil(() => pileUpdated);
        }
    }

    private bool DoesHandHaveChampion(CardManager cardManager)
    {
        foreach (var card in cardManager.GetHand(false))
        {
            if (card.IsChampionCard())
            {
                return true;
            }
        }
        return false;
    }

    private List<CardData> GetCurrentChampionCards(SaveManager saveManager)
    {
        var championCards = new List<CardData>();
        foreach (var cardState in saveManager.GetDeckState())
        {
            if (cardState.IsChampionCard())
            {
                // Deck entries are resolved to card data by ID, and IDs that cannot be found are
                // skipped.
                var cardData = saveManager.GetAllGameData().FindCardData(cardState.GetCardDataID());
                if (cardData != null)
                {
                    championCards.Add(cardData);
                }
            }
        }
        return championCards;
    }

    private RandomChampionPool.GrantedChampionInfo GetChampionToAdd(SaveManager saveManager)
    {
        if (cardPool == null)
        {
            return null;
        }
        var availableChampions = cardPool.GetAllChampions();
        var currentChamps = GetCurrentChampionCards(saveManager);
        foreach (var card in currentChamps)
        {
            // Every entry whose card matches a deck champion is removed. For example, a pool of A,
            // B and C with A already in the deck leaves B and C.
            availableChampions.RemoveAll((championInfo) => championInfo.championCard == card);
        }
        if (availableChampions.Count > 0)
        {
            availableChampions.Shuffle(RngId.Battle);
            // After shuffling, the first entry is the random pick. Null is returned when every
            // champion is already owned.
            return availableChampions[0];
        }
        return null;
    }

    #endregion
}
