/// <summary>
/// Timing relic effect that also reports a modified energy amount for deployment.
/// </summary>
public interface ITurnPhaseDeploymentAdjustEnergyRelicEffect : ITurnPhaseTimingRelicEffect, IRelicEffect {
    int GetModifiedEnergy();
}
