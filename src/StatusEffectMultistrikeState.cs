/// <summary>
/// Each stack gives the unit one more attack.
/// </summary>
public sealed class StatusEffectMultistrikeState : StatusEffectState
{
	public const string StatusEffectId = "multistrike";

	public override bool TestTrigger(InputTriggerParams inputParams, OutputTriggerParams outputParams)
	{
		int stacks = inputParams.associatedCharacter != null ? inputParams.associatedCharacter.GetStatusEffectStacks(StatusEffectId) : 0;
		if (stacks <= 0)
		{
			return false;
		}
		outputParams.count += stacks;
		return true;
	}
}
