/// <summary>
/// Room modifier told when cards are drawn, discarded or updated. The CardAction enum names those
/// same three events.
/// </summary>
public interface IRoomStateCardManagerModifier : IRoomStateModifier
{
	enum CardAction
	{
		Drawn,
		Discarded,
		Updated
	}

	void CardDrawn(CardState cardState, CardManager cardManager, RelicManager relicManager);

	void CardDiscarded(CardState cardState, CardManager cardManager);

	void CardUpdated(CardState cardState, CardManager cardManager, RelicManager relicManager);
}
