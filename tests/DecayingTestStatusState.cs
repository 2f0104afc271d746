/// <summary>
/// A status effect for tests that loses a stack at the end of each turn, as decaying effects do.
/// </summary>
public sealed class DecayingTestStatusState : StatusEffectState
{
	public override bool GetRemoveStackAtEndOfTurn()
	{
		return true;
	}
}
