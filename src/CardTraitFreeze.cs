/// <summary>
/// The card stays in hand at the end of the turn.
/// </summary>
public sealed class CardTraitFreeze : CardTraitState
{
	public override bool GetIsDiscardable()
	{
		return false;
	}
}
