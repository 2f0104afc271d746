using System.Collections.Generic;
using LansaLix.Logging;
using UnityEngine;
using UnityEngine.AddressableAssets;

/// <summary>
/// Assets that stay loaded for the whole session; the asset loading manager loads them with the
/// first set it loads and never unloads them.
/// </summary>
[CreateAssetMenu(fileName = "BundlesAlwaysLoaded", menuName = "Hades/BundlesAlwaysLoaded", order = 2521)]
public sealed class BundlesAlwaysLoaded : GameData, IAddressableAssetOwner
{
	[SerializeField]
	private List<AssetReference> assets = new List<AssetReference>();

	/// <summary>
	/// Called once the asset loading manager starts; reports the set it will keep loaded.
	/// </summary>
	public void RegisterHook()
	{
		Log.Info(LogGroups.AssetLoading, $"{name}: {assets.Count} assets stay loaded for the session");
	}

	public string GetAssetKey()
	{
		return name;
	}

	public void GetAddressableAssets(List<AssetReference> addressableAssets)
	{
		addressableAssets.AddRange(assets);
	}
}
