using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public sealed class NodeDistanceData
{
	[SerializeField]
	[Tooltip("If true, the routes will branch and diverge.")]
	bool willBranch;

	[SerializeField]
	[Tooltip("The set of rewards that are always given out at this distance.")]
	RewardNodeData battleReward;

	[SerializeField]
	[Tooltip("The scenarios (battles) that can happen at this distance.")]
	List<ScenarioData> battleDatas;

	/// <summary>
	/// Adds all the scenario datas to the passed-in list
	/// </summary>
	public void GetAllScenarioDatas(List<ScenarioData> intoList)
	{
		// A null list is ignored, but a null battleDatas would throw.
		intoList?.AddRange(battleDatas);
	}

	/// <summary>
	/// Gets the index of a given scenario data
	/// </summary>
	public int GetIndexOfScenarioData(ScenarioData data)
	{
		return battleDatas.IndexOf(data);
	}

	/// <summary>
	/// Gets the number of battles possible at this distance
	/// </summary>
	public int GetNumScenarioDatas()
	{
		return battleDatas.Count;
	}

	/// <summary>
	/// Gets a scenario data by index
	/// </summary>
	public ScenarioData GetScenarioData(int scenarioIndex)
	{
		// Out-of-range indices return null instead of throwing, e.g. with 3 battles index 3 or -1
		// gives null.
		return CoreUtil.INRANGE( scenarioIndex, 0, battleDatas.Count - 1 ) ? battleDatas[ scenarioIndex ] : null;
	}

	/// <summary>
	/// Gets the rewards that are always given out when reaching this distance
	/// </summary>
	public List<GrantableRewardData> GetBattleRewards(SaveManager saveManager, bool isEndlessRun, bool hasAlliedChampion)
	{
		// Returns null when no reward is set, so callers must handle null as well as an empty
		// list.
		return battleReward?.GetGrantableRewards( saveManager, isEndlessRun, hasAlliedChampion );
	}

	/// <summary>
	/// Gets whether the game routes will branch and diverge at this distance
	/// </summary>
	public bool WillBranch()
	{
		return willBranch;
	}
}
