// Stand-in for the game engine (UnityEngine): a camera (nothing is rendered).
namespace UnityEngine
{
	public sealed class Camera : Behaviour
	{
	}
}
