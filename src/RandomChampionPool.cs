using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Champions, each with the upgrades it comes with, that a relic can hand out during a battle.
/// </summary>
[CreateAssetMenu(fileName = "RandomChampionPool", menuName = "Hades/RandomChampionPool", order = 2011)]
public sealed class RandomChampionPool : GameData
{
	[Serializable]
	public sealed class GrantedChampionInfo
	{
		public CardData championCard;

		public List<CardUpgradeData> upgrades = new List<CardUpgradeData>();
	}

	[SerializeField]
	private List<GrantedChampionInfo> champions = new List<GrantedChampionInfo>();

	/// <summary>
	/// A new list each call, so callers may remove entries.
	/// </summary>
	public List<GrantedChampionInfo> GetAllChampions()
	{
		return new List<GrantedChampionInfo>(champions);
	}

	public List<CardData> GetAllUniqueCards()
	{
		List<CardData> cards = new List<CardData>();
		foreach (GrantedChampionInfo champion in champions)
		{
			if (champion.championCard != null && !cards.Contains(champion.championCard))
			{
				cards.Add(champion.championCard);
			}
		}
		return cards;
	}
}
