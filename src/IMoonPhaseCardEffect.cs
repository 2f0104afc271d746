/// <summary>
/// Separate from ICardEffect; reports per effect state whether the moon phase affects it.
/// </summary>
public interface IMoonPhaseCardEffect
{
	bool GetIsAffectedByMoonPhase(CardEffectState effectState);
}
