/*
 * Card effect that turns stacks of one status into another: each target with recorded synergy
 * stacks of the first configured status gains the second status. Recorded stacks are cleared on
 * every target afterwards, whether or not anything was added.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[SearchWindowPath("Status Effects")]
public sealed class CardEffectSynergizeStatusEffects : CardEffectBase
{
	public override PropDescriptions CreateEditorInspectorDescriptions()
	{
		return new PropDescriptions
		{
			{
				CardEffectFieldNamesHelper.GetFieldName(CardEffectFieldNames.ParamStatusEffects),
				new PropDescription("Two Status Effects", "First: The status to trigger off of. Second: The status to add when triggered.")
			},
			{
				CardEffectFieldNamesHelper.GetFieldName(CardEffectFieldNames.ParamBool),
				new PropDescription("Only Add Single Stack", "When the first status is added, instead only add a single stack of the second instead of the same amount.")
			}
		};
	}

	public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams, ICoreGameManagers coreGameManagers, ISystemManagers sysManagers)
	{
		StatusEffectStackData[] paramStatusEffects = cardEffectState.GetSourceCardEffectData().GetParamStatusEffects();
		// Needs exactly two entries, the trigger status then the added status; any other count
		// does nothing.
		if (paramStatusEffects.Length != 2)
		{
			yield break;
		}
		for (int num = cardEffectParams.targets.Count - 1; num >= 0; num--)
		{
			CharacterState characterState = cardEffectParams.targets[num];
			// Reads the recorded synergy stacks of the trigger status; a count above zero triggers
			// the add.
			int statusStacksForSynergize = characterState.GetStatusStacksForSynergize(paramStatusEffects[0].statusId);
			if (statusStacksForSynergize > 0)
			{
				CharacterState.AddStatusEffectParams addStatusEffectParams = new CharacterState.AddStatusEffectParams
				{
					sourceRelicState = cardEffectParams.sourceRelic,
					sourceCardState = cardEffectParams.playedCard,
					sourceIsHero = cardEffectState.GetSourceTeamType() == Team.Type.Heroes,
					fromEffectType = typeof(CardEffectSynergizeStatusEffects)
				};
				// With the bool set, the added amount is the second entry's count with a floor of
				// 1, e.g. 0 gives 1 and 3 gives 3; otherwise it equals the recorded stacks.
				if (cardEffectState.GetParamBool() != false)
				{
					statusStacksForSynergize = ((paramStatusEffects[1].count <= 1) ? 1 : paramStatusEffects[1].count);
				}
				characterState.AddStatusEffect(paramStatusEffects[1].statusId, statusStacksForSynergize, addStatusEffectParams, cardEffectParams.selfTarget, !cardEffectParams.isFromHiddenTrigger, false, false);
			}
			// Cleared even when nothing was added, so recorded stacks are not counted again on a
			// later call.
			characterState.ClearStatusStacksForSynergize();
		}
	}

	public override void GetTooltipsStatusList(CardEffectState cardEffectState, ref List<string> outStatusIdList)
	{
		GetTooltipsStatusList(cardEffectState.GetSourceCardEffectData(), ref outStatusIdList);
	}

	/// <summary>
	/// Adds every configured status id, in order, to the caller's list.
	/// </summary>
	public static void GetTooltipsStatusList(CardEffectData cardEffectData, ref List<string> outStatusIdList)
	{
		StatusEffectStackData[] paramStatusEffects = cardEffectData.GetParamStatusEffects();
		foreach (StatusEffectStackData statusEffectStackData in paramStatusEffects)
		{
			outStatusIdList.Add(statusEffectStackData.statusId);
		}
	}
}
