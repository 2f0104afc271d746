// Stand-in for the game engine (UnityEngine): an animation state machine asset.
namespace UnityEngine
{
	public class RuntimeAnimatorController : Object
	{
	}
}
