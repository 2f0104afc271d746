/// <summary>
/// The card is played by being discarded rather than from the hand.
/// </summary>
public sealed class CardTraitInfusion : CardTraitState
{
	public override bool GetIsPlayableFromHand(CardManager cardManager, RoomManager roomManager, out CommonSelectionBehavior.SelectionError selectionError)
	{
		selectionError = CommonSelectionBehavior.SelectionError.Unplayable;
		return false;
	}
}
