using System.Collections.Generic;
using LansaLix;
using TMPro;
using UnityEngine;

/// <summary>
/// Shows what the player unlocked, one item at a time; the continue button moves to the next and
/// closes the screen after the last.
/// </summary>
public class UnlockScreen : UIScreen
{
	public class UnlockDisplayData
	{
		public string title;
		public string description;
		public Sprite icon;
	}

	[SerializeField]
	private TextMeshProUGUI titleLabel;

	[SerializeField]
	private TextMeshProUGUI descriptionLabel;

	[SerializeField]
	private GameUISelectableButton continueButton;

	private readonly List<UnlockDisplayData> unlockedItems = new List<UnlockDisplayData>();
	private int shownIndex;

	public override ScreenName GetScreenName()
	{
		return ScreenName.Unlock;
	}

	public override ScreenManager.ScreenPriority GetScreenPriority()
	{
		return ScreenManager.ScreenPriority.AboveHud;
	}

	/// <summary>
	/// The cards of the clan that unlock at the given clan level.
	/// </summary>
	public static List<UnlockDisplayData> GetClanLevelUpUnlockItems(SaveManager saveManager, ClassData classData, int level)
	{
		List<UnlockDisplayData> items = new List<UnlockDisplayData>();
		foreach (CardData cardData in saveManager.GetAllGameData().GetAllCardData())
		{
			if (cardData.GetLinkedClass() == classData && cardData.GetUnlockLevel() == level)
			{
				items.Add(new UnlockDisplayData
				{
					title = cardData.GetName(),
					description = $"{classData.GetTitle()} {level}",
				});
			}
		}
		return items;
	}

	/// <summary>
	/// One item per unlocked feature, named after the feature and the data it unlocked.
	/// </summary>
	public static List<UnlockDisplayData> GetFeatureUnlockItems(AllGameData allGameData, List<MetagameSaveData.UnlockedFeatureData> unlockedFeatures)
	{
		List<UnlockDisplayData> items = new List<UnlockDisplayData>();
		foreach (MetagameSaveData.UnlockedFeatureData unlock in unlockedFeatures)
		{
			items.Add(new UnlockDisplayData
			{
				title = unlock.feature.ToString(),
				description = unlock.dataId,
			});
		}
		return items;
	}

	public void SetUnlockedItems(List<UnlockDisplayData> items)
	{
		unlockedItems.Clear();
		unlockedItems.AddRange(items);
		shownIndex = 0;
		ShowCurrent();
	}

	private void ShowCurrent()
	{
		if (shownIndex >= unlockedItems.Count)
		{
			Close();
			return;
		}
		titleLabel.SetTextSafe(unlockedItems[shownIndex].title);
		descriptionLabel.SetTextSafe(unlockedItems[shownIndex].description);
	}

	public override IGameUIComponent GetDefaultGameUISelectable()
	{
		return continueButton;
	}

	public override bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
	{
		if (!continueButton.TryTrigger(mapping, triggeredUI, triggeredMappingID))
		{
			return false;
		}
		shownIndex++;
		ShowCurrent();
		return true;
	}
}
