/// <summary>
/// Room modifier giving a card's modified cost and, separately, its played cost.
/// </summary>
public interface IRoomStateCostModifier : IRoomStateModifier
{
	int GetModifiedCost(CardState cardState, CardStatistics cardStatistics, RelicManager relicManager);

	int GetModifiedCardPlayedCost(CardState cardState, CardStatistics cardStatistics);
}
