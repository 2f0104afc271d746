/// <summary>
/// The card is played when a card effect discards it.
/// </summary>
public sealed class CardTraitTreasure : CardTraitState
{
}
