// Stand-in for the game engine (UnityEngine): a 2D image; the art is a blank placeholder.
namespace UnityEngine
{
	public sealed class Sprite : Object
	{
	}
}
