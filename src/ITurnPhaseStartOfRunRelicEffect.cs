/// <summary>
/// Relic effect applied at the start of a run, synchronously, with only the relic parameters.
/// </summary>
public interface ITurnPhaseStartOfRunRelicEffect : IRelicEffect {
    void ApplyEffect(RelicEffectParams relicEffectParams);
}
