namespace LansaLix.Audio
{
	/// <summary>
	/// The audio system's table of named symbols of T, for sound banks that refer to game values by name. This
	/// game registers none.
	/// </summary>
	public sealed class CoreSymbolTable<T>
	{
	}
}
