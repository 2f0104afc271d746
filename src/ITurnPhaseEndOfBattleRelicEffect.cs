/// <summary>
/// Relic effect applied at the end of battle, given the completed scenario's data.
/// </summary>
public interface ITurnPhaseEndOfBattleRelicEffect : IRelicEffect {
    void ApplyEffectEndOfBattle(ScenarioData completedScenario, RelicEffectParams relicEffectParams, ICoreGameManagers coreGameManagers);
}
