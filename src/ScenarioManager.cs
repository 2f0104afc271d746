using LansaLix;
using UnityEngine;

/// <summary>
/// Makes the scenario layer of the game known to the other managers.
/// </summary>
public sealed class ScenarioManager : MonoBehaviour, IProvider
{
	private void Start()
	{
		DepInjector.AddProvider(this);
	}

	private void OnDestroy()
	{
		DepInjector.Remove<ScenarioManager>(this);
	}
}
