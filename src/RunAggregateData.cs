using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The summary of a finished run kept for the run history: the run's identity and starting
/// conditions, its battles and score, and the deck it ended with.
/// </summary>
public sealed class RunAggregateData : BaseSaveData
{
	[SerializeField]
	private bool isEndless;

	[SerializeField]
	private List<CardState> cards = new List<CardState>();

	/// <summary>
	/// Takes over the save's identity (same ID), conditions, battles, score and deck.
	/// </summary>
	public void ResetData(SaveData saveData, MetagameSaveData metagameSaveData, BalanceData balanceData)
	{
		id = saveData.GetID();
		SetRunType(saveData.GetRunTypeEnum());
		startingConditions = saveData.GetStartingConditionsCopy();
		completedBattles = new List<CompletedBattleRecord>(saveData.GetBattleRecords());
		isEndless = saveData.IsEndless();
		score = saveData.GetScore(balanceData, isEndless);
		cards = new List<CardState>(saveData.GetDeckState());
	}

	public bool IsEndless()
	{
		return isEndless;
	}

	public List<CardState> GetCards()
	{
		return cards;
	}
}
