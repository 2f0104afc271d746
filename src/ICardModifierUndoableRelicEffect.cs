/// <summary>
/// Undoes a relic's card state modifications and resets its modification tracking for a card.
/// </summary>
public interface ICardModifierUndoableRelicEffect : IRelicEffect
{
	bool UndoCardStateModifiers(CardState cardState, RelicManager relicManager, SaveManager saveManager, CardManager cardManager);

	void ResetCardStateModifierTrackingData(CardState cardState);
}
