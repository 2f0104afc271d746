public interface IRoomStateCapacityModifier : IRoomStateModifier
{
	/// <summary>
	/// A delta added to the room's capacity.
	/// </summary>
	int GetModifiedCapacity();
}
