/// <summary>
/// Makes card states outside the deck, such as the preview of a card a reward will make.
/// </summary>
public static class CardStateHelper
{
	/// <summary>
	/// A card of this data; with copyModifiers, carrying the given modifiers (upgrades, merged
	/// cards) as its own.
	/// </summary>
	public static CardState CreateCardStateFromData(CardData cardData, CardStateModifiers modifiers, bool setupStartingUpgrades, bool copyModifiers, RelicManager relicManager, SaveManager saveManager, AllGameData allGameData)
	{
		CardState cardState = new CardState(cardData, saveManager, setupStartingUpgrades);
		if (copyModifiers && modifiers != null)
		{
			cardState.CopyPermanentUpgrades(modifiers, allGameData, saveManager);
		}
		return cardState;
	}
}
