/*
 * Turn-phase timing relic hook with a bool test and an IEnumerator apply; the deployment energy
 * interface extends it.
 */
using System.Collections;

public interface ITurnPhaseTimingRelicEffect : IRelicEffect {
    bool TestEffectTurnPhaseTiming(RelicEffectParams relicEffectParams, ICoreGameManagers coreGameManagers);
    IEnumerator ApplyEffectTurnPhaseTiming(RelicEffectParams relicEffectParams, ICoreGameManagers coreGameManagers);
}
