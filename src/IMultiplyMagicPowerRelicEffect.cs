/// <summary>
/// Relic effect that reports an integer multiplier for magic power.
/// </summary>
public interface IMultiplyMagicPowerRelicEffect : IRelicEffect
{
	int GetMagicPowerMultiplier();
}
