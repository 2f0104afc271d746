/*
 * Handles the damage, death and unit-ability side of a combat character. Damage is computed in two
 * steps: CalcBonusDamage applies the attacker's OnPreAttacking effects and the responsible card's
 * traits, then a fixed chain of the target's pre-attacked status stages runs over one shared
 * OutputTriggerParams. GetDamageToTarget runs that chain synchronously with
 * TestTriggerStatusEffects, while DoGetDamageToTarget runs it as a coroutine through
 * TriggerStatusEffectOnUnit and reports its results through a callback. The unit-ability methods
 * keep PrimaryStateInformation, the ability status effects and the common ability triggers in step
 * with each other. The death path goes Sacrifice, then CheckDeathCardTriggers, then CheckForDeath,
 * then combatManager.RemoveDeadCharacters, and every coroutine here has to be driven by its
 * caller's enumerator.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using LansaLix;
using LansaLix.Logging;
using UnityEngine;
using UnityEngine.Events;
using Debug = UnityEngine.Debug;

public sealed partial class CharacterState : MonoBehaviour, IHasWeakRef<CharacterState>
{
	/// <summary>
	/// Does nothing when there is no ability. Otherwise it strips the ability and, if the ability
	/// came from equipment and a previous ability was saved, puts that previous one back. The
	/// equipment bookkeeping is cleared in both cases, and listeners are signalled unless the
	/// character is in preview mode.
	/// </summary>
	public IEnumerator RemoveUnitAbility(bool permanent = false)
	{
		if (!this.HasUnitAbility())
		{
			yield break;
		}
		// The removal passes updateCharacterUI as false, so charUI.RemoveAbility is not called
		// here. Only the restore branch below touches the UI, through charUI.AddAbility.
		yield return this.RemoveUnitAbilityInternal(permanent, false);
		// The removal has to finish first, because AddUnitAbilityInternal refuses to add while
		// unitAbilityCardData is set, and RemoveUnitAbilityInternal is what clears it.
		if (this.PrimaryStateInformation.isUnitAbilityFromEquipment && this.PrimaryStateInformation.prevUnitAbilityCardData != null)
		{
			// The restored ability's cooldown stacks are set to its after-activation cooldown, not
			// its spawn cooldown.
			this.AddUnitAbilityInternal(this.PrimaryStateInformation.prevUnitAbilityCardData, this.PrimaryStateInformation.prevUnitAbilityCardData.GetCooldownAfterActivated());
		}
		// These are cleared after any restore, so the restored ability is no longer marked as
		// coming from equipment.
		this.PrimaryStateInformation.prevUnitAbilityCardData = null;
		this.PrimaryStateInformation.isUnitAbilityFromEquipment = false;
		if (!this.PreviewMode)
		{
			combatManager.characterAbilityChangedSignal?.Dispatch(this);
		}
		yield break;
	}

	/// <summary>
	/// Requires a non-null card that IsUnitAbility and a character that has no ability yet; if
	/// either check fails it logs a warning and changes nothing. The cooldown field is always taken
	/// from the card's after-activation value, but the number of cooldown status stacks comes from
	/// cooldownToSet. For example, a card with an after-activation cooldown of 3 added with
	/// cooldownToSet 0 stores cooldown 3 but applies no cooldown stacks.
	/// </summary>
	private void AddUnitAbilityInternal(CardData unitAbilityToAdd, int cooldownToSet)
	{
		if (unitAbilityToAdd == null || !unitAbilityToAdd.IsUnitAbility())
		{
			Log.Warning(LogGroups.Gameplay, "CharacterState.AddUnitAbility didn't add ability because it's not marked as an ability [DDI] " + unitAbilityToAdd?.name, LogOptions.None);
			return;
		}
		if (this.PrimaryStateInformation.unitAbilityCardData != null)
		{
			Log.Warning(LogGroups.Gameplay, "CharacterState.AddUnitAbility didn't add ability because it already has an ablity [DDI] old " + this.PrimaryStateInformation.unitAbilityCardData.name + ", new " + unitAbilityToAdd.name, LogOptions.None);
			return;
		}
		this.PrimaryStateInformation.cooldown = unitAbilityToAdd.GetCooldownAfterActivated();
		this.PrimaryStateInformation.cooldownAtSpawn = unitAbilityToAdd.GetCooldownAtSpawn();
		this.PrimaryStateInformation.unitAbilityCardData = unitAbilityToAdd;
		// A single stack of "unit_ability" marks the character as having an ability.
		this.AddStatusEffect("unit_ability", 1, null, true, false);
		CharacterState.AddStatusEffectParams updateLayerSelf = new CharacterState.AddStatusEffectParams
		{
			overrideImmunity = true
		};
		// The params set overrideImmunity, so the cooldown stacks are added even under that
		// override.
		this.AddStatusEffect("cooldown", cooldownToSet, updateLayerSelf, null, true, false, true);
		// With a zero cooldown, one stack of "unit_ability_available" is removed right after
		// adding.
		if (cooldownToSet == 0)
		{
			this.RemoveStatusEffect("unit_ability_available", 1, true);
		}
		// The common triggers shared by all unit abilities are attached here.
		// RemoveUnitAbilityInternal detaches the same list, so the two loops must stay paired.
		foreach (CharacterTriggerData data in this.combatManager.GetUnitAbilityCommonData().GetCommonTriggers())
		{
			this.AddTrigger(data, false, false, 0, false);
		}
		this.charUI.AddAbility(this);
	}

	/// <summary>
	/// Reverses AddUnitAbilityInternal. It removes every stack of the three ability statuses,
	/// detaches the common triggers one at a time (yielding on each), and then zeroes the cooldown
	/// fields and the card reference. It is safe to call when no ability is set, because the
	/// permanent-disable step checks the card for null.
	/// </summary>
	private IEnumerator RemoveUnitAbilityInternal(bool permanent = false, bool updateCharacterUI = false)
	{
		this.RemoveStatusEffect("unit_ability", RemoveAllStatusEffectsFlag, true);
		this.RemoveStatusEffect("unit_ability_available", RemoveAllStatusEffectsFlag, true);
		this.RemoveStatusEffect("cooldown", RemoveAllStatusEffectsFlag, true);
		foreach (CharacterTriggerData data in this.combatManager.GetUnitAbilityCommonData().GetCommonTriggers())
		{
			yield return this.RemoveTrigger(data, "");
		}
		// This must run before unitAbilityCardData is cleared below, because the saved ID is read
		// from that card.
		if (permanent && this.PrimaryStateInformation.unitAbilityCardData != null)
		{
			this.saveManager.SetAbilityPermanentlyDisabled(this.PrimaryStateInformation.unitAbilityCardData.GetID());
		}
		this.PrimaryStateInformation.cooldown = 0;
		this.PrimaryStateInformation.cooldownAtSpawn = 0;
		this.PrimaryStateInformation.unitAbilityCardData = null;
		if (updateCharacterUI)
		{
			this.charUI.RemoveAbility(this);
		}
		yield break;
	}

	/// <summary>
	/// Runs OnAttackingBeforeDamage for this character, with the target passed as
	/// overrideTargetCharacter. The trigger is skipped for self-hits and for damage types that
	/// Damage.CheckTypeCompatibleWithOnAttackingTrigger rejects. Destroyed-state access is allowed
	/// only for the duration of the trigger and is switched off again afterwards.
	/// </summary>
	private IEnumerator AttackingBeforeDamage(CharacterState attackedCharacter, Damage.Type damageType)
	{
		this.SetAllowDestroyedAccess(true);
		if (Damage.CheckTypeCompatibleWithOnAttackingTrigger(damageType) && attackedCharacter != this)
		{
			yield return combatManager.QueueAndRunTrigger(this, CharacterTriggerData.Trigger.OnAttackingBeforeDamage, null, true, true, new CharacterState.FireTriggersData
			{
				overrideTargetCharacter = attackedCharacter
			}, 1, null);
		}
		this.SetAllowDestroyedAccess(false);
		yield break;
	}

	/// <summary>
	/// The after-damage sequence for the attacker: sound, then OnAttacking, then OnKill if the
	/// target died, then OnPostAttacking status effects. Each step after OnAttacking is skipped
	/// once this character IsDestroyed, so a trigger that destroys the attacker stops the rest.
	/// attackedCharacter may be null; it is logged as "NONE" and gets no OnKill.
	/// </summary>
	private IEnumerator Attacking(CharacterState attackedCharacter, int damage, int damageSustained, int damageBlocked, int unmodifiedDamage, int damagePreventedByLifeLink, Damage.Type damageType, CardState damageSourceCard, PlayerManager playerManager)
	{
		Log.Info(LogGroups.Gameplay, string.Format("Character {0} attacking {1}", this, (attackedCharacter != null) ? attackedCharacter.ToString() : "NONE"), LogOptions.None);
		this.AssertNotDestroyed(CharacterState.DestroyedState.Destroyed);
		this.PlayCharacterSound("Combat_Attack");
		this.SetAllowDestroyedAccess(true);
		if (Damage.CheckTypeCompatibleWithOnAttackingTrigger(damageType) && attackedCharacter != this)
		{
			yield return combatManager.QueueAndRunTrigger(this, CharacterTriggerData.Trigger.OnAttacking, null, true, true, new CharacterState.FireTriggersData
			{
				overrideTargetCharacter = attackedCharacter
			}, 1, null);
		}
		// Access is turned off again before the next assertion, so that the assertion checks the
		// real destroyed state.
		this.SetAllowDestroyedAccess(false);
		this.AssertNotDestroyed(CharacterState.DestroyedState.Destroyed);
		if (!this.IsDestroyed && attackedCharacter != null && attackedCharacter.IsDead)
		{
			this.combatManager.Chatter.CharacterSlayed(this);
			yield return combatManager.QueueAndRunTrigger(this, CharacterTriggerData.Trigger.OnKill, attackedCharacter, true, true, null, 1, null);
		}
		if (!this.IsDestroyed)
		{
			yield return DoPostAttackingStatusEffects(damage, damageSustained, damageBlocked, unmodifiedDamage, damagePreventedByLifeLink, attackedCharacter, damageType, damageSourceCard, playerManager);
		}
		yield break;
	}

	/// <summary>
	/// Thresholds are checked from largest to smallest, and the first match wins. For example, with
	/// small/medium/large minimums of 1/5/10, a hit of 7 gives Medium and a hit of 0 gives NONE.
	/// Boss shake is used only for an outer-train boss whose positive damage falls below the small
	/// minimum.
	/// </summary>
	private CharacterState.DamageShake GetDamageShake(int damage)
	{
		this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
		CharacterState.DamageShake result = CharacterState.DamageShake.NONE;
		if (damage >= this.GetBalanceData().GetAnimationTimingData().damageShakeLargeBucketMin)
		{
			result = CharacterState.DamageShake.Large;
		}
		else if (damage >= this.GetBalanceData().GetAnimationTimingData().damageShakeMediumBucketMin)
		{
			result = CharacterState.DamageShake.Medium;
		}
		else if (damage >= this.GetBalanceData().GetAnimationTimingData().damageShakeSmallBucketMin)
		{
			result = CharacterState.DamageShake.Small;
		}
		else if (this.IsOuterTrainBoss() && damage > 0)
		{
			result = CharacterState.DamageShake.Boss;
		}
		return result;
	}

	/// <summary>
	/// Shows nothing in preview mode or when popupNotificationManager is null. The sprite is the
	/// relic's icon when a relic is given, and null otherwise.
	/// </summary>
	public void ShowNotification(string message, PopupNotificationUI.Source source = PopupNotificationUI.Source.General, RelicState sourceRelicState = null)
	{
		this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
		if (this.PreviewMode)
		{
			return;
		}
		PopupNotificationUI.NotificationData data = new PopupNotificationUI.NotificationData
		{
			text = message,
			source = source,
			colorType = ColorDisplayData.ColorType.Default,
			sprite = sourceRelicState?.GetIcon(),
			outerTrainBoss = this.IsOuterTrainBoss()
		};
		if (this.popupNotificationManager != null)
		{
			this.popupNotificationManager.ShowNotification(data, this.GetCharacterUI());
		}
	}

	/// <summary>
	/// Only boss characters act here; when bossState is null the call does nothing.
	/// </summary>
	public void DecideInitialAction(RoomManager roomManager)
	{
		this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
		if (this.bossState != null)
		{
			this.bossState.DecideInitialAction(roomManager);
		}
	}

	public void DecideNextAction(RoomManager roomManager)
	{
		this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
		if (this.bossState != null)
		{
			this.bossState.DecideNextAction(roomManager);
		}
	}

	/// <summary>
	/// Returns null for characters that have no bossState.
	/// </summary>
	public BossActionState GetNextBossAction()
	{
		this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
		BossState bossState = this.bossState;
		if (bossState == null)
		{
			return null;
		}
		return bossState.GetNextBossAction();
	}

	/// <summary>
	/// Hands this character, the combat manager and the spawner card to the boss state. It ends
	/// immediately for non-bosses.
	/// </summary>
	public IEnumerator PerformBossAction()
	{
		this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
		BossState bossState = this.bossState;
		if (bossState == null)
		{
			yield break;
		}
		yield return bossState.PerformBossAction(this, combatManager, GetSpawnerCard());
		yield break;
	}

	/// <summary>
	/// Forces a death: HP goes to zero, the sacrificing card is recorded, and TargetHelper
	/// remembers this character as the last one sacrificed. The attacker's OnKill fires before the
	/// death card triggers, and removal happens only after CheckForDeath. ignoreTriggers skips the
	/// death card triggers and is also passed to RemoveDeadCharacters; doNotFullyRemove is passed
	/// only to RemoveDeadCharacters.
	/// </summary>
	public IEnumerator Sacrifice(CardState damageSourceCard = null, bool ignoreTriggers = false, bool doNotFullyRemove = false, CharacterState attacker = null)
	{
		this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
		this.IsSacrifice = true;
		this.UpdateHp(0);
		this.SacrificeCard = damageSourceCard;
		TargetHelper.SetLastSacrificedCharacter(this);
		if (attacker != null)
		{
			yield return combatManager.QueueAndRunTrigger(attacker, CharacterTriggerData.Trigger.OnKill, this, true, true, null, 1, null);
		}
		yield return this.CheckDeathCardTriggers(damageSourceCard, attacker, ignoreTriggers);
		yield return this.CheckForDeath(damageSourceCard, attacker, true);
		// By this point the character may be in the remove list, but it must not be Destroyed yet,
		// because RemoveDeadCharacters still has to process it.
		this.AssertNotDestroyed(CharacterState.DestroyedState.Destroyed);
		yield return combatManager.RemoveDeadCharacters(null, ignoreTriggers, doNotFullyRemove);
		yield break;
	}

	/// <summary>
	/// Synchronous damage estimate. It applies bonus damage, clamps the result at zero, and then
	/// runs the target's pre-attacked stages through TestTriggerStatusEffects. Unlike
	/// DoGetDamageToTarget, it has no TitanSkin stage, no relic source and no pyre-heart relic
	/// adjustment, so its result can differ from the damage that is actually applied.
	/// </summary>
	public int GetDamageToTarget(int damage, CharacterState attacker, CardState damageSourceCard, out int visualDamage, Damage.Type damageType = Damage.Type.Default)
	{
		this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
		int resultingDamage = this.CalcBonusDamage(attacker, damageSourceCard, damage, damageType);
		// A negative bonus result, for example 4 reduced to -2 by traits, becomes 0 before any
		// target-side stage sees it.
		resultingDamage = Mathf.Max(0, resultingDamage);
		resultingDamage = this.CalcAttackedDamage(resultingDamage, attacker, damageSourceCard, damageType, out visualDamage);
		return resultingDamage;
	}

	/// <summary>
	/// Coroutine form of GetDamageToTarget that actually runs the status stages. Because a
	/// coroutine cannot return a value, the results come back through the callback in this order:
	/// visual, resulting, blocked, TitanSkin-soaked, and prevented by life link.
	/// </summary>
	public IEnumerator DoGetDamageToTarget(int damage, CharacterState attacker, CardState damageSourceCard, RelicState damageSourceRelic, bool damageSourceCardFinishingResolution, Damage.Type damageType = Damage.Type.Default, Action<int, int, int, int, int> getVisualAndResultingDamage = null)
	{
		this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
		int resultingDamage = this.CalcBonusDamage(attacker, damageSourceCard, damage, damageType);
		resultingDamage = Mathf.Max(0, resultingDamage);
		int visualDamage = 0;
		int blockedDamage = 0;
		int titanSkinSoaked = 0;
		int damagePreventedByLifeLink = 0;
		// The lambda writes into the captured locals, and they are read only after this yield has
		// completed.
		yield return this.DoCalcAttackedDamage(resultingDamage, attacker, damageSourceCard, damageSourceRelic, damageSourceCardFinishingResolution, damageType, delegate(int vDmg, int dmg, int dmgBlocked, int dmgTitanSkinSoaked, int dmgPreventedByLifeLink)
		{
			this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
			visualDamage = vDmg;
			resultingDamage = dmg;
			blockedDamage = dmgBlocked;
			titanSkinSoaked = dmgTitanSkinSoaked;
			damagePreventedByLifeLink = dmgPreventedByLifeLink;
		});
		// For the pyre heart, relic modifiers run after all status stages, and the visual damage
		// is overwritten to match. For example, if the stages give 8 and a relic lowers it to 6,
		// both values reported are 6.
		if (this.IsPyreHeart())
		{
			RelicEffectParams @params = new RelicEffectParams
			{
				relicManager = this.relicManager,
				saveManager = this.saveManager
			};
			resultingDamage = this.relicManager.ApplyTowerDamageTakenModifiedRelicEffects(resultingDamage, @params);
			visualDamage = resultingDamage;
		}
		getVisualAndResultingDamage?.Invoke(visualDamage, resultingDamage, blockedDamage, titanSkinSoaked, damagePreventedByLifeLink);
		yield break;
	}

	/// <summary>
	/// Runs the attacker's OnPreAttacking effects only when there is an attacker, then passes the
	/// damage through each trait of the responsible card in turn. Each trait receives the previous
	/// trait's output; for example, 5 could become 7 after a +2 trait and then 14 after a doubling
	/// trait.
	/// </summary>
	private int CalcBonusDamage(CharacterState attacker, CardState damageSourceCard, int damage, Damage.Type damageType)
	{
		this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
		if (attacker != null)
		{
			damage = this.CalcAttackerDamage(damage, attacker, damageType);
		}
		CardState playedCard = CombatManager.GetResponsibleCard(attacker, damageSourceCard);
		if (playedCard != null)
		{
			IEnumerable<CardTraitState> traitStates = playedCard.GetTraitStates();
			if (traitStates != null)
			{
				CardTraitState.ApplyingDamageParameters damageParams = new CardTraitState.ApplyingDamageParameters
				{
					damage = damage,
					damageType = damageType,
					attacker = attacker,
					targetCharacter = this,
					damageSourceCard = damageSourceCard
				};
				foreach (CardTraitState cardTraitState in traitStates)
				{
					// The same params object is reused, so its damage field is refreshed with the
					// running total before each trait is called.
					damageParams.damage = damage;
					damage = cardTraitState.OnApplyingDamage(damageParams, this.allGameManagers.GetCoreManagers());
				}
			}
		}
		return damage;
	}

	/// <summary>
	/// Notifies each trait of the responsible card, in order and with a yield on each, that damage
	/// was applied to attacked. Unlike the methods around it, it does not assert this character's
	/// destroyed state.
	/// </summary>
	private IEnumerator DoNotifyDamageWasApplied(CharacterState attacker, CardState damageSourceCard, CharacterState attacked, int damage, Damage.Type damageType)
	{
		CardState playedCard = CombatManager.GetResponsibleCard(attacker, damageSourceCard);
		if (playedCard != null)
		{
			IEnumerable<CardTraitState> traitStates = playedCard.GetTraitStates();
			if (traitStates != null)
			{
				CardTraitState.ApplyingDamageParameters damageParams = new CardTraitState.ApplyingDamageParameters
				{
					damage = damage,
					damageType = damageType,
					attacker = attacker,
					damageSourceCard = damageSourceCard,
					targetCharacter = attacked
				};
				foreach (CardTraitState cardTraitState in traitStates)
				{
					yield return cardTraitState.OnDamageWasApplied(damageParams, this.allGameManagers.GetCoreManagers());
				}
			}
		}
		yield break;
	}

	/// <summary>
	/// Acts only when the character IsDead and triggers are not ignored. The order is: an undying
	/// revive or an enchantment refresh; the killing card's OnKill; the character's own
	/// OnMonsterDeath card triggers; the floor-wide death triggers; and finally a flush of the
	/// trigger queue.
	/// </summary>
	public IEnumerator CheckDeathCardTriggers(CardState damageSourceCard, CharacterState attacker, bool ignoreTriggers = false)
	{
		this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
		if (this.IsDead && !ignoreTriggers)
		{
			// An explicit damage source card takes priority over the attacker's spawner card as
			// the source of the kill.
			CardState attackerPlayedCard = null;
			if (damageSourceCard != null)
			{
				attackerPlayedCard = damageSourceCard;
			}
			else if (attacker != null)
			{
				attackerPlayedCard = attacker.spawnerCard;
			}
			if (this.GetStatusEffectStacks("undying") > 0)
			{
				yield return this.ReviveFromUndyingStatus(damageSourceCard, attacker);
			}
			else
			{
				this.TryUpdateEnchantments();
			}
			if (attackerPlayedCard != null)
			{
				yield return this.combatManager.ApplyCardTriggers(CardTriggerType.OnKill, attackerPlayedCard, false, -1, false, attacker, this, null, null, null);
			}
			this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
			CardState selfPlayedCard = this.spawnerCard;
			if (selfPlayedCard != null)
			{
				bool triggersFired = false;
				// The OnMonsterDeath card triggers run once per fire count of the associated
				// character trigger, so a count of 0 runs none and a count of 2 runs them twice.
				int triggerCount = this.GetTriggerFireCount(CardTriggerTypeMethods.GetAssociatedCharacterTrigger(CardTriggerType.OnMonsterDeath).Value, null);
				for (int i = 0; i < triggerCount; i++)
				{
					yield return this.combatManager.ApplyCardTriggers(CardTriggerType.OnMonsterDeath, selfPlayedCard, false, -1, true, null, null, delegate()
					{
						triggersFired = true;
					}, null, null);
					// triggersFired is never reset inside the loop, so once one pass fires, every
					// later pass shows the notification too.
					if (triggersFired && !this.PreviewMode)
					{
						string textEvent = this.GetBalanceData().GetStatusEffectsDisplayData().GetNotificationTriggeredKey(CardTriggerTypeMethods.GetAssociatedCharacterTrigger(CardTriggerType.OnMonsterDeath).Value).Localize(null);
						this.ShowNotification(textEvent, PopupNotificationUI.Source.Trigger, null);
					}
				}
			}
			this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
			// Floor triggers need both a spawn point and a current room. Heroes and Monsters each
			// get their own team trigger first, and every team then gets OnAnyUnitDeathOnFloor for
			// the same room index.
			if (this.GetSpawnPoint(false) != null && this.GetCurrentRoom(false) != null)
			{
				int roomIndex = this.GetCurrentRoom(false).GetRoomIndex();
				if (this.GetTeamType() == Team.Type.Heroes)
				{
					yield return this.combatManager.ApplyCardTriggers(CardTriggerType.OnAnyHeroDeathOnFloor, null, true, roomIndex, true, null, null, null, null, null);
				}
				else if (this.GetTeamType() == Team.Type.Monsters)
				{
					yield return this.combatManager.ApplyCardTriggers(CardTriggerType.OnAnyMonsterDeathOnFloor, null, true, roomIndex, true, null, null, null, null, null);
				}
				this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
				yield return this.combatManager.ApplyCardTriggers(CardTriggerType.OnAnyUnitDeathOnFloor, null, true, roomIndex, true, null, null, null, null, null);
			}
			yield return combatManager.RunTriggerQueue();
		}
		yield break;
	}

	/// <summary>
	/// Runs the OnAttacked stage on this character as the target, passing both the modified damage
	/// and the unmodified damage.
	/// </summary>
	private IEnumerator DoAttackedStatusEffects(int damage, int damageSustained, int unmodifiedDamage, CharacterState attacker, CardState damageSourceCard, Damage.Type damageType)
	{
		this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
		StatusEffectState.InputTriggerParams inputParams = new StatusEffectState.InputTriggerParams
		{
			damage = damage,
			damageSustained = damageSustained,
			unmodifiedDamage = unmodifiedDamage,
			attacker = attacker,
			damageSourceCard = damageSourceCard,
			damageType = damageType,
			attacked = this
		};
		StatusEffectState.OutputTriggerParams outputParams = new StatusEffectState.OutputTriggerParams();
		yield return this.statusEffectManager.TriggerStatusEffectOnUnit(StatusEffectData.TriggerStage.OnAttacked, this, inputParams, outputParams, true);
		yield break;
	}

	/// <summary>
	/// Runs the OnHit stage on this character as the target. Unlike OnAttacked, it also passes the
	/// damage source relic.
	/// </summary>
	private IEnumerator DoOnHitStatusEffects(int damage, int damageSustained, int unmodifiedDamage, CharacterState attacker, CardState damageSourceCard, RelicState damageSourceRelic, Damage.Type damageType)
	{
		this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
		StatusEffectState.InputTriggerParams inputParams = new StatusEffectState.InputTriggerParams
		{
			damage = damage,
			damageSustained = damageSustained,
			unmodifiedDamage = unmodifiedDamage,
			attacker = attacker,
			damageSourceCard = damageSourceCard,
			damageSourceRelic = damageSourceRelic,
			damageType = damageType,
			attacked = this
		};
		StatusEffectState.OutputTriggerParams outputParams = new StatusEffectState.OutputTriggerParams();
		yield return this.statusEffectManager.TriggerStatusEffectOnUnit(StatusEffectData.TriggerStage.OnHit, this, inputParams, outputParams, true);
		yield break;
	}

	/// <summary>
	/// Runs the OnPostAttacking stage on this character's own effects as the attacker, with the
	/// victim passed as attacked, and forwards the blocked and life-link-prevented amounts.
	/// </summary>
	private IEnumerator DoPostAttackingStatusEffects(int damage, int damageSustained, int damageBlocked, int unmodifiedDamage, int damagePreventedByLifeLink, CharacterState attacked, Damage.Type damageType, CardState damageSourceCard, PlayerManager playerManager)
	{
		this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
		StatusEffectState.InputTriggerParams inputParams = new StatusEffectState.InputTriggerParams
		{
			damage = damage,
			damageSustained = damageSustained,
			damageBlocked = damageBlocked,
			unmodifiedDamage = unmodifiedDamage,
			attacker = this,
			damageType = damageType,
			attacked = attacked,
			damageSourceCard = damageSourceCard,
			damagePreventedByLifeLink = damagePreventedByLifeLink
		};
		StatusEffectState.OutputTriggerParams outputParams = new StatusEffectState.OutputTriggerParams();
		yield return this.statusEffectManager.TriggerStatusEffectOnUnit(StatusEffectData.TriggerStage.OnPostAttacking, this, inputParams, outputParams, true);
		yield break;
	}

	/// <summary>
	/// Runs the OnHealed stage for this character. It has no destroyed-state assertion and passes
	/// canFireTriggers through to the status effects.
	/// </summary>
	private IEnumerator DoHealedStatusEffects(int healAmount, bool canFireTriggers, CardState healSourceCard)
	{
		StatusEffectState.InputTriggerParams inputParams = new StatusEffectState.InputTriggerParams
		{
			heal = healAmount,
			healSourceCard = healSourceCard,
			healTarget = this,
			canFireTriggers = canFireTriggers
		};
		StatusEffectState.OutputTriggerParams outputParams = new StatusEffectState.OutputTriggerParams();
		yield return this.statusEffectManager.TriggerStatusEffectOnUnit(StatusEffectData.TriggerStage.OnHealed, this, inputParams, outputParams, true);
		yield break;
	}

	/// <summary>
	/// Runs OnPreAttacking on the attacker's status effects rather than this character's. The
	/// output is seeded with the incoming damage, so when no effect changes it, the same value is
	/// returned.
	/// </summary>
	private int CalcAttackerDamage(int damage, CharacterState attacker, Damage.Type damageType)
	{
		this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
		StatusEffectState.InputTriggerParams inputParams = new StatusEffectState.InputTriggerParams
		{
			damage = damage,
			attacker = attacker,
			damageType = damageType,
			attacked = this
		};
		StatusEffectState.OutputTriggerParams outputParams = new StatusEffectState.OutputTriggerParams
		{
			damage = damage
		};
		this.statusEffectManager.TestTriggerStatusEffects(StatusEffectData.TriggerStage.OnPreAttacking, attacker, inputParams, outputParams);
		return outputParams.damage;
	}

	/// <summary>
	/// Runs seven pre-attacked stages in a fixed order over one shared output, so each stage sees
	/// the damage left by the stages before it. Flat increases come first, then spell and damage
	/// shields, the general stage, armor, fragile and finally life link. The visual damage is read
	/// from the output only after all stages have run.
	/// </summary>
	private int CalcAttackedDamage(int damage, CharacterState attacker, CardState damageSourceCard, Damage.Type damageType, out int visualDamage)
	{
		this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
		StatusEffectState.InputTriggerParams inputParams = new StatusEffectState.InputTriggerParams
		{
			damage = damage,
			attacker = attacker,
			damageSourceCard = damageSourceCard,
			damageType = damageType,
			attacked = this
		};
		StatusEffectState.OutputTriggerParams outputParams = new StatusEffectState.OutputTriggerParams
		{
			damage = damage
		};
		this.statusEffectManager.TestTriggerStatusEffects(StatusEffectData.TriggerStage.OnPreFlatDamageIncrease, this, inputParams, outputParams);
		this.statusEffectManager.TestTriggerStatusEffects(StatusEffectData.TriggerStage.OnPreAttackedSpellShield, this, inputParams, outputParams);
		this.statusEffectManager.TestTriggerStatusEffects(StatusEffectData.TriggerStage.OnPreAttackedDamageShield, this, inputParams, outputParams);
		this.statusEffectManager.TestTriggerStatusEffects(StatusEffectData.TriggerStage.OnPreAttacked, this, inputParams, outputParams);
		this.statusEffectManager.TestTriggerStatusEffects(StatusEffectData.TriggerStage.OnPreAttackedArmor, this, inputParams, outputParams);
		this.statusEffectManager.TestTriggerStatusEffects(StatusEffectData.TriggerStage.OnPreAttackedFragile, this, inputParams, outputParams);
		this.statusEffectManager.TestTriggerStatusEffects(StatusEffectData.TriggerStage.OnPreAttackedLifeLink, this, inputParams, outputParams);
		visualDamage = outputParams.GetVisualDamage();
		return outputParams.damage;
	}

	/// <summary>
	/// Coroutine counterpart of CalcAttackedDamage. It uses the same stage order plus a TitanSkin
	/// stage between OnPreAttacked and armor, and it passes false as TriggerStatusEffectOnUnit's
	/// last argument. All results are handed to the callback only after every stage has finished.
	/// </summary>
	private IEnumerator DoCalcAttackedDamage(int damage, CharacterState attacker, CardState damageSourceCard, RelicState damageSourceRelic, bool damageSourceCardFinishingResolution, Damage.Type damageType, Action<int, int, int, int, int> getVisualAndResultingDamage = null)
	{
		this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
		StatusEffectState.InputTriggerParams inputParams = new StatusEffectState.InputTriggerParams
		{
			damage = damage,
			attacker = attacker,
			damageSourceCard = damageSourceCard,
			damageSourceCardFinishingResolution = damageSourceCardFinishingResolution,
			damageSourceRelic = damageSourceRelic,
			damageType = damageType,
			attacked = this
		};
		StatusEffectState.OutputTriggerParams outputParams = new StatusEffectState.OutputTriggerParams
		{
			damage = damage
		};
		yield return this.statusEffectManager.TriggerStatusEffectOnUnit(StatusEffectData.TriggerStage.OnPreFlatDamageIncrease, this, inputParams, outputParams, false);
		yield return this.statusEffectManager.TriggerStatusEffectOnUnit(StatusEffectData.TriggerStage.OnPreAttackedSpellShield, this, inputParams, outputParams, false);
		yield return this.statusEffectManager.TriggerStatusEffectOnUnit(StatusEffectData.TriggerStage.OnPreAttackedDamageShield, this, inputParams, outputParams, false);
		yield return this.statusEffectManager.TriggerStatusEffectOnUnit(StatusEffectData.TriggerStage.OnPreAttacked, this, inputParams, outputParams, false);
		yield return this.statusEffectManager.TriggerStatusEffectOnUnit(StatusEffectData.TriggerStage.OnPreAttackedTitanSkin, this, inputParams, outputParams, false);
		yield return this.statusEffectManager.TriggerStatusEffectOnUnit(StatusEffectData.TriggerStage.OnPreAttackedArmor, this, inputParams, outputParams, false);
		yield return this.statusEffectManager.TriggerStatusEffectOnUnit(StatusEffectData.TriggerStage.OnPreAttackedFragile, this, inputParams, outputParams, false);
		yield return this.statusEffectManager.TriggerStatusEffectOnUnit(StatusEffectData.TriggerStage.OnPreAttackedLifeLink, this, inputParams, outputParams, false);
		getVisualAndResultingDamage?.Invoke(outputParams.GetVisualDamage(), outputParams.damage, outputParams.damageBlocked, outputParams.titanSkinDamageSoak, outputParams.damagePreventedByLifeLink);
		yield break;
	}

	/// <summary>
	/// Tests regen and poison first and stops early, without focusing the room, when neither stage
	/// would trigger. Otherwise it focuses the room, runs regen before poison, and waits
	/// StatusEffectTriggered seconds after each stage that actually triggered.
	/// </summary>
	private IEnumerator RunPostCombatStatusEffects(BalanceData.TimingData timingData, RoomUI roomUI)
	{
		this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
		StatusEffectState.InputTriggerParams inputParams = new StatusEffectState.InputTriggerParams
		{
			associatedCharacter = this
		};
		StatusEffectState.OutputTriggerParams outputParams = new StatusEffectState.OutputTriggerParams();
		bool willTriggerRegen = this.statusEffectManager.TestTriggerStatusEffects(StatusEffectData.TriggerStage.OnPostCombatRegen, this, inputParams, outputParams);
		// A fresh output object is used here so that the regen test's results do not carry over
		// into the poison test.
		outputParams = new StatusEffectState.OutputTriggerParams();
		bool willTriggerPoison = this.statusEffectManager.TestTriggerStatusEffects(StatusEffectData.TriggerStage.OnPostCombatPoison, this, inputParams, outputParams);
		if (!willTriggerRegen && !willTriggerPoison)
		{
			yield break;
		}
		if (!this.IsRoomInFocus())
		{
			yield return this.FocusRoom();
		}
		this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
		if (willTriggerRegen)
		{
			outputParams = new StatusEffectState.OutputTriggerParams();
			yield return this.statusEffectManager.TriggerStatusEffectOnUnit(StatusEffectData.TriggerStage.OnPostCombatRegen, this, inputParams, outputParams, true);
			if (outputParams.statusTriggered)
			{
				yield return CoreUtil.WaitForSecondsOrBreak(timingData.StatusEffectTriggered);
			}
		}
		this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
		if (willTriggerPoison)
		{
			outputParams = new StatusEffectState.OutputTriggerParams();
			yield return this.statusEffectManager.TriggerStatusEffectOnUnit(StatusEffectData.TriggerStage.OnPostCombatPoison, this, inputParams, outputParams, true);
			if (outputParams.statusTriggered)
			{
				yield return CoreUtil.WaitForSecondsOrBreak(timingData.StatusEffectTriggered);
			}
		}
		yield break;
	}

	/// <summary>
	/// Runs the OnAlmostPostRoomCombat stage, and pauses for the triggered-effect time only when a
	/// status effect actually fired.
	/// </summary>
	private IEnumerator RunAlmostPostRoomCombatStatusEffects(BalanceData.TimingData timingData)
	{
		this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
		StatusEffectState.InputTriggerParams inputParams = new StatusEffectState.InputTriggerParams
		{
			associatedCharacter = this
		};
		StatusEffectState.OutputTriggerParams outputParams = new StatusEffectState.OutputTriggerParams();
		yield return this.statusEffectManager.TriggerStatusEffectOnUnit(StatusEffectData.TriggerStage.OnAlmostPostRoomCombat, this, inputParams, outputParams, true);
		if (outputParams.statusTriggered)
		{
			yield return CoreUtil.WaitForSecondsOrBreak(timingData.StatusEffectTriggered);
		}
		yield break;
	}

	/// <summary>
	/// Same pattern as the almost-post-room version, but for the OnPostRoomCombat stage.
	/// </summary>
	private IEnumerator RunPostRoomCombatStatusEffects(BalanceData.TimingData timingData)
	{
		this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
		StatusEffectState.InputTriggerParams inputParams = new StatusEffectState.InputTriggerParams
		{
			associatedCharacter = this
		};
		StatusEffectState.OutputTriggerParams outputParams = new StatusEffectState.OutputTriggerParams();
		yield return this.statusEffectManager.TriggerStatusEffectOnUnit(StatusEffectData.TriggerStage.OnPostRoomCombat, this, inputParams, outputParams, true);
		if (outputParams.statusTriggered)
		{
			yield return CoreUtil.WaitForSecondsOrBreak(timingData.StatusEffectTriggered);
		}
		yield break;
	}

	/// <summary>
	/// Stores both overrides as given, without any checks.
	/// </summary>
	public void SetOverrideTimingAndBalanceData(BalanceData overrideBalanceData, BalanceData.TimingData overrideTimingData)
	{
		this.overrideBalanceData = overrideBalanceData;
		this.overrideTimingData = overrideTimingData;
	}

	/// <summary>
	/// A linked character plays the animation in place of this one. The animation plays at most
	/// once per character because of hasPlayedDeathAnimation, and preview mode or a repeat call
	/// returns a default token. Eaten characters skip the death sound, and adaptive music is
	/// notified on every real play.
	/// </summary>
	public CharacterState.MovementDoneToken PlayDeathAnimation(bool wasEaten = false)
	{
		if (this._primaryStateInformation.linkedCharacterState != null)
		{
			return this._primaryStateInformation.linkedCharacterState.PlayDeathAnimation(wasEaten);
		}
		if (this.PreviewMode)
		{
			return default(CharacterState.MovementDoneToken);
		}
		if (this.hasPlayedDeathAnimation)
		{
			return default(CharacterState.MovementDoneToken);
		}
		this.hasPlayedDeathAnimation = true;
		this.UpdateRoomRelentlessVfx(null);
		CharacterState.MovementDoneToken token = this.DoMovementDying(null);
		this.UpdateCharacterStateUI();
		if (!wasEaten)
		{
			this.PlayCharacterSound("Combat_Death");
		}
		CoreSignals.AdaptiveMusicBoardUpdated.Dispatch();
		return token;
	}

	/// <summary>
	/// Counts kills only for characters on the Heroes team. A pyre-heart kill counts only toward
	/// the pyre stat, even in room 0 or room 2. Other kills count by room: index 0 gives the
	/// first-floor stat, index 2 gives the top-floor stat, and any other room index records
	/// nothing.
	/// </summary>
	private void UpdateEnemiesKilledRunStats(CharacterState attacker)
	{
		if (this.GetTeamType() == Team.Type.Heroes)
		{
			if (attacker != null && attacker.IsPyreHeart())
			{
				this.saveManager.IncrementRunStat(RunStat.StatType.EnemiesKilledByPyre, 1, null);
			}
			else if (this.GetCurrentRoomIndex() == 0)
			{
				this.saveManager.IncrementRunStat(RunStat.StatType.EnemiesKilledFirstFloor, 1, null);
			}
			else if (this.GetCurrentRoomIndex() == 2)
			{
				this.saveManager.IncrementRunStat(RunStat.StatType.EnemiesKilledTopFloor, 1, null);
			}
		}
	}
}
