using LansaLix;
using LansaLix.AppManager;

/// <summary>
/// The application's global services. PlatformServices is the platform this machine runs on; the program's
/// start sets it before the game's objects are made.
/// </summary>
public static class AppManager
{
	public static IPlatformServices PlatformServices { get; set; }

	public static BuildVersion BuildVersion { get; } = new BuildVersion(BuildNumber);

	public static string BuildNumber
	{
		get { return typeof(AppManager).Assembly.GetName().Version?.ToString() ?? BuildVersion.UnknownNumber; }
	}

	public static EnvironmentConfig EnvironmentConfig { get; } = EnvironmentConfig.FromSettings();

	public static PlayerStatsManager PlayerStatsManager { get; } = new PlayerStatsManager();
}
