/// <summary>
/// Exposes an object's string identifier through GetID.
/// </summary>
public interface IDataID
{
	string GetID();
}
