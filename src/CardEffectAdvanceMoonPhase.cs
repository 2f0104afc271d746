/*
 * Advances the player's moon phase by the integer parameter, but only during the player's action
 * phase. Outside that phase the coroutine ends without effect. Each trait on the parent card may
 * add to the step count through OnMoonPhaseAdvanced before the total goes to the player manager.
 * Tooltips reuse the set-moon-phase text key and report no dynamic strength.
 */
using System.Collections;

[SearchWindowPath("Moon Phase")]
public class CardEffectAdvanceMoonPhase : CardEffectBase, ICardEffectStatuslessTooltip, IMoonPhaseCardEffect, ICardEffect
{
	public override PropDescriptions CreateEditorInspectorDescriptions()
	{
		return new PropDescriptions
		{
			{
				CardEffectFieldNamesHelper.GetFieldName(CardEffectFieldNames.ParamInt),
				new PropDescription("Amount", "", null)
			}
		};
	}

	public bool GetIsAffectedByMoonPhase(CardEffectState effectState)
	{
		return true;
	}

	public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams, ICoreGameManagers coreGameManagers, ISystemManagers sysManagers)
	{
		if (!coreGameManagers.GetCombatManager().IsPlayerActionPhase())
		{
			yield break;
		}
		int num = cardEffectState.GetParamInt();
		if (cardEffectState.GetParentCardState() != null)
		{
			// Trait contributions add up: a base of 1 with two traits returning 1 and 0 advances
			// the phase by 2.
			foreach (CardTraitState cardTraitState in cardEffectState.GetParentCardState().GetTraitStates())
			{
				num += cardTraitState.OnMoonPhaseAdvanced(cardEffectState.GetParentCardState(), coreGameManagers);
			}
		}
		yield return coreGameManagers.GetPlayerManager().AdvanceMoonPhase(num);
		yield break;
	}

	public string GetTooltipBaseKey(CardEffectState cardEffectState)
	{
		return "CardEffectSetMoonPhase";
	}

	public int GetDynamicStrength(CardEffectState cardEffectState, RelicManager relicManager)
	{
		return 0;
	}
}
