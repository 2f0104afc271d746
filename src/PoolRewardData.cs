using System.Collections.Generic;
using LansaLix.Logging;
using UnityEngine;

/// <summary>
/// A reward that stands for a pool: gathering it draws entries from the pool and turns each into
/// a reward of its own, which the run saves so it can be rebuilt after a reload.
/// </summary>
public abstract class PoolRewardData : GrantableRewardData
{
	public override void GrantReward(GrantParams grantParams)
	{
		Log.Error(LogGroups.Gameplay, $"{name} is a reward pool; grant the rewards gathered from it instead.");
		grantParams.interactionCompleteCallback?.Invoke();
	}

	/// <summary>
	/// Draws one entry whose ID is not excluded and adds a new reward made from it; nothing is
	/// added when every entry is excluded.
	/// </summary>
	protected void GenerateGrantableReward<TData, TReward>(IDataPool<TData> pool, ICollection<GrantableRewardData> rewardsList, SaveManager saveManager, bool fromReroll, List<string> excludedIds)
		where TData : GameData
		where TReward : GrantableRewardData, IGrantableDataFromFileLoadable
	{
		if (pool == null)
		{
			Log.Error(LogGroups.Gameplay, $"{name} has no pool to draw from.");
			return;
		}
		List<TData> candidates = new List<TData>();
		foreach (TData data in pool.GetAllChoices())
		{
			if (data != null && (excludedIds == null || !excludedIds.Contains(data.GetID())))
			{
				candidates.Add(data);
			}
		}
		if (candidates.Count == 0)
		{
			return;
		}
		TData chosen = candidates[RandomManager.Range(0, candidates.Count, fromReroll ? RngId.NonDeterministic : RngId.Rewards)];
		TReward reward = CreateReward<TData, TReward>(chosen);
		reward.SetSaveManager(saveManager);
		saveManager.SaveGeneratedGrantableReward(reward);
		rewardsList.Add(reward);
	}

	/// <summary>
	/// One reward for each entry of the pool, for showing everything the pool can give.
	/// </summary>
	protected void GenerateAllPossibleRewards<TData, TReward>(IDataPool<TData> pool, ICollection<GrantableRewardData> rewardsList)
		where TData : GameData
		where TReward : GrantableRewardData
	{
		if (pool == null)
		{
			return;
		}
		foreach (TData data in pool.GetAllChoices())
		{
			if (data != null)
			{
				rewardsList.Add(CreateReward<TData, TReward>(data));
			}
		}
	}

	private TReward CreateReward<TData, TReward>(TData data)
		where TData : GameData
		where TReward : GrantableRewardData
	{
		TReward reward = ScriptableObject.CreateInstance<TReward>();
		reward.name = data.name;
		reward.SetDataFromPool(data, null, costs.Length > 0 ? costs : null);
		return reward;
	}
}
