/*
 * Builds enhancer rewards from the serialized enhancer pool. It first turns any exclusion list
 * into pool data IDs, then passes selection to the generic pool helpers of the base class.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using DG.Tweening;
using LansaLix;

public sealed class EnhancerPoolRewardData : PoolRewardData
{
	[Space]
	[SerializeField]
	EnhancerPool relicPool = null;


	/// <summary>
	/// Reused scratch list of pool data IDs. It is cleared at the start of each gather, so
	/// exclusions from an earlier call never carry over.
	/// </summary>
	List<string> excludedIds = new List<string>();

	public override void GatherGrantableRewards(ICollection<GrantableRewardData> rewardsList, SaveManager saveManager, PregeneratedRewardID pregenId, 
		ICollection<GrantableRewardData> excludeList = null, bool fromReroll = false)
	{
		excludedIds.Clear();
		
		if (excludeList != null)
		{
			foreach(GrantableRewardData graantableReward in excludeList)
			{
				excludedIds.Add(graantableReward.GetPoolDataID());
			}
		}



		GenerateGrantableReward<EnhancerData, EnhancerRewardData>(relicPool, rewardsList, saveManager, fromReroll, excludedIds);
	}


	public override void GatherAllPossibleRewards(ICollection<GrantableRewardData> rewardsList)
	{
		GenerateAllPossibleRewards<EnhancerData, EnhancerRewardData>(relicPool, rewardsList);
	}

}
