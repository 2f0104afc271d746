using System.Collections.Generic;

/// <summary>
/// Special rules the current battle is fought under.
/// </summary>
public static class BattleRule
{
	private static readonly HashSet<BattleRuleType> activeRules = new HashSet<BattleRuleType>();

	public static bool IsActive(BattleRuleType rule)
	{
		return activeRules.Contains(rule);
	}
}
