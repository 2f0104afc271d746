/// <summary>
/// A trait that adds to a card's draw count according to the cards in a pile.
/// </summary>
public interface ICardTraitCardDrawCountPerPile : ICardTraitModifierPerPile
{
}
