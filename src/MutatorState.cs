/// <summary>
/// A mutator chosen for the run, played as a relic that changes the rules.
/// </summary>
public sealed class MutatorState : RelicState
{
	public MutatorState(MutatorData mutatorData, MutableRules mutableRules = null) : base(mutatorData, mutableRules)
	{
	}
}
