using System.Collections;

/// <summary>
/// The card is exhausted (removed for the rest of the battle) when played.
/// </summary>
public sealed class CardTraitExhaustState : CardTraitState
{
	public bool WillExhaustOnNextPlay(CardState cardState, RelicManager relicManager)
	{
		return true;
	}

	/// <summary>
	/// A played card goes from the discard pile to the exhausted ones, kept in standby for the battle.
	/// </summary>
	public override IEnumerator OnCardDiscarded(CardManager.DiscardCardParams discardCardParams, ICoreGameManagers coreGameManagers)
	{
		if (discardCardParams.wasPlayed && WillExhaustOnNextPlay(discardCardParams.discardCard, coreGameManagers.GetRelicManager()))
		{
			coreGameManagers.GetCardManager().MoveToStandByPile(discardCardParams.discardCard, true, true, null, discardCardParams);
		}
		yield break;
	}
}
