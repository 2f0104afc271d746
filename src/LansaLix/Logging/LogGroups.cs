/*
 * The group named in each log line, written by its enum name.
 */
namespace LansaLix.Logging
{
	public enum LogGroups
	{
		Analytics,
		Animation,
		AssetLoading,
		Audio,
		Compendium,
		Determinism,
		Dialogue,
		Engine,
		Gameflow,
		Gameplay,
		Ink,
		Localization,
		Network,
		Save,
		Stats,
		Tools,
		UI
	}
}
