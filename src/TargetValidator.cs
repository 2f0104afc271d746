using System;
using System.Collections.Generic;

/// <summary>
/// Decides what the selected card can be aimed at in a room, and highlights it. The selection
/// behaviour sets the card (and the unit using its ability) before asking.
/// </summary>
public abstract class TargetValidator
{
	protected readonly CommonSelectionBehavior selectionBehaviour;
	protected CardState activeCard;
	protected CharacterState characterCastingAbility;

	protected TargetValidator(CommonSelectionBehavior selectionBehaviour)
	{
		this.selectionBehaviour = selectionBehaviour;
	}

	public void SetActiveCard(CardState card, CharacterState castingCharacter = null)
	{
		activeCard = card;
		characterCastingAbility = castingCharacter;
	}

	public CardState GetActiveCard()
	{
		return activeCard;
	}

	public abstract void GetTargetsFromRoom(List<TargetWrapper> targets, RoomState room, CombatManager combatManager, HeroManager heroManager, MonsterManager monsterManager, RoomTargetingUI targetingUI);

	public abstract void HighlightDropTarget(RoomTargetingUI targetingUI, SelectionStyle highlightColor, SpawnPointUI spawnPointUITarget, RoomState selectedRoom);

	public abstract void HighlightPossibleTargets(RoomTargetingUI targetingUI, SelectionStyle highlightColor, List<TargetWrapper> spawnPointTargets, RoomState selectedRoom);

	public abstract bool IsValidTarget(CombatManager combatManager, MonsterManager monsterManager, RoomState selectedRoom, SpawnPointUI selectedSpawnPointUI, bool roomInFocus, Func<CharacterState, bool> characterValidator = null);

	/// <summary>
	/// The target the keyboard starts on; -1 when there is none.
	/// </summary>
	public virtual int GetKeyboardDefaultTargetIndex(List<TargetWrapper> targets)
	{
		return targets.Count > 0 ? 0 : -1;
	}

	protected bool IsSpawnerCard()
	{
		return activeCard != null && activeCard.IsSpawnerCard();
	}

	/// <summary>
	/// A card aims only at enabled rooms; a unit's ability only at the rooms it can reach.
	/// </summary>
	protected bool IsValidTargetRoom(int roomIndex)
	{
		RoomManager roomManager = AllGameManagers.Instance != null ? AllGameManagers.Instance.GetRoomManager() : null;
		if (roomManager == null || !roomManager.GetRoomEnabled(roomIndex))
		{
			return false;
		}
		return characterCastingAbility == null || characterCastingAbility.CanTargetUnitAbilityInRoom(roomIndex);
	}
}
