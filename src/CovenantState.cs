/// <summary>
/// A covenant (difficulty level) active in the run, played as a relic on the enemies' side.
/// </summary>
public sealed class CovenantState : RelicState
{
	public CovenantState(CovenantData covenantData, MutableRules mutableRules = null) : base(covenantData, mutableRules)
	{
	}
}
