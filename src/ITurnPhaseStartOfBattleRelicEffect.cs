/*
 * Start-of-battle relic hook that pairs a bool test with an IEnumerator apply that runs in steps.
 */
using System.Collections;

public interface ITurnPhaseStartOfBattleRelicEffect : IRelicEffect {
    bool TestEffectStartOfBattle(RelicEffectParams relicEffectParams, ICoreGameManagers coreGameManagers);
    IEnumerator ApplyEffectStartOfBattle(RelicEffectParams relicEffectParams, ICoreGameManagers coreGameManagers);
}
