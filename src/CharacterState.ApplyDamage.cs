// CharacterState
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LansaLix;
using LansaLix.Logging;

public sealed partial class CharacterState : MonoBehaviour, IHasWeakRef<CharacterState>
{
    private sealed partial class QueuedWorldMovementData {
        /// <summary>
        /// Builds a new instance and assigns it the same two field values; the fields are not
        /// cloned here, so if either holds a reference type, the original and the copy point at the
        /// same object.
        /// </summary>
        public CharacterState.QueuedWorldMovementData Copy() {
            return new CharacterState.QueuedWorldMovementData() { worldMovementData = this.worldMovementData, onReachedPoint = this.onReachedPoint };
        }
    }

    /// <summary>
    /// A plain value snapshot of a unit's combat numbers; bumpAmount and unmodifiedAttack are
    /// stored but do not appear in ToString.
    /// </summary>
    public struct ComparableStats
    {
        public int hp;
        public int maxHp;
        public int armor;
        public bool canAttack;
        public int attack;
        public int numAttacks;
        public int bumpAmount;
        public int unmodifiedAttack;

        /// <summary>
        /// For example, canAttack true, attack 5, numAttacks 2, hp 10, maxHp 20 and armor 3 give
        /// "[5x2] [10/20 +3]"; when canAttack is false the first bracket is "[0]" whatever attack
        /// holds.
        /// </summary>
        public override string ToString() => $"[{(canAttack ? $"{attack}x{numAttacks}" : "0")}] [{hp}/{maxHp} +{armor}]";
    }

    /// <summary>
    /// A scope guard meant for a using block: the constructor may turn destroyed access on, and
    /// Dispose turns it back off.
    /// </summary>
    public struct SetAllowDestroyedAccessHelper : IDisposable
    {
        private CharacterState characterState;
        /// <summary>
        /// True only when this helper was the one that switched access on, so Dispose never
        /// switches off access that an outer caller had already enabled.
        /// </summary>
        private bool hasAllowed;
        
        public SetAllowDestroyedAccessHelper(CharacterState setCharacterState, bool onlyIfDestroyed) {
            characterState = setCharacterState;
            hasAllowed = false;
            
            // With onlyIfDestroyed true, nothing is changed while destroyedState is None; with
            // false, access is always requested.
            if (!onlyIfDestroyed || characterState.destroyedState != DestroyedState.None) {
                bool prev = characterState.SetAllowDestroyedAccess(true);
                // The returned value is treated as the earlier setting: if access was already on,
                // hasAllowed stays false and Dispose leaves it alone.
                hasAllowed = !prev;
            }
        }

        public void Dispose() {
            // CharacterState is a Unity object, so this comparison is also false once the object
            // has been destroyed, and the reset is then skipped.
            if (hasAllowed && characterState != null) {
                characterState.SetAllowDestroyedAccess(false);
            }
        }
    }
    
