/*
 * Shows one reward entry built from a CharacterData, TrainData or RoomData: its name, icon and
 * lock state, plus a progress objective. The objective is shown only while the entry is
 * highlighted and still locked. Pointer input on its selectable raises a highlight signal that
 * lets the parent keep a single entry active.
 */
using LansaLix;
using TMPro;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

public sealed class ChallengeRewardsItemUI : MonoBehaviour, IDataView<GameData, SaveManager>
{
    [SerializeField]
    [AssertNotNull]
    GameUISelectableWithNavigation rewardSelectable;

    [SerializeField]
    [AssertNotNull]
    GameObject lockedRoot;

    [SerializeField]
    [AssertNotNull]
    Image icon;

    [SerializeField]
    [AssertNotNull]
    TextMeshProUGUI textLabel;

    [SerializeField]
    [AssertNotNull]
    ProgressionObjectiveUI progressionObjectiveUI;

    [SerializeField]
    [AssertNotNull]
    TransformResizer transformResizer;

    public Signal<ChallengeRewardsItemUI> ItemHighlightedSignal { get; } = new Signal<ChallengeRewardsItemUI>();
    public MasteryFrameType FrameType { get; private set; }

    public GameUISelectableWithNavigation RewardSelectable => rewardSelectable;

    /// <summary>
    /// Any other GameData subtype leaves the name key empty, the icon null and the criteria null,
    /// so the entry shows as unlocked. The index lets transformResizer size the entry by its
    /// position.
    /// </summary>
    public void Set(GameData gameData, SaveManager saveManager, int index)
    {
        gameObject.SetActive(true);
        string unlockNameKey = string.Empty;
        Sprite icon = null;
        UnlockCriteria unlockCriteria = null;
        if(gameData is CharacterData characterData)
        {
            unlockNameKey = characterData.GetNameKey();
            icon = characterData.GetPyreHeartData().GetHudSprite();
            unlockCriteria = characterData.GetPyreHeartData().GetUnlockData();
        }
        else if(gameData is TrainData trainData)
        {
            unlockNameKey = trainData.GetNameKey();
            icon = trainData.GetTrainSprite();
            unlockCriteria = trainData.GetUnlockCriteria();
        }
        else if(gameData is RoomData roomData)
        {
            unlockNameKey = roomData.GetNameKey();
            icon = roomData.GetRoomSprite();
            unlockCriteria = roomData.GetUnlockCriteria();
        }
        transformResizer.ApplyDimensions(index);
        textLabel.SetLocKey(unlockNameKey);
        this.icon.sprite = icon;
        bool locked = false;
        // Without unlock criteria the entry counts as unlocked and the objective is never set.
        if(unlockCriteria != null)
        {
            locked = !saveManager.IsUnlockCriteriaMet(unlockCriteria, true);
            progressionObjectiveUI.Set(unlockCriteria, saveManager);
        }
        lockedRoot.SetActive(locked);
        // The objective starts hidden after every Set; only SetActivated reveals it.
        progressionObjectiveUI.gameObject.SetActive(false);
    }

    public void Clear()
    {
        gameObject.SetActive(false);
        // Resets FrameType and hides the entry so it can be reused.
        FrameType = MasteryFrameType.None;
    }

    public void SetActivated(bool activated)
    {
        // Reads lockedRoot's active state, set in Set, so unlocked entries never show the
        // objective.
        var isLockedAndActivated = activated && lockedRoot.activeSelf;
        progressionObjectiveUI.gameObject.SetActive(isLockedAndActivated);
    }

    /// <summary>
    /// Reacts only to input aimed at this entry's own selectable. PointerEnter raises the highlight
    /// signal and plays a sound, and PointerExit hides the objective. Any other control returns
    /// false.
    /// </summary>
    public bool ApplyScreenInput(IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
    {
        if(triggeredUI != null && triggeredUI.IsGameUIComponent(rewardSelectable))
        {
            switch(triggeredMappingID)
            {
                case InputManager.Controls.PointerEnter:
                    ItemHighlightedSignal.Dispatch(this);
                    SetActivated(true);
                    SoundManager.PlaySfxSignal.Dispatch("UI_HighlightVeryLight");
                    return true;
                case InputManager.Controls.PointerExit:
                    SetActivated(false);
                    return true;
            }
        }

        return false;
    }
}
