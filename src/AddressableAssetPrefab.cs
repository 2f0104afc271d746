using UnityEngine;

/// <summary>
/// Marks a prefab loaded through the asset loading manager. On the prefab it holds the prefab's
/// ID; on an instance it also holds the asset it came from, so the manager hears when the instance
/// goes away.
/// </summary>
public sealed class AddressableAssetPrefab : MonoBehaviour
{
	public enum PrefabType
	{
		Default,
		Vfx
	}

	[SerializeField]
	private PrefabType prefabType;

	[SerializeField]
	private int prefabId;

	private Hash128 assetRuntimeKey;

	private string assetDebugName;

	private bool isInstance;

	public PrefabType GetPrefabType()
	{
		return prefabType;
	}

	public int GetPrefabId()
	{
		return prefabId;
	}

	public void SetPrefabId(int setPrefabId)
	{
		prefabId = setPrefabId;
	}

	public void SetAssetRuntimeKey(Hash128 runtimeKey, string debugName, int setPrefabId)
	{
		assetRuntimeKey = runtimeKey;
		assetDebugName = debugName;
		prefabId = setPrefabId;
		isInstance = true;
	}

	private void OnDestroy()
	{
		if (isInstance)
		{
			AssetLoadingManager.GetInst()?.NotifyDestroyInst(assetRuntimeKey, assetDebugName, prefabType);
		}
	}
}
