using System;
using System.Collections;
using TMPro;
using UnityEngine;

/// <summary>
/// How many of a clan's cards the player has mastered, out of all of them. A staged change shows
/// the old count until it is animated.
/// </summary>
public class CardMasteryMeter : MonoBehaviour
{
	[SerializeField]
	private TextMeshProUGUI countLabel;

	private MetagameSaveData.CardCollectionData collectionData;
	private int shownMastered;
	private int pendingMastered = -1;

	public void Set(MetagameSaveData.CardCollectionData data)
	{
		collectionData = data;
		pendingMastered = -1;
		Show(data.masteredCards);
	}

	public bool ShowingFullMastery()
	{
		return collectionData.totalCards > 0 && shownMastered >= collectionData.totalCards;
	}

	public void SetChangeData(ChecklistChangeData change)
	{
		pendingMastered = change.newValue;
		Show(change.oldValue);
	}

	public IEnumerator AnimateChangeCoroutine(BalanceData.ChecklistChangeAnimationTiming timing, Action<Vector3> changeAppliedCallback)
	{
		if (pendingMastered < 0)
		{
			yield break;
		}
		Show(pendingMastered);
		pendingMastered = -1;
		changeAppliedCallback?.Invoke(transform.position);
		yield return CoreUtil.WaitForSecondsOrBreak(timing.changeAnimationSpacing);
	}

	private void Show(int mastered)
	{
		shownMastered = mastered;
		countLabel.SetTextSafe($"{mastered}/{collectionData.totalCards}");
	}
}
