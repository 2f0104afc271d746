/// <summary>
/// A marker: it adds no members to ITurnPhaseTimingRelicEffect.
/// </summary>
public interface ITurnPhaseStartOfScenarioRelicEffect : ITurnPhaseTimingRelicEffect
{
}
