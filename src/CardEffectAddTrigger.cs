/*
 * Copies every trigger defined on the parent card onto each target character. A missing trigger
 * list is logged as an error and nothing is added. The boolean param is passed through so that
 * added triggers can ignore artifact count modifiers. TestEffect requires at least one target.
 */
using System.Collections;
using System.Collections.Generic;
using LansaLix.Logging;
using UnityEngine;

[SearchWindowPath("Triggers")]
public sealed class CardEffectAddTrigger : CardEffectBase
{
	public override PropDescriptions CreateEditorInspectorDescriptions()
	{
		return new PropDescriptions
		{
			{CardEffectFieldNamesHelper.GetFieldName(CardEffectFieldNames.ParamBool), new PropDescription("No Count Modifiers Allowed").WithTooltip("Added trigger ignores effects from artifacts that amplify trigger counts")}
		};
	}

	public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams, ICoreGameManagers coreGameManagers, ISystemManagers sysManagers)
	{
		List<CharacterTriggerData> triggerDataList = cardEffectState.GetParentCardState().GetEffectTriggers();
		if (triggerDataList == null)
		{
			Log.Error(LogGroups.Gameplay, "No trigger data has been defined for CardEffectAddTrigger.");
			yield break;
		}
		bool noCountModifiersAllowed = cardEffectState.GetParamBool();
		// Every target receives every trigger. For example, 2 targets and 3 triggers make 6
		// AddTrigger calls.
		for (int i = 0; i < cardEffectParams.targets.Count; i++)
		{
			for (int j = 0; j < triggerDataList.Count; j++)
			{
				cardEffectParams.targets[i].AddTrigger(triggerDataList[j], true, false, 0, noCountModifiersAllowed);
			}
		}
		yield break;
	}

	public override bool TestEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams, ICoreGameManagers coreGameManagers)
	{
		return cardEffectParams.targets.Count > 0;
	}
}
