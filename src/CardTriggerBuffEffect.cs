using System;
using System.Collections;

/// <summary>
/// Raises the param int of the card's effects of the buffed effect class (more damage, more
/// stacks...) by the trigger's param int. Lasts the run, or the battle for a single-battle
/// trigger, whose effects the card rebuilds when the battle is over.
/// </summary>
public sealed class CardTriggerBuffEffect : ICardTriggerEffect
{
	public IEnumerator ApplyTriggerEffect(CardTriggerState triggerEffectState, CardTriggerEventParams triggerParams, ICoreGameManagers coreGameManagers)
	{
		CardState card = triggerEffectState.GetParentCardState() ?? triggerParams.playedCard;
		Type buffEffectType = triggerEffectState.GetBuffEffectType();
		if (card == null || buffEffectType == null)
		{
			yield break;
		}
		foreach (CardEffectState effectState in card.GetEffectStates())
		{
			if (effectState.GetCardEffect() != null && effectState.GetCardEffect().GetType() == buffEffectType)
			{
				effectState.SetParamInt(effectState.GetParamInt() + triggerEffectState.GetParamInt());
			}
		}
		card.UpdateCardBodyText();
	}

	/// <summary>
	/// A preview leaves the card as it is.
	/// </summary>
	public IEnumerator ApplyTriggerEffectPreviewMode(CardTriggerState triggerEffectState, CardTriggerEventParams triggerParams, ICoreGameManagers coreGameManagers)
	{
		yield break;
	}
}
