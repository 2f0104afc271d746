/// <summary>
/// Marks an object that DepInjector hands to every client.
/// </summary>
public interface IProvider
{
}
