public interface IRoomStateDamageModifier : IRoomStateModifier
{
	/// <summary>
	/// requestingForCharacterStats is true when the value is asked for to show or compute the
	/// attacker's own stats, false when damage is being dealt.
	/// </summary>
	int GetModifiedAttackDamage(Damage.Type damageType, CharacterState attackerState, bool requestingForCharacterStats, ICoreGameManagers coreGameManagers);

	int GetModifiedMagicPowerDamage(ICoreGameManagers coreGameManagers);
}
