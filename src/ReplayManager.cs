using System.Text;
using LansaLix;
using LansaLix.Logging;
using UnityEngine;

/// <summary>
/// Adds the player's actions to the run's replay data as they happen.
/// </summary>
public sealed class ReplayManager : MonoBehaviour, IProvider, IClient
{
	private SaveManager saveManager;

	private void Start()
	{
		DepInjector.AddProvider(this);
	}

	private void OnDestroy()
	{
		DepInjector.Remove<ReplayManager>(this);
	}

	public void NewProviderAvailable(IProvider newProvider)
	{
		DepInjector.MapProvider(newProvider, ref saveManager);
	}

	public void NewProviderFullyInstalled(IProvider newProvider)
	{
	}

	public void ProviderRemoved(IProvider removeProvider)
	{
		DepInjector.UnmapProvider(removeProvider, ref saveManager);
	}

	/// <summary>
	/// Nothing is recorded for a preview.
	/// </summary>
	public void RecordEntry(ReplayEntry entry)
	{
		if (saveManager == null || saveManager.PreviewMode)
		{
			return;
		}

		saveManager.GetReplayData().AddEntry(entry);
		Log.Info(LogGroups.Gameplay, $"ReplayManager: recorded {entry.GetEntryType()}");
	}

	/// <summary>
	/// Takes back the last entry of this type, for a choice the player undid.
	/// </summary>
	public void RevertEntry(ReplayEntryType entryType)
	{
		if (saveManager == null || saveManager.PreviewMode)
		{
			return;
		}

		saveManager.GetReplayData().RemoveLastEntry(entryType);
		Log.Info(LogGroups.Gameplay, $"ReplayManager: reverted {entryType}");
	}

	/// <summary>
	/// A one-byte digest of an id (FNV-1a folded), so a replay can check that it picks the same item.
	/// </summary>
	public static byte HashString(string value)
	{
		uint hash = 2166136261;
		foreach (byte b in Encoding.UTF8.GetBytes(value ?? string.Empty))
		{
			hash = (hash ^ b) * 16777619;
		}
		return (byte)(hash ^ (hash >> 8) ^ (hash >> 16) ^ (hash >> 24));
	}
}
