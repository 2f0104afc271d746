/// <summary>
/// Marks a card effect that changes the dragon's hoard.
/// </summary>
public interface IDragonsHoardCardEffect : ICardEffect
{
}
