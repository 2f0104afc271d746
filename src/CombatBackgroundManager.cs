using LansaLix.Logging;
using UnityEngine;

/// <summary>
/// The scenery behind the battle. Without rendering it only logs the background chosen.
/// </summary>
public sealed class CombatBackgroundManager : MonoBehaviour
{
	public void SetBackground(BackgroundData backgroundData, SoundManager soundManager)
	{
		Log.Info(LogGroups.Gameplay, $"CombatBackgroundManager: background {(backgroundData != null ? backgroundData.name : "none")}");
	}
}
