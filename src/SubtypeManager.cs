/// <summary>
/// The unit subtypes that the rules single out, found in the game data when a save is set up.
/// </summary>
public static class SubtypeManager
{
	/// <summary>
	/// The subtype of the morsels, the small units that others feed on.
	/// </summary>
	public static SubtypeData MorselSubtype { get; private set; }

	public static void Initialize(AllGameData allGameData)
	{
		MorselSubtype = null;
		foreach (SubtypeData subtypeData in allGameData.GetAllSubtypeData())
		{
			if (subtypeData != null && subtypeData.IsMorsel())
			{
				MorselSubtype = subtypeData;
				break;
			}
		}
	}
}
