// Stand-in for the game engine (UnityEngine): its base object.
namespace UnityEngine
{
	public class Object
	{
	}
}
