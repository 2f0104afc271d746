/*
 * A read-only room asset: each serialized field has a getter, and its one addressable prefab is
 * handed to the caller of GetAddressableAssets when set.
 */
using System.Collections.Generic;
using LansaLix;
using UnityEngine;
using UnityEngine.AddressableAssets;

/// <summary>
/// A train room's look (a cosmetic), or the pyre room's; what unlocks it and the DLC it needs.
/// </summary>
[CreateAssetMenu(fileName = "RoomData", menuName = "Hades/RoomData", order = 2306)]
public sealed class RoomData : GameData, IAddressableAssetOwner, IHasUnlockCriteria
{
	[SerializeField]
	[LocalizedTextKey(false, true)]
	private string nameKey;

	[SerializeField]
	private Sprite roomSprite;

	[SerializeField]
	private bool isPyreRoom;

	[SerializeField]
	private DLC requiredDLC;

	[SerializeField]
	private UnlockCriteria unlockCriteria = new UnlockCriteria();

	[SerializeField]
	private AssetReferenceGameObject roomPrefab;

	public string GetAssetKey()
	{
		// The asset key is the Unity object's name, so renaming the asset changes the key.
		return name;
	}

	public string GetNameKey()
	{
		return nameKey;
	}

	public Sprite GetRoomSprite()
	{
		return roomSprite;
	}

	public bool GetIsPyreRoom()
	{
		return isPyreRoom;
	}

	public DLC GetRequiredDLC()
	{
		return requiredDLC;
	}

	public UnlockCriteria GetUnlockCriteria()
	{
		return unlockCriteria;
	}

	public void GetAddressableAssets(List<AssetReference> addressableAssets)
	{
		// A null prefab reference adds nothing; otherwise exactly one entry is appended to the
		// caller's list.
		if (roomPrefab != null)
		{
			addressableAssets.Add(roomPrefab);
		}
	}
}
