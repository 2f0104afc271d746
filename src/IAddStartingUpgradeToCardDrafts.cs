/// <summary>
/// Relic effect that upgrades drafted cards, and can be limited to one random card.
/// </summary>
public interface IAddStartingUpgradeToCardDrafts : IRelicEffect
{
	void UpgradeCard(CardDrawnRelicEffectParams relicEffectParams);

	bool ApplyToSingleRandomCard { get; }
}
