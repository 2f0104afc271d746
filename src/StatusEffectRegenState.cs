using System.Collections;

/// <summary>
/// After combat the unit heals by its stacks; the heal adds its room's regen bonus
/// (CharacterState.GetHealToTarget).
/// </summary>
public sealed class StatusEffectRegenState : StatusEffectState
{
	public const string StatusEffectId = "regen";

	public override bool TestTrigger(InputTriggerParams inputParams, OutputTriggerParams outputParams)
	{
		return inputParams.associatedCharacter != null && inputParams.associatedCharacter.GetStatusEffectStacks(StatusEffectId) > 0;
	}

	public override IEnumerator Trigger(InputTriggerParams inputParams, OutputTriggerParams outputParams, bool visualOnly)
	{
		if (TestTrigger(inputParams, outputParams))
		{
			outputParams.statusTriggered = true;
			yield return inputParams.associatedCharacter.ApplyHeal(inputParams.associatedCharacter.GetStatusEffectStacks(StatusEffectId));
		}
	}
}
