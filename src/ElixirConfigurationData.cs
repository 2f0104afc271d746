using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The elixirs the mix effect drafts from, and the titles of its draft screens.
/// </summary>
[CreateAssetMenu(fileName = "ElixirConfigurationData", menuName = "Hades/Elixir", order = 2514)]
public sealed class ElixirConfigurationData : GameData
{
	[SerializeField]
	private List<ElixirData> elixirs = new List<ElixirData>();

	[SerializeField]
	[LocalizedTextKey(false, true)]
	private string newElixirTextKey;

	[SerializeField]
	[LocalizedTextKey(false, true)]
	private string upgradeElixirTextKey;

	public List<ElixirData> Elixirs => elixirs;

	public string NewElixirText => newElixirTextKey.Localize();

	public string UpgradeElixirText => upgradeElixirTextKey.Localize();

	public bool TryGetBaseUpgradeForElixir(CardData elixirCard, out CardUpgradeData baseUpgrade)
	{
		ElixirData elixir = FindElixir(elixirCard);
		baseUpgrade = elixir?.BaseUpgrade;
		return baseUpgrade != null;
	}

	/// <summary>
	/// Adds the upgrades a mix can put on the given elixir.
	/// </summary>
	public void GetPossibleUpgradesForElixir(CardData elixirCard, List<CardUpgradeData> possibleUpgrades)
	{
		ElixirData elixir = FindElixir(elixirCard);
		if (elixir != null)
		{
			possibleUpgrades.AddRange(elixir.PossibleUpgrades);
		}
	}

	private ElixirData FindElixir(CardData elixirCard)
	{
		if (elixirCard == null)
		{
			return null;
		}
		foreach (ElixirData elixir in elixirs)
		{
			if (elixir.Elixir != null && elixir.Elixir.GetID() == elixirCard.GetID())
			{
				return elixir;
			}
		}
		return null;
	}
}
