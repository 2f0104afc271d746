/*
 * Holds one train's authored data and hands it out through getters. Its asset key is the asset's
 * own name. It lists its train prefab for addressable loading when one is set.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;

/// <summary>
/// A train's look, its pyre room, and what unlocks it.
/// </summary>
[CreateAssetMenu(fileName = "TrainData", menuName = "Hades/TrainData", order = 2305)]
public sealed class TrainData : GameData, IAddressableAssetOwner
{
	[SerializeField]
	[LocalizedTextKey(false, true)]
	private string nameKey;

	[SerializeField]
	private Sprite trainSprite;

	[SerializeField]
	private RoomData pyreRoom;

	/// <summary>
	/// Starts as an empty criteria object rather than null.
	/// </summary>
	[SerializeField]
	private UnlockCriteria unlockCriteria = new UnlockCriteria();

	[SerializeField]
	private AssetReferenceGameObject trainPrefab;

	public string GetAssetKey()
	{
		return name;
	}

	public string GetNameKey()
	{
		return nameKey;
	}

	public Sprite GetTrainSprite()
	{
		return trainSprite;
	}

	public RoomData GetPyreRoom()
	{
		return pyreRoom;
	}

	public UnlockCriteria GetUnlockCriteria()
	{
		return unlockCriteria;
	}

	public void GetAddressableAssets(List<AssetReference> addressableAssets)
	{
		// An unset prefab adds nothing, and the caller's list is only appended to, never cleared.
		if (trainPrefab != null)
		{
			addressableAssets.Add(trainPrefab);
		}
	}
}
