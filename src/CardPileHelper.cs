public static class CardPileHelper
{
	/// <summary>
	/// The sum of what the card's traits of kind T add for the cards in their piles.
	/// </summary>
	public static int GetCardTraitModifierPerPileFromCardState<T>(CardState cardState, CardManager cardManager, SaveManager saveManager) where T : ICardTraitModifierPerPile
	{
		int total = 0;
		foreach (CardTraitState traitState in cardState.GetTraitStates())
		{
			if (traitState is T modifier)
			{
				total += modifier.GetPileCountModifier(cardManager, saveManager);
			}
		}
		return total;
	}
}