    /// <summary>
    /// Records the card as equipment and applies its upgrades from three sources in a fixed order.
    /// Enchantment updates are held off during that work. It then refreshes the room, queues the
    /// equip triggers, marks the card as equipped, runs the trigger queue and refreshes the monster
    /// UI.
    /// </summary>
    public IEnumerator EquipEquipmentAtRoomStart(CardState equipmentCard, ICoreGameManagers coreGameManagers, bool grafted = false) {
        this.AssertNotDestroyed(DestroyedState.InRemoveList);
        this.PrimaryStateInformation.equipment.Add(equipmentCard);
        
        // Held off while the upgrades below are applied and turned back on only after the last
        // one, so enchantment updates are not run between them.
        this.roomManager.AllowEnchantmentUpdates = false;
        
        // Set before any upgrade runs, so code reached during the applications that reads the last
        // equipped character sees this unit.
        TargetHelper.SetLastEquippedCharacter(this);
        
        // Only effects that carry card upgrade data count here: each one becomes a fresh
        // CardUpgradeState, is applied, and is then shown as equipment on the character UI.
        var enumerator = equipmentCard.GetEffects().GetEnumerator();
        while (enumerator.MoveNext())
        {
            var effect = enumerator.Current;
            if (effect.GetParamCardUpgradeData() != null)
            {
                CardUpgradeState state = new CardUpgradeState();
                state.Setup(effect.GetParamCardUpgradeData());
                
                yield return ApplyCardUpgrade(state, false, equipmentCard.GetID(), true, false, equipmentCard);

                charUI.AddEquipment(this, effect.GetParamCardUpgradeData());
            }
        }

        // Upgrades already stored in the card's modifiers are applied second, after the
        // effect-based upgrades.
        foreach (var upgrade in equipmentCard.GetCardStateModifiers().GetCardUpgrades()) {
            yield return ApplyCardUpgrade(upgrade, false, equipmentCard.GetID(), true, false, equipmentCard);
        }
        
        // The card's temporary modifiers are folded into one upgrade state and applied last.
        yield return ApplyCardUpgrade(GetUpgradeStateFromTemporaryModifiers(equipmentCard), false, equipmentCard.GetID(), true, false, equipmentCard);
        
        this.roomManager.AllowEnchantmentUpdates = true;

        // Room modifiers are refreshed only when the unit has a room and that room is selected.
        RoomState room = this.GetCurrentRoom(false);
        if (room != null && room.GetSelected())
        {
            room.UpdateRoomSelectedRoomStateModifiers(true, coreGameManagers);
        }

        // Depends on the card's trait, not on the grafted argument; that argument only controls
        // the status effect added further down.
        if (equipmentCard.HasTrait(typeof(CardTraitGraftedEquipment)))
        {
            combatManager.QueueTrigger(this, CharacterTriggerData.Trigger.OnGraftEquipmentAdded, null);
        }

        //Let any units on this floor know that we have equipped an item...
        if (room != null)
        {
            // The pooled list goes back to the pool when the using block ends, so it must not be
            // kept past it.
            using (LansaLix.UsingGenericPoolObject<List<CharacterState>> usingGenericPoolObject = LansaLix.GenericPools.GetList<CharacterState>(out List<CharacterState> characterStateList))
            {
                room.AddCharactersToList(characterStateList, GetTeamType());
                foreach (CharacterState cs in characterStateList)
                {
                    combatManager.QueueTrigger(cs, CharacterTriggerData.Trigger.OnEquipmentAddedToAlly, null);
                }
            }
        }
        
        // These triggers are only queued here; they fire together when RunTriggerQueue runs after
        // the status effect and the equipped character have been set.
        combatManager.QueueTrigger(this, CharacterTriggerData.Trigger.OnEquipmentAdded, null);
        
        // Adds a single stack, and only once: a unit that already has the status gains nothing
        // more from later grafted equipment.
        if (grafted && !this.HasStatusEffect("unit_grafted_equipment"))
        {
            this.AddStatusEffect("unit_grafted_equipment", 1);
        }
        
        equipmentCard.SetEquippedCharacter(this);
        
        yield return combatManager.RunTriggerQueue();
        MonsterManager monsterManager = allGameManagers.GetMonsterManager();
        monsterManager?.RefreshCharacterAbilityUI();
        monsterManager?.RefreshEquipmentUI();
        
        yield break;
    }

