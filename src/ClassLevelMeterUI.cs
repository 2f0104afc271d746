using TMPro;
using UnityEngine;

/// <summary>
/// A clan's level and the experience toward its next level; a locked clan shows no experience.
/// </summary>
public class ClassLevelMeterUI : MonoBehaviour
{
	[SerializeField]
	private TextMeshProUGUI levelLabel;

	[SerializeField]
	private TextMeshProUGUI xpLabel;

	public void ShowXp(int level, int xp, bool isClassUnlocked, BalanceData balanceData)
	{
		levelLabel.SetTextSafe(level.ToString());
		xpLabel.SetTextSafe(isClassUnlocked ? $"{xp}/{balanceData.GetXPRequiredForNextClassLevel(level)}" : string.Empty);
	}
}
