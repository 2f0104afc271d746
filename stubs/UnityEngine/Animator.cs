// Stand-in for the game engine (UnityEngine): plays animations; none are loaded here.
namespace UnityEngine
{
	public sealed class Animator : Behaviour
	{
		public void SetTrigger(string name)
		{
		}
	}
}
