using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A list of cards that drafts, relics and rewards draw from.
/// </summary>
[CreateAssetMenu(fileName = "CardPool", menuName = "Hades/CardPool", order = 2002)]
public sealed class CardPool : GameData
{
	[SerializeField]
	private List<CardData> cards = new List<CardData>();

	public int GetNumCards()
	{
		return cards.Count;
	}

	public CardData GetCardAtIndex(int index)
	{
		return cards[index];
	}

	/// <summary>
	/// Adds every card of the pool to the given list and returns it.
	/// </summary>
	public List<CardData> GetAllChoices(List<CardData> allChoices)
	{
		allChoices.AddRange(cards);
		return allChoices;
	}

	/// <summary>
	/// A card drawn from the given random stream; null for an empty pool.
	/// </summary>
	public CardData GetRandomChoice(RngId rngId)
	{
		if (cards.Count == 0)
		{
			return null;
		}
		return cards[RandomManager.Range(0, cards.Count, rngId)];
	}
}
