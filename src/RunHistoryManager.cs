using LansaLix;
using UnityEngine;

/// <summary>
/// The run history service the save manager is handed; this build keeps no history beyond the
/// metagame save, so it only takes its place among the managers.
/// </summary>
public sealed class RunHistoryManager : MonoBehaviour, IProvider
{
	private void Start()
	{
		DepInjector.AddProvider(this);
	}

	private void OnDestroy()
	{
		DepInjector.Remove<RunHistoryManager>(this);
	}
}
