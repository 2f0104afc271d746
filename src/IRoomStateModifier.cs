using System.Collections;

/// <summary>
/// A rule a character brings to the room it stands in. Made from a RoomModifierData by the class
/// name the data holds.
/// </summary>
public interface IRoomStateModifier
{
	void Initialize(RoomModifierData roomModifierData, ICoreGameManagers coreGameManagers);

	RoomModifierData GetRoomModifierData();

	void OnRoomModifierAttachedToOwner(CharacterState ownerCharacterState);

	IEnumerator OnRoomModifierOwnerKilled(CharacterState ownerCharacterState, ICoreGameManagers coreGameManagers);
}
