using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The boss room's effects for each titan affinity.
/// </summary>
[CreateAssetMenu(fileName = "BossRoomVfxData", menuName = "Hades/BossRoomVfxData", order = 2517)]
public sealed class BossRoomVfxData : GameData
{
	[SerializeField]
	private List<BossRoomAffinityVfxData> affinityVfxDatas = new List<BossRoomAffinityVfxData>();

	/// <summary>
	/// The effects of the given affinity, or null when none are authored for it.
	/// </summary>
	public BossRoomAffinityVfxData FindAffinityVfxData(TitanAffinity affinity)
	{
		foreach (BossRoomAffinityVfxData affinityVfxData in affinityVfxDatas)
		{
			if (affinityVfxData != null && affinityVfxData.GetAffinity() == affinity)
			{
				return affinityVfxData;
			}
		}
		return null;
	}
}
