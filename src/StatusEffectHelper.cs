using System.Collections.Generic;

public static class StatusEffectHelper
{
	/// <summary>
	/// A new list: the given stacks with the status effects of the upgrades added, by id. With
	/// applyDuality, when an upgrade brings duality the stacks it doubles are doubled.
	/// </summary>
	public static List<StatusEffectStackData> MergeStatusEffectDatas(bool applyDuality, List<StatusEffectStackData> statusEffects, List<CardUpgradeState> upgrades)
	{
		List<StatusEffectStackData> merged = new List<StatusEffectStackData>(statusEffects.Count);
		foreach (StatusEffectStackData stack in statusEffects)
		{
			merged.Add(new StatusEffectStackData { statusId = stack.statusId, count = stack.count });
		}
		bool hadDuality = merged.Exists(stack => stack.statusId == StatusEffectDualityState.StatusEffectId);
		foreach (CardUpgradeState upgrade in upgrades)
		{
			foreach (StatusEffectStackData upgradeStack in upgrade.GetStatusEffectUpgrades())
			{
				StatusEffectStackData existing = merged.Find(stack => stack.statusId == upgradeStack.statusId);
				if (existing != null)
				{
					existing.count += upgradeStack.count;
				}
				else
				{
					merged.Add(new StatusEffectStackData { statusId = upgradeStack.statusId, count = upgradeStack.count });
				}
			}
		}
		if (applyDuality && !hadDuality && merged.Exists(stack => stack.statusId == StatusEffectDualityState.StatusEffectId))
		{
			StatusEffectManager statusEffectManager = AllGameManagers.Instance?.GetStatusEffectManager();
			foreach (StatusEffectStackData stack in merged)
			{
				if (StatusEffectDualityState.IsStatusEffectedByDuality(stack.statusId, statusEffectManager))
				{
					stack.count *= 2;
				}
			}
		}
		return merged;
	}
}
