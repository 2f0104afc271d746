/*
 * Reports mastery progress as the saved DefeatedAllSeraphVariants count against its target from
 * the given table, with SetCounts producing the result.
 */
using System;
using System.Collections.Generic;

[Serializable]
public sealed class DefeatAllSeraphVariantsMasteryCriteria : UnlockedMasteryCriteriaBase
{
	protected override string InstructionsKey => "MasteryCriteria_DefeatAllSeraphVariants";

	public bool UpdateStatus(MetagameSaveData metagameSaveData, Dictionary<MetagameSaveData.TrackedValue, int> trackedValueTargets)
	{
		// A missing key leaves target at 0.
		trackedValueTargets.TryGetValue(MetagameSaveData.TrackedValue.DefeatedAllSeraphVariants, out int target);
		return SetCounts(metagameSaveData.GetTrackedValue(MetagameSaveData.TrackedValue.DefeatedAllSeraphVariants), target);
	}
}
