/// <summary>
/// Marks a card effect that moves units between spawn points.
/// </summary>
public interface ICardEffectChangesUnitPosition : ICardEffect
{
}
