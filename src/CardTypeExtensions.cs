public static class CardTypeExtensions
{
	/// <summary>
	/// The card type as a card shows it, from the key "CardType_&lt;type&gt;".
	/// </summary>
	public static string GetCardText(this CardType cardType)
	{
		return ("CardType_" + cardType).Localize();
	}
}
