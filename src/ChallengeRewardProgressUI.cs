/*
 * Shows a meter of completed challenges counted toward the next mastery reward threshold, plus an
 * optional informational tooltip. Set reads the metagame save, works out the next goal and
 * rebuilds the tooltip list.
 */
using System;
using System.Collections.Generic;
using LansaLix;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public sealed class ChallengeRewardProgressUI : GameUISelectable, ITooltipProvider
{
    [SerializeField]
    MeterUI challengeCountMeter;

    [SpaceAttribute]
    [SerializeField]
    [LocalizedTextKey(false, true)]
    string maxChallengeCountKey;

    [SerializeField]
    bool enableTooltips = true;
    public LansaLix.Signal ClearTooltipsSignal { get; } = new();
    public bool TooltipsEnabled => enableTooltips;

    [SerializeField]
    [LocalizedTextKey(false, true)]
    string tooltipTitleKey;

    [SerializeField]
    [LocalizedTextKey(false, true)]
    string informationalTooltipContentKey;
    public TooltipSide TooltipSide => TooltipSide.HorizontalAuto;
    public float TooltipSidePivot => 0.5f;
    public float TooltipAdditionalOffset => 0f;
    public float TooltipDelay => 0f;
    public List<TooltipContent> Tooltips { get; } = new();

    public void Set(SaveManager saveManager)
    {
        MetagameSaveData metagameSaveData = saveManager.GetMetagameSave();
        int completedChallengeCount = metagameSaveData.GetCompletedSpChallengeCount();
        ShowChallengeCountForNextReward(completedChallengeCount, saveManager.GetBalanceData(), metagameSaveData);
        // The list is cleared first so repeated Set calls do not pile up entries. A tooltip is
        // added only when the content key has a translation.
        Tooltips.Clear();
        if(informationalTooltipContentKey.HasTranslation())
        {
            Tooltips.Add(new TooltipContent(tooltipTitleKey.Localize(), informationalTooltipContentKey.Localize(), TooltipDesigner.TooltipDesignType.Default));
        }
    }

    void ShowChallengeCountForNextReward(int currentChallengeCount, BalanceData balanceData, MetagameSaveData metagameSaveData)
    {
        // The goal starts at the total challenge count. Any mastery target strictly between the
        // current count and the goal lowers it. Example: 10 challenges, targets 3 and 6, current 4
        // gives a goal of 6 and a meter of 4/6. With current 7 and no target above 7 below 10, the
        // meter shows full.
        int rewardGoalChallengeCount = balanceData.GetSpChallenges().Count;
        bool interpolateToReward = false;
        //Check for the lowest count above the current amount the player has for all the known rewards.
        foreach(MasteryFrameType masteryFrameType in Enum.GetValues(typeof(MasteryFrameType)))
        {
            IUnlockedMasteryCriteria masteryCriteria = metagameSaveData.GetCriteriaForMasteryFrameType(masteryFrameType);
            // Frame types with no criteria in the save are skipped.
            if(masteryCriteria == null)
                continue;
            int masteryGoal = masteryCriteria.GetTargetUnlockCount();
            if(masteryGoal > currentChallengeCount && masteryGoal < rewardGoalChallengeCount)
            {
                rewardGoalChallengeCount = masteryGoal;
                interpolateToReward = true;
            }
        }
        //Show the values in the meter.
        if(interpolateToReward)
        {
            challengeCountMeter?.ShowValueOutOfTotal(currentChallengeCount, rewardGoalChallengeCount);
        }
        else
        {
            // No pending threshold was found, so the meter is filled completely and shows the
            // localized max-count text.
            challengeCountMeter?.ShowContent(1f, maxChallengeCountKey.Localize());
        }
    }

    /// <summary>
    /// Zero fill and no text, for when there is nothing to report.
    /// </summary>
    public void ShowEmpty()
    {
        challengeCountMeter?.ShowContent(0f, string.Empty);
    }
}
