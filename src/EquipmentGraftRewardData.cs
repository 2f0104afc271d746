/*
 * Grafts an equipment card onto a unit card. A coroutine run on the save manager shows the deck
 * screen twice, first filtered by the unit mask and then by the equipment mask, and collects one
 * card per pass into cardsChosen. Each pass waits until the interaction-complete callback fires,
 * and closing a screen without a choice ends the loop early. Only when both cards are chosen does
 * GraftCards store the equipment as a grafted card state, link it to the unit by index and remove
 * it from the deck; analytics, the granted callback and claiming the reward follow.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LansaLix.Analytics;
using LansaLix.Logging;

public sealed class EquipmentGraftRewardData : GrantableRewardData, IGrantableDataFromFileLoadable
{
    [Header("EquipmentGraftRewardData")]
    [SerializeField]
    private CardUpgradeMaskData unitFilterData = null;
    [SerializeField]
    private CardUpgradeMaskData equipmentFilterData = null;
    /// <summary>
    /// Number of deck screen passes. Pass 0 picks the unit and pass 1 the equipment, matching the
    /// order of the mask array built in ShowDeckSelection.
    /// </summary>
    public readonly int numCardsToSelect = 2;

    List<CardState> cardsChosen = new List<CardState>();

    const string _firstPassInstructionKey = "GraftEquipment_FirstInstruction";
    const string _nextPassInstructionKey = "GraftEquipment_NextInstruction";


    public override GrantableRewardData.InteractionType interactionType
    {
        get { return GrantableRewardData.InteractionType.Targeted; }
    }

    public override void GrantReward(GrantParams grantParams)
    {
        grantParams.coreGameManagers.GetSaveManager().StartCoroutine(ShowDeckSelection(grantParams));
    }

    private IEnumerator ShowDeckSelection(GrantParams grantParams)
    {
        cardsChosen.Clear();

        CardUpgradeMaskData[] maskDatas = new CardUpgradeMaskData[]
        {
            unitFilterData,
            equipmentFilterData
        };
        for (int i = 0; i < numCardsToSelect; ++i)
        {
            string instructionContent = _firstPassInstructionKey.Localize();
            if (i > 0)
            {
                // On later passes the instruction names the card picked in the previous pass, read
                // from cardsChosen[i-1].
                instructionContent = string.Format(_nextPassInstructionKey.Localize(), cardsChosen[i-1].GetTitle());
            }

            // Fresh flags for each pass. The callback sets interactionCompleted when the screen
            // interaction ends, while cardChosen is set only when a non-null card comes back.
            bool cardChosen = false;
            bool interactionCompleted = false;
            grantParams.interactionCompleteCallback += () =>
            {
                interactionCompleted = true;
            };
            DoUIScreenConfirmationFlow(ScreenName.Deck, grantParams, (IScreen screen, ScreenSetupConfirmationDelegate screenSetupConfirmation) =>
            {
                var deckScreen = screen as DeckScreen;
                deckScreen.Setup(new DeckScreen.Params(){
                    mode = DeckScreen.Mode.SpellMergeSelection,
                    showCancel = true,
                    rewardSource = grantParams.source,
                    cardUpgradeMaskData = maskDatas[i],
                    totalUses = grantParams.correspondingReward.TotalUses,
                    sourceRewardState = grantParams.correspondingReward,
                    forceExcludeCard = i > 0 ? cardsChosen[0] : null,
                    numDeckScreensNeededAfterThis = numCardsToSelect - i - 1,
                    titleKey = _rewardTitleKey,
                    overrideInstructionContent = instructionContent
                });
                deckScreen.AddDeckScreenCardStateChosenDelegate((CardState returnCardState) =>
                {
                    if (returnCardState != null)
                    {
                        cardsChosen.Add(returnCardState);
                        cardChosen = true;
                    }
                });
            }, RewardGrantedCallbackTiming.OnItemChosen);

            // Suspends the coroutine frame by frame until the deck screen interaction finishes.
            yield return new WaitWhile(() => !interactionCompleted);

            if (!cardChosen)
            {
                break; // They closed the screen.
            }
        }

        // A cancelled pass leaves fewer than two cards, so nothing is grafted or claimed.
        if (cardsChosen.Count == numCardsToSelect)
        {
            GraftCards();
            Analytics.Track(new AnalyticsEvent.EquipmentGraftedToUnitEvent(saveManager.GetCommonAnalyticsRunProperties()) {
                string1 = this.name,
                string2 = cardsChosen[0].GetID(),  // unit card
                string3 = cardsChosen[1].GetID()  // equipment card
            });
            grantParams.rewardGrantedCallback?.Invoke(new GrantResult());
            grantParams.correspondingReward.ClaimReward();
            var chosenCarData = saveManager.GetAllGameData().FindCardData(cardsChosen[0].GetCardDataID());
            Log.Info(LogGroups.Gameplay, $"Granted EquipmentGraftRewardData reward {chosenCarData.GetAssetKey()}");
        }
        else
        {
            Log.Info(LogGroups.Gameplay, $"Cancelled EquipmentGraftRewardData");
        }
    }

    private void GraftCards()
    {
        var baseCardState = cardsChosen[0];

        //add new card to graftedCards
        var graftedCardState = cardsChosen[1];

        // The unit card's modifiers record the index returned for the stored grafted card, so the
        // equipment is referred to by that index once it leaves the deck.
        int index = saveManager.AddGraftedCardState(graftedCardState);

        // add additional properties to base card state
        baseCardState.GetCardStateModifiers().GraftEquipment(index, saveManager);

        // remove card from deck
        saveManager.RemoveCardFromDeck(graftedCardState);

        //do animations
        saveManager.ShowCardAddedAnimation(baseCardState);
    }

    public bool LoadFromFile(AllGameData allGameData, SaveManager saveManager)
    {
        return true; // dummy
    }

    public void SetIdFromData()
    {
        
    }
}
