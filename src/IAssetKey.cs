/// <summary>
/// Supplies a string key for an asset.
/// </summary>
public interface IAssetKey
{
	string GetAssetKey();
}
