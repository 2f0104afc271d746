using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One elixir of the mix: its card, the upgrade every new copy starts with, and the upgrades a
/// mix can add to it.
/// </summary>
[Serializable]
public sealed class ElixirData
{
	[SerializeField]
	private CardData elixir;

	[SerializeField]
	private CardUpgradeData baseUpgrade;

	[SerializeField]
	private List<CardUpgradeData> possibleUpgrades = new List<CardUpgradeData>();

	public CardData Elixir => elixir;

	public CardUpgradeData BaseUpgrade => baseUpgrade;

	public List<CardUpgradeData> PossibleUpgrades => possibleUpgrades;
}
