/*
 * Start-of-turn relic hook that pairs a bool test with an IEnumerator apply that runs in steps.
 */
using System.Collections;

public interface ITurnPhaseStartOfTurnRelicEffect : IRelicEffect {
    bool TestEffectStartOfTurn(RelicEffectParams relicEffectParams, ICoreGameManagers coreGameManagers);
    IEnumerator ApplyEffectStartOfTurn(RelicEffectParams relicEffectParams, ICoreGameManagers coreGameManagers);
}
