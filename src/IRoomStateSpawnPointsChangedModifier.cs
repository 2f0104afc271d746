public interface IRoomStateSpawnPointsChangedModifier : IRoomStateModifier
{
	bool CanApplyInPreviewMode { get; }

	/// <summary>
	/// Called on the modifiers of a character that moved; either point may be null.
	/// </summary>
	void SpawnPointChanged(CharacterState characterState, SpawnPoint prevPoint, SpawnPoint newPoint, ICoreGameManagers coreGameManagers);
}
