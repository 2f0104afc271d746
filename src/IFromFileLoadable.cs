/// <summary>
/// Saved objects that store IDs and resolve them against the game data after loading; false when
/// an ID no longer resolves.
/// </summary>
public interface IFromFileLoadable
{
	bool LoadFromFile(AllGameData allGameData, SaveManager saveManager);
}
