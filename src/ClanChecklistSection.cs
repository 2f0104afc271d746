/*
 * Shows one clan's checklist entry: champion portraits, level pips or unlock progress, a victory
 * item for each other allowed clan, and card mastery. Set builds everything from save data.
 * SetChangeData must come after it, because it uses classData, levelIndicators and victoryItems.
 * It puts the level display back to each change's old value, hands other changes to the victory
 * items and card meter, and queues what to replay. AnimateChangeCoroutine then plays the queued
 * changes forward in a fixed order: level, victory items, card mastery, and finally any champion
 * whose mastery became full.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LansaLix;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ClanChecklistSection : MonoBehaviour, IDataView<ClassData, SaveManager>, IDataViewBase
{
    [SerializeField]
    private Image clanIcon;

    [SerializeField]
    private Image clanRibbon;

    [SerializeField]
    private TextMeshProUGUI clanNameLabel;

    [Space]
    [SerializeField]
    private LevelIndicator levelIndicator;

    [SerializeField]
    private LayoutGroup levelIndicatorLayout;

    [SerializeField]
    private GameObject unlockConditionsRoot;

    [SerializeField]
    private TextMeshProUGUI unlockConditionsLabel;

    [SerializeField]
    private MeterUI unlockConditionsMeter;

    [SerializeField]
    private Image secondChampionLockedImage;

    [Space]
    [SerializeField]
    private LayoutGroup subclanVictoryLayout;

    [SerializeField]
    private LayoutGroup subclanVictoryLayoutCrew;

    [SerializeField]
    private CardMasteryMeter cardMasteryMeter;

    [SerializeField]
    private ClassCardMasteryMeterUI classCardMasteryMeter;

    [SerializeField]
    private List<ClanChecklistChampionUI> championPortraits = new List<ClanChecklistChampionUI>();

    /// <summary>
    /// When false, clans needing a DLC get no victory item, card counts use base-game cards only,
    /// and changes tagged with a DLC are ignored.
    /// </summary>
    [SerializeField]
    private bool includeDlcContent;

    private ClassData classData;

    /// <summary>
    /// maxLevel and currentLevel are set only when the clan is unlocked. During animation
    /// currentLevel steps up by one for each queued pip.
    /// </summary>
    private int maxLevel;

    private int currentLevel;

    private List<SubclanVictoryItem> victoryItems;

    private List<LevelIndicator> levelIndicators;

    /// <summary>
    /// Holds one pip per level gained by a ClassLevel change. AnimateChangeCoroutine counts it to
    /// know how many level steps to play.
    /// </summary>
    private List<LevelIndicator> levelIndicatorsToChange = new List<LevelIndicator>();

    /// <summary>
    /// True only after SetChangeData accepted at least one change; Set resets it, so a fresh Set
    /// never replays old changes.
    /// </summary>
    private bool hasChangesToShow;

    public void Set(ClassData classData, SaveManager saveManager, int index = 0)
    {
        // A null clan hides the whole section instead of showing stale data.
        if (classData == null)
        {
            Clear();
            return;
        }
        base.gameObject.SetActive(value: true);
        this.classData = classData;
        bool isUnlocked = saveManager.IsClassUnlockedInMetagame(classData, checkForMasterUpgrade: false);
        for (int i = 0; i < championPortraits.Count; i++)
        {
            // Each portrait's index is the champion index passed to the save manager and icon
            // lookups.
            championPortraits[i].Set(saveManager.IsChampionUnlockedWhenStartingRun(classData, i, true), classData.GetChampionIcon(i), classData.GetChampionLockedIcon(i));
        }
        clanIcon.sprite = classData.GetIconLarge();
        clanRibbon.color = classData.GetUIColorDark();
        TextMeshProHelper.SetLocKey(clanNameLabel, classData.GetTitleKey());
        levelIndicator.gameObject.SetActive(isUnlocked);
        // The pip row starts hidden even though SetUpClanLevel still fills it, so pips exist for
        // SetLevelChangeData to reset.
        levelIndicatorLayout.gameObject.SetActive(value: false);
        unlockConditionsRoot.gameObject.SetActive(!isUnlocked);
        // Champion index 1 drives the separate lock overlay for the second champion.
        secondChampionLockedImage.gameObject.SetActive(!saveManager.IsChampionUnlockedWhenStartingRun(classData, 1, true));
        if (isUnlocked)
        {
            SetUpClanLevel(saveManager, classData);
        }
        else
        {
            // A locked clan shows progress toward its unlock condition instead, e.g. a tracked
            // value of 3 with a param of 5 shows 3 out of 5.
            TextMeshProHelper.SetLocKey(unlockConditionsLabel, classData.GetClassUnlockConditionKey());
            int classUnlockParam = classData.GetClassUnlockParam();
            int trackedValue = saveManager.GetTrackedValue(classData.GetClassUnlockCondition());
            unlockConditionsMeter.ShowValueOutOfTotal(trackedValue, classUnlockParam);
        }
        SetUpSubclanVictories(saveManager, classData);
        // A null DLC filter counts cards from all content; DLC.None restricts the count to
        // base-game cards.
        MetagameSaveData.CardCollectionData cardCollectionData = saveManager.GetClassCardCollectionData(classData.GetID(), includeDlcContent ? null : (DLC?)DLC.None);
        cardMasteryMeter.Set(cardCollectionData);
        classCardMasteryMeter.Set(new ClassCardMasteryMeterUI.Data(classData, cardCollectionData), index);
        RefreshClassMastery();
        // Pending changes are dropped here, so SetChangeData has to be called again after every
        // Set.
        levelIndicatorsToChange.Clear();
        hasChangesToShow = false;
    }

    public void Clear()
    {
        base.gameObject.SetActive(value: false);
    }

    private void SetUpClanLevel(SaveManager saveManager, ClassData classData)
    {
        BalanceData balanceData = saveManager.GetBalanceData();
        string classId = classData.GetID();
        maxLevel = balanceData.GetMaximumClassLevel();
        currentLevel = saveManager.GetClassLevelInMetagame(classId);
        List<float> fillAmounts = new List<float>();
        // One fill per level up to the maximum. For maxLevel 10, currentLevel 3 and 150 of 300 XP:
        // indices 0–2 get 1, index 3 gets 0.5, and 4–9 get 0. At the maximum level no index equals
        // currentLevel, so every pip is 1.
        for (int i = 0; i < maxLevel; i++)
        {
            if (i == currentLevel && balanceData.HasNextClassLevel(currentLevel))
            {
                int classXP = saveManager.GetClassXP(classId);
                int xPRequiredForNextClassLevel = balanceData.GetXPRequiredForNextClassLevel(currentLevel);
                float fill = (float)classXP / (float)xPRequiredForNextClassLevel;
                fillAmounts.Add(fill);
            }
            else
            {
                fillAmounts.Add((i <= currentLevel) ? 1 : 0);
            }
        }
        levelIndicator.SetLevel(saveManager.GetClassLevelInMetagame(classId));
        levelIndicators = GameObjectUtil.PopulateViewList<float, LevelIndicator>(levelIndicatorLayout, fillAmounts, isStatic: true);
    }

    private void SetUpSubclanVictories(SaveManager saveManager, ClassData mainClassData)
    {
        MetagameSaveData metagameSave = saveManager.GetMetagameSave();
        // Crew items moved into the crew layout by ReparentCrewVictoryItems are returned to the
        // main layout before that layout is repopulated.
        if (metagameSave.IsFeatureUnlocked(MetagameSaveData.UnlockedFeature.Crew) && subclanVictoryLayoutCrew != null && subclanVictoryLayoutCrew.transform.childCount > 0)
        {
            ResetParentOfCrewVictoryItems();
        }
        string mainClassId = mainClassData.GetID();
        List<SubclanVictoryItem.Data> victoryData = new List<SubclanVictoryItem.Data>();
        foreach (ClassData classData in saveManager.GetBalanceData().GetClassDatas())
        {
            // Excludes the clan itself, DLC clans when DLC is excluded, and crew clans while the
            // Crew feature is locked.
            if (classData.GetID() != mainClassId && (includeDlcContent || classData.GetRequiredDlc() == DLC.None) && !(!metagameSave.IsFeatureUnlocked(MetagameSaveData.UnlockedFeature.Crew) && classData.IsCrew()))
            {
                victoryData.Add(new SubclanVictoryItem.Data(mainClassData, classData, metagameSave));
            }
        }
        victoryItems = GameObjectUtil.PopulateViewList<SubclanVictoryItem.Data, SubclanVictoryItem>(subclanVictoryLayout, victoryData, isStatic: true);
    }

    private void RefreshClassMastery()
    {
        for (int i = 0; i < championPortraits.Count; i++)
        {
            championPortraits[i].SetMastered(ShowingFullClanMastery(i));
        }
    }

    /// <summary>
    /// Reads what the views currently show, not the save data, so mid-animation it reflects
    /// partially played changes. Full mastery needs max level, every victory item showing its
    /// max-level victory for this champion, and a full card meter.
    /// </summary>
    private bool ShowingFullClanMastery(int championIndex)
    {
        if (victoryItems.IsNullOrEmpty() || currentLevel < maxLevel)
        {
            return false;
        }
        foreach (SubclanVictoryItem victoryItem in victoryItems)
        {
            if (!victoryItem.ShowingMaxLevelVictory(championIndex))
            {
                return false;
            }
        }
        return cardMasteryMeter.ShowingFullMastery();
    }

    public bool SetChangeData(IReadOnlyList<ChecklistChangeData> changes)
    {
        // Returns whether any change matched this clan; the caller can use it to skip animating
        // this section.
        hasChangesToShow = false;
        foreach (ChecklistChangeData change in changes)
        {
            if (classData != null && change.mainClassId == classData.GetID() && (includeDlcContent || change.dlc == DLC.None))
            {
                switch (change.feature)
                {
                case ChecklistFeature.CardsMastered:
                    if (includeDlcContent || change.dlc == DLC.None)
                    {
                        cardMasteryMeter.SetChangeData(change);
                        hasChangesToShow = true;
                    }
                    break;
                case ChecklistFeature.ClassLevel:
                    SetLevelChangeData(change);
                    hasChangesToShow = true;
                    break;
                case ChecklistFeature.ClanComboVictory:
                    // A combo victory is offered to every item; any item that accepts it marks the
                    // section as changed.
                    if (!victoryItems.IsNullOrEmpty())
                    {
                        foreach (SubclanVictoryItem victoryItem in victoryItems)
                        {
                            hasChangesToShow |= victoryItem.TrySetChangeData(change);
                        }
                    }
                    break;
                }
            }
        }
        if (hasChangesToShow)
        {
            // Recomputes portrait mastery from the values now shown after the changes were
            // applied.
            RefreshClassMastery();
        }
        return hasChangesToShow;
    }

    /// <summary>
    /// Counterpart of ReparentCrewVictoryItems; only items currently under the crew layout are
    /// moved.
    /// </summary>
    private void ResetParentOfCrewVictoryItems()
    {
        foreach (SubclanVictoryItem victoryItem in victoryItems)
        {
            if (victoryItem.data.subClassData.IsCrew() && subclanVictoryLayoutCrew != null && victoryItem.transform.parent == subclanVictoryLayoutCrew.transform)
            {
                victoryItem.transform.SetParent(subclanVictoryLayout.transform);
            }
        }
    }

    /// <summary>
    /// Moves crew clan items into the separate crew layout; items already there are left in place.
    /// </summary>
    public void ReparentCrewVictoryItems()
    {
        foreach (SubclanVictoryItem victoryItem in victoryItems)
        {
            if (victoryItem.data.subClassData.IsCrew() && subclanVictoryLayoutCrew != null && victoryItem.transform.parent != subclanVictoryLayoutCrew.transform)
            {
                victoryItem.transform.SetParent(subclanVictoryLayoutCrew.transform);
            }
        }
    }

    private void SetLevelChangeData(ChecklistChangeData change)
    {
        // Shows the old level and empties the pips being gained. For old 2 and new 4, pips 2 and 3
        // are cleared and queued, and animation later steps the level to 3, then 4. HasIndex skips
        // levels beyond the pip list.
        currentLevel = change.oldValue;
        levelIndicator.SetLevel(change.oldValue);
        levelIndicatorsToChange.Clear();
        for (int i = change.oldValue; i < change.newValue; i++)
        {
            if (levelIndicators.HasIndex(i))
            {
                levelIndicators[i].SetFilled(filled: false);
                levelIndicatorsToChange.Add(levelIndicators[i]);
            }
        }
    }

    public IGameUIComponent GetDefaultGameUISelectable()
    {
        // Falls back to null when there are no victory items.
        return victoryItems.FirstOrDefault()?.gameObject.GetComponent<IGameUIComponent>();
    }

    public IEnumerator AnimateChangeCoroutine(BalanceData.ChecklistChangeAnimationTiming timing, System.Action<Vector3> changeAppliedCallback)
    {
        if (!hasChangesToShow)
        {
            yield break;
        }
        // Mastery is recorded before anything animates, so only portraits that newly reach full
        // mastery get the mastery animation afterwards.
        List<bool> wasShowingFullMastery = new List<bool>();
        for (int i = 0; i < championPortraits.Count; i++)
        {
            wasShowingFullMastery.Add(ShowingFullClanMastery(i));
        }
        if (!levelIndicatorsToChange.IsNullOrEmpty())
        {
            foreach (LevelIndicator queuedPip in levelIndicatorsToChange)
            {
                currentLevel++;
                yield return levelIndicator.AnimateChangeLevelCoroutine(currentLevel, timing, changeAppliedCallback);
            }
        }
        foreach (SubclanVictoryItem victoryItem in victoryItems)
        {
            yield return victoryItem.AnimateChangeCoroutine(timing, changeAppliedCallback);
        }
        yield return cardMasteryMeter.AnimateChangeCoroutine(timing, changeAppliedCallback);
        for (int j = 0; j < championPortraits.Count; j++)
        {
            if (!wasShowingFullMastery[j] && ShowingFullClanMastery(j))
            {
                yield return championPortraits[j].AnimateMasteryCoroutine(timing, changeAppliedCallback);
            }
        }
        yield return CoreUtil.WaitForSecondsOrBreak(timing.changeAnimationSpacing);
    }
}
