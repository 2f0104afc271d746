/// <summary>
/// What a target mode reaches.
/// </summary>
public static class TargetModeExtensions
{
	/// <summary>
	/// A card whose first effect targets a unit the player drops it on is single-target; one that
	/// acts on card piles or the hand needs no target at all; the rest pick their own targets.
	/// </summary>
	public static CardTargetMode GetCardTargetMode(this TargetMode targetMode)
	{
		switch (targetMode)
		{
			case TargetMode.DropTargetCharacter:
				return CardTargetMode.SingleTarget;
			case TargetMode.DrawPile:
			case TargetMode.Discard:
			case TargetMode.Exhaust:
			case TargetMode.Eaten:
			case TargetMode.Hand:
			case TargetMode.LastDrawnCard:
				return CardTargetMode.Targetless;
			default:
				return CardTargetMode.Other;
		}
	}

	/// <summary>
	/// Modes that pick among the units of one room.
	/// </summary>
	public static bool GetIsRoomTargeting(this TargetMode targetMode)
	{
		switch (targetMode)
		{
			case TargetMode.Room:
			case TargetMode.RandomInRoom:
			case TargetMode.FrontInRoom:
			case TargetMode.BackInRoom:
			case TargetMode.RoomHealTargets:
			case TargetMode.FrontWithStatus:
			case TargetMode.Weakest:
				return true;
			default:
				return false;
		}
	}

	/// <summary>
	/// Modes that reach into more than one room.
	/// </summary>
	public static bool GetIsMultiRoomTargeting(this TargetMode targetMode)
	{
		switch (targetMode)
		{
			case TargetMode.FrontInAllRooms:
			case TargetMode.FrontInRoomAndRoomAbove:
			case TargetMode.WeakestAllRooms:
			case TargetMode.StrongestAllRooms:
				return true;
			default:
				return false;
		}
	}
}
