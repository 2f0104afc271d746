using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds the tooltips shown together, for a card say.
/// </summary>
public class TooltipContainer : MonoBehaviour
{
	private readonly List<TooltipContent> tooltips = new List<TooltipContent>();

	public List<TooltipContent> GetTooltips()
	{
		return tooltips;
	}

	/// <summary>
	/// The upgrade's description, if it has one.
	/// </summary>
	public void AddTooltipsCardUpgrade(CardState cardState, CardUpgradeState cardUpgradeState, SaveManager saveManager)
	{
		string descriptionKey = cardUpgradeState.GetUpgradeDescriptionKey();
		if (!string.IsNullOrEmpty(descriptionKey))
		{
			tooltips.Add(new TooltipContent(cardUpgradeState.GetAssetName(), descriptionKey.Localize(), TooltipDesigner.TooltipDesignType.Default, cardUpgradeState.GetCardUpgradeDataId()));
		}
	}

	/// <summary>
	/// One tooltip for each trait the upgrade adds.
	/// </summary>
	public void AddTooltipsUpgradedCardTraits(CardUpgradeState cardUpgradeState)
	{
		foreach (CardTraitData traitData in cardUpgradeState.GetTraitDataUpgrades())
		{
			tooltips.Add(new TooltipContent(traitData.GetTraitStateName(), string.Empty, TooltipDesigner.TooltipDesignType.Default));
		}
	}
}
