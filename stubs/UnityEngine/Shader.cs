// Stand-in for the game engine (UnityEngine): a shader asset.
namespace UnityEngine
{
	public sealed class Shader : Object
	{
	}
}
