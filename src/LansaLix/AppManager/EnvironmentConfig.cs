using System;

namespace LansaLix.AppManager
{
	/// <summary>
	/// The network environment the game talks to, from the settings GAME_ENVIRONMENT (a NetworkEnvironment name,
	/// Offline when unset) and GAME_API_KEY.
	/// </summary>
	public sealed class EnvironmentConfig
	{
		public enum NetworkEnvironment
		{
			Offline,
			Local,
			Development,
			Production
		}

		public NetworkEnvironment Environment { get; }

		public string ApiKey { get; }

		private EnvironmentConfig(NetworkEnvironment environment, string apiKey)
		{
			Environment = environment;
			ApiKey = apiKey;
		}

		public static EnvironmentConfig FromSettings()
		{
			string name = System.Environment.GetEnvironmentVariable("GAME_ENVIRONMENT");
			if (!Enum.TryParse(name, true, out NetworkEnvironment environment))
			{
				environment = NetworkEnvironment.Offline;
			}
			return new EnvironmentConfig(environment, System.Environment.GetEnvironmentVariable("GAME_API_KEY") ?? string.Empty);
		}
	}
}
