/// <summary>
/// Changes the number of stacks of a status effect as it is added to a character. Multipliers
/// apply before adders.
/// </summary>
public interface IOnStatusEffectAddedRelicEffect : IRelicEffect
{
	/// <summary>
	/// 1 leaves the stacks as they are.
	/// </summary>
	int GetStacksMultiplier(OnStatusEffectAddedRelicEffectParams relicEffectParams);

	int GetStacksToAdd(OnStatusEffectAddedRelicEffectParams relicEffectParams);
}
