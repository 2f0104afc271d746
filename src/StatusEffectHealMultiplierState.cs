/// <summary>
/// Heals on the unit are multiplied: each stack adds half again (1 stack heals 1.5 times).
/// </summary>
public sealed class StatusEffectHealMultiplierState : StatusEffectState
{
	public const string StatusEffectId = "heal multiplier";

	public float GetHealMultiplier()
	{
		CharacterState character = GetAssociatedCharacter();
		int stacks = character != null ? character.GetStatusEffectStacks(StatusEffectId) : 1;
		return 1f + 0.5f * stacks;
	}
}
