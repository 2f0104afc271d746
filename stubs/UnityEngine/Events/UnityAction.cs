// Stand-in for the game engine (UnityEngine.Events): a listener of a UnityEvent.
namespace UnityEngine.Events
{
	public delegate void UnityAction();
}
