/*
 * Tracks a character's status effects as stack counts in PrimaryStateInformation.statusEffects,
 * keyed by lowercased id, and ties them into combat, rooms and UI. AddStatusEffect runs the
 * requested stack count through source-card traits, duality doubling, the current room and relics
 * before storing it. It then notifies the UI, sound, run statistics and signals, and queues combat
 * triggers. RemoveStatusEffect follows the same path in reverse. Before the main-scene-only
 * managers are initialized, both methods only adjust the stored count. The rest covers spawn
 * sequencing, position within a room, anchors, trigger fire counts and whether info overlays are
 * shown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LansaLix;
using LansaLix.Audio;
using LansaLix.Loading;

public sealed partial class CharacterState : MonoBehaviour, IHasWeakRef<CharacterState> {
    /// <summary>
    /// Coroutine for the relentless room-destroy attack. It starts the UI attack animation with the
    /// windup and attack durations, plays the prep sound, and waits out the windup. The attack
    /// sound and a small camera shake then mark the moment of impact.
    /// </summary>
    public IEnumerator DoAttackAnimation(BalanceData.AnimationTimingData timingData, bool holdTillAnimCompletes = true) {
        GetCharacterUI().DoAttackAnimation(
            GetFacing(),
            timingData.relentlessEnemyRoomDestroyWindup,
            timingData.relentlessEnemyRoomDestroyAttackDuration,
            CharacterState.MovementActionType.DestroyRoom,
            null,
            CharacterUI.Anim.Attack
        );

        PlayCharacterSound("Combat_AttackPrep");

        // The wait comes before the impact sound and shake so that they line up with the end of
        // the windup instead of firing when the animation starts.
        yield return CoreUtil.WaitForSecondsOrBreak(timingData.relentlessEnemyRoomDestroyWindup);

        soundManager.PlaySfx("Combat_Attack");
        gameCamera.DoDamageShake(preferencesManager.CameraShakeEnabled, CharacterState.DamageShake.Small);

        // With false, the coroutine ends right after the impact, so the caller can move on while
        // the attack animation is still playing.
        if (holdTillAnimCompletes) {
            yield return CoreUtil.WaitForSecondsOrBreak(timingData.relentlessEnemyRoomDestroyAttackDuration);
        }
    }

    /// <summary>
    /// Room destruction depends only on having at least one "relentless" stack; HasStatusEffect
    /// treats an entry with a count of zero as absent.
    /// </summary>
    public bool CanDestroyRoom() {
        AssertNotDestroyed();

        return HasStatusEffect("relentless");
    }

    /// <summary>
    /// Only heroes with "relentless" refresh the room vfx; for anyone else the call changes
    /// nothing. Passing a spawn point lets a caller highlight a destination room; without one, the
    /// current spawn point is looked up with GetSpawnPoint(false).
    /// </summary>
    public void UpdateRoomRelentlessVfx(SpawnPoint spawnPointNext = null) {
        AssertNotDestroyed();

        if (GetTeamType() == Team.Type.Heroes && HasStatusEffect("relentless")) {
            spawnPointNext = spawnPointNext ?? GetSpawnPoint(false);

            // A dead character passes null, so ShowRoomRelentlessVfx receives no room owner.
            if (IsDead) spawnPointNext = null; // can no longer destroy rooms

            roomManager.ShowRoomRelentlessVfx(spawnPointNext?.GetRoomOwner());
        }
    }

    /// <summary>
    /// Deactivates the previous anchor before storing the new one. A null anchor just detaches, and
    /// the callback is then never invoked. When animating, the character moves to the anchor over
    /// 0.5 s after a 0.2 s delay, and SetWorldPosition receives the callback. Otherwise the
    /// character snaps into place and the callback runs at once.
    /// </summary>
    public void AttachToAnchor(BossAnchor anchor, bool animate = true, Action characterReachedAnchor = null) {
        AssertNotDestroyed();

        if (this.anchor != null) this.anchor.DeactivateAnchor();
        this.anchor = anchor;

        if (anchor != null) {
            if (animate) {
                var worldData = new WorldMovementData();
                worldData.Reset(willAnim: true);
                worldData.position = anchor.GetAnchorPosition();
                worldData.animationTime = 0.5f;
                worldData.delay = 0.2f;
                SetWorldPosition(worldData, characterReachedAnchor);
            } else {
                transform.position = anchor.GetAnchorPosition();
                characterReachedAnchor?.Invoke();
            }
        }

        UpdateCharacterStateUI();
    }

    /// <summary>
    /// A hero fires a trigger once unless it has both equipment with the trigger upgrade and a
    /// relic trigger-count modifier; lacking either one returns 1. Otherwise the count is 1 plus
    /// the room bonus plus the relic modifier. For example, a room bonus of 1 and a relic modifier
    /// of 1 give 3.
    /// </summary>
    public int GetTriggerFireCount(CharacterTriggerData.Trigger trigger, CharacterTriggerState triggerStateContext = null) {
        AssertNotDestroyed();

        if(GetTeamType() == Team.Type.Heroes && (!GetHasEquipmentWithTriggerUpgrade(trigger) || !relicManager.HasTriggerCountModifierRelicEffect(trigger, Team.Type.Heroes))) {
            return 1;
        }

        // The context is matched by reference against this character's own triggers. A context
        // that isn't in the list is ignored, and the count modifiers still apply.
        if (triggerStateContext != null) {
            foreach (var triggerState in triggers) {
                if (triggerState == triggerStateContext) {
                    if (triggerState.isNoCountModifiersAllowed) {
                        return 1;
                    }
                    break;
                }
            }
        }

        var bonus = 0;
        // The room bonus comes only from the current spawn point's room; with no spawn point or no
        // room owner it stays 0.
        if(PrimaryStateInformation.spawnPoint != null) {
            var roomState = PrimaryStateInformation.spawnPoint.GetRoomOwner();
            if (roomState != null) {
                bonus = roomState.GetRoomStateTriggerCountModification(trigger, this);
            }
        }

        int modifier = relicManager.GetTriggerFireCountModifier(trigger);

        return 1+bonus+modifier;
    }

    /// <summary>
    /// Works out a room index and hands the effects to combatManager.ApplyEffects with this
    /// character as the source. Enchanters default to room 0 and others to -1. The current room is
    /// used when it exists; otherwise the room of the last known spawn point is used.
    /// </summary>
    IEnumerator ApplyEffects(List<CardEffectState> effects, CharacterState overrideTargetCharacter, CharacterState dyingCharacter, bool isFromHiddenTrigger, CombatManager.ApplyEffectsAction onEffectsFired = null, int fireCount = 1) {
        AssertNotDestroyed();

        var roomIndex = IsEnchanter ? 0 : -1;
        var roomSpawnPoint = GetSpawnPoint();
        RoomState room = roomSpawnPoint?.GetRoomOwner();
        if(roomSpawnPoint != null && room != null) {
            roomIndex = room.GetRoomIndex();
        } else if ( PrimaryStateInformation.lastKnownSpawnPoint != null ) {
            roomIndex = PrimaryStateInformation.lastKnownSpawnPoint.GetRoomOwner().GetRoomIndex();
        }

        // The combat manager calls this later while the coroutine runs, and the character may be
        // destroyed by then, so both the animation and the vfx are skipped in that case. Room is
        // the one captured above, which is null when the last-known fallback was used.
        var applyEffectsVfx = new CombatManager.ApplyPreEffectsVfxAction((CardEffectState effectState, CardEffectParams cardEffectParams) => {
            if ( !IsDestroyed ) {
                charUI.DoExecuteActionAnimation(effectState.GetSourceCardEffectData().GetAnimToPlay());
                effectState.PlayEffectVfx(cardEffectParams, allGameManagers.GetCoreManagers(), room, vfxManager, PreviewMode);
            }
        });

        yield return combatManager.ApplyEffects(effects, roomIndex, GetSpawnerCard(), false, null, this, null, true, applyEffectsVfx, onEffectsFired, false, null, dyingCharacter, fireCount, overrideTargetCharacter, false, CardTriggerType.OnDiscard, null, isFromHiddenTrigger);
    }

    /// <summary>
    /// Shorthand for the full overload with defaultAddStatusEffectParams; allowDualism stays true.
    /// </summary>
    public void AddStatusEffect(
        string statusId, 
        int numStacks = 1, 
        CharacterState triggeredByCharacter = null, 
        bool allowModification = true, 
        bool isFromHiddenTrigger = false
    ) {
        AddStatusEffect(statusId, numStacks, defaultAddStatusEffectParams, triggeredByCharacter, allowModification, isFromHiddenTrigger);
    }

    /// <summary>
    /// Modifiers apply in a fixed order: trait deltas, duality doubling, room delta, relic
    /// replacement, relic multiplier, relic adder. Example: 2 stacks, trait +1 = 3, doubled = 6,
    /// room +1 = 7, then the relics. Because doubling follows the trait step, trait bonuses are
    /// doubled too. With allowModification false, only the relic multiplier and adder still apply.
    /// </summary>
    public void AddStatusEffect(
        string statusId, 
        int numStacks, 
        AddStatusEffectParams addStatusEffectParams, 
        CharacterState triggeredByCharacter = null, 
        bool allowModification = true, 
        bool isFromHiddenTrigger = false,
        bool allowDualism = true
    ) {
        AssertNotDestroyed();

        if (addStatusEffectParams == null) addStatusEffectParams = defaultAddStatusEffectParams;

        // An immune target gets a notification, except when isPyreHeart is set, and nothing is
        // stored. overrideImmunity skips the check entirely.
        if (!addStatusEffectParams.overrideImmunity && IsImmune(statusId)) {
            if ( !isPyreHeart ) ShowNotification("StatusEffectImmuneState_Notification".Localize(), PopupNotificationUI.Source.General ,addStatusEffectParams.sourceRelicState);
            return;
        }
        // Immunity is tested before the id is lowercased; immunities are compared ignoring case,
        // so an id passed in a different case than it was registered with still matches.
        statusId = statusId.ToLowerInvariant();

        // Before the main-scene-only managers exist, stacks are added raw: no modifiers, UI,
        // sound, signals, statistics or triggers.
        if ( !allGameManagers.AreMainSceneOnlyManagersInitialized() ) {
            if (!PrimaryStateInformation.statusEffects.TryGetValue(statusId, out var entry)) {
                entry = new StatusEffectStack(statusEffectManager.Create(statusId, this), 0);
                PrimaryStateInformation.statusEffects.Add(statusId, entry);
            }
            entry.Count += numStacks;
            return;
        }

        if(addStatusEffectParams.sourceCardState != null && allowModification) {
            // Each trait returns a delta and sees the running total, so a later trait sees what
            // earlier ones added.
            foreach (var trait in addStatusEffectParams.sourceCardState.GetTraitStates()) {
                numStacks += trait.OnStatusEffectApplied(this, addStatusEffectParams.sourceCardState, allGameManagers.GetCoreManagers(), statusId, numStacks);
            }
        }

        // Doubling needs a triggering character with duality, an effect that duality affects, a
        // non-hidden trigger, and both allowModification and allowDualism set.
        if (allowModification 
            && !isFromHiddenTrigger 
            && triggeredByCharacter != null 
            && CharacterHasDuality(triggeredByCharacter) 
            && IsStatusEffectedByDuality(statusId)
            && allowDualism) {
            numStacks *= 2;
        }

        // The room comes from the current room index, not the last known one. Without a room, the
        // room modifier and OnStatusEffectAppliedModification are both skipped.
        var room = roomManager.GetRoom(GetCurrentRoomIndex());
        if (room != null && allowModification) {
            numStacks += room.GetRoomStateModifiedStatusEffectCount(this, statusId, allGameManagers.GetCoreManagers());
        }

        var data = new StatusEffectStackData();
        data.statusId = statusId;
        data.count = numStacks;
        if (allowModification) {
            // The relic result replaces numStacks outright rather than being added to it.
            numStacks = relicManager.GetStatusEffectStacksModifiedByRelics(data, this, addStatusEffectParams.fromEffectType);
        }

        // The multiplier runs before the adder, so 3 stacks with x2 and +1 give 7, not 8. Both run
        // even when allowModification is false.
        relicManager.OnStatusEffectAddedApplyMultiplier(this, statusId, ref numStacks, addStatusEffectParams.relicEffects, addStatusEffectParams.fromEffectType);
        relicManager.OnStatusEffectAddedApplyAdder(this, statusId, ref numStacks, addStatusEffectParams.relicEffects, addStatusEffectParams.fromEffectType);

        // A missing entry is created at zero. Removal later lowers Count but never deletes the
        // key, so entries stay in the dictionary.
        if (!PrimaryStateInformation.statusEffects.TryGetValue(statusId, out var stack)) {
            stack = new StatusEffectStack(statusEffectManager.Create(statusId, this), 0);
            PrimaryStateInformation.statusEffects.Add(statusId, stack);
        }

        var origCount = stack.Count;
        stack.Count += numStacks;

        // The delta is measured from the stored Count. If the modifiers left numStacks at zero or
        // below, none of the block below runs, but the applied notifications and queued triggers
        // further down still happen.
        var stackDelta = stack.Count - origCount;

        if (stackDelta > 0) {
            // The synergize tally adds up numStacks across applications until
            // ClearStatusStacksForSynergize zeroes it.
            if (!PrimaryStateInformation.synergizeStatusEffects.ContainsKey(statusId)) {
                PrimaryStateInformation.synergizeStatusEffects[statusId] = 0;
            }

            PrimaryStateInformation.synergizeStatusEffects[statusId] += numStacks;

            stack.State.OnStacksAdded(this, stackDelta, addStatusEffectParams, allGameManagers.GetCoreManagers());

            // The UI call is skipped when GameObjectUtil.OrNull yields null for charUI.
            GameObjectUtil.OrNull(charUI)?.AddStatusEffect(this, stack, stackDelta, popupNotificationManager, addStatusEffectParams.spawnEffect, addStatusEffectParams.sourceRelicState);

            // Preview mode skips sound, statistics and the changed signal. Dirty marking and the
            // room callback below still run.
            if ( !PreviewMode ) {
                soundManager.PlaySfx(stack.State.GetAppliedSfxName());

                bool sinSource = addStatusEffectParams.sourceRelicState?.FromSin ?? false;
                bool covenantSource = addStatusEffectParams.sourceRelicState?.FromCovenant ?? false;
                bool unitAbilitySource = addStatusEffectParams.sourceCardState?.IsUnitAbility() ?? false;
                bool junkAbilitySource = addStatusEffectParams.sourceCardState?.GetCardType() == CardType.Junk;

                // Run statistics count only stacks that count as enemy-applied: the target is a
                // Monsters-team character or a source card is present. Stacks from heroes, spawn
                // effects, sins, covenants, unit abilities, Junk cards, the pyre heart and hidden
                // effects are excluded.
                bool applierIsEnemy = GetTeamType() == Team.Type.Monsters || addStatusEffectParams.sourceCardState != null;
                StatusEffectData statusEffectData = statusEffectManager.GetStatusEffectDataById(statusId, true);
                if (!addStatusEffectParams.sourceIsHero && !addStatusEffectParams.spawnEffect &&
                     !sinSource && !covenantSource && !unitAbilitySource && !junkAbilitySource &&
                     applierIsEnemy && !IsPyreHeart() && !statusEffectData.IsHidden()) {
                    saveManager.IncrementRunStat(RunStat.StatType.StatusEffectApplied, stackDelta, statusId);
                    saveManager.IncrementRunStat(RunStat.StatType.StatusEffectsAppliedTotal, stackDelta);
                    saveManager.IncrementTrackedValueDebuffsApplied(stackDelta, statusId);
                }

                if (addStatusEffectParams.sourceCardState != null) {
                    allGameManagers.GetCardStatistics().IncrementStat(addStatusEffectParams.sourceCardState, CardStatistics.TrackedValueType.AnyStatusEffectStacksAdded, stackDelta);
                }

                PrimaryStateInformation.statusEffectChangedSignal.Dispatch(statusId, stack.Count);
            }

            // statusEffectsDirtied is a list, so the Contains check keeps each id in it once.
            if (!_primaryStateInformation.statusEffectsDirtied.Contains(statusId)) {
                _primaryStateInformation.statusEffectsDirtied.Add(statusId);
            }

            if (room != null) {
                room.OnStatusEffectAppliedModification(this, statusId, addStatusEffectParams, allGameManagers.GetCoreManagers());
            }
        }

        var charManager = GetCharacterManager();
        if( charManager != null) {
            charManager.SendStatusEffectAppliedNotifications(this, stack.State, addStatusEffectParams.spawnEffect);
        }

        // Triggers are only queued here, not run. OnStatusEffectChanged carries the id, the new
        // count and the delta. The literal ids below are compared with the lowercased id, so they
        // must be written in lowercase.
        if (combatManager != null) {
            combatManager.QueueTrigger(this, CharacterTriggerData.Trigger.OnStatusEffectChanged, fireTriggersData: new FireTriggersData { paramString = statusId, paramInt = stack.Count, paramInt2 = stackDelta });

            if (statusId == "armor") {
                combatManager.QueueTrigger(this, CharacterTriggerData.Trigger.OnArmorAdded);
            }

            if (statusId == "pyregel") {
                combatManager.QueueTrigger(this, CharacterTriggerData.Trigger.OnPyregelAdded);
            }

            if (statusId == "cooldown") {
                // "cooldown" makes a unit ability unavailable only on the step from zero or less
                // to above zero, so adding to an existing cooldown queues nothing.
                if(HasUnitAbility() && origCount <= 0 && stack.Count > 0) {
                    combatManager.QueueTrigger(this, CharacterTriggerData.Trigger.OnUnitAbilityUnavailable);
                    if (!PreviewMode) {
                        combatManager.characterAbilityUnavailableSignal?.Dispatch(this);
                    }
                }
            }

            if (statusId == "valor") {
                combatManager.QueueTrigger(this, CharacterTriggerData.Trigger.OnValiant, fireTriggersData: new FireTriggersData { paramInt = stack.Count });
            }

            if(statusId == "horde") {
                combatManager.QueueTrigger(this, CharacterTriggerData.Trigger.OnTroopAdded, fireTriggersData: new FireTriggersData { paramInt = stack.Count, paramInt2 = stackDelta });
            }

            if (statusId == "silenced") {
                combatManager.QueueTrigger(this, CharacterTriggerData.Trigger.OnSilence);
            }

            // OnNewStatusEffectAdded needs an entry that held no stacks before this call and that
            // is neither hidden nor in the Persistent display category.
            if (origCount == 0 && !stack.State.IsHidden() && stack.State.GetDisplayCategory() != StatusEffectData.DisplayCategory.Persistent) {
                combatManager.QueueTrigger(this, CharacterTriggerData.Trigger.OnNewStatusEffectAdded);
            }

            // Changes to silence or mute can alter which enchantments apply, so room enchantments
            // are refreshed.
            if (statusId == "silenced" || statusId == "muted") {
                roomManager.UpdateEnchantments();
            }
        }
    }

    /// <summary>
    /// By default every stack is removed, using RemoveAllStatusEffectsFlag.
    /// </summary>
    public void RemoveStatusEffect(string statusId, int numStacks = RemoveAllStatusEffectsFlag, bool allowModification=true) {
        RemoveStatusEffect(statusId, numStacks, defaultRemoveStatusEffectParams, allowModification);
    }

    /// <summary>
    /// Mirrors AddStatusEffect with removal-side relic and trait hooks. Unlike adding, there is no
    /// immunity check, and the id is lowercased right away.
    /// </summary>
    public void RemoveStatusEffect(string statusId, int numStacks, RemoveStatusEffectParams removeParams, bool allowModification=true) {
        AssertNotDestroyed();

        statusId = statusId.ToLowerInvariant();

        if ( !allGameManagers.AreMainSceneOnlyManagersInitialized() ) {
            if (PrimaryStateInformation.statusEffects.ContainsKey(statusId)) {
                var entry = PrimaryStateInformation.statusEffects[statusId];
                // Before managers exist, the count is reduced by numStacks, or set to 0 for the
                // remove-all flag, without any hooks.
                if (numStacks != RemoveAllStatusEffectsFlag) entry.Count = PrimaryStateInformation.statusEffects[statusId].Count - numStacks;
                else entry.Count = 0;
            }
            return;
        }

        // Edit numStacks in the function.
        relicManager.ApplyStatusEffectRemoved(this, statusId, ref numStacks, removeParams);

        // Trait deltas are skipped for a remove-all request, since adding to the flag value would
        // no longer mean "all". The relic call above runs regardless of allowModification.
        if(numStacks != RemoveAllStatusEffectsFlag && allowModification && removeParams.sourceCardState != null) {
            foreach (var trait in removeParams.sourceCardState.GetTraitStates()) {
                numStacks += trait.OnStatusEffectRemoved(this, removeParams.sourceCardState, allGameManagers.GetCoreManagers(), statusId, numStacks);
            }
        }

        // An id the character never had ends the call here, after the relic and trait hooks have
        // already run.
        if (!PrimaryStateInformation.statusEffects.ContainsKey(statusId)) return;

        var statusEffect = PrimaryStateInformation.statusEffects[statusId];

        int oldCount = 0;

        // End-of-turn removal only marks the state. oldCount stays 0, so stackDelta is zero or
        // negative (a Count of 3 gives -3) and the method returns below without UI updates or
        // triggers.
        if (removeParams.removeAtEndOfTurn) {
            statusEffect.State.SetRemoveAtEndOfTurn(true);
        }
        else {
            oldCount = statusEffect.Count;
            // Example: Count 5 with numStacks 2 leaves 3 and gives stackDelta 2. The remove-all
            // flag sets Count to 0.
            if (numStacks != RemoveAllStatusEffectsFlag) {
                statusEffect.Count = PrimaryStateInformation.statusEffects[statusId].Count - numStacks;
            }
            else {
                statusEffect.Count = 0;
            }
        }

        var stackDelta = oldCount - statusEffect.Count;
        // Nothing is reported unless the count actually fell. That includes a numStacks pushed
        // negative by traits.
        if (stackDelta <= 0) return;

        statusEffect.State.OnStacksRemoved(this, stackDelta, allGameManagers.GetCoreManagers());

        if (!_primaryStateInformation.statusEffectsDirtied.Contains(statusId)) {
            _primaryStateInformation.statusEffectsDirtied.Add(statusId);
        }

        // A dead character's UI is not updated.
        if (!IsDead) {
            charUI.RemoveStatusEffect(this, statusEffect, stackDelta, popupNotificationManager, removeParams.sourceRelicState);
        }

        if (removeParams.showNotification && !IsDead) {
            // ShowStatusEffectIcon shows its vfx only while stacks remain, so removing the last
            // stack shows nothing.
            ShowStatusEffectIcon(statusId, statusEffect.Count <= 0);
        }

        if ( !PreviewMode ) {
            PrimaryStateInformation.statusEffectChangedSignal.Dispatch(statusId, statusEffect.Count);

            if(removeParams.sourceCardState != null) {
                allGameManagers.GetCardStatistics().IncrementStat(removeParams.sourceCardState, CardStatistics.TrackedValueType.AnyStatusEffectStacksRemoved, stackDelta);
            }

        }
        // The delta is sent negated, so listeners of OnStatusEffectChanged see removals as
        // negative values.
        combatManager.QueueTrigger(this, CharacterTriggerData.Trigger.OnStatusEffectChanged, fireTriggersData: new FireTriggersData { paramString = statusId, paramInt = statusEffect.Count, paramInt2 = -stackDelta });

        if (statusId == "cooldown") {
            // The unit ability becomes available only when "cooldown" drops from above zero to
            // zero or less.
            if(HasUnitAbility() && oldCount > 0 && statusEffect.Count <= 0) {
                combatManager.QueueTrigger(this, CharacterTriggerData.Trigger.OnUnitAbilityAvailable);
                if (!PreviewMode) {
                    combatManager.characterAbilityAvailableSignal?.Dispatch(this);
                }
            }
        }

        if(statusId == "horde") {
            combatManager.QueueTrigger(this, CharacterTriggerData.Trigger.OnTroopRemoved, fireTriggersData: new FireTriggersData { paramInt = statusEffect.Count, paramInt2 = stackDelta});
        }

        // OnSilenceLost fires only when the last "silenced" stack goes away, not on partial
        // removals.
        if(statusId == "silenced" && oldCount > 0 && statusEffect.Count <= 0) {
                combatManager.QueueTrigger(this, CharacterTriggerData.Trigger.OnSilenceLost);
        }

        if (statusId == "silenced" || statusId == "muted") {
            roomManager.UpdateEnchantments();
        }
    }

    /// <summary>
    /// Entries whose count is zero or less count as absent.
    /// </summary>
    public bool HasStatusEffect(string statusId) {
        AssertNotDestroyed();

        statusId = statusId.ToLowerInvariant();

        return PrimaryStateInformation.statusEffects.ContainsKey(statusId) && PrimaryStateInformation.statusEffects[statusId].Count > 0;
    }

    /// <summary>
    /// Unlike the other lookups, this does not lowercase the id; keys are stored lowercased, so
    /// callers must pass lowercase ids.
    /// </summary>
    public int GetStatusStacksForSynergize(string statusId) {
        if(PrimaryStateInformation.synergizeStatusEffects.ContainsKey(statusId)) {
            return PrimaryStateInformation.synergizeStatusEffects[statusId];
        } else {
            return 0;
        }
    }

    /// <summary>
    /// Copying the keys first lets the loop write through the indexer without enumerating the
    /// dictionary it modifies. Entries are reset to zero, not removed.
    /// </summary>
    public void ClearStatusStacksForSynergize() {
        var keyList = new List<string>(PrimaryStateInformation.synergizeStatusEffects.Keys);
        foreach(var key in keyList) {
            PrimaryStateInformation.synergizeStatusEffects[key] = 0;
        }
    }

    public bool HasShieldingStatusEffect() {
        AssertNotDestroyed();

        return HasStatusEffect("damage shield") || HasStatusEffect("spell shield");
    }

    public bool HasStealthyStatusEffect() {
        AssertNotDestroyed();

        return HasStatusEffect("stealth") || HasStatusEffect("untouchable");
    }

    /// <summary>
    /// A new immunity first strips every existing stack through RemoveStatusEffect with default
    /// params, so the removal hooks run. The id is stored as given, and IsImmune compares ignoring
    /// case.
    /// </summary>
    public void AddImmunity(string statusEffectId) {
        AssertNotDestroyed();

        if(statusEffectImmunities.Contains(statusEffectId)) {
            return;
        }

        RemoveStatusEffect(statusEffectId, RemoveAllStatusEffectsFlag);

        statusEffectImmunities.Add(statusEffectId);
    }

    public bool IsImmune(string statusEffectId) {
        AssertNotDestroyed();

        // Any stack of "immune" blocks every status effect, whatever the per-id list holds.
        if(HasStatusEffect("immune")) {
            return true;
        }

        if(statusEffectImmunities != null) {
            for(int i = 0; i < statusEffectImmunities.Count; i++) {
                if (statusEffectId.Equals(statusEffectImmunities[i], StringComparison.OrdinalIgnoreCase)) {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Returns null when the entry is missing or its count is zero or less.
    /// </summary>
    public StatusEffectState GetStatusEffect(string statusId) {
        AssertNotDestroyed();

        statusId = statusId.ToLowerInvariant();

        if (PrimaryStateInformation.statusEffects.TryGetValue(statusId, out var stack) && stack.Count > 0) {
            return stack.State;
        }

        return null;
    }

    /// <summary>
    /// Counts every dictionary entry in the category, including entries whose stacks have dropped
    /// to zero.
    /// </summary>
    public int GetNumberUniqueStatusEffectsInCategory(StatusEffectData.DisplayCategory inCategory) {
        AssertNotDestroyed();

        int count = 0;
        foreach (var pair in PrimaryStateInformation.statusEffects) {
            if (pair.Value.State.GetDisplayCategory() == inCategory) {
                count++;
            }
        }

        return count;
    }

    /// <summary>
    /// Returns the number of keys, which includes ids that were reduced to zero but never deleted.
    /// </summary>
    public int GetNumberUniqueStatusEffects() {
        AssertNotDestroyed();

        return PrimaryStateInformation.statusEffects.Count;
    }

    /// <summary>
    /// Speed is whatever the OnPreMovement status effect handlers write into outData.movementSpeed;
    /// if none write it, the field's default is returned.
    /// </summary>
    public int GetMovementSpeed() {
        AssertNotDestroyed();

        var inData = new StatusEffectState.InputTriggerParams {
            associatedCharacter = this
        };
        var outData = new StatusEffectState.OutputTriggerParams { };

        statusEffectManager.TestTriggerStatusEffects(StatusEffectData.TriggerStage.OnPreMovement, this, inData, outData);
        return outData.movementSpeed;
    }

    /// <summary>
    /// Runs the same OnPreMovement stage with visualOnly set, for display rather than to compute a
    /// value.
    /// </summary>
    public IEnumerator VisuallyTriggerMovementSpeed() {
        AssertNotDestroyed();

        var inData = new StatusEffectState.InputTriggerParams {
            associatedCharacter = this
        };
        var outData = new StatusEffectState.OutputTriggerParams { };

        yield return statusEffectManager.TriggerStatusEffectOnUnit(StatusEffectData.TriggerStage.OnPreMovement, this, inData, outData, visualOnly: true);
    }

    public IEnumerator PostCombat(BalanceData.TimingData timingData, RoomUI roomUI) {
        AssertNotDestroyed();

        yield return RunPostCombatStatusEffects(timingData, roomUI);
    }

    public IEnumerator AlmostPostRoomCombat(BalanceData.TimingData timingData) {
        yield return RunAlmostPostRoomCombatStatusEffects(timingData);
    }

    public IEnumerator PostRoomCombat(BalanceData.TimingData timingData) {
        yield return RunPostRoomCombatStatusEffects(timingData);
    }

    public IEnumerator EndTurn() {
        yield break;
    }

    /// <summary>
    /// Fills a pooled list with same-team characters in the room's order; the list goes back to the
    /// pool when the using block ends. An empty list gives false.
    /// </summary>
    public bool IsInFrontOfRoom() {
        var room = roomManager.GetRoom(GetCurrentRoomIndex());
        using (GenericPools.GetList<CharacterState>(out var characters)) {
            room.AddCharactersToList(characters, GetTeamType());

            return characters.Count != 0 && this == characters[0];
        }
    }

    public bool IsInBackOfRoom() {
        var room = roomManager.GetRoom(GetCurrentRoomIndex());
        using (GenericPools.GetList<CharacterState>(out var characters)) {
            room.AddCharactersToList(characters, GetTeamType());

            // LastIndexOf is compared with the final index, so the character must occupy the last
            // slot.
            return characters.Count != 0 && characters.LastIndexOf(this) == (characters.Count - 1);
        }
    }

    public void ShowStatusEffectIcon(string statusID, bool removed = false) {
        AssertNotDestroyed();

        if (PreviewMode) return;
        if (HasStatusEffect(statusID) && charUI != null) {
            charUI.ShowStatusEffectTriggeredVFX(this, GetStatusEffect(statusID));
        }
    }

    public CharacterUI GetCharacterUI() {
        AssertNotDestroyed();

        return charUI;
    }

    public void SetAdditionalInformationHidden(bool setHidden) {
        AssertNotDestroyed();

        additionalInfoHidden = setHidden;
        UpdateCharacterStateUI();
    }

    public bool GetStatsDisplayEnabled() {
        AssertNotDestroyed();

        return ShouldShowInfo();
    }

    public bool GetStatusIconsInfoEnabled() {
        AssertNotDestroyed();

        return ShouldShowInfo();
    }

    /// <summary>
    /// Overlays show only when the character's room is selected and SetAdditionalInformationHidden
    /// has not hidden them.
    /// </summary>
    bool ShouldShowInfo() {
        AssertNotDestroyed();

        var selected = false;

        var spawnPoint = GetSpawnPoint();
        if (spawnPoint != null && spawnPoint.GetRoomOwner() != null) {
            selected = spawnPoint.GetRoomOwner().GetSelected();
        }

        return !additionalInfoHidden && selected;
    }

    bool DoesCharacterOrEquipmentHaveTrait<T>() where T : CardTraitState {
        // Checks the spawner card's permanent traits, then its temporary traits, then each piece
        // of equipment. A null spawner card counts as having neither kind of trait.
        return (spawnerCard?.HasTrait(typeof(T)) ?? false) || (spawnerCard?.HasTemporaryTrait(typeof(T)) ?? false) || GetEquipment().Exists( (CardState eq) => { return eq.HasTrait(typeof(T)); } );
    }

    /// <summary>
    /// Spawn order: train room attachments, enchantments, added notifications, the enchanter check,
    /// then the OnSpawn and OnUnscaledSpawn triggers. OnSpawnNotFromCard follows only when no card
    /// spawned the character, and TryCapacityFtue runs last. The enchanter check comes before the
    /// triggers so IsEnchanter is set when they run.
    /// </summary>
    public IEnumerator OnSpawn(CardState fromCard = null) {
        AssertNotDestroyed();

        yield return roomManager.UpdateTrainRoomAttachments();

        roomManager.UpdateEnchantments();

        yield return GetCharacterManager().SendAddedNotifications(this, fromCard);

        OnSpawnedCheckIfEnchanter();

        yield return combatManager.QueueAndRunTrigger(this, CharacterTriggerData.Trigger.OnSpawn);
        yield return combatManager.QueueAndRunTrigger(this, CharacterTriggerData.Trigger.OnUnscaledSpawn);

        if(fromCard == null) {
            yield return combatManager.QueueAndRunTrigger(this, CharacterTriggerData.Trigger.OnSpawnNotFromCard);
        }

        yield return combatManager.TryCapacityFtue();
    }

    public IEnumerator OnSpawnCovenantEffects(CardState fromCard) {
        AssertNotDestroyed();

        yield return relicManager.CharacterAdded(this, fromCard, true);
    }

    /// <summary>
    /// Any trigger effect that implements ICardEffectEnchant marks the character as an enchanter
    /// and is given this character. Nothing here sets IsEnchanter back to false.
    /// </summary>
    void OnSpawnedCheckIfEnchanter() {
        AssertNotDestroyed();

        foreach (var triggerState in triggers) {
            foreach (var effect in triggerState.GetEffects()) {
                if (effect.GetCardEffect() is ICardEffectEnchant enchantEffect) {
                    IsEnchanter = true;
                    enchantEffect.SetEnchanterCharacter(this, allGameManagers.GetCoreManagers());
                }
            }
        }
    }

    public void SetVisible(bool setVisible) {
        AssertNotDestroyed();

        if (PreviewMode) return;
        charUI.SetVisible(setVisible);
    }

    /// <summary>
    /// Uses only the current spawn point, never the last known one, and returns -1 when there is no
    /// spawn point or room owner.
    /// </summary>
    public int GetCurrentRoomIndex() {
        AssertNotDestroyed();
        if (PrimaryStateInformation.spawnPoint == null || PrimaryStateInformation.spawnPoint.GetRoomOwner() == null) {
            return -1;
        }
        else {
            return PrimaryStateInformation.spawnPoint.GetRoomOwner().GetRoomIndex();
        }
    }

    /// <summary>
    /// With allowLastKnownRoom, a character without a current spawn point can still report its last
    /// room.
    /// </summary>
    public RoomState GetCurrentRoom(bool allowLastKnownRoom = false) {
        var spawnPoint = GetSpawnPoint(allowLastKnownRoom);
        if(spawnPoint == null) {
            return null;
        }

        return spawnPoint.GetRoomOwner();
    }

    public CombatManager GetCombatManager() {
        AssertNotDestroyed();
        return combatManager;
    }

    public SaveManager GetSaveManager() {
        AssertNotDestroyed();
        return saveManager;
    }

    public bool IsRoomAtCharacterUICapacity() {
        AssertNotDestroyed();

        // Returns false when there is no spawn point or room owner, or when GameObjectUtil.OrNull
        // yields null.
        return GameObjectUtil.OrNull(GetSpawnPoint()?.GetRoomOwner())?.AtCharacterUICapacity(teamType) ?? false;
    }

    /// <summary>
    /// Drops every listener on the death, removal, HP and status-changed signals, including
    /// listeners added by other code.
    /// </summary>
    void RemoveSignals() {
        PrimaryStateInformation.deathSignal.RemoveAllListeners();
        PrimaryStateInformation.characterRemovedSignal.RemoveAllListeners();
        PrimaryStateInformation.hpChangedSignal.RemoveAllListeners();
        PrimaryStateInformation.statusEffectChangedSignal.RemoveAllListeners();
    }
}
