/// <summary>
/// Kinds of special battle rules; None is the zero default.
/// </summary>
public enum BattleRuleType
{
	None = 0,
	Heist
}
