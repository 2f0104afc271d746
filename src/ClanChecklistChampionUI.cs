using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A champion's portrait on a clan's checklist: locked or not, and mastered or not.
/// </summary>
public class ClanChecklistChampionUI : MonoBehaviour
{
	[SerializeField]
	private Image portrait;

	[SerializeField]
	private GameObject masteredRoot;

	public void Set(bool unlocked, Sprite icon, Sprite lockedIcon)
	{
		portrait.sprite = unlocked ? icon : lockedIcon;
	}

	public void SetMastered(bool mastered)
	{
		masteredRoot.SetActive(mastered);
	}

	public IEnumerator AnimateMasteryCoroutine(BalanceData.ChecklistChangeAnimationTiming timing, Action<Vector3> changeAppliedCallback)
	{
		SetMastered(true);
		changeAppliedCallback?.Invoke(transform.position);
		yield return CoreUtil.WaitForSecondsOrBreak(timing.changeAnimationSpacing);
	}
}
