/// <summary>
/// An infusion the player mixes in hand: it stays in hand rather than being discarded.
/// </summary>
public sealed class CardTraitInfusion : CardTraitState
{
	public override bool GetIsDiscardable()
	{
		return false;
	}
}
