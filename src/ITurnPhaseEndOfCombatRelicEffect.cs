/*
 * End-of-combat relic hook: a bool test plus an IEnumerator apply that callers can step through,
 * for example as a coroutine.
 */
using System.Collections;

public interface ITurnPhaseEndOfCombatRelicEffect : IRelicEffect {
    bool TestEffectEndOfCombat(EndOfTurnRelicEffectParams relicEffectParams, ICoreGameManagers coreGameManagers);
    IEnumerator ApplyEffectEndOfCombat(EndOfTurnRelicEffectParams relicEffectParams, ICoreGameManagers coreGameManagers);
}
