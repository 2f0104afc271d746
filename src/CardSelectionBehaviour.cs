using System.Collections.Generic;

/// <summary>
/// The player's choice of a card in hand and of where to play it. A card that aims at a unit waits
/// for the target; any other card (a unit's card too, which takes the room's first free place) is
/// played into the selected room at once.
/// </summary>
public class CardSelectionBehaviour : CommonSelectionBehavior
{
	private readonly HandUI handUI;
	private CardUI focusedCard;

	public CardSelectionBehaviour(HandUI handUI)
	{
		this.handUI = handUI;
	}

	public CardUI GetFocusedCard()
	{
		return focusedCard;
	}

	public void FocusDefaultCard(bool playSound = false)
	{
		List<CardUI> cards = handUI.GetCardUIList();
		FocusCard(cards.Count > 0 ? cards[0] : null);
	}

	public void FocusCard(CardUI cardUI)
	{
		focusedCard?.SetEdgeFxActive(CardUI.EdgeHighlight.Off);
		focusedCard = cardUI;
		focusedCard?.SetEdgeFxActive(CardUI.EdgeHighlight.Selected);
		handUI.BehaviorStateChangedSignal.Dispatch();
	}

	public void UnFocusCard()
	{
		FocusCard(null);
	}

	/// <summary>
	/// Whether the focused card must be aimed at a unit before it is played.
	/// </summary>
	public bool FocusedCardNeedsTarget()
	{
		CardState card = focusedCard?.GetCardState();
		return card != null && card.DoesAnyEffectTarget(TargetMode.DropTargetCharacter);
	}

	/// <summary>
	/// Plays the focused card into the room given, on the slot given (null for a card that needs
	/// none), and reports why it couldn't be played (a card the player can't pay for, say).
	/// </summary>
	public bool TryPlayFocusedCard(CardManager cardManager, int roomIndex, SpawnPoint dropLocation, out SelectionError selectionError)
	{
		selectionError = SelectionError.None;
		int index = focusedCard != null ? cardManager.GetCardIndexInHand(focusedCard.GetCardState()) : -1;
		if (index < 0)
		{
			selectionError = SelectionError.Invalid;
			return false;
		}
		if (!cardManager.CanPlayHandCard(index, roomIndex, out selectionError))
		{
			return false;
		}
		bool played = cardManager.PlayCard(index, dropLocation, ref selectionError);
		if (played)
		{
			focusedCard = null;
			handUI.BehaviorStateChangedSignal.Dispatch();
		}
		return played;
	}
}
