public interface IRoomStateStatusEffectModifier : IRoomStateModifier
{
	/// <summary>
	/// Stacks added to the status with this id when it is applied in the room.
	/// </summary>
	int GetStatusEffectModifier(string id);
}
