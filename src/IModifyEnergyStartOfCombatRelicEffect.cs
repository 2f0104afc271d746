/// <summary>
/// Relic effect returning an integer energy change from its effect parameters.
/// </summary>
public interface IModifyEnergyStartOfCombatRelicEffect : IRelicEffect
{
	int GetEnergyModification(RelicEffectParams relicEffectParams);
}
