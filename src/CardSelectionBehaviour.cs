using System.Collections.Generic;

/// <summary>
/// The player's choice of a card in hand, or of a unit's ability, and of where to play it. A card
/// or ability that aims at a unit waits for the target, which the validator that fits its target
/// mode must accept; any other card (a unit's card too, which takes the room's first free place) is
/// played into the selected room at once, and any other ability activated in its unit's room.
/// </summary>
public class CardSelectionBehaviour : CommonSelectionBehavior
{
	private readonly HandUI handUI;
	private readonly CharacterTargetValidator characterTargetValidator;
	private readonly MonsterAreaTargetValidator monsterAreaTargetValidator;
	private readonly SlotTargetValidator slotTargetValidator;
	private CardUI focusedCard;
	private CharacterState abilityCharacter;

	public CardSelectionBehaviour(HandUI handUI)
	{
		this.handUI = handUI;
		characterTargetValidator = new CharacterTargetValidator(this);
		monsterAreaTargetValidator = new MonsterAreaTargetValidator(this);
		slotTargetValidator = new SlotTargetValidator(this);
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
		abilityCharacter = null;
		focusedCard?.SetEdgeFxActive(CardUI.EdgeHighlight.Selected);
		if (focusedCard != null)
		{
			AllGameManagers.Instance.GetRelicManager().ApplySelectedCardUpdateRelicEffects(focusedCard.GetCardState(), null);
		}
		handUI.BehaviorStateChangedSignal.Dispatch();
	}

	/// <summary>
	/// Chooses the unit's ability, unless it can't be activated now.
	/// </summary>
	public bool TryFocusAbility(CharacterState character, CardManager cardManager, out SelectionError selectionError)
	{
		UnFocusCard();
		selectionError = character.CanActivateUnitAbility() ? SelectionError.None : SelectionError.Unplayable;
		if (selectionError != SelectionError.None)
		{
			return false;
		}
		CardState ability = character.GetUnitAbilityCardState();
		if (!ability.GetTargetless() && ability.DoesAnyEffectTarget(TargetMode.DropTargetCharacter))
		{
			abilityCharacter = character;
		}
		else
		{
			handUI.StartCoroutine(character.ActivateUnitAbilityCoroutine(cardManager));
		}
		return true;
	}

	public void UnFocusCard()
	{
		FocusCard(null);
	}

	/// <summary>
	/// Whether the focused card, or the chosen ability, must be aimed at a unit before it is played.
	/// </summary>
	public bool FocusedCardNeedsTarget()
	{
		CardState card = focusedCard?.GetCardState();
		return abilityCharacter != null || (card != null && card.DoesAnyEffectTarget(TargetMode.DropTargetCharacter));
	}

	/// <summary>
	/// Plays the focused card into the room given, on the slot given (null for a card that needs
	/// none), and reports why it couldn't be played (a card the player can't pay for, say).
	/// </summary>
	public bool TryPlayFocusedCard(CardManager cardManager, int roomIndex, SpawnPoint dropLocation, out SelectionError selectionError)
	{
		selectionError = SelectionError.None;
		if (abilityCharacter != null)
		{
			CharacterState character = abilityCharacter;
			CardState ability = character.GetUnitAbilityCardState();
			abilityCharacter = null;
			if (!IsValidTarget(ability, character, dropLocation))
			{
				selectionError = SelectionError.InvalidTarget;
				return false;
			}
			return cardManager.PlayAnyCard(ability, out selectionError, character, dropLocation, false, false, true, character);
		}
		int index = focusedCard != null ? cardManager.GetCardIndexInHand(focusedCard.GetCardState()) : -1;
		if (index < 0)
		{
			selectionError = SelectionError.Invalid;
			return false;
		}
		if (dropLocation != null && !IsValidTarget(focusedCard.GetCardState(), null, dropLocation))
		{
			selectionError = SelectionError.InvalidTarget;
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

	/// <summary>
	/// Hands the relics the card aimed at the place, then asks the validator that fits the card's
	/// target mode (a unit's card: a free place; a card that aims: a unit; any other: a room's
	/// units) whether it may be played there.
	/// </summary>
	private bool IsValidTarget(CardState card, CharacterState castingCharacter, SpawnPoint dropLocation)
	{
		AllGameManagers managers = AllGameManagers.Instance;
		managers.GetRelicManager().ApplySelectedCardUpdateRelicEffects(card, dropLocation);
		TargetValidator validator = card.IsSpawnerCard() ? monsterAreaTargetValidator : card.GetCardTargetMode() == CardTargetMode.SingleTarget ? characterTargetValidator : slotTargetValidator;
		validator.SetActiveCard(card, castingCharacter);
		RoomState room = dropLocation.GetRoomOwner();
		return validator.IsValidTarget(managers.GetCombatManager(), managers.GetMonsterManager(), room, room.GetSpawnPointUIFromSpawnPoint(dropLocation), true);
	}
}
