using System;
using System.Collections;
using TMPro;
using UnityEngine;

/// <summary>
/// A clan level: as a number, or as one pip of the level row, filled by the share of the level
/// reached.
/// </summary>
public class LevelIndicator : MonoBehaviour, IDataView<float>
{
	[SerializeField]
	private TextMeshProUGUI levelLabel;

	public void Set(float fillAmount, int index)
	{
	}

	public void Clear()
	{
	}

	public void SetFilled(bool filled)
	{
	}

	public void SetLevel(int level)
	{
		levelLabel.SetTextSafe(level.ToString());
	}

	public IEnumerator AnimateChangeLevelCoroutine(int level, BalanceData.ChecklistChangeAnimationTiming timing, Action<Vector3> changeAppliedCallback)
	{
		SetLevel(level);
		changeAppliedCallback?.Invoke(transform.position);
		yield return CoreUtil.WaitForSecondsOrBreak(timing.changeAnimationSpacing);
	}
}
