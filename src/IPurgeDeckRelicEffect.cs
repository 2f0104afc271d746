/// <summary>
/// Removes cards from the starting deck when the run begins.
/// </summary>
public interface IPurgeDeckRelicEffect : IRelicEffect
{
	void PurgeStarterDeck(RelicEffectParams relicEffectParams);
}
