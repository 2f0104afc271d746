/// <summary>
/// The unit can't be healed: heals on it are multiplied by zero.
/// </summary>
public sealed class StatusEffectHealImmunityState : StatusEffectState
{
	public float GetHealMultiplier()
	{
		return 0f;
	}
}
