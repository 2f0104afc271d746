/*
 * Reports progress toward winning with every clan combination at the highest covenant: the saved
 * tracked count against a target looked up in the given table.
 */
using System;
using System.Collections.Generic;

[Serializable]
public sealed class WinWithAllClanCombosAtMaxCovenantMasteryCriteria : UnlockedMasteryCriteriaBase
{
	protected override string InstructionsKey => "MasteryCriteria_WinWithAllClanCombosAtMaxCovenant";

	public bool UpdateStatus(MetagameSaveData metagameSaveData, Dictionary<MetagameSaveData.TrackedValue, int> trackedValueTargets)
	{
		// When the table has no entry for this tracked value, the target stays 0.
		trackedValueTargets.TryGetValue(MetagameSaveData.TrackedValue.WinWithAllClassCombosAtMaxCovenant, out int target);
		return SetCounts(metagameSaveData.GetTrackedValue(MetagameSaveData.TrackedValue.WinWithAllClassCombosAtMaxCovenant), target);
	}
}
