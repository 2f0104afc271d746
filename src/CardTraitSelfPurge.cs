/// <summary>
/// The card is removed from the deck when played.
/// </summary>
public sealed class CardTraitSelfPurge : CardTraitState
{
}
