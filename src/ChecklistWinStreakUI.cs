using System;
using System.Collections;
using TMPro;
using UnityEngine;

/// <summary>
/// The best win streak from one covenant level up. A staged longer streak shows once it is
/// animated.
/// </summary>
public class ChecklistWinStreakUI : MonoBehaviour, IDataView<WinStreak>
{
	[SerializeField]
	private TextMeshProUGUI streakLabel;

	private int bucketStartLevel = -1;
	private ChecklistChangeData pendingChange;

	public void Set(WinStreak winStreak, int index)
	{
		bucketStartLevel = winStreak != null ? winStreak.bucketStartLevel : -1;
		pendingChange = null;
		Show(winStreak != null ? winStreak.length : 0);
	}

	public void Clear()
	{
		bucketStartLevel = -1;
		pendingChange = null;
		streakLabel.SetTextSafe(string.Empty);
	}

	/// <summary>
	/// Takes the change only if it is this level's streak.
	/// </summary>
	public void SetChangeData(ChecklistChangeData change)
	{
		if (change.level != bucketStartLevel)
		{
			return;
		}
		pendingChange = change;
		Show(change.oldValue);
	}

	public IEnumerator AnimateChangeCoroutine(BalanceData.ChecklistChangeAnimationTiming timing, Action<Vector3> changeAppliedCallback)
	{
		if (pendingChange == null)
		{
			yield break;
		}
		Show(pendingChange.newValue);
		pendingChange = null;
		changeAppliedCallback?.Invoke(transform.position);
		yield return CoreUtil.WaitForSecondsOrBreak(timing.changeAnimationSpacing);
	}

	private void Show(int length)
	{
		streakLabel.SetTextSafe($"{bucketStartLevel}+ {length}");
	}
}
