/// <summary>
/// Relic effect that gives a copy count and a card upgrade data.
/// </summary>
public interface ICardDuplicatorRelicEffect : IRelicEffect
{
	int NumberOfCopies();

	CardUpgradeData GetCardUpgradeData();
}
