/// <summary>
/// Relic effect that reports an extra mix amount, extra mixes and their amounts, and has a check
/// that notifies when it triggers.
/// </summary>
public interface IAdjustMixAmountRelicEffect : IRelicEffect
{
	int GetAdditionalMixAmount();

	int GetAdditionalMixes();

	int GetMixAmountsForAdditionalMixes();

	bool CheckConditionsAndNotifyTriggered(ICoreGameManagers coreGameManagers);
}