    /// <summary>
    /// Resolves one hit on this unit. It may pass the hit on to an attract-damage ally, then adds
    /// the room modifier and lets DoGetDamageToTarget compute the final numbers. It then changes
    /// HP, updates the UI and run stats, notifies the attacker and runs status effects and
    /// triggers, checking after most steps whether the unit has finished dying. A pyre heart
    /// resurrection, if one applies, overrides the HP result.
    /// </summary>
    public IEnumerator ApplyDamage(int damage, CharacterState.ApplyDamageParams damageParams, PlayerManager playerManager, CardStatistics cardStatistics) {
        int visualDamage = 0;
        int damageToApply = 0;
        int damageBlocked = 0;
        int titanSkinSoaked = 0;
        int damagePreventedByLifeLink = 0;
        // DoGetDamageToTarget reports its results through this callback, which writes into the
        // locals above through the closure; they are reset just before that call, so if it never
        // invokes the callback the raw damage is applied and visualDamage stays -1.
        Action<int, int, int, int, int> onDamageCalculated = delegate (int vDmg, int dmg, int dmgBlocked, int dmgTitanSkinSoaked, int dmgPreventedByLifeLink)
        {
            this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
            visualDamage = vDmg;
            damageToApply = dmg;
            damageBlocked = dmgBlocked;
            titanSkinSoaked = dmgTitanSkinSoaked;
            damagePreventedByLifeLink = dmgPreventedByLifeLink;
        };

        this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
        // Only a live attacker that is not the pyre heart is recorded; otherwise the last attacker
        // is cleared to null.
        this.PrimaryStateInformation.lastAttackerCharacter = ((damageParams.attacker && !damageParams.attacker.IsPyreHeart()) ? damageParams.attacker : null);
        RoomState currentRoom = this.GetCurrentRoom(false);
        if (currentRoom == null)
            yield break;
        
        CharacterState attractCharacter;
        // The whole hit goes to the attract-damage unit with fromAttractDamageTrigger set, so that
        // call cannot redirect again, and this unit takes nothing.
        if (damageParams.fromAttractDamageTrigger == false && currentRoom.HasAttractDamageUnit(this.GetTeamType(), out attractCharacter)) {
            CharacterState.ApplyDamageParams applyDamageParams = damageParams;
            applyDamageParams.fromAttractDamageTrigger = true;
            yield return attractCharacter.ApplyDamage(damage, applyDamageParams, playerManager, cardStatistics);
            yield break;
        }
        // On the redirected call, the receiving unit's OnAttractDamage status effects run before
        // any damage is calculated.
        if (damageParams.fromAttractDamageTrigger) {
            StatusEffectState.InputTriggerParams activateParams = new StatusEffectState.InputTriggerParams();
            StatusEffectState.OutputTriggerParams outputTriggerParams = new StatusEffectState.OutputTriggerParams();
            yield return this.statusEffectManager.TriggerStatusEffectOnUnit(StatusEffectData.TriggerStage.OnAttractDamage, this, activateParams, outputTriggerParams, true);
        }
        this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
        if (damageParams.attacker) {
            // The room's modifier for this attacker and damage type is added to the raw damage
            // before DoGetDamageToTarget sees it.
            int roomStateModifiedDamage = currentRoom.GetRoomStateModifiedDamage(damageParams.attacker, damageParams.damageType, false, allGameManagers.GetCoreManagers());
            damage += roomStateModifiedDamage;
        }

        // -1 marks the visual damage as not set; if it is still -1 when the UI is updated, it
        // falls back to damageToApply.
        visualDamage = -1;
        damageToApply = damage;
        damageBlocked = 0;
        titanSkinSoaked = 0;
        damagePreventedByLifeLink = 0;
        
        yield return this.DoGetDamageToTarget(damage, damageParams.attacker, damageParams.damageSourceCard, damageParams.damageSourceRelic, damageParams.damageSourceCardFinishingResolution, damageParams.damageType, onDamageCalculated);
        
        // Reports damageToApply as calculated, before a pyre heart resurrection below may reduce
        // it to zero.
        yield return this.DoNotifyDamageWasApplied(damageParams.attacker, damageParams.damageSourceCard, this, damageToApply, damageParams.damageType);

        // With onlyIfDestroyed true, destroyed access is enabled for this block only when the unit
        // is already in a destroyed state.
        using (new CharacterState.SetAllowDestroyedAccessHelper(this, true))
        {
            Log.Info(LogGroups.Gameplay, string.Format("{0}Attacker {1} dealing {2} damage to {3} with damage type {4}", new object[]
            {
                (!this.PreviewMode) ? string.Empty : "[PREVIEW] ",
                (!damageParams.attacker) ? ((damageParams.damageSourceCard == null) ? "NONE" : damageParams.damageSourceCard.GetAssetName()) : damageParams.attacker.ToString(),
                damageToApply,
                this,
                damageParams.damageType
            }), LogOptions.None);
            this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);

            // May be negative; the overkill calculation below depends on the value before it is
            // clamped.
            int newHp = this.PrimaryStateInformation.Hp - damageToApply;
            
            int pyreHeartResurrectionAmount = 0;
            float pyreHeartResurrectionPercent;
            // TryApplyPyreHeartResurrection is reached only for the pyre heart on a lethal hit.
            // The hit is then fully blocked and HP stays as it was, and after the death checks HP
            // is set to the resurrection amount: max 40 at 0.3 gives CeilToInt(12.0) = 12, max 35
            // at 0.3 gives CeilToInt(10.5) = 11.
            if (IsPyreHeart() && newHp <= 0 && relicManager.TryApplyPyreHeartResurrection(out pyreHeartResurrectionPercent))
            {
                pyreHeartResurrectionAmount = Mathf.CeilToInt(GetMaxHP() * pyreHeartResurrectionPercent);

                damageToApply = 0;
                damageBlocked = GetHP();
                newHp = GetHP();
            }
            
            if (damageParams.attacker)
            {
                //Make a record of the damage we will do to this unit in the card statistics...
                cardStatistics.SetAttackDamageDealt(damageToApply + damageBlocked);
                
                // Runs before HP changes, so the attacker sees the target's HP before the hit.
                yield return damageParams.attacker.AttackingBeforeDamage(this, damageParams.damageType);
            }

            // Overkill only drops below damageToApply when HP would go negative. For example, HP 3
            // with 8 to apply gives newHp -5, so overkill is 3. It equals the damage that actually
            // came off HP.
            int overkill;
            if (newHp >= 0) 
                overkill = damageToApply;
            else 
                overkill = damageToApply + newHp;
            
            //Do the actual damage...
            this.UpdateHp(Math.Max(0, newHp));

            //Notify systems that care that this unit was damaged...
            Signal<int, CharacterState.ApplyDamageParams> signal = this.combatManager.characterDamageSignal;
            if (signal != null) 
                signal.Dispatch(damageToApply, damageParams);
            
            // Only Default damage whose reported visual amount is positive counts, and only from a
            // spell card or from the unit itself; a visualDamage still at -1 fails this check.
            if (damageParams.damageType == Damage.Type.Default && visualDamage > 0)
            {
                if (damageParams.damageSourceCard != null && damageParams.damageSourceCard.GetCardType() == CardType.Spell)
                {
                    this.SetWasDamagedByLastAction(true);
                }
                else if (damageParams.attacker && damageParams.attacker == this)
                {
                    this.SetWasDamagedByLastAction(true);
                }
            }
            // In preview mode, sound, camera shake, UI popups, effect VFX and run stats are all
            // skipped.
            if (!this.PreviewMode)
            {
                this.PlayCharacterSound("Combat_OnHit");
                this.gameCamera.DoDamageShake(this.preferencesManager.CameraShakeEnabled, this.GetDamageShake(damageToApply));
                if (visualDamage == -1)
                {
                    visualDamage = damageToApply;
                }
                if (damageParams.attacker)
                {
                    using (LansaLix.UsingGenericPoolObject<List<CharacterState.StatusEffectStack>> usingGenericPoolObject = LansaLix.GenericPools.GetList<CharacterState.StatusEffectStack>(out List<CharacterState.StatusEffectStack> characterStateList))
                    {
                        damageParams.attacker.GetStatusEffects(ref characterStateList, false);
                        foreach (CharacterState.StatusEffectStack statusEffectStack in characterStateList)
                        {
                            // Each of the attacker's status effects may change the popup number,
                            // given the applied, raw, overkill and blocked-plus-soaked amounts.
                            statusEffectStack.State.ModifyVisualDamage(ref visualDamage, damageToApply, damage, overkill, damageBlocked + titanSkinSoaked, damageParams.attacker, this);
                        }
                    }
                }
                this.charUI.ApplyStateToUI(this, this.popupNotificationManager, visualDamage, true, true, damageParams.damageSourceRelic);
                if (damageParams.appliedVfx != null)
                {
                    this.charUI.ShowEffectVFX(this, damageParams.appliedVfx, damageParams.appliedVfxId, CharacterUI.EffectVfxReason.None);
                }
                if (damageParams.affectedVfx != null)
                {
                    this.charUI.ShowStatusEffectAffectedVFX(this, damageParams.affectedVfx);
                }
                // Damage taken by a monster counts toward DamageTaken, and damage taken by a hero
                // counts toward DamageDone.
                if (this.GetTeamType() == Team.Type.Monsters)
                {
                    this.saveManager.IncrementRunStat(RunStat.StatType.DamageTaken, damageToApply, null);
                }
                else if (this.GetTeamType() == Team.Type.Heroes)
                {
                    this.saveManager.IncrementRunStat(RunStat.StatType.DamageDone, damageToApply, null);
                    if (damageParams.attacker)
                    {
                        this.saveManager.SetRunStat(RunStat.StatType.MaxUnitDamageDone, damageToApply, null);
                        this.saveManager.IncrementTrackedValueDamageDone(damageParams.attacker, damageToApply);
                    }
                    else if (damageParams.damageSourceCard != null && damageParams.damageSourceCard.GetCardType() == CardType.Spell)
                    {
                        this.saveManager.SetRunStat(RunStat.StatType.MaxSpellDamageDone, damageToApply, null);
                    }
                }
            }
            
            if (damageParams.attacker)
            {
                // Runs after HP has changed, with the overkill and the blocked-plus-soaked total,
                // so the attacker can react to the result of the hit.
                yield return damageParams.attacker.Attacking(this, damageToApply, overkill, damageBlocked + titanSkinSoaked, damage, damagePreventedByLifeLink, damageParams.damageType, damageParams.damageSourceCard, playerManager);
            }
            // A unit that finished dying during the attacker's reaction gets no further effects
            // from this hit.
            if (this.HasFinishedDying)
            {
                yield break;
            }
            this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
            // Only damage types that pass this check run the unit's attacked status effects.
            if (Damage.CheckTypeTriggersOnAttackedStatuses(damageParams.damageType))
            {
                yield return this.DoAttackedStatusEffects(damageToApply, overkill, damage, damageParams.attacker, damageParams.damageSourceCard, damageParams.damageType);
            }
            if (this.HasFinishedDying)
            {
                yield break;
            }
            this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
            
            // A hit that was fully absorbed still fires OnDamaged and the on-hit effects, but one
            // where applied, blocked and soaked damage are all zero skips both.
            if (damageToApply > 0 || damageBlocked > 0 || titanSkinSoaked > 0)
            {
                yield return this.combatManager.QueueAndRunTrigger(this, CharacterTriggerData.Trigger.OnDamaged, null, true, true, new CharacterState.FireTriggersData
                {
                    paramInt = damageToApply,
                    paramInt2 = (int) damageParams.damageType
                }, 1, null);

                if (this.HasFinishedDying)
                {
                    yield break;
                }
                yield return this.DoOnHitStatusEffects(damageToApply, overkill, damage, damageParams.attacker, damageParams.damageSourceCard, damageParams.damageSourceRelic, damageParams.damageType);
            }
            
            // Death card triggers are checked before the queue runs, and CheckForDeath runs only
            // if the unit has not already finished dying.
            yield return this.CheckDeathCardTriggers(damageParams.damageSourceCard, damageParams.attacker, false);
            yield return this.combatManager.RunTriggerQueue();
            if (this.HasFinishedDying)
            {
                yield break;
            }
            yield return this.CheckForDeath(damageParams.damageSourceCard, damageParams.attacker, false);
            
            // By this point a resurrected pyre heart still holds its pre-hit HP, which was never
            // set to zero, and is now set to the resurrection amount, even if that is lower.
            if (pyreHeartResurrectionAmount > 0)
            {
                UpdateHp(pyreHeartResurrectionAmount);
            }
        }

