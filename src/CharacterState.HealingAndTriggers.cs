/*
 * Holds the healing, stat-buff, death and trigger-firing logic of a combat character. The listener
 * methods add callbacks to signals stored on PrimaryStateInformation, and CheckForDeath later
 * invokes those signals in a fixed order. Healing always passes through GetHealToTarget, which
 * folds in card traits, heal multiplier and heal immunity effects and room regen, before ApplyHeal
 * updates HP and runs the OnHealed and OnHeal follow-ups. BuffMaxHP sends its gain through
 * ApplyHeal as well. FireTriggers defers to the combat manager's queue while that queue is
 * running. Otherwise it runs pre-trigger status effects, filters and fires each matching trigger
 * state, and finishes with relic and room reactions.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LansaLix;
using LansaLix.Logging;
using LansaLix.Audio;
using DG.Tweening;

public sealed partial class CharacterState : MonoBehaviour, IHasWeakRef<CharacterState>
{
    /// <summary>
    /// Adds a callback to the death signal that CheckForDeath invokes once the character is dead;
    /// with addOnce the callback is registered through AddOnce instead of AddListener.
    /// CheckForDeath yields on Invoke, so these callbacks run inside the death coroutine.
    /// </summary>
    public void AddDeathSignal(CoroutineSignal<CharacterDeathParams>.SignalCallback callback, bool addOnce = false)
    {
        AssertNotDestroyed(DestroyedState.InRemoveList);

        if (addOnce)
        {
            PrimaryStateInformation.deathSignal.AddOnce(callback);
        }
        else
        {
            PrimaryStateInformation.deathSignal.AddListener(callback);
        }
    }

    /// <summary>
    /// CheckForDeath invokes the removed signal right after the death signal. Unless undying stacks
    /// were present, it then calls RemoveSignals, so callbacks added here last only until that
    /// point.
    /// </summary>
    public void AddCharacterRemovedSignal(CoroutineSignal.SignalCallback callback, bool addOnce = false)
    {
        AssertNotDestroyed(DestroyedState.InRemoveList);

        if (addOnce)
        {
            PrimaryStateInformation.characterRemovedSignal.AddOnce(callback);
        }
        else
        {
            PrimaryStateInformation.characterRemovedSignal.AddListener(callback);
        }
    }
    public void AddHpChangedListener(System.Action<CharacterState, int> callback)
    {
        AssertNotDestroyed(DestroyedState.InRemoveList);

        PrimaryStateInformation.hpChangedSignal.AddListener(callback);
    }
    public void AddStatusEffectChangedListener(System.Action<string, int> callback)
    {
        AssertNotDestroyed(DestroyedState.InRemoveList);

        PrimaryStateInformation.statusEffectChangedSignal.AddListener(callback);
    }

    /// <summary>
    /// Does nothing unless IsDead. Outside preview mode it may first show a kill cam, then plays
    /// the death animation and records stats. In every mode it marks the character as finished
    /// dying and awaits the death listeners and then the removed listeners.
    /// </summary>
    private IEnumerator CheckForDeath(CardState damageSourceCard, CharacterState attacker, bool forSacrifice)
    {
        AssertNotDestroyed(DestroyedState.InRemoveList);

        // Undying is read before any death listener runs, so a listener that changes undying
        // stacks does not affect whether the signals are torn down at the end.
        bool undying = GetStatusEffectStacks("undying") > 0;
        // On the sacrifice path the double-death assertion is skipped.
        if (!forSacrifice)
        {
            Log.Assert(!HasFinishedDying, LogGroups.Engine, $"Character is playing death anim/vfx/sfx twice: [DDI] {this}");
        }
        if (IsDead)
        {
            if (!PreviewMode)
            {
                // The kill cam is limited to three cases: an outer train boss when the hero
                // manager reports no next boss, a miniboss, or the pyre heart.
                if ((this.IsOuterTrainBoss() && (this.allGameManagers.GetHeroManager().HasNextBoss() == false)) || this.IsMiniboss() || this.IsPyreHeart())
                {
                    // The attacker may be null, so its chatter is cleared only when one is given.
                    if(attacker != null)
                    {
                        this.combatManager.Chatter.ClearCharacterChatter(attacker);
                        attacker.ChatterClearedSignal.Dispatch(false);
                    }
                    
                    this.combatManager.Chatter.ClearCharacterChatter(this);
                    this.ChatterClearedSignal.Dispatch(false);
                    // The kill cam is awaited before PlayDeathAnimation, so the death animation
                    // starts only after the kill cam finishes.
                    yield return this.combatManager.ShowKillCam(this);
                }

                PlayDeathAnimation(false);
                UpdateEnemiesKilledRunStats(attacker);
                saveManager.IncrementTrackedValueUnitDeath(damageSourceCard, attacker, this);
            }

            // The flag is set in preview mode too, and before any death or removed listener runs.
            PrimaryStateInformation.hasFinishedDying = true;

            CharacterDeathParams deathParams = new CharacterDeathParams
            {
                deadCharacter = this,
                attackingCharacter = attacker,
                attackingCard = damageSourceCard,
                coreGameManagers = allGameManagers.GetCoreManagers(),
                popupNotificationManager = this.popupNotificationManager,
            };

            yield return PrimaryStateInformation.deathSignal.Invoke(deathParams); // OnCharacterDeathEvent
            yield return PrimaryStateInformation.characterRemovedSignal.Invoke(); // OnCharacterRemovedEvent or OnCharacterRemovedByPlayerEvent
            // When undying stacks were present at the start, the signals and any DOTween tweens on
            // the transform are left in place.
            if (!undying)
            {
                RemoveSignals();
                transform.DOKill();
            }
        }
         
    }

    /// <summary>
    /// Builds the heal amount in a fixed order. Each trait of the responsible card rewrites the
    /// running amount, then heal multiplier and heal immunity scale it, then room regen is added,
    /// and finally the result is optionally clamped to missing HP. Example: 10 with a 1.5
    /// multiplier gives 15, plus regen 2 gives 17; at 19 of 20 HP with limitByHp the result is
    /// min(17, 1) = 1.
    /// </summary>
    public int GetHealToTarget(int amount,  CardState responsibleCard, bool fromMaxHPChange, bool limitByHp = true)
    {
        AssertNotDestroyed(DestroyedState.InRemoveList);

        if (responsibleCard != null)
        {
            foreach (CardTraitState trait in responsibleCard.GetTraitStates())
            {
                // healAmount is loaded with the running total, so traits compound in the order
                // GetTraitStates returns them.
                CardTraitState.ApplyingHealParameters applyingHealParameters;
                applyingHealParameters.healAmount = amount;
                
                amount = trait.OnApplyingHeal(applyingHealParameters, allGameManagers.GetCoreManagers());
            }
        }
        // The outer check is only a guard; each branch below also checks the type of the stored
        // effect before using it.
        if (HasStatusEffect("heal multiplier") || HasStatusEffect("heal immunity"))
        {
            if (GetStatusEffect("heal multiplier") is StatusEffectHealMultiplierState){
                StatusEffectHealMultiplierState effect = (StatusEffectHealMultiplierState)GetStatusEffect("heal multiplier");
                // The cast truncates toward zero. For example, 5 × 1.5 = 7.5 becomes 7.
                amount = (int)((float)amount * effect.GetHealMultiplier());
            }
            // Max-HP increases skip the heal immunity scaling but still get the heal multiplier
            // above.
            if(!fromMaxHPChange)
            {
                if (GetStatusEffect("heal immunity") is StatusEffectHealImmunityState)
                {
                    StatusEffectHealImmunityState effect = (StatusEffectHealImmunityState)GetStatusEffect("heal immunity");
                    amount = (int)((float)amount * effect.GetHealMultiplier());
                }
            }
        }

        // Regen is added only when the character has a spawn point, and it is added after the
        // multipliers, so it is never scaled by them.
        if (HasStatusEffect("regen") && GetSpawnPoint(false) != null)
        {
            int roomModifiedRegenAmount = GetCurrentRoom(false).GetRoomStateModifiedRegen(this, allGameManagers.GetHeroManager(), allGameManagers.GetMonsterManager(), roomManager, relicManager);
            amount += roomModifiedRegenAmount;
        }

        // If HP is above max HP, this clamp gives a negative value.
        return limitByHp? Mathf.Min(amount, GetMaxHP() - PrimaryStateInformation.Hp) : amount;
    }

    /// <summary>
    /// Writes HP directly, without going through UpdateHp. The write only happens in preview mode
    /// or for the pyre heart; any other call returns without a change.
    /// </summary>
    public void PreviewHpOnPyreHeart(int previewHp)
    {
        AssertNotDestroyed(DestroyedState.InRemoveList);

        if (PreviewMode == false && IsPyreHeart() == false)
        {
            return;
        }

        PrimaryStateInformation.Hp = previewHp;
    }

    /// <summary>
    /// Computes the unclamped amount first, so the amount &gt;= 0 test sees the traits, multipliers
    /// and regen. It then clamps the amount to missing HP. Example: at 18 of 20 HP, a heal of 5
    /// becomes 2, HP is set to 20, and the OnHeal trigger receives paramInt 2.
    /// </summary>
    public IEnumerator ApplyHeal(int amount, bool triggerOnHeal = true, CardState responsibleCard = null, RelicState relicState = null, bool fromMaxHPChange = false, VfxAtLoc appliedVfx = null, int appliedVfxId = 0)
    {
        AssertNotDestroyed(DestroyedState.InRemoveList);

        amount = GetHealToTarget(amount, responsibleCard, fromMaxHPChange, false);

        // A negative amount, a dead character or canBeHealed being false skips everything,
        // including triggers. An amount of 0, as on a full-health target, still runs the status
        // effects and triggers.
        if (IsAlive && PrimaryStateInformation.canBeHealed && amount >= 0)
        {
            amount = Mathf.Min(amount, GetMaxHP() - PrimaryStateInformation.Hp);
            Log.Info(LogGroups.Gameplay, $"Healing {this} for {amount}");
            UpdateHp(PrimaryStateInformation.Hp + amount); //   Updates the actual HP that healing is rooted in

            if (PreviewMode == false)
            {
                // When relicState is null, the comparison with true fails, so the sound plays;
                // only covenant-sourced relic heals are silent.
                if (relicState?.FromCovenant != true)
                {
                    soundManager.PlaySfx("Combat_Heal");
                }
                // Under heal immunity, unless the heal comes from a max-HP change, the localized
                // immunity notice replaces the heal popup and the VFX.
                if (HasStatusEffect("heal immunity") == false || fromMaxHPChange == true)
                {
                    // The on-heal flag passed to the UI is false for max-HP changes even when
                    // triggerOnHeal is set.
                    charUI.ApplyStateToUI(this, this.popupNotificationManager, amount, false, triggerOnHeal && !fromMaxHPChange, relicState);
                    if (appliedVfx != null)
                    {
                        charUI.ShowEffectVFX(this, appliedVfx, appliedVfxId, CharacterUI.EffectVfxReason.None);
                    }
                }
                else
                {
                    ShowNotification("StatusEffect_HealImmunity_NotificationText".Localize());
                }
                // Healing stats and unlock progress count only heals on the monsters team and
                // never count max-HP gains.
                if (GetTeamType() == Team.Type.Monsters && fromMaxHPChange == false)
                {                    
                    saveManager.IncrementRunStat(RunStat.StatType.HealingDone, amount);
                    saveManager.IncrementTrackedValueForUnlocks(MetagameSaveData.TrackedValue.HealingDoneAfterCrewUnlocked, amount, true);
                }
            }            

            yield return DoHealedStatusEffects(amount, triggerOnHeal, responsibleCard); // can remove ourself in this step.
            if (triggerOnHeal)
            {
                // OnHealed card triggers are applied with this character's spawnerCard. The queued
                // OnHeal trigger carries the clamped amount as paramInt, which FireTriggers
                // compares against trigger thresholds.
                yield return combatManager.ApplyCardTriggers(CardTriggerType.OnHealed, spawnerCard);
                yield return combatManager.QueueAndRunTrigger(this, CharacterTriggerData.Trigger.OnHeal, null, true, true, new FireTriggersData { paramInt = amount });
            }
        }
    }

    /// <summary>
    /// Raises one of two separate damage buff counters, chosen by fromStatusEffect. An amount of
    /// zero or less is ignored without sound or a UI refresh.
    /// </summary>
    public void BuffDamage(int amount, RelicState relicState = null, bool fromStatusEffect = false)
    {
        AssertNotDestroyed(DestroyedState.InRemoveList);

        if (amount > 0)
        {
            if (relicState?.FromCovenant != true)
            {
                soundManager.PlaySfx("Combat_Buff");
            }
            if (fromStatusEffect)
            {
                PrimaryStateInformation.DamageBuffFromStatusEffects += amount;
            }
            else
            {
                PrimaryStateInformation.DamageBuff += amount;
            }
            UpdateCharacterStateUI();
        }
    }

    /// <summary>
    /// Lowers the same counters BuffDamage raises. No floor is applied here, so a counter can go
    /// below zero.
    /// </summary>
    public void DebuffDamage(int amount, RelicState relicState = null, bool fromStatusEffect = false)
    {
        AssertNotDestroyed(DestroyedState.InRemoveList);

        if (amount > 0)
        {
            if (relicState?.FromCovenant != true)
            {
                soundManager.PlaySfx("Combat_Debuff");
            }
            if (fromStatusEffect)
            {
                PrimaryStateInformation.DamageBuffFromStatusEffects -= amount;
            }
            else
            {
                PrimaryStateInformation.DamageBuff -= amount;
            }
            UpdateCharacterStateUI();
        }
    }

    /// <summary>
    /// Can invoke on-heal effects if wanted
    /// </summary>
    public IEnumerator BuffMaxHP(int amount, bool triggerOnHeal = true, RelicState relicState = null)
    {
        // Raises MaxHp and then heals by the same amount. Example: at 10 of 10 HP, a buff of 5
        // sets MaxHp to 15, and ApplyHeal then brings HP to 15.
        AssertNotDestroyed(DestroyedState.InRemoveList);

        if (amount > 0)
        {
            if (relicState?.FromCovenant != true)
            {
                soundManager.PlaySfx("Combat_Buff");
            }
            // MaxHp must rise before ApplyHeal, because ApplyHeal clamps the heal to GetMaxHP()
            // minus HP; healing first would clamp the gain away.
            PrimaryStateInformation.MaxHp += amount;
            // fromMaxHPChange makes the heal bypass heal immunity scaling, keep the UI popup and
            // stay out of the healing run stats.
            yield return ApplyHeal(amount, triggerOnHeal, fromMaxHPChange: true, relicState: relicState);

            UpdateCharacterStateUI();
        }
    }

    /// <summary>
    /// Lowers MaxHp, but never below floor. With decreaseHp, HP drops by the full amount down to 0;
    /// without it, HP is only clamped to the new maximum. Example: at 4 of 10 HP, an amount of 6
    /// sets MaxHp to 4, and HP becomes 0 with decreaseHp or stays 4 without it.
    /// </summary>
    public IEnumerator DebuffMaxHP(int amount, int floor = 1, bool decreaseHp = true)
    {
        AssertNotDestroyed(DestroyedState.InRemoveList);

        if (amount > 0)
        {
            // Aliveness is captured before any change, so Sacrifice runs only on the transition
            // from alive to dead caused by this call.
            bool isAliveAtStart = IsAlive;

            soundManager.PlaySfx("Combat_Debuff");
            PrimaryStateInformation.MaxHp = Mathf.Max(PrimaryStateInformation.MaxHp - amount, floor);
            if (decreaseHp)
            {
                // HP is reduced by the requested amount, not by the actual drop in MaxHp. At 3 of
                // 3 HP with an amount of 5 and floor 1, MaxHp becomes 1 and HP becomes 0.
                UpdateHp(System.Math.Max(0, PrimaryStateInformation.Hp - amount));
            }
            else
            {
                UpdateHp(Mathf.Min(PrimaryStateInformation.Hp, PrimaryStateInformation.MaxHp));
            }
            UpdateCharacterStateUI();
            
            if (isAliveAtStart && !IsAlive)
            {
                yield return Sacrifice();
            }
            else if(HasStatusEffect("horde"))
            {
                StatusEffectHordeState.OnMaxHpDebuffed(this);
            }
        }    
    } 

    public Sprite GetSprite()
    {
        AssertNotDestroyed(DestroyedState.InRemoveList);

        return sprite;
    }

    public RuntimeAnimatorController GetAnimatorController()
    {
        AssertNotDestroyed(DestroyedState.InRemoveList);

        return animationController;
    }

    /// <summary>
    /// Returns the first CardEffectHeal among the effects of PostCombatHealing triggers, scanning
    /// triggers in list order, or null if there is none. IsHealer depends entirely on this result.
    /// </summary>
    public CardEffectState GetHealerEffect()
    {
        AssertNotDestroyed(DestroyedState.InRemoveList);

        foreach (CharacterTriggerState trigger in triggers)
        {
            if (trigger.GetTrigger() == CharacterTriggerData.Trigger.PostCombatHealing)
            {
                foreach (CardEffectState effect in trigger.GetEffects(true))
                {
                    if (effect.GetCardEffect() is CardEffectHeal)
                    {
                        return effect;
                    }
                }
            }
        }
        return null;
    }
    /// <summary>
    /// FireTriggers uses this check to decide whether to run the pre-trigger status effect stage.
    /// </summary>
    public bool HasEffectTrigger(CharacterTriggerData.Trigger triggerType)
    {
        AssertNotDestroyed(DestroyedState.InRemoveList);

        foreach (CharacterTriggerState trigger in triggers)
        {
            if (trigger.GetTrigger() == triggerType)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Only the first trigger state of the given type is reported; later states of the same type
    /// are never looked at. On a false result, effectStates is null.
    /// </summary>
    public bool TryGetEffectTriggerStates(CharacterTriggerData.Trigger triggerType, out IReadOnlyList<CardEffectState> effectStates)
    {
        AssertNotDestroyed(DestroyedState.InRemoveList);

        foreach (CharacterTriggerState trigger in triggers)
        {
            if (trigger.GetTrigger() == triggerType)
            {
                effectStates = trigger.GetEffectStates();
                return true;
            }
        }
        effectStates = null;
        return false;
    }

    /// <summary>
    /// Like TryGetEffectTriggerStates, this checks only the first trigger state of the type, and
    /// relies on that method's destroyed-state assertion.
    /// </summary>
    public bool HasRoomTargetingEffectForTrigger(CharacterTriggerData.Trigger triggerType)
    {
        if (TryGetEffectTriggerStates(triggerType, out IReadOnlyList<CardEffectState> effectStates))
        {
            foreach (CardEffectState effectState in effectStates)
            {
                if (effectState.GetTargetMode().GetIsRoomTargeting())
                {
                    return true;
                }
            }
        }

        return false;
    }

    public bool HasAnyVisibleTriggers()
    {
        AssertNotDestroyed(DestroyedState.InRemoveList);

        foreach (CharacterTriggerState trigger in triggers)
        {
            if (trigger.ShouldDisplayOnCharacter())
            {
                return true;
            }
        }
        return false;
    }

    public bool IsHealer()
    {
        AssertNotDestroyed(DestroyedState.InRemoveList);

        return GetHealerEffect() != null;
    }

    public bool IsChampion()
    {
        AssertNotDestroyed(DestroyedState.InRemoveList);

        foreach (SubtypeData subtypeData in subtypes)
        {
            if (subtypeData.IsChampion)
            {
                return true;
            }
        }
        return false;
    }

    public bool IsTreasureCollector()
    {
        AssertNotDestroyed(DestroyedState.InRemoveList);

        foreach (SubtypeData subtypeData in subtypes)
        {
            if (subtypeData.IsTreasureCollector)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns the field itself, so changes the caller makes to the list change this character's
    /// triggers.
    /// </summary>
    public List<CharacterTriggerState> GetTriggers()
    {
        AssertNotDestroyed(DestroyedState.InRemoveList);

        return triggers;
    }

    /// <summary>
    /// Matches by Key rather than by reference, so two SubtypeData objects with the same key count
    /// as the same subtype. A null subtypes list returns false.
    /// </summary>
    public bool GetHasSubtype(SubtypeData subtypeData)
    {
        AssertNotDestroyed(DestroyedState.Destroyed);

        if (subtypes == null)
        {
            return false;
        }
        string subtypeKey = subtypeData.Key;
        foreach (SubtypeData subtype in subtypes)
        {
            if (subtype.Key == subtypeKey)
            {
                return true;
            }
        }
        return false;
    }

    public List<SubtypeData> GetSubtypes()
    {
        AssertNotDestroyed(DestroyedState.InRemoveList);

        return subtypes;
    }

    public CharacterChatterData GetCharacterChatterData()
    {
        AssertNotDestroyed(DestroyedState.InRemoveList);

        return characterChatterData;
    }

    public List<string> GetCharacterLoreTooltipKeys()
    {
        AssertNotDestroyed(DestroyedState.InRemoveList);

        return characterLoreTooltipKeys;
    }

    /// <summary>
    /// The enchanter check comes before the assertion, so non-enchanters return at once. Enchanters
    /// notify every enchant effect in every trigger.
    /// </summary>
    public void TryUpdateEnchantments()
    {
        if (IsEnchanter == false)
        {
            return;
        }

        AssertNotDestroyed(DestroyedState.InRemoveList);

        for (int i = 0; i < triggers.Count; i++)
        {
            foreach (CardEffectState effectState in triggers[i].GetEffects(true))
            {
                if (effectState.GetCardEffect() is ICardEffectEnchant cardEffect)
                {
                    cardEffect.OnUpdateEnchantments();
                }
            }
        }
    }

    /// <summary>
    /// deathWishSources records trigger states whose entry has already been queued. Entering the
    /// front queues OnDeathwish once for each such state, and leaving queues OnDeathwishLost once
    /// and forgets the state. Repeated calls without a change of position queue nothing. Requests
    /// are only queued here, and each names its trigger state as the exclusive trigger.
    /// </summary>
    public void TryUpdateDeathwish()
    {
        bool isInFront = IsInFrontOfRoom();

        for (int i = 0; i < triggers.Count; ++i)
        {
            CharacterTriggerState trigger = triggers[i];
            if (trigger.GetTrigger() == CharacterTriggerData.Trigger.OnDeathwish || trigger.GetTrigger() == CharacterTriggerData.Trigger.OnDeathwishLost)
            {
                // Fire when entering deathwish
                if (isInFront && !PrimaryStateInformation.deathWishSources.Contains(trigger))
                {
                    combatManager.QueueTrigger(this, CharacterTriggerData.Trigger.OnDeathwish, null, true, true, null, 1, trigger);
                    PrimaryStateInformation.deathWishSources.Add(trigger);
                }
                // Fire when exiting deathwish
                else if (!isInFront && PrimaryStateInformation.deathWishSources.Contains(trigger))
                {
                    combatManager.QueueTrigger(this, CharacterTriggerData.Trigger.OnDeathwishLost, null, true, true, null, 1, trigger);
                    PrimaryStateInformation.deathWishSources.Remove(trigger);
                }
            }
        }
    }

    /// <summary>
    /// Clears and refills the caller's list so it can be reused; the ref parameter is never
    /// reassigned. A null list is logged and left untouched. Entries with zero stacks are skipped
    /// unless includeZeroStacks is set.
    /// </summary>
    public void GetStatusEffects(ref List<StatusEffectStack> statusEffectStacks, bool includeZeroStacks = false)
    {
        if (statusEffectStacks == null)
        {
            Log.Error(LogGroups.Engine, "[CharacterState.GetStatusEffects] Expected valid 'statusEffectStacks' param");
            return;
        }

        AssertNotDestroyed(DestroyedState.Destroyed);

        statusEffectStacks.Clear();
        foreach (var statusEffect in PrimaryStateInformation.statusEffects)
        {
            if (includeZeroStacks || statusEffect.Value.Count > 0)
            {
                statusEffectStacks.Add(statusEffect.Value);
            }
        }
    }

    /// <summary>
    /// Scans starting status effects for the first id that matches, ignoring case, and returns its
    /// count, or 0 if none matches.
    /// </summary>
    public int GetStartingStatusEffectStacks(string statusId)
    {
        AssertNotDestroyed(DestroyedState.InRemoveList);

        foreach (StatusEffectStackData stackData in allStartingStatusEffects)
        {
            if (statusId.Equals(stackData.statusId, System.StringComparison.OrdinalIgnoreCase))
            {
                return stackData.count;
            }
        }
        return 0;
    }

    /// <summary>
    /// A linear, case-insensitive scan over current status effects that returns 0 when the id is
    /// absent. CheckForDeath relies on it to read undying.
    /// </summary>
    public int GetStatusEffectStacks(string statusId)
    {
        AssertNotDestroyed(DestroyedState.InRemoveList);

        foreach(var statusEffect in PrimaryStateInformation.statusEffects)
        {
            if (statusId.Equals(statusEffect.Key, System.StringComparison.OrdinalIgnoreCase))
            {
                return statusEffect.Value.Count;
            }
        }
        return 0;
    }

    public ICharacterManager GetCharacterManager()
    {
        AssertNotDestroyed(DestroyedState.InRemoveList);

        return characterManager;
    }

    public Team.Type GetTeamType()
    {
        AssertNotDestroyed(DestroyedState.Destroyed);

        return teamType;
    }

    /// <summary>
    /// Monsters face +1, and every other team faces -1.
    /// </summary>
    public float GetFacing()
    {
        AssertNotDestroyed(DestroyedState.InRemoveList);

        if (GetTeamType() == Team.Type.Monsters)
        {
            return 1;
        }
        else
        {
            return -1;
        }
    }

    /// <summary>
    /// Runs this unit's triggers of one type. If the trigger queue is already running and this call
    /// does not come from it, the request is queued and nothing fires now. That keeps triggers from
    /// nesting inside the queue run. The queued request carries exclusiveTrigger, so both paths
    /// can limit firing to a single trigger state.
    /// </summary>
    public IEnumerator FireTriggers(CharacterTriggerData.Trigger trigger, CharacterState dyingCharacter = null, bool canAttackOrHeal = true, bool canFireTriggers = true, FireTriggersData fireTriggersData = null, int triggerCount = 1, bool fromRunningTriggerQueue = false, CharacterTriggerState exclusiveTrigger = null)
    {
        AssertNotDestroyed(DestroyedState.InRemoveList);

        if (combatManager.IsRunningTriggerQueue && fromRunningTriggerQueue == false)
        {
            combatManager.QueueTrigger(this, trigger, dyingCharacter, canAttackOrHeal, canFireTriggers, fireTriggersData, triggerCount, exclusiveTrigger);
            yield break;
        }

        // Computed once, before any effect runs. A dead miniboss or outer train boss fires only
        // OnDeath, and later skips chatter and the relic and room reactions. The pyre heart is not
        // included here.
        bool isDeadBoss = IsDead && (IsMiniboss() || IsOuterTrainBoss());
        if (isDeadBoss && trigger != CharacterTriggerData.Trigger.OnDeath)
        {
            // death is the only trigger that should occur if a miniboss dies
            yield break;
        }

        // When fireTriggersData is null, the defaults are 0 for both ints, replayable, and no
        // override target.
        int paramInt = fireTriggersData?.paramInt ?? 0;
        int paramInt2 = fireTriggersData?.paramInt2 ?? 0;
        bool isReplayable = fireTriggersData?.isReplayable ?? true;
        CharacterState overrideTargetCharacter = fireTriggersData?.overrideTargetCharacter;

        // Pre-trigger status effects receive the inputs and may change outputParams. From here on,
        // the loop reads the output values instead of the arguments.
        StatusEffectState.InputTriggerParams inputStatusParams = new StatusEffectState.InputTriggerParams
        {
            triggerType = trigger,
            canAttackOrHeal = canAttackOrHeal,
            canFireTriggers = canFireTriggers,
        };
        StatusEffectState.OutputTriggerParams outputParams = new StatusEffectState.OutputTriggerParams
        {
            canAttackOrHeal = canAttackOrHeal,
            canFireTriggers = canFireTriggers
        };

        if (HasEffectTrigger(trigger) || statusEffectManager.ShouldTriggerStatusEffectOnUnit(trigger, StatusEffectData.TriggerStage.OnPreCharacterTrigger))
        {
            yield return statusEffectManager.TriggerStatusEffectOnUnit(StatusEffectData.TriggerStage.OnPreCharacterTrigger, this, inputStatusParams, outputParams);
        }

        // Checked again because the status effect stage above yields, and the character may have
        // been removed during it.
        AssertNotDestroyed(DestroyedState.InRemoveList);

        bool hasFiredPostCombatTriggerAnimation = false;
        // PostCombatHealing triggers are skipped entirely once canAttackOrHeal is false; other
        // trigger types ignore that flag at this point.
        if (trigger != CharacterTriggerData.Trigger.PostCombatHealing || outputParams.canAttackOrHeal)
        {
            for (int i = 0; i < triggers.Count; i++)
            {
                CharacterTriggerState triggerState = triggers[i];
                // When canFireTriggers is false, only trigger states marked to hide their visual
                // and ignore silence still fire.
                if (outputParams.canFireTriggers || triggerState.GetHideVisualAndIgnoreSilence())
                {
                    if (exclusiveTrigger == null || triggerState == exclusiveTrigger)
                    {
                        if (triggerState.GetTrigger() == trigger)
                        {
                            // A threshold of zero or less means no threshold; otherwise paramInt
                            // must reach it. Example: with threshold 5, an OnHeal carrying 3 is
                            // skipped, and one carrying 5 fires.
                            if (triggerState.GetTriggerData().GetTriggerAtThreshold() <= 0 || paramInt >= triggerState.GetTriggerData().GetTriggerAtThreshold())
                            {
                                // The once-only flag is read here and set below with the same
                                // PreviewMode argument.
                                if (!triggerState.GetTriggerData().GetTriggerOnce() || !triggerState.GetHasTriggeredOnce(PreviewMode))
                                {
                                    if (!triggerState.GetTriggerData().GetOnlyTriggerIfEquipped() || GetHasEquipment())
                                    {
                                        // test effect condition etc
                                        if (GetSpawnPoint(false) == null || combatManager.TestEffects(triggerState.GetEffects(true), GetCurrentRoom(false).GetRoomIndex(), playedCard: null, this, null, null, out CommonSelectionBehavior.SelectionError effectNotExecutedReason))
                                        {
                                            // The state is marked as triggered before its effects
                                            // run, so it counts as used even if the fire loop
                                            // exits early.
                                            triggerState.SetHasTriggeredOnce(true, PreviewMode);

                                            // The post-combat resolve animation and sound play at
                                            // most once per call, even when several post-combat
                                            // trigger states fire.
                                            if (!hasFiredPostCombatTriggerAnimation)
                                            {
                                                if (trigger == CharacterTriggerData.Trigger.PostCombat || trigger == CharacterTriggerData.Trigger.PostCombatHealing)
                                                {
                                                    if (!PreviewMode)
                                                    {
                                                        DoMovementAttacking(0, ActiveTiming.UnitAttackDuration, MovementActionType.ResolvePostCombat, anim: CharacterUI.Anim.Attack);
                                                        PlayCharacterSound("Combat_Resolve");
                                                    }
                                                    hasFiredPostCombatTriggerAnimation = true;
                                                }
                                            }

                                            if (PreviewMode == false && trigger == CharacterTriggerData.Trigger.OnTurnBegin)
                                            {
                                                DoMovementAttacking(0, ActiveTiming.UnitAttackDuration, MovementActionType.ResolveTurnBegin, anim: CharacterUI.Anim.Attack);
                                            }

                                            int roomIndex = GetCurrentRoomIndex();
                                            // The room is selected only for a valid room index,
                                            // when the notification is not suppressed by the data
                                            // or the override, and when the trigger is not a moon
                                            // phase shift.
                                            if (roomIndex.INRANGE(0, roomManager.GetNumRooms() - 1) && !triggerState.GetTriggerData().IsSuppressTriggerNotification() && !triggerState.isSuppressTriggerNotificationOverride && !triggerState.GetTrigger().GetIsMoonPhaseShiftTrigger())
                                            {
                                                yield return roomManager.GetRoomUI().SetSelectedRoom(roomIndex);
                                            }

                                            // Trigger Prefire
                                            string notificationKey = triggerState.GetNotificationKey();
                                            string bonusNotificationKey = triggerState.GetBonusNotificationKey();

                                            // The per-state fire count is multiplied by the
                                            // requested triggerCount. Example: a fire count of 2
                                            // with triggerCount 3 runs the loop below 6 times, and
                                            // the run stat counts 6.
                                            int fireCount = GetTriggerFireCount(trigger, triggerState) * triggerCount;

                                            if (PreviewMode == false && GetTeamType() == Team.Type.Monsters)
                                            {
                                                // Only trigger types listed in
                                                // runStatsTriggersTracked are recorded, and only for
                                                // the monsters team outside preview mode.
                                                if (System.Array.Exists(runStatsTriggersTracked, t => t == trigger))
                                                {
                                                    saveManager.IncrementRunStat(RunStat.StatType.TriggerFired, fireCount, trigger.ToString());
                                                }
                                            }

                                            for (int fireIndex = 0; fireIndex < fireCount; ++fireIndex)
                                            {
                                                // Checked on every fire. yield break ends the whole
                                                // coroutine, skipping the remaining trigger states
                                                // and the relic and room step.
                                                if (IsDead && trigger != CharacterTriggerData.Trigger.OnDeath && trigger != CharacterTriggerData.Trigger.OnHit && trigger != CharacterTriggerData.Trigger.OnEaten) // if we're dead, we don't want to do extra things.
                                                {
                                                    yield break;
                                                }
                                                // OnDeath stops when the character has despawned or
                                                // when the combat manager disallows death triggers
                                                // at the end of battle. Otherwise firedDeathTrigger
                                                // is set before the effects apply.
                                                if (trigger == CharacterTriggerData.Trigger.OnDeath && PrimaryStateInformation.despawned)
                                                {
                                                    yield break;
                                                }
                                                if (trigger == CharacterTriggerData.Trigger.OnDeath && combatManager.IsAtEndOfBattleAndOnDeathNotAllowedToTrigger())
                                                {
                                                    yield break;
                                                }
                                                if (trigger == CharacterTriggerData.Trigger.OnDeath)
                                                {
                                                    PrimaryStateInformation.firedDeathTrigger = true;
                                                }
                                                bool showedNotification = false;
                                                // Before the effects run, the pre-fire delay applies
                                                // unless the trigger is in TriggersWithoutDelay. The
                                                // main notification is then shown, and the bonus
                                                // notification too unless it is set to show on
                                                // success only.
                                                if (triggerState.ShouldShowTriggerNotification() && !PreviewMode)
                                                {
                                                    if (!CharacterTriggerData.TriggersWithoutDelay.Contains(trigger))
                                                    {
                                                        yield return CoreUtil.WaitForSecondsOrBreak(ActiveTiming.CharacterTriggerPreFire);
                                                    }
                                                    if (!string.IsNullOrEmpty(notificationKey))
                                                    {
                                                        string notificationText = notificationKey.Localize();
                                                        if (!string.IsNullOrEmpty(notificationText))
                                                        {
                                                            ShowNotification(notificationText, PopupNotificationUI.Source.Trigger);
                                                            showedNotification = true;
                                                        }
                                                    }
                                                    if (!string.IsNullOrEmpty(bonusNotificationKey) && !triggerState.GetTriggerData().GetShowAdditionalTriggerTextOnSuccessOnly()) // Trigger Prefire
                                                    {
                                                        string notificationText = bonusNotificationKey.Localize();
                                                        if (!string.IsNullOrEmpty(notificationText))
                                                        {
                                                            ShowNotification(notificationText, PopupNotificationUI.Source.General);
                                                            showedNotification = true;
                                                        }
                                                    }
                                                }
                                                // Only the first fire of a state passes true to
                                                // GetEffects; any repeat fires pass false.
                                                bool firstFire = fireIndex == 0;
                                                List<CardEffectState> effects = triggerState.GetEffects(firstFire);
                                                // The callback shows a success-only bonus
                                                // notification and then runs PostEffectFired.
                                                // Because it writes the captured showedNotification,
                                                // a success-only notice also enables the post-fire
                                                // delay below.
                                                yield return ApplyEffects(effects, overrideTargetCharacter, dyingCharacter, triggerState.GetHideVisualAndIgnoreSilence(), (_, __) =>
                                                {
                                                    if (!string.IsNullOrEmpty(bonusNotificationKey) && triggerState.GetTriggerData().GetShowAdditionalTriggerTextOnSuccessOnly())
                                                    {
                                                        string notificationText = bonusNotificationKey.Localize();
                                                        if (!string.IsNullOrEmpty(notificationText))
                                                        {
                                                            ShowNotification(notificationText, PopupNotificationUI.Source.General);
                                                            showedNotification = true;
                                                        }
                                                    }

                                                    return PostEffectFired(isReplayable, triggerState, effects);
                                                }, fireCount);
                                                // Asserted after the effects, since applying them
                                                // may remove this character.
                                                AssertNotDestroyed(DestroyedState.Destroyed);

                                                // Trigger Postfire
                                                if (!CharacterTriggerData.TriggersWithoutDelay.Contains(trigger) && !PreviewMode && showedNotification && !combatManager.IsWaitingToStopCombatLoop())
                                                {
                                                    // The delay is recorded with CombatDelayRecorders as
                                                    // well as waited on. It runs only when a
                                                    // notification was actually shown and the combat
                                                    // loop is not stopping.
                                                    combatManager.CombatDelayRecorders.AddDelay(ActiveTiming.CharacterTriggerPostFire);
                                                    yield return CoreUtil.WaitForSecondsOrBreak(ActiveTiming.CharacterTriggerPostFire);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        if (isDeadBoss)
        {
            yield break; // the only effect that happens if the boss is dead is the death effect (cleanup)
        }

        // Chatter reacts only to triggers of a living character.
        if (!IsDead)
        {
            combatManager.Chatter.CharacterTrigger(this, trigger);
        }

        // Relic and room reactions run only for replayable fires. The room lookup allows the last
        // known room, and a null room is skipped.
        if (isReplayable)
        {
            yield return relicManager.ApplyCharacterTriggerRelicEffect(trigger, this, paramInt, paramInt2, fireTriggersData?.paramString);
            RoomState room = GetCurrentRoom(allowLastKnownRoom: true);
            if (room != null)
            {
                yield return room.OnCharacterTriggerModification(trigger, this, fireTriggersData, allGameManagers.GetCoreManagers());
            }
        }
    }
    /// <summary>
    /// Records a successful battle trigger for replayable fires and plays the trigger VFX unless in
    /// preview mode or destroyed. It yields nothing, but it is a coroutine to match the callback
    /// that ApplyEffects awaits.
    /// </summary>
    private IEnumerator PostEffectFired(bool isReplayable, CharacterTriggerState triggerState, List<CardEffectState> effects)
    {
        AssertNotDestroyed(DestroyedState.Destroyed);

        CharacterTriggerData.Trigger trigger = triggerState.GetTrigger();

        if (isReplayable)
        {
            combatManager.AddSuccessfulBattleTrigger(teamType, trigger, effects, GetSpawnerCard());
        }
        if (!PreviewMode && !IsDestroyed)
        {
            charUI.PlayTriggerVFX(triggerState);
        }

        yield break;
    }

    /// <summary>
    /// Exits when the given character is null, destroyed or without a spawn point, or when this
    /// character has no spawn point. Otherwise it awaits each spawn modifier in turn and then the
    /// post-spawn status effect stage, using default parameters.
    /// </summary>
    public IEnumerator OnThisCharacterSpawned(CharacterState thisCharacter, ICoreGameManagers coreGameManagers)
    {
        AssertNotDestroyed(DestroyedState.InRemoveList);

        if (thisCharacter == null || thisCharacter.IsDestroyed || thisCharacter.GetSpawnPoint(false) == null)
        {
            yield break;
        }

        if (GetSpawnPoint(false) == null)
        {
            yield break;
        }

        foreach (IRoomStateSpawnModifier statusEffectSpawnModifier in GetRoomStateModifiers<IRoomStateSpawnModifier>())
        {
            yield return statusEffectSpawnModifier.OnThisCharacterSpawned(thisCharacter, coreGameManagers);
        }

        StatusEffectState.InputTriggerParams inputStatusParams = new StatusEffectState.InputTriggerParams();
        StatusEffectState.OutputTriggerParams outputParams = new StatusEffectState.OutputTriggerParams();
        yield return statusEffectManager.TriggerStatusEffectOnUnit(StatusEffectData.TriggerStage.OnPostSpawn, this, inputStatusParams, outputParams);
    }

    /// <summary>
    /// Spawn modifiers run only when the other character is in the same room as this one. Unlike
    /// OnThisCharacterSpawned, no status effect stage follows.
    /// </summary>
    public IEnumerator OnOtherCharacterSpawned(CharacterState otherCharacter, ICoreGameManagers coreGameManagers)
    {
        AssertNotDestroyed(DestroyedState.InRemoveList);

        if (otherCharacter == null || otherCharacter.IsDestroyed || otherCharacter.GetSpawnPoint(false) == null)
        {
            yield break;
        }

        if (GetSpawnPoint(false) == null)
        {
            yield break;
        }

        if (otherCharacter.GetCurrentRoom(false) == GetCurrentRoom(false))
        {
            foreach (IRoomStateSpawnModifier statusEffectSpawnModifier in GetRoomStateModifiers<IRoomStateSpawnModifier>())
            {
                yield return statusEffectSpawnModifier.OnOtherCharacterSpawned(otherCharacter, coreGameManagers);
            }
        }
    }

    /// <summary>
    /// When this character can destroy rooms and the old spawn point belongs to a room, that room
    /// is selected and the attack animation is awaited to completion. The relentless VFX is updated
    /// for the new spawn point in either case.
    /// </summary>
    public IEnumerator OnCharacterAscend(BalanceData.AnimationTimingData timingData, SpawnPoint oldSpawnPoint, SpawnPoint newSpawnPoint, RoomUI roomUI)
    {
        AssertNotDestroyed(DestroyedState.InRemoveList);

        if (CanDestroyRoom() && oldSpawnPoint != null && oldSpawnPoint.GetRoomOwner() != null)
        {
            yield return roomUI.SetSelectedRoom(oldSpawnPoint.GetRoomOwner().GetRoomIndex());
            yield return DoAttackAnimation(timingData, holdTillAnimCompletes: true);
        }

        UpdateRoomRelentlessVfx(newSpawnPoint);
    }
}
