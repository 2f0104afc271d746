// Stand-in for the game engine (UnityEngine.Assertions): assertions.
namespace UnityEngine.Assertions
{
	public static class Assert
	{
	}
}
