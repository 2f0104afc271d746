namespace LansaLix.Platform
{
	/// <summary>
	/// The save folders of the platform the game runs on (the default ones before a platform is set).
	/// </summary>
	public static class SaveDir
	{
		private static readonly PlatformSaveDir defaultSaveDir = new PlatformSaveDir();

		private static PlatformSaveDir Current
		{
			get { return global::AppManager.PlatformServices?.SaveDir ?? defaultSaveDir; }
		}

		public static string GetGameSaveDirectory()
		{
			return Current.GetGameSaveDirectory();
		}
	}
}
