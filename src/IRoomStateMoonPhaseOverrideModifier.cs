public interface IRoomStateMoonPhaseOverrideModifier : IRoomStateModifier
{
	/// <summary>
	/// Moon phases (PlayerManager.MoonPhase flags) counted as active while the room holds this.
	/// </summary>
	int AdditionalPhaseMask { get; }
}
