// Stand-in for the game engine (UnityEngine): frame time, advanced by EngineRuntime.RunFrame in fixed steps.
namespace UnityEngine
{
	public static class Time
	{
		public static float timeScale { get; set; } = 1f;

		public static float deltaTime { get; internal set; }

		public static float unscaledDeltaTime { get; internal set; }

		public static float time { get; internal set; }

		public static float unscaledTime { get; internal set; }

		public static float realtimeSinceStartup
		{
			get { return unscaledTime; }
		}

		public static int frameCount { get; internal set; }
	}
}
