// Stand-in for the game engine (UnityEngine): an image asset (no pixels are kept).
namespace UnityEngine
{
	public sealed class Texture2D : Object
	{
	}
}
