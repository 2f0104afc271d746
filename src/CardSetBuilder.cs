using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A set of cards added to the deck together, each a given number of times; some are shown to
/// the player when the set is added.
/// </summary>
[CreateAssetMenu(fileName = "CardSetBuilder", menuName = "Hades/CardSetBuilder", order = 2008)]
public sealed class CardSetBuilder : GameData
{
	[Serializable]
	public sealed class Entry
	{
		public CardData card;

		public int count = 1;

		public bool showcase = true;
	}

	[SerializeField]
	private List<Entry> entries = new List<Entry>();

	/// <summary>
	/// Adds each card as many times as the set holds it, and the showcased ones once to
	/// showcaseCards.
	/// </summary>
	public void CollectCards(List<CardData> cards, SaveManager saveManager, List<CardData> showcaseCards)
	{
		foreach (Entry entry in entries)
		{
			if (entry.card == null)
			{
				continue;
			}
			for (int i = 0; i < entry.count; i++)
			{
				cards.Add(entry.card);
			}
			if (entry.showcase && showcaseCards != null && !showcaseCards.Contains(entry.card))
			{
				showcaseCards.Add(entry.card);
			}
		}
	}
}
