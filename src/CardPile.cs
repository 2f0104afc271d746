/// <summary>
/// Card pile identifiers: KeepInStandBy fills 4, so the values run 0 to 8 with no duplicates.
/// </summary>
public enum CardPile {
	KeepInStandBy = 4,
	DeckPile = 0,
	DiscardPile,
	ExhaustedPile,
	HandPile,
	DeckPileTop = 5,
	None,
	DeckPileRandom,
	EatenPile
}
