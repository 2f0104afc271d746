/// <summary>
/// A generated reward saved by ID: SetIdFromData writes the IDs of its data before saving,
/// LoadFromFile resolves them again.
/// </summary>
public interface IGrantableDataFromFileLoadable : IFromFileLoadable
{
	void SetIdFromData();
}
