/// <summary>
/// Exposes a read-only flag that says whether the object is archived.
/// </summary>
public interface IArchivable
{
	bool IsArchived { get; }
}
