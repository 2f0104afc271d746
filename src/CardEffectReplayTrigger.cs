/*
 * Fires a chosen character trigger again on each living target. When there are no targets, the
 * trigger fires on the self target instead.
 */
using System.Collections;

/// <summary>
/// Fires again, on each target (the unit the card just summoned when there is one), the unit
/// trigger the param int names.
/// </summary>
[SearchWindowPath("Triggers")]
public sealed class CardEffectReplayTrigger : CardEffectBase
{
	public override PropDescriptions CreateEditorInspectorDescriptions()
	{
		return new PropDescriptions
		{
			{
				CardEffectFieldNamesHelper.GetFieldName(CardEffectFieldNames.ParamInt),
				new PropDescription("Trigger", "", typeof(CharacterTriggerData.Trigger))
			}
		};
	}

	public override bool TestEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams, ICoreGameManagers coreGameManagers)
	{
		// A self target alone is enough to pass, because ApplyEffect falls back to it.
		return cardEffectParams.targets.Count > 0 || cardEffectParams.selfTarget != null;
	}

	public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams, ICoreGameManagers coreGameManagers, ISystemManagers sysManagers)
	{
		// The param int is cast directly to the trigger enum, so its value must be a valid
		// trigger.
		CharacterTriggerData.Trigger trigger = (CharacterTriggerData.Trigger)cardEffectState.GetParamInt();
		// The self target is used only when the target list is empty; when targets exist it is
		// ignored.
		if (cardEffectParams.targets.Count == 0)
		{
			if (cardEffectParams.selfTarget != null && !cardEffectParams.selfTarget.IsDestroyed)
			{
				yield return cardEffectParams.selfTarget.FireTriggers(trigger);
			}
			yield break;
		}
		// The loop runs over a snapshot, and each trigger finishes before the next target's
		// trigger fires.
		foreach (CharacterState target in cardEffectParams.targets.ToArray())
		{
			if (target != null && !target.IsDestroyed)
			{
				yield return target.FireTriggers(trigger);
			}
		}
	}
}
