using System;
using System.Collections;

/// <summary>
/// Keeps a card in the stand-by pile while its unit or equipment is in play: the check names the
/// pile the card returns to, KeepInStandBy while it stays.
/// </summary>
public sealed class RemoveFromStandByCondition
{
	private readonly Func<CardPile> check;
	private readonly Func<CardState, CardPile, CharacterState, IEnumerator> onReturned;

	public RemoveFromStandByCondition(Func<CardPile> check, Func<CardState, CardPile, CharacterState, IEnumerator> onReturned = null)
	{
		this.check = check;
		this.onReturned = onReturned;
	}

	public CardPile GetReturnLocation()
	{
		return check();
	}

	public IEnumerator OnReturned(CardState cardState, CardPile returnLocation, CharacterState character)
	{
		if (onReturned != null)
		{
			yield return onReturned(cardState, returnLocation, character);
		}
	}
}
