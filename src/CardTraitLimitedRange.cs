/// <summary>
/// The card's effects reach only the front of the room.
/// </summary>
public sealed class CardTraitLimitedRange : CardTraitState
{
}
