/*
 * Holds two values that relic effects keep for a whole run; both private fields are serialized, so
 * they are saved with whatever serialized object holds this state.
 */
using System;
using UnityEngine;

/// <summary>
/// What relic effects remember across the battles of one run.
/// </summary>
[Serializable]
public sealed class RelicPersistentState
{
	[SerializeField] private bool pyreResurrectionTriggeredThisRun;
	[SerializeField] private int additionalPyreHealthCostForSkipping;

	public bool HasPyreResurrectionTriggeredThisRun()
	{
		return pyreResurrectionTriggeredThisRun;
	}

	/// <summary>
	/// One-way: nothing here sets the flag back to false.
	/// </summary>
	public void SetPyreResurrectionTriggeredThisRun()
	{
		pyreResurrectionTriggeredThisRun = true;
	}

	public int GetAdditionalPyreHealthCostForSkipping()
	{
		return additionalPyreHealthCostForSkipping;
	}

	public void SetAdditionalPyreHealthCostForSkipping(int cost)
	{
		additionalPyreHealthCostForSkipping = cost;
	}
}
