/*
 * Relic hook for the end of the turn before the hand is discarded: a bool test and an IEnumerator
 * apply that take the same parameters.
 */
using System.Collections;

public interface ITurnPhaseEndTurnPreHandDiscardRelicEffect : IRelicEffect {
	bool TestEffect(EndTurnPreHandDiscardRelicEffectParams relicEffectParams, ICoreGameManagers coreGameManagers);
	IEnumerator ApplyEffect(EndTurnPreHandDiscardRelicEffectParams relicEffectParams, ICoreGameManagers coreGameManagers);
}
