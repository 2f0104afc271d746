/// <summary>
/// Client told when a provider becomes available, is removed, or is fully installed.
/// </summary>
public interface IClient
{
	void NewProviderAvailable(IProvider newProvider);

	void ProviderRemoved(IProvider removeProvider);

	void NewProviderFullyInstalled(IProvider newProvider);
}
