using UnityEngine;

/// <summary>
/// The backing behind a card offered in a draft, coloured by the card's rarity.
/// </summary>
public class CardDraftBgItem : MonoBehaviour
{
	private CollectableRarity rarity;

	public void SetRarity(CollectableRarity cardRarity)
	{
		rarity = cardRarity;
	}
}
