/// <summary>
/// Returns the extra attack for a character; unlike its neighbours, it does not extend
/// IRelicEffect.
/// </summary>
public interface IAddAttackRelicEffect
{
	int GetAdditionalAttack(CharacterState character);
}
