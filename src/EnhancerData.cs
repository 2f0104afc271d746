using UnityEngine;

/// <summary>
/// An enhancer: a relic spent on one card of the deck, picked on the upgrade screen.
/// </summary>
[CreateAssetMenu(fileName = "EnhancerData", menuName = "Hades/EnhancerData", order = 2207)]
public sealed class EnhancerData : RelicData, IHasRarity
{
	[SerializeField]
	private CollectableRarity rarity;

	[SerializeField]
	[Tooltip("The upgrade screen then offers a draft of a few cards instead of the whole deck.")]
	private bool limitCardsShownInUpgradeScreen;

	public bool LimitCardsShownInUpgradeScreen => limitCardsShownInUpgradeScreen;

	public CollectableRarity GetRarity()
	{
		return rarity;
	}
}
