// Stand-in for the game engine (UnityEngine.SceneManagement): the loaded scenes.
namespace UnityEngine.SceneManagement
{
	public static class SceneManager
	{
	}
}
