using System;
using UnityEngine;

/// <summary>
/// One place for a unit in a room. A point holds two occupants: the real one, and the one a
/// preview works on while its room is in preview, so previews never move units on the board.
/// </summary>
[Serializable]
public class SpawnPoint
{
	private RoomState roomOwner;
	private Team.Type team;
	private int indexInRoom;
	private Vector3 localPosition;
	private CharacterState characterState;
	private CharacterState previewCharacterState;

	public virtual bool IsOutsideTrain => false;

	/// <summary>
	/// True while the owning room is in preview; the occupant read and written is then the preview one.
	/// </summary>
	public bool IsPreview => roomOwner != null && roomOwner.IsInPreview();

	public void Setup(RoomState setRoomOwner, Team.Type setTeam, int setIndexInRoom)
	{
		roomOwner = setRoomOwner;
		team = setTeam;
		indexInRoom = setIndexInRoom;
	}

	public RoomState GetRoomOwner()
	{
		return roomOwner;
	}

	public int GetIndexInRoom()
	{
		return indexInRoom;
	}

	/// <summary>
	/// The team whose units stand here.
	/// </summary>
	public Team.Type GetSpawnPointTag()
	{
		return team;
	}

	public CharacterState GetCharacterState()
	{
		return IsPreview ? previewCharacterState : characterState;
	}

	/// <summary>
	/// The unit standing here; a destroyed unit counts only when includeDestroyed is set.
	/// </summary>
	public CharacterState GetCharacter(bool includeDestroyed)
	{
		CharacterState character = GetCharacterState();
		if (character == null || (!includeDestroyed && character.IsDestroyed))
		{
			return null;
		}
		return character;
	}

	public void SetCharacterState(CharacterState setCharacterState)
	{
		if (IsPreview)
		{
			previewCharacterState = setCharacterState;
		}
		else
		{
			characterState = setCharacterState;
		}
	}

	/// <summary>
	/// Starts a preview from the board as it is.
	/// </summary>
	public void CopyToPreview()
	{
		previewCharacterState = characterState;
	}

	public Vector3 GetLocalPosition()
	{
		return localPosition;
	}

	public void SetLocalPosition(Vector3 setLocalPosition)
	{
		localPosition = setLocalPosition;
	}

	public virtual Vector3 GetPosition()
	{
		Transform parent = GetParent();
		return parent != null ? parent.position + localPosition : localPosition;
	}

	public virtual Transform GetParent()
	{
		return roomOwner != null ? roomOwner.transform : null;
	}
}
