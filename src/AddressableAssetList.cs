using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;

/// <summary>
/// A named set of addressable assets loaded and unloaded together, such as the effects a card
/// or a unit plays.
/// </summary>
[Serializable]
public sealed class AddressableAssetList : IAddressableAssetOwner
{
	[SerializeField]
	private string assetKey;

	[SerializeField]
	private List<AssetReference> assets = new List<AssetReference>();

	public bool HasAssets()
	{
		return assets.Count > 0;
	}

	public string GetAssetKey()
	{
		return assetKey;
	}

	public void GetAddressableAssets(List<AssetReference> addressableAssets)
	{
		addressableAssets.AddRange(assets);
	}
}
