using LansaLix;
using UnityEngine;

/// <summary>
/// The effects that belong to the scene rather than to a unit. Nothing is drawn, so it only makes
/// itself known to the managers.
/// </summary>
public sealed class SceneVFXManager : MonoBehaviour, IProvider
{
	private void Start()
	{
		DepInjector.AddProvider(this);
	}

	private void OnDestroy()
	{
		DepInjector.Remove<SceneVFXManager>(this);
	}
}
