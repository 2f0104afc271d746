using System.Collections.Generic;
using LansaLix;
using UnityEngine;

/// <summary>
/// Game time runs at the product of the scales that are asked for, one per reason.
/// </summary>
public sealed class TimeScaleManager : MonoBehaviour, IProvider
{
	private readonly Dictionary<TimeScaleType, float> timeScales = new Dictionary<TimeScaleType, float>();

	private void Start()
	{
		DepInjector.AddProvider(this);
	}

	private void OnDestroy()
	{
		DepInjector.Remove<TimeScaleManager>(this);
		timeScales.Clear();
		Time.timeScale = 1f;
	}

	public void SetTimeScale(TimeScaleType type, float scale)
	{
		timeScales[type] = scale;
		Apply();
	}

	public void ClearTimeScale(TimeScaleType type)
	{
		if (timeScales.Remove(type))
		{
			Apply();
		}
	}

	private void Apply()
	{
		float scale = 1f;
		foreach (float typeScale in timeScales.Values)
		{
			scale *= typeScale;
		}
		Time.timeScale = scale;
	}
}
