/*
 * Lists the background's prefab reference for the addressable loader, keyed by the asset's own
 * name.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;

/// <summary>
/// The scenery behind a battle, loaded with its scenario.
/// </summary>
[CreateAssetMenu(fileName = "BackgroundData", menuName = "Hades/BackgroundData", order = 2409)]
public sealed class BackgroundData : GameData, IAddressableAssetOwner
{
	[SerializeField]
	private AssetReferenceGameObject backgroundPrefab;

	public string GetAssetKey()
	{
		return name;
	}

	public void GetAddressableAssets(List<AssetReference> addressableAssets)
	{
		// An unassigned reference adds nothing, so the caller's list can come back unchanged.
		if (backgroundPrefab != null)
		{
			addressableAssets.Add(backgroundPrefab);
		}
	}
}
