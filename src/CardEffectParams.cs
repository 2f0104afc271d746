using System.Collections.Generic;

/// <summary>
/// What one play or trigger hands to the effects it runs: the card, the room, who caused it, and
/// the targets each effect collects in turn.
/// </summary>
public sealed class CardEffectParams
{
	public CardState playedCard;
	public CharacterState selfTarget;
	public CharacterState cardTriggeredCharacter;
	public CharacterState dyingCharacter;
	public CharacterState characterThatActivatedAbility;
	public CharacterState overrideTargetCharacter;
	public int selectedRoom;
	public SpawnPoint dropLocation;
	public bool ignoreDeadInTargeting = true;
	public RelicState sourceRelic;
	public int fireCount = 1;
	public CardTriggerType triggerType;
	public bool fromTrigger;
	public bool isFromHiddenTrigger;
	public bool finalEffectInSequence;
	public int appliedVfxId;
	public List<CharacterState> targets = new List<CharacterState>();
	public List<CardState> targetCards = new List<CardState>();

	public RoomState GetSelectedRoom(RoomManager roomManager)
	{
		return roomManager.GetRoom(selectedRoom);
	}
}
