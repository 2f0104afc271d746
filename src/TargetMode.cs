/// <summary>
/// Targeting modes stored as a byte with explicit values. The declaration order does not follow the
/// numbers, so a mode is known by its number, not its position.
/// </summary>
public enum TargetMode : byte
{
    Room = 0,
    RandomInRoom = 1,
    FrontInRoom = 2,
    /// <summary>
    /// No member uses 3, the value between FrontInRoom and RoomHealTargets.
    /// </summary>
    RoomHealTargets = 4,
    Self = 5,
    LastAttackedCharacter = 6,
    FrontWithStatus = 7,
    Tower = 8,
    /// <summary>
    /// Values 9 and 10 are unassigned, so BackInRoom jumps from Tower's 8 to 11.
    /// </summary>
    BackInRoom = 11,
    DropTargetCharacter = 12,
    
    DrawPile = 13,
    Discard = 14,
    Exhaust = 15,
    /// <summary>
    /// Eaten is 24 even though it is listed with the card piles; the next value in order, Weakest,
    /// is 16.
    /// </summary>
    Eaten = 24,
    
    Weakest = 16,
    LastAttackerCharacter = 17,
    Hand = 18,
    LastDrawnCard = 19,
    LastFeederCharacter = 20,
    Pyre = 21,
    LastTargetedCharacters = 22,
    LastDamagedCharacters = 23,
    LastSpawnedMorsel = 25,    
    FrontInAllRooms = 26,
    FrontInRoomAndRoomAbove = 27,
	/// <summary>
	/// No member uses 28; WeakestAllRooms follows FrontInRoomAndRoomAbove (27) with 29.
	/// </summary>
	WeakestAllRooms = 29,
	StrongestAllRooms = 30,
	LastEquippedCharacter = 31,
	LastSacrificedCharacter = 32
}
