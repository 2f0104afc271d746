/*
 * Enumerates the reasons a selection can be rejected, with None for no error.
 */
using UnityEngine;
public class CommonSelectionBehavior
{
	public enum SelectionError
	{
		None,
		Invalid,
		InvalidTarget,
		HandFull,
		InsufficientEnergy,
		LowCardsDrawn,
		NoCardsDrawn,
		RoomFull,
		RoomFurnace,
		TrainRoomRoomFurnace,
		Unplayable,
	}
}
