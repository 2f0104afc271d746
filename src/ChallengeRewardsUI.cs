/*
 * Runs the overlay that lists the rewards for beating challenges, plus one mastery card reward.
 * Initialize builds one item per configured GameData and sets the card item. Open subscribes to
 * the items' highlight signals and resets them, and Close removes those listeners, hides the
 * overlay and raises the closed signal the parent screen uses to restore focus.
 */
using System.Collections.Generic;
using System.Linq;
using LansaLix;
using UnityEngine;

/// <summary>
/// Controls the UI that displays the rewards obtainable from beating challenges
/// </summary>
public sealed class ChallengeRewardsUI : NavigationGroup
{
    [SerializeField]
    List<GameData> rewardDatas = new List<GameData>();

    [SerializeField]
    MasteryFrameType rewardMasteryFrameType = MasteryFrameType.Pyre;

    [SerializeField]
    GameUISelectableButton closeButton;

    [SerializeField]
    Transform itemsParent;

    [SerializeField]
    ChallengeCardMasteryRewardItemUI masteryRewardItemUI;

    List<ChallengeRewardsItemUI> challengeRewardItems = new List<ChallengeRewardsItemUI>();
    
    public Signal ChallengeRewardsClosedSignal { get; } = new Signal();

    SaveManager saveManager;

    public IGameUIComponent GetDefaultGameUISelectable()
    {
        // Returns null when there are no reward items, so callers get no default selectable.
        ChallengeRewardsItemUI firstRewardItem = challengeRewardItems.FirstOrDefault();
        return firstRewardItem != null ? firstRewardItem.RewardSelectable : null;
    }

    public void Initialize(SaveManager setSaveManager)
    {
        saveManager = setSaveManager;
        // Replaces the item list with views built from rewardDatas. The mastery card is always set
        // at index 0.
        challengeRewardItems =  GameObjectUtil.PopulateViewList<GameData, ChallengeRewardsItemUI, SaveManager>(itemsParent, rewardDatas, saveManager);
        masteryRewardItemUI.Set(rewardMasteryFrameType, saveManager, 0);
    }

    public void Open()
    {
        foreach (ChallengeRewardsItemUI item in challengeRewardItems)
        {
            item.ItemHighlightedSignal.AddListener(OnItemHighlighted);
            item.SetActivated(false);
        }
        masteryRewardItemUI.ItemHighlightedSignal.AddListener(OnCardMasteryItemHighlighted);
        masteryRewardItemUI.SetActivated(false);
        gameObject.SetActive(true);

        // In navigation mode no pointer enter will occur, so the first item is activated at once
        // to show its objective.
        if(InputManager.Inst.currentInputModeUsesNavigation)
        {
            ChallengeRewardsItemUI firstItem = challengeRewardItems.FirstOrDefault();
            firstItem.SetActivated(true);
        }
    }

    /// <summary>
    /// Removes the listeners Open added, so each Open is meant to pair with one Close.
    /// </summary>
    void Close()
    {
        foreach(ChallengeRewardsItemUI item in challengeRewardItems)
        {
            item.ItemHighlightedSignal.RemoveListener(OnItemHighlighted);
        }
        masteryRewardItemUI.ItemHighlightedSignal.RemoveListener(OnCardMasteryItemHighlighted);
        gameObject.SetActive(false);
        ChallengeRewardsClosedSignal.Dispatch();
    }

    /// <summary>
    /// Exclusive highlight: only the item that raised the signal stays activated, and all others
    /// are turned off.
    /// </summary>
    void OnItemHighlighted(ChallengeRewardsItemUI highlightedItem)
    {
        foreach(ChallengeRewardsItemUI item in challengeRewardItems)
        {
            item.SetActivated(highlightedItem == item);
        }
    }

    void OnCardMasteryItemHighlighted(ChallengeCardMasteryRewardItemUI highlightedItem)
    {
        masteryRewardItemUI.SetActivated(highlightedItem == masteryRewardItemUI);
    }

    /// <summary>
    /// Occurs when a UI component is triggered
    /// </summary>
    /// <returns>True if the mapping was accepted, else false</returns>
    public bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
    {
        // Returning false while hidden lets the parent screen hand the input to its other
        // handlers.
        if(!gameObject.activeSelf)
            return false;

        if(closeButton.TryTrigger(mapping, triggeredUI, triggeredMappingID))
        {
            Close();
            return true;
        }
        //Check for interactions with reward items
        foreach(var rewardItem in challengeRewardItems)
        {
            if(rewardItem.ApplyScreenInput(triggeredUI, triggeredMappingID))
            {
                return true;
            }
        }
        if(masteryRewardItemUI.ApplyScreenInput(triggeredUI, triggeredMappingID))
        {
            return true;
        }

        // Close inputs and the AccessHud control both close the overlay with a cancel sound.
        if(InputHelper.IsCloseInput(triggeredMappingID) || triggeredMappingID == InputManager.Controls.AccessHud)
        {
            SoundManager.PlaySfxSignal.Dispatch("UI_Cancel");
            Close();
            return true;
        }
        // Any other input is consumed while the overlay is open, so the screen's other handlers
        // never react behind it.
        return true;
    }
}
