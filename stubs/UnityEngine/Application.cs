// Stand-in for the game engine (UnityEngine): the running application.
using System;
using System.IO;

namespace UnityEngine
{
	public static class Application
	{
		public static string persistentDataPath
		{
			get
			{
				string path = Environment.GetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH");
				if (string.IsNullOrEmpty(path))
				{
					path = Path.Combine(Path.GetTempPath(), "game-persistent-data");
				}
				Directory.CreateDirectory(path);
				return path;
			}
		}

		public static bool isPlaying
		{
			get { return true; }
		}

		public static bool isFocused
		{
			get { return true; }
		}

		// Raised as the application ends, before its objects go (EngineRuntime.Reset).
		public static event Action quitting;

		public static void Quit()
		{
			EngineRuntime.QuitRequested = true;
		}

		internal static void RaiseQuitting()
		{
			quitting?.Invoke();
		}
	}
}
