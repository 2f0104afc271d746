/*
 * Asset key owner that fills a list the caller supplies with its addressable asset references.
 */
using System.Collections.Generic;
using UnityEngine.AddressableAssets;

public interface IAddressableAssetOwner : IAssetKey
{
	void GetAddressableAssets(List<AssetReference> addressableAssets);
}
