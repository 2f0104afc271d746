/// <summary>
/// Changes what skipping a card draft costs or gives.
/// </summary>
public interface IModifyDraftSkipRelicEffect : IRelicEffect
{
	int PyreHealthCostForSkipping { get; }

	int GoldForSkipping { get; }

	bool CostsPyreHealthInsteadOfGold { get; }

	bool HideSkipButton { get; }
}
