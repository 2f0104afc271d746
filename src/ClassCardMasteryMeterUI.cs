/*
 * Shows a card mastery meter beside a clan icon. It hides itself when there is no data or the
 * collection has no cards. TrySetChangeData forwards a change to the meter only when the change's
 * mainClassId matches the shown clan. AnimateChangeCoroutine returns the meter's own animation.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class ClassCardMasteryMeterUI : MonoBehaviour, IDataView<ClassCardMasteryMeterUI.Data>, IDataViewBase
{
    public class Data
    {
        public ClassData classData;

        public MetagameSaveData.CardCollectionData cardData;

        public Data(ClassData classData, MetagameSaveData.CardCollectionData cardData)
        {
            this.classData = classData;
            this.cardData = cardData;
        }
    }

    [SerializeField]
    private CardMasteryMeter cardMasteryMeter;

    [SerializeField]
    private Image clanIcon;

    [SerializeField]
    private Sprite clanlessSprite;

    private ClassData classData;

    public void Set(Data data, int index)
    {
        // Zero total cards hides the view through Clear, which also nulls classData so later
        // changes are rejected.
        if (data == null || data.cardData.totalCards == 0)
        {
            Clear();
            return;
        }
        base.gameObject.SetActive(value: true);
        classData = data.classData;
        cardMasteryMeter.Set(data.cardData);
        // Without a clan, the clanless sprite is used.
        clanIcon.sprite = data.classData?.GetIcon() ?? clanlessSprite;
    }

    public void Clear()
    {
        base.gameObject.SetActive(value: false);
        classData = null;
    }

    public bool TrySetChangeData(ChecklistChangeData changeData)
    {
        // After Clear the right side is null, so only a change whose mainClassId is null would
        // match.
        if (changeData.mainClassId == classData?.GetID())
        {
            cardMasteryMeter.SetChangeData(changeData);
            return true;
        }
        return false;
    }

    public IEnumerator AnimateChangeCoroutine(BalanceData.ChecklistChangeAnimationTiming timing, System.Action<Vector3> handleChangeApplied)
    {
        return cardMasteryMeter.AnimateChangeCoroutine(timing, handleChangeApplied);
    }
}
