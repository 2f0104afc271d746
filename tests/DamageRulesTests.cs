/*
 * Checks two static rules of damage types: poison and spikes do not set off on-attacked statuses
 * while decay does, and trample suits an on-attacking trigger while poison does not.
 */
using Xunit;

public class DamageRulesTests
{
	[Fact]
	public void PoisonAndSpikesDoNotSetOffOnAttackedStatuses()
	{
		Assert.False(Damage.CheckTypeTriggersOnAttackedStatuses(Damage.Type.Poison));
		Assert.False(Damage.CheckTypeTriggersOnAttackedStatuses(Damage.Type.Spikes));
		Assert.True(Damage.CheckTypeTriggersOnAttackedStatuses(Damage.Type.Decay));
	}

	[Fact]
	public void OnlyAttacksSuitOnAttackingTriggers()
	{
		Assert.True(Damage.CheckTypeCompatibleWithOnAttackingTrigger(Damage.Type.Trample));
		Assert.False(Damage.CheckTypeCompatibleWithOnAttackingTrigger(Damage.Type.Poison));
	}
}
