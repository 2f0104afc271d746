/// <summary>
/// Finding a card's trait by its class or by an interface it has.
/// </summary>
public static class CardStateTraitExtensions
{
	/// <summary>
	/// The card's first trait that is a T; false when it has none.
	/// </summary>
	public static bool TryGetTraitState<T>(this CardState cardState, out T traitState)
	{
		foreach (CardTraitState state in cardState.GetTraitStates())
		{
			if (state is T match)
			{
				traitState = match;
				return true;
			}
		}
		traitState = default;
		return false;
	}
}
