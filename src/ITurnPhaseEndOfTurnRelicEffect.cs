/*
 * End-of-turn relic hook that pairs a bool test with an IEnumerator apply; both take end-of-turn
 * parameters and core managers.
 */
using System.Collections;

public interface ITurnPhaseEndOfTurnRelicEffect : IRelicEffect {
    bool TestEffectEndOfTurn(EndOfTurnRelicEffectParams relicEffectParams, ICoreGameManagers coreGameManagers);
    IEnumerator ApplyEffectEndOfTurn(EndOfTurnRelicEffectParams relicEffectParams, ICoreGameManagers coreGameManagers);
}
