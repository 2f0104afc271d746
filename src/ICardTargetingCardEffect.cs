/// <summary>
/// Counts the card targets of an effect from the card, the effect state and the card statistics.
/// </summary>
public interface ICardTargetingCardEffect
{
	int GetNumCardTargets(CardState cardState, CardEffectState cardEffectState, CardStatistics cardStatistics);
}
