// Stand-in for the game engine (UnityEngine): a particle effect (nothing is drawn).
namespace UnityEngine
{
	public sealed class ParticleSystem : Component
	{
		public void Play()
		{
		}
	}
}
