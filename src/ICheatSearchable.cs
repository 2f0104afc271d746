/// <summary>
/// Cheat search entry: an English name plus an archived flag shaped like IArchivable's.
/// </summary>
public interface ICheatSearchable
{
	string Cheat_GetNameEnglish();

	bool IsArchived { get; }
}
