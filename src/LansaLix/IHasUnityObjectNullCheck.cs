namespace LansaLix
{
	/// <summary>
	/// Marks an interface whose implementers may be destroyed engine objects, so a reference to one is compared
	/// with null through the engine's own check.
	/// </summary>
	public interface IHasUnityObjectNullCheck
	{
	}
}
