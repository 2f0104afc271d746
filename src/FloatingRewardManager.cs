using LansaLix;
using UnityEngine;

/// <summary>
/// Shows the rewards that float up to the hud when they are granted. Nothing is drawn, so it only
/// makes itself known to the screens.
/// </summary>
public sealed class FloatingRewardManager : MonoBehaviour, IProvider
{
	private void Start()
	{
		DepInjector.AddProvider(this);
	}

	private void OnDestroy()
	{
		DepInjector.Remove<FloatingRewardManager>(this);
	}
}
