/// <summary>
/// Relic effect that returns an extra magic power modifier and takes no arguments.
/// </summary>
public interface IAddMagicPowerRelicEffect : IRelicEffect
{
	int GetAdditionalMagicPowerModifier();
}
