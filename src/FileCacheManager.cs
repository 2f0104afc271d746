using LansaLix;
using UnityEngine;

/// <summary>
/// Makes sure the save files queued for writing reach the disk when the game is paused or
/// closed.
/// </summary>
public sealed class FileCacheManager : MonoBehaviour, IProvider
{
	private SaveManager saveManager;

	public void Initialize(SaveManager setSaveManager)
	{
		saveManager = setSaveManager;
	}

	private void Start()
	{
		DepInjector.AddProvider(this);
	}

	private void OnDestroy()
	{
		DepInjector.Remove<FileCacheManager>(this);
	}

	private void OnApplicationPause(bool paused)
	{
		if (paused)
		{
			saveManager?.ProcessSaveFileCache();
		}
	}

	private void OnApplicationQuit()
	{
		saveManager?.ProcessSaveFileCache();
	}
}