        yield break;
    }

    /// <summary>
    /// Fires two floor-wide death triggers for the room of the given spawn point: the team-specific
    /// one first, then OnAnyUnitDeathOnFloor. Each fires once plus the extra count that this unit's
    /// status effect stacks add for that trigger. For example, two stacks adding 1 and 0 fire the
    /// trigger 2 times.
    /// </summary>
    public IEnumerator TriggerUnitDeathOnFloor(SpawnPoint spawnPoint, bool runTriggerQueue)
    {
        // With no spawn point or no owning room, no triggers fire.
        if (spawnPoint == null || spawnPoint.GetRoomOwner() == null)
        {
            yield break;
        }
        int roomIndex = spawnPoint.GetRoomOwner().GetRoomIndex();
        using (LansaLix.UsingGenericPoolObject<List<CharacterState.StatusEffectStack>> usingGenericPoolObject = LansaLix.GenericPools.GetList<CharacterState.StatusEffectStack>(out List<CharacterState.StatusEffectStack> statusEffectStacks))
        {
            this.GetStatusEffects(ref statusEffectStacks, false);
            int fireCount = 1;
            // Heroes use the hero trigger, and every other team falls to the monster trigger.
            CharacterTriggerData.Trigger trigger = (this.GetTeamType() == Team.Type.Heroes) ? CharacterTriggerData.Trigger.OnAnyHeroUnitDeathOnFloor : CharacterTriggerData.Trigger.OnAnyMonsterUnitDeathOnFloor;
            foreach (CharacterState.StatusEffectStack stack in statusEffectStacks)
            {
                fireCount += stack.State.GetAdditionalTriggerFireCountPerStack(this, trigger, stack.Count);
            }
            yield return this.combatManager.ApplyCharacterEffectsForRoom(trigger, roomIndex, runTriggerQueue, fireCount);

            // The count is reset and summed again because stacks may add a different amount for
            // the generic trigger.
            fireCount = 1;
            foreach (CharacterState.StatusEffectStack stack in statusEffectStacks)
            {
                fireCount += stack.State.GetAdditionalTriggerFireCountPerStack(this, CharacterTriggerData.Trigger.OnAnyUnitDeathOnFloor, stack.Count);
            }
            yield return this.combatManager.ApplyCharacterEffectsForRoom(CharacterTriggerData.Trigger.OnAnyUnitDeathOnFloor, roomIndex, runTriggerQueue, fireCount);
        }
    }
}
