/*
 * Unity asset that holds a serialized list of room modifier data, editable in the inspector and
 * returned as-is by its getter.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "RoomStateModifiersData", menuName = "Hades/RoomStateModifiersData", order = 2308)]
public class RoomStateModifiersData : ScriptableObject
{
	[SerializeField]
	private List<RoomModifierData> roomStateModifierData;

	public List<RoomModifierData> GetRoomStateModifierData()
	{
		return roomStateModifierData;
	}
}
