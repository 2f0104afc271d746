/*
 * Grafts a random equipment card onto a unit card the player picks. A coroutine shows one deck
 * screen filtered by the unit mask, waits for the interaction-complete callback, and calls
 * GraftCards if a unit was chosen. GraftCards draws equipment from the pool with the rewards RNG,
 * creates a new card state for it, stores it as a grafted card and records its index in the unit's
 * modifiers, without removing anything from the deck. Analytics, the granted callback and claiming
 * the reward follow; a closed screen only logs a cancel.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LansaLix.Analytics;
using LansaLix.Logging;

public sealed class EquipmentRandomGraftRewardData : GrantableRewardData, IGrantableDataFromFileLoadable
{
    [Header("EquipmentRandomGraftRewardData")]
    [SerializeField]
    private CardPool equipmentCardPool = null;
    [SerializeField]
    private CardUpgradeMaskData unitFilterData = null;

    const string _instructionKey = "GraftRandomEquipment_Instruction";  //GraftEquipment uses GraftEquipment_FirstInstruction
    /// <summary>
    /// Both fields hold the result of the current grant and are reset at the start of each
    /// selection.
    /// </summary>
    private CardState _unitCardChosen = null;
    private CardState _equipmentCardDrafted = null;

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
        _unitCardChosen = null;
        _equipmentCardDrafted = null;

        bool interactionCompleted = false;

        grantParams.interactionCompleteCallback += () =>
        {
            interactionCompleted = true;
        };
        DoUIScreenConfirmationFlow(ScreenName.Deck, grantParams, (IScreen screen, ScreenSetupConfirmationDelegate screenSetupConfirmation) =>
        {
            var deckScreen = screen as DeckScreen;
            // The null-conditional calls skip setup and delegate registration when the screen is
            // not a DeckScreen.
            GameObjectUtil.OrNull(deckScreen)?.Setup(new DeckScreen.Params()
            {
                mode = DeckScreen.Mode.SpellMergeSelection,
                showCancel = true,
                rewardSource = grantParams.source,
                cardUpgradeMaskData = unitFilterData,
                totalUses = grantParams.correspondingReward.TotalUses,
                sourceRewardState = grantParams.correspondingReward,
                titleKey = _rewardTitleKey,
                overrideInstructionContent = _instructionKey.Localize()
            });
            GameObjectUtil.OrNull(deckScreen)?.AddDeckScreenCardStateChosenDelegate((CardState returnCardState) =>
            {
                if (returnCardState != null)
                {
                    _unitCardChosen = returnCardState;
                }
            });
        }, RewardGrantedCallbackTiming.OnItemChosen);

        // Polled every frame, so the unit choice is read only after the interaction completes.
        yield return new WaitWhile(() => !interactionCompleted);

        if (_unitCardChosen != null)
        {
            GraftCards();
            Analytics.Track(new AnalyticsEvent.EquipmentGraftedToUnitEvent(saveManager.GetCommonAnalyticsRunProperties())
            {
                string1 = this.name,
                string2 = _unitCardChosen.GetID(),  // unit card
                string3 = _equipmentCardDrafted.GetID()  // equipment card
            });
            grantParams.rewardGrantedCallback?.Invoke(new GrantResult());
            grantParams.correspondingReward.ClaimReward();
            var chosenCarData = saveManager.GetAllGameData().FindCardData(_unitCardChosen.GetCardDataID());
            // The null-safe lookup keeps the log from failing when no card data matches the unit's
            // ID.
            Log.Info(LogGroups.Gameplay, $"Granted EquipmentRandomGraftRewardData reward {GameObjectUtil.OrNull(chosenCarData)?.GetAssetKey()}");
        }
        else
        {
            Log.Info(LogGroups.Gameplay, $"Cancelled EquipmentRandomGraftRewardData");
        }
    }

    private void GraftCards()
    {
        if (equipmentCardPool != null)
        {
            // The equipment is drawn at random from the pool using the rewards RNG stream, not
            // chosen by the player.
            var chosenData = equipmentCardPool.GetRandomChoice(RngId.Rewards);

            var baseCardState = _unitCardChosen;

            //add new card to graftedCards
            var graftedCardState = new CardState();
            graftedCardState.Setup(chosenData, saveManager);
            // The unit's modifiers store the returned index to refer to the grafted equipment.
            int index = saveManager.AddGraftedCardState(graftedCardState);

            // add additional properties to base card state
            baseCardState.GetCardStateModifiers().GraftEquipment(index, saveManager);

            // No need to remove card from deck because it's being graefted, not merged.

            _equipmentCardDrafted = graftedCardState;

            //do animations
            saveManager.ShowCardAddedAnimation(baseCardState);
        }
    }

    /// <summary>
    /// Returns true without loading anything, because this reward keeps no stored data ID to
    /// restore.
    /// </summary>
    public bool LoadFromFile(AllGameData allGameData, SaveManager saveManager)
    {
        return true; // dummy
    }

    public void SetIdFromData()
    {
    }
}
