/// <summary>
/// Relic effect supplying a CollectableRarity to use in place of the draft's.
/// </summary>
public interface IOverrideDraftRarityRelicEffect : IRelicEffect
{
	CollectableRarity GetRarityOverride();
}
