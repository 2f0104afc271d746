/*
 * Adds a status effect to each target, with its stack count set by the caster's stacks of a second
 * status times a multiplier. The editor labels the first two status-effect entries as the effect
 * to add and the effect to count, and labels the integer param as the multiplier. TestEffect
 * rejects setups with fewer than two status entries or with no targets. ApplyEffect repeats the
 * entry-count guard, reads the caster's stack count once, then gives every live target the same
 * computed amount through one pooled parameter object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LansaLix;
using UnityEngine;

[SearchWindowPath("Status Effects")]
public sealed class CardEffectAddStatusToRoomScalingByCasterStatusCount : CardEffectAddStatusEffect
{
	public override PropDescriptions CreateEditorInspectorDescriptions()
	{
		return new PropDescriptions
		{
			{
				CardEffectFieldNamesHelper.GetFieldName(CardEffectFieldNames.ParamStatusEffects),
				new PropDescription("Two Status Effects").WithTooltip("First: Effect to add. Second: Effect to count. Add the first effect the count of the second effect * mult")
			},
			{
				CardEffectFieldNamesHelper.GetFieldName(CardEffectFieldNames.ParamInt),
				new PropDescription("Multiplier").WithTooltip("Multiply the num stacks of the second effect")
			}
		};
	}

	public override bool TestEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams, ICoreGameManagers coreGameManagers)
	{
		// Index 0 is the effect to add and index 1 is the effect to count, so both entries are
		// required.
		if (cardEffectState.GetSourceCardEffectData().GetParamStatusEffects().Length < 2)
		{
			return false;
		}
		if (cardEffectParams.targets.Count == 0)
		{
			return false;
		}
		return true;
	}

	public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams, ICoreGameManagers coreGameManagers, ISystemManagers sysManagers)
	{
		StatusEffectStackData[] effectsToCount = cardEffectState.GetSourceCardEffectData().GetParamStatusEffects();
		if (effectsToCount.Length < 2)
		{
			yield break;
		}
		StatusEffectStackData countEffectSed = effectsToCount[1];
		// Example: the caster holds 3 stacks of the counted effect and the multiplier is 2, so
		// each target receives 6 stacks.
		int mult = cardEffectState.GetParamInt();
		StatusEffectStackData actEffect = effectsToCount[0];
		// The comparison goes through UnityEngine.Object, so Unity's overloaded equality decides
		// whether the caster counts as missing.
		if ((UnityEngine.Object)cardEffectParams.characterThatActivatedAbility == (UnityEngine.Object)null)
		{
			yield break;
		}
		// The count is read once, before the loop, so every target gets the same amount.
		int effectCount = cardEffectParams.characterThatActivatedAbility.GetStatusEffectStacks(countEffectSed.statusId);
		// The pooled parameter object is shared by all targets and is returned to the pool when
		// the using block ends.
		using (LansaLix.GenericPools.Get<CharacterState.AddStatusEffectParams>(out CharacterState.AddStatusEffectParams addEffectParams))
		{
			addEffectParams.ApplyEffectParams<CardEffectAddStatusToRoomScalingByCasterStatusCount>(cardEffectState, cardEffectParams);
			for (int index = cardEffectParams.targets.Count - 1; index >= 0; index--)
			{
				var target = cardEffectParams.targets[index];
				// Null, permanently dead and destroyed targets are skipped rather than ending the
				// loop.
				if (!(target == null) && !target.IsDeadAndUnrevivable && !target.IsDestroyed)
				{
					target.AddStatusEffect(actEffect.statusId, effectCount * mult, addEffectParams, 
						cardEffectParams.selfTarget, true, cardEffectParams.isFromHiddenTrigger);
				}
			}
		}
	}
}
