/// <summary>
/// Runs when the moon phase changes.
/// </summary>
public interface IMoonPhaseChangedRelicEffect : ITurnPhaseTimingRelicEffect
{
}
