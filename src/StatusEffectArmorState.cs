/*
 * TestTrigger takes the smaller of the attacked unit's armor stacks and the remaining damage, and
 * moves that amount from damage to damageBlocked; Trigger runs the base, then removes as many
 * stacks as the damage fell.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// Each stack absorbs one damage of a hit that doesn't pierce armor (DamageHelper); the stacks
/// spent are lost.
/// </summary>
public sealed class StatusEffectArmorState : StatusEffectState
{
	public const string StatusEffectId = "armor";

	public override bool TestTrigger(InputTriggerParams inputParams, OutputTriggerParams outputParams)
	{
		if (inputParams.attacked == null || DamageHelper.IsPiercingDamage(inputParams.damageSourceCard, inputParams.damageSourceRelic, inputParams.attacker, inputParams.damageType))
		{
			return false;
		}
		// Example: 5 stacks against 3 damage block 3 and leave 2 stacks; 2 stacks against 7 damage
		// block 2 and let 5 through.
		int blocked = Mathf.Min(inputParams.attacked.GetStatusEffectStacks(StatusEffectId), outputParams.damage);
		if (blocked <= 0)
		{
			return false;
		}
		outputParams.damage -= blocked;
		outputParams.damageBlocked += blocked;
		return true;
	}

	public override IEnumerator Trigger(InputTriggerParams inputParams, OutputTriggerParams outputParams, bool visualOnly)
	{
		int damage = outputParams.damage;
		yield return base.Trigger(inputParams, outputParams, visualOnly);
		if (outputParams.damage < damage)
		{
			inputParams.attacked.RemoveStatusEffect(StatusEffectId, damage - outputParams.damage);
		}
	}
}
