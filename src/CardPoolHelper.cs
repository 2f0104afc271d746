using System.Collections.Generic;

public static class CardPoolHelper
{
	/// <summary>
	/// The cards of the pool a run with these clans can meet: those of either clan and those of
	/// no clan.
	/// </summary>
	public static List<CardData> GetCardsToLoadForClass(CardPool cardPool, ClassData mainClass, ClassData subClass, SaveManager saveManager)
	{
		List<CardData> cards = new List<CardData>();
		for (int i = 0; i < cardPool.GetNumCards(); i++)
		{
			CardData card = cardPool.GetCardAtIndex(i);
			if (card == null)
			{
				continue;
			}
			ClassData linkedClass = card.GetLinkedClass();
			if (linkedClass == null || linkedClass == mainClass || linkedClass == subClass)
			{
				cards.Add(card);
			}
		}
		return cards;
	}
}
