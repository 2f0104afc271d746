/// <summary>
/// Marks a relic that puts the allied clan's champion in the starting deck.
/// </summary>
public interface IAddAlliedChampionRelicEffect : IRelicEffect
{
}
