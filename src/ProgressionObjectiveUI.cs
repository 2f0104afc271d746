using TMPro;
using UnityEngine;

/// <summary>
/// Progress toward an unlock: what it asks for, and how far the player is, as a count out of the
/// goal and a bar.
/// </summary>
public class ProgressionObjectiveUI : MonoBehaviour
{
	[SerializeField]
	private TextMeshProUGUI descriptionLabel;

	[SerializeField]
	private TextMeshProUGUI progressLabel;

	public void Set(UnlockCriteria unlockCriteria, SaveManager saveManager)
	{
		descriptionLabel.SetTextSafe($"{unlockCriteria.GetUnlockCondition()} {unlockCriteria.GetParamInt()}");
		if (saveManager.TryGetUnlockCriteriaProgress(unlockCriteria, out int currentValue, out int unlockValue))
		{
			SetNumericValue(currentValue, unlockValue);
		}
		else
		{
			SetNumericValueAndFillAmount(0, 0, saveManager.IsUnlockCriteriaMet(unlockCriteria, true) ? 1f : 0f);
		}
	}

	public void Set(IHasUnlockCriteria unlockObject, SaveManager saveManager)
	{
		Set(unlockObject.GetUnlockCriteria(), saveManager);
	}

	public void Set(StoryProgressionData progressionData, SaveManager saveManager)
	{
		Set(progressionData.GetProgressionCondition(), saveManager);
	}

	public void Set(IUnlockedMasteryCriteria masteryCriteria, SaveManager saveManager)
	{
		descriptionLabel.SetTextSafe(masteryCriteria.GetUnlockInstructions());
		SetNumericValue(masteryCriteria.GetCurrentCount(), masteryCriteria.GetTargetUnlockCount());
	}

	public void SetNumericValue(int value, int unlockValue)
	{
		SetNumericValueAndFillAmount(value, unlockValue, unlockValue != 0 ? Mathf.Clamp01((float)value / unlockValue) : 1f);
	}

	/// <summary>
	/// A goal of 0 hides the count.
	/// </summary>
	public void SetNumericValueAndFillAmount(int value, int unlockValue, float fillAmount)
	{
		progressLabel.SetTextSafe(unlockValue != 0 ? $"{value}/{unlockValue}" : string.Empty);
	}

	public void ResetAnimation()
	{
		transform.localScale = Vector3.one;
	}
}
