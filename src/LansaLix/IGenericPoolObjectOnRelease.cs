namespace LansaLix
{
	/// <summary>
	/// A pooled object that resets itself when it goes back to GenericPools.
	/// </summary>
	public interface IGenericPoolObjectOnRelease
	{
		void OnReleaseGenericPoolObject();
	}
}
