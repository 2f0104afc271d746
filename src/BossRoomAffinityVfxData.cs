using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;

/// <summary>
/// The room effects of a boss of one titan affinity.
/// </summary>
public sealed class BossRoomAffinityVfxData : GameData, IAddressableAssetOwner
{
	[SerializeField]
	private TitanAffinity affinity;

	[SerializeField]
	private List<AssetReference> vfxAssets = new List<AssetReference>();

	public TitanAffinity GetAffinity()
	{
		return affinity;
	}

	public string GetAssetKey()
	{
		return name;
	}

	public void GetAddressableAssets(List<AssetReference> addressableAssets)
	{
		addressableAssets.AddRange(vfxAssets);
	}
}
