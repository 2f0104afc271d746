/// <summary>
/// The card is exhausted (removed for the rest of the battle) when played.
/// </summary>
public sealed class CardTraitExhaustState : CardTraitState
{
	public bool WillExhaustOnNextPlay(CardState cardState, RelicManager relicManager)
	{
		return true;
	}
}
