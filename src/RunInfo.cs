using System;
using TMPro;
using UnityEngine;

/// <summary>
/// The game over screen's summary of the run: its covenant level, how far it went and how long it
/// took.
/// </summary>
public sealed class RunInfo : MonoBehaviour
{
	[SerializeField] private TextMeshProUGUI covenantLabel = null;
	[SerializeField] private TextMeshProUGUI distanceLabel = null;
	[SerializeField] private TextMeshProUGUI runTimeLabel = null;

	public void Initialize(SaveManager saveManager)
	{
		TextMeshProHelper.SetTextSafe(covenantLabel, string.Format("RunInfo_CovenantFormat".Localize(), saveManager.GetAscensionLevel()));
		TextMeshProHelper.SetTextSafe(distanceLabel, string.Format("RunInfo_DistanceFormat".Localize(), Math.Max(0, saveManager.GetCurrentDistance()), saveManager.GetRunLengthWithoutTrueFinalBoss()));
		TimeSpan runTime = saveManager.GetLatestRunTime();
		TextMeshProHelper.SetTextSafe(runTimeLabel, $"{(int)runTime.TotalHours}:{runTime.Minutes:00}:{runTime.Seconds:00}");
	}
}
