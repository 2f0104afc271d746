using LansaLix.Logging;
using UnityEngine;

/// <summary>
/// The scenery behind the battle. Without rendering it keeps the background in use and its sound.
/// </summary>
public sealed class CombatBackgroundManager : MonoBehaviour
{
	private BackgroundData currentBackground;

	public BackgroundData GetCurrentBackground()
	{
		return currentBackground;
	}

	public void SetBackground(BackgroundData backgroundData, SoundManager soundManager)
	{
		currentBackground = backgroundData;
		Log.Info(LogGroups.Gameplay, $"CombatBackgroundManager: background {(backgroundData != null ? backgroundData.name : "none")}");
	}
}
