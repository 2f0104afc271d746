/// <summary>
/// Relic effect whose flag, when true, forces the trial to be active.
/// </summary>
public interface IModifyTrialRelicEffect : IRelicEffect
{
	bool ForceTrialActive { get; }
}
