using System.Collections.Generic;

/// <summary>
/// The balance values of a run that relic effects (IBalanceEditingRelicEffect) change.
/// </summary>
public class MutableRules
{
	public enum Type
	{
		None
	}

	public enum Condition
	{
		Always
	}

	private readonly List<IBalanceEditingRelicEffect> rules = new List<IBalanceEditingRelicEffect>();

	public void AddRule(IBalanceEditingRelicEffect rule)
	{
		rules.Add(rule);
	}

	/// <summary>
	/// baseValue plus the values of every rule of this type and condition.
	/// </summary>
	public float GetValue(Type type, Condition condition, float baseValue)
	{
		float value = baseValue;
		foreach (IBalanceEditingRelicEffect rule in rules)
		{
			if (rule.Type == type && rule.Condition == condition)
			{
				value += rule.Value;
			}
		}
		return value;
	}
}
