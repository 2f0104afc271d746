/*
 * Card trigger effect run as an IEnumerator, with a separate preview-mode path. Both paths take
 * the same trigger state, event params and core managers.
 */
using System.Collections;

public interface ICardTriggerEffect
{
	IEnumerator ApplyTriggerEffect(CardTriggerState triggerEffectState, CardTriggerEventParams triggerParams, ICoreGameManagers coreGameManagers);

	IEnumerator ApplyTriggerEffectPreviewMode(CardTriggerState triggerEffectState, CardTriggerEventParams triggerParams, ICoreGameManagers coreGameManagers);
}
