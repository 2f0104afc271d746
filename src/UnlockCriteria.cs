using System;
using UnityEngine;

/// <summary>
/// Authored unlock condition: met once the tracked value reaches paramInt (or the save manager's
/// target for that value, where one is set).
/// </summary>
[Serializable]
public sealed class UnlockCriteria
{
	[SerializeField] private MetagameSaveData.TrackedValue unlockCondition;
	[SerializeField] private int paramInt;

	public MetagameSaveData.TrackedValue GetUnlockCondition()
	{
		return unlockCondition;
	}

	public int GetParamInt()
	{
		return paramInt;
	}
}
