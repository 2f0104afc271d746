using System;
using UnityEngine;

/// <summary>
/// A visual effect and the place it appears: on a character or over its room.
/// </summary>
[Serializable]
public sealed class VfxAtLoc
{
	public enum Location
	{
		CharacterFloor,
		CharacterCenter,
		CharacterHead,
		RoomCenter
	}

	/// <summary>
	/// What a location is relative to, as flags, so that a field can allow several.
	/// </summary>
	[Flags]
	public enum LocAttr
	{
		None = 0,
		Character = 1,
		Room = 2,
		All = Character | Room
	}

	[SerializeField]
	private GameObject vfxPrefab;

	[SerializeField]
	private Location spawnLocation;

	/// <summary>
	/// 1: the effect faces the way its character faces; -1: the other way.
	/// </summary>
	[SerializeField]
	private float facing = 1f;

	public Location GetSpawnLocation()
	{
		return spawnLocation;
	}

	public float GetFacing()
	{
		return facing;
	}

	/// <summary>
	/// The same prefab serves a character facing either way; GetFacing gives its rotation.
	/// </summary>
	public GameObject GetVfxPrefab(float characterFacing = 1f)
	{
		return vfxPrefab;
	}

	public bool IsEmpty()
	{
		return vfxPrefab == null;
	}
}
