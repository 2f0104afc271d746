using System;
using System.Collections;
using LansaLix.Logging;

public sealed partial class CombatManager
{
	/// <summary>
	/// Runs action as a step of the calling coroutine.
	/// </summary>
	public IEnumerator RunCoroutine(Action action)
	{
		action?.Invoke();
		yield break;
	}

	/// <summary>
	/// Deals damage that a rule (not an attack) charges to target, then runs the triggers it set off.
	/// </summary>
	public IEnumerator QueueDamage(CharacterState target, CharacterState attacker, int damage, CharacterEventData.Type eventType)
	{
		if (target == null || target.IsDead || damage <= 0)
		{
			yield break;
		}
		Log.Info(LogGroups.Gameplay, $"{target} takes {damage} damage ({eventType})");
		CharacterState.ApplyDamageParams damageParams = new CharacterState.ApplyDamageParams
		{
			attacker = attacker,
			damageType = Damage.Type.Default
		};
		yield return target.ApplyDamage(damage, damageParams, this.playerManager, this.cardStatistics);
		yield return this.RunTriggerQueue();
	}
}
