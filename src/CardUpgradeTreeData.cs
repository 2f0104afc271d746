using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A champion's upgrade paths. Each path is taken in order: its next upgrade is the first one the
/// champion card does not have yet, and a later upgrade replaces the earlier ones of its path.
/// </summary>
[CreateAssetMenu(fileName = "CardUpgradeTreeData", menuName = "Hades/CardUpgradeTree", order = 2006)]
public sealed class CardUpgradeTreeData : GameData
{
	[Serializable]
	public sealed class UpgradeTree
	{
		[SerializeField]
		private List<CardUpgradeData> cardUpgrades = new List<CardUpgradeData>();

		public List<CardUpgradeData> GetCardUpgrades()
		{
			return cardUpgrades;
		}
	}

	[SerializeField]
	private List<UpgradeTree> upgradeTrees = new List<UpgradeTree>();

	public List<UpgradeTree> GetUpgradeTrees()
	{
		return upgradeTrees;
	}

	/// <summary>
	/// Up to count upgrades, each the next one of a different path, in random order.
	/// </summary>
	public List<CardUpgradeData> GetRandomChoices(int count, CardState championCardState)
	{
		List<string> ownedIds = new List<string>();
		if (championCardState != null)
		{
			foreach (CardUpgradeState upgradeState in championCardState.GetCardStateModifiers().GetCardUpgrades())
			{
				ownedIds.Add(upgradeState.GetCardUpgradeDataId());
			}
		}
		List<CardUpgradeData> candidates = new List<CardUpgradeData>();
		foreach (UpgradeTree tree in upgradeTrees)
		{
			foreach (CardUpgradeData upgrade in tree.GetCardUpgrades())
			{
				if (upgrade != null && !ownedIds.Contains(upgrade.GetID()))
				{
					candidates.Add(upgrade);
					break;
				}
			}
		}
		List<CardUpgradeData> choices = new List<CardUpgradeData>();
		while (choices.Count < count && candidates.Count > 0)
		{
			int index = RandomManager.Range(0, candidates.Count, RngId.Rewards);
			choices.Add(candidates[index]);
			candidates.RemoveAt(index);
		}
		return choices;
	}

	/// <summary>
	/// Adds the IDs of the upgrades that come before the given one on its path.
	/// </summary>
	public void GetIdsOfPreviousUpgrades(List<string> ids, CardUpgradeState upgradeState)
	{
		string upgradeId = upgradeState.GetCardUpgradeDataId();
		foreach (UpgradeTree tree in upgradeTrees)
		{
			List<CardUpgradeData> upgrades = tree.GetCardUpgrades();
			int index = upgrades.FindIndex(upgrade => upgrade != null && upgrade.GetID() == upgradeId);
			if (index < 0)
			{
				continue;
			}
			for (int i = 0; i < index; i++)
			{
				if (upgrades[i] != null)
				{
					ids.Add(upgrades[i].GetID());
				}
			}
		}
	}
}
