using TMPro;
using UnityEngine;

/// <summary>
/// A clan of the finished run: its name, the champion played and its level meter. It hides when
/// the run had no such clan.
/// </summary>
public class GameOverClassInfoUI : MonoBehaviour
{
	[SerializeField]
	private TextMeshProUGUI classLabel;

	[SerializeField]
	private TextMeshProUGUI championLabel;

	[SerializeField]
	private ClassLevelMeterUI classLevelMeterUI;

	public void Set(ClassData classData, SaveManager saveManager, int championIndex)
	{
		gameObject.SetActive(classData != null);
		if (classData == null)
		{
			return;
		}
		classLabel.SetTextSafe(classData.GetTitle());
		CardData championCard = classData.GetChampionCard(championIndex);
		championLabel.SetTextSafe(championCard != null ? championCard.GetName() : string.Empty);
		classLevelMeterUI.ShowXp(saveManager.GetClassLevelInMetagame(classData.GetID()), saveManager.GetClassXP(classData.GetID()), saveManager.IsClassUnlockedInMetagame(classData), saveManager.GetBalanceData());
	}

	public ClassLevelMeterUI GetClassLevelMeterUI()
	{
		return classLevelMeterUI;
	}
}
