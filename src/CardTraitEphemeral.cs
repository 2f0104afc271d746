/// <summary>
/// The card is a copy that lasts until it leaves the hand; it can't be copied again.
/// </summary>
public sealed class CardTraitEphemeral : CardTraitState
{
	public override bool GetIsCopyable()
	{
		return false;
	}
}
