/*
 * Holds a combat unit's spawn-point placement, stat reads, lifecycle flags, equipment handling and
 * unit ability, most of it read from and written to PrimaryStateInformation. Attack reads stack
 * base attack, damage buffs, room modifiers and relic bonuses, and the "equalizer" status
 * overrides all of them. Equipment enters through AddEquipment, or through SetupGraftedEquipment
 * for grafted cards, and leaves through RemoveEquipment, which undoes each upgrade the card
 * carries. The equipment and ability methods are coroutines, so callers must yield them for their
 * steps to finish in order. Most members call AssertNotDestroyed before touching state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LansaLix;
using LansaLix.Logging;

public sealed partial class CharacterState : MonoBehaviour, IHasWeakRef<CharacterState>
{
    /// <summary>
    /// Fills a pooled list with the character UI's positions for the location and returns the first
    /// one. When the UI reports none, it returns false and sets the position to Vector3.zero. The
    /// finally block hands the pooled list back on every exit path, including the early return.
    /// </summary>
    public bool GetFirstVFXPosition(VfxAtLoc.Location location, out Vector3 vfxPos)
    {
        AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
        var list = GenericPools.GetList(out List<Vector3> vfxPositions);
        try
        {
            this.GetCharacterUI().GetVfxPositions(vfxPositions, location);
            if (vfxPositions.Count > 0)
            {
                vfxPos = vfxPositions[0];
                return true;
            }

            vfxPos = Vector3.zero;
            return false;
        }
        finally
        {
            list.Dispose();
        }
    }

    /// <summary>
    /// Without an anchor this does nothing. Showing activates the anchor in Normal selection mode
    /// and returns; hiding deactivates it.
    /// </summary>
    public void ShowCharacter(bool show)
    {
        AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
        if (this.anchor != null)
        {
            if (show)
            {
                this.anchor.ActivateAnchor(RoomState.SelectionMode.Normal);
                return;
            }
            this.anchor.DeactivateAnchor();
        }
    }

    /// <summary>
    /// Saves the current spawn point so GetSpawnPoint can still report it for a unit at 0 HP or
    /// less. It has to run before the spawn point is cleared, or the saved value would already be
    /// null.
    /// </summary>
    public void SetLastKnownSpawnPoint()
    {
        this.PrimaryStateInformation.lastKnownSpawnPoint = this.PrimaryStateInformation.spawnPoint;
    }

    public void SetSpawnPoint(SpawnPoint setSpawnPoint, bool animate = false, bool setPosition = true, Action onCharacterReachedPoint = null, float delay = 0f)
    {
        AssertNotDestroyed(setSpawnPoint != null ? CharacterState.DestroyedState.BeginDestroy : CharacterState.DestroyedState.Destroyed);
        if (setSpawnPoint != null)
        {
            AssertNotDestroyed(CharacterState.DestroyedState.BeginDestroy);
        }
        // In preview mode or with temporary previews on, animation and movement are both turned
        // off, so only the spawn-point bookkeeping and UI refresh happen.
        bool block = this.PreviewMode || this.TemporaryPreviewsEnabled;
        animate = (block ? false : animate);
        setPosition = (block ? false : setPosition);

        // A destroyed character that has no spawn point is not placed on a new one. Passing null
        // still goes ahead and clears the point.
        if (IsDestroyed && this.PrimaryStateInformation.spawnPoint == null && setSpawnPoint != null)
        {
            return;
        }

        CharacterState.WorldMovementData worldMovementData = default(CharacterState.WorldMovementData);
        worldMovementData.Reset(true);
        worldMovementData.delay = delay;

        // Remembers the previous point so the manager can be told about the change at the end.
        SpawnPoint spawnPoint = this.PrimaryStateInformation.spawnPoint;

        // The old point's back-reference is cleared only if it still names this character, so a
        // point already taken by another character keeps that occupant.
        if (this.PrimaryStateInformation.spawnPoint != null && this.PrimaryStateInformation.spawnPoint.GetCharacterState() == this)
        {
            this.PrimaryStateInformation.spawnPoint.SetCharacterState(null);
        }
        this.PrimaryStateInformation.spawnPoint = setSpawnPoint;

        if (this.PrimaryStateInformation.spawnPoint != null)
        {
            this.PrimaryStateInformation.spawnPoint.SetCharacterState(this);
            base.transform.SetParent(this.PrimaryStateInformation.spawnPoint.GetParent());

            // On the animated path the callback runs from SetWorldPosition's completion delegate.
            // With animate on and setPosition off, nothing moves and the callback is not invoked.
            if (animate)
            {
                if (setPosition)
                {
                    worldMovementData.position = this.PrimaryStateInformation.spawnPoint.GetPosition();
                    worldMovementData.animationTime = ActiveTiming.MovementTime;
                    SetWorldPosition(worldMovementData, delegate ()
                    {
                        onCharacterReachedPoint?.Invoke();
                    }, true);
                }
            }
            else
            {
                // On the non-animated path the position snaps immediately when requested. The
                // callback then runs synchronously, even if setPosition was false.
                if (setPosition)
                {
                    worldMovementData.position = this.PrimaryStateInformation.spawnPoint.GetPosition();
                    worldMovementData.animate = false;
                    SetWorldPosition(worldMovementData, null, true);
                }
                onCharacterReachedPoint?.Invoke();
            }
            UpdateCharacterStateUI();
        }

        // The notification fires for any change of reference, including to or from null. Clearing
        // to null skips the placement and UI steps but still reaches this point.
        if (spawnPoint != PrimaryStateInformation.spawnPoint)
        {
            characterManager.OnSpawnPointChanged(this, spawnPoint, PrimaryStateInformation.spawnPoint);
        }
    }

    public CharacterData GetSourceCharacterData()
    {
        AssertNotDestroyed(CharacterState.DestroyedState.Destroyed);
        return this.characterData;
    }

    public CharacterData GetOriginalCharacterData()
    {
        return this.originalCharacterData;
    }
    /// <summary>
    /// With allowLastKnownSpawnPoint and HP of 0 or less, the saved last-known point wins, falling
    /// back to the current one when none was saved. For example, a dead unit whose spawnPoint was
    /// cleared to null but whose last-known point was stored gets the stored point back.
    /// </summary>
    public SpawnPoint GetSpawnPoint(bool allowLastKnownSpawnPoint = false)
    {
        AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
        SpawnPoint result = this.PrimaryStateInformation.spawnPoint;
        if (allowLastKnownSpawnPoint && this.GetHP() <= 0)
        {
            result = (this.PrimaryStateInformation.lastKnownSpawnPoint ?? result);
        }
        return result;
    }

    public BossState GetBossState()
    {
        AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
        return this.bossState;
    }

    private void SetSpawnerCard(CardState setCard)
    {
        AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
        this.spawnerCard = setCard;
    }

    public CardState GetSpawnerCard()
    {
        return this.spawnerCard;
    }

    public CharacterDeathVFX.Type GetDeathType()
    {
        return this.deathType;
    }

    public bool IsOuterTrainBoss()
    {
        return this.isOuterTrainBoss;
    }

    /// <summary>
    /// Also strips the UI's persistent VFX. Afterwards IsBoss returns true.
    /// </summary>
    public void MarkTrueFinalBoss()
    {
        isTrueFinalBoss = true;
        GetCharacterUI().RemoveAllPersistentVFX();
    }
    
    public bool IsTrueFinalBoss()
    {
        return this.isTrueFinalBoss;
    }

    public bool IsMiniboss()
    {
        return this.isMiniboss;
    }

    /// <summary>
    /// True when any one of the three boss flags is set.
    /// </summary>
    public bool IsBoss()
    {
        return (this.isOuterTrainBoss || this.isMiniboss || this.isTrueFinalBoss);
    }

    public bool IsPyreHeart()
    {
        return this.isPyreHeart;
    }

    public bool BlockVisualSizeIncrease()
    {
        return this.blockVisualSizeIncrease;
    }
    public int GetMaxHP()
    {
        return PrimaryStateInformation.MaxHp;
    }

    public int GetHP()
    {
        return this.PrimaryStateInformation.Hp;
    }

    /// <summary>
    /// The stored size is clamped to the range 1 to 6, so a stored 0 reads as 1 and a stored 9
    /// reads as 6.
    /// </summary>
    public int GetSize()
    {
        return Mathf.Clamp(this.PrimaryStateInformation.Size, 1, 6);
    }

    /// <summary>
    /// Mirrors the despawned flag. IsAlive reads it, so after SetDespawned the unit counts as dead
    /// even with HP above 0.
    /// </summary>
    private bool FiredDespawnEvent
    {
        get => this.PrimaryStateInformation.despawned;
    }

    public void SetIsSpawning(bool setValue)
    {
        this.PrimaryStateInformation.spawning = setValue;
    }

    public bool IsSpawning
    {
        get => this.PrimaryStateInformation.spawning;
    }
    public void SetDespawned()
    {
        this.PrimaryStateInformation.despawned = true;
    }

    public void SetWillBeEaten()
    {
        this.PrimaryStateInformation.eaten = true;
    }

    public void SetWillDieFromEaten()
    {
        this.PrimaryStateInformation.diedFromEaten = true;
    }

    /// <summary>
    /// Counts as killed from being eaten only when both SetWillBeEaten and SetWillDieFromEaten have
    /// been called.
    /// </summary>
    public bool GetWasKilledFromEaten()
    {
        return this.PrimaryStateInformation.eaten && this.PrimaryStateInformation.diedFromEaten;
    }

    /// <summary>
    /// True when the unit has at most one "eatmany" stack, including none. With two stacks it is
    /// false.
    /// </summary>
    public bool WillDieIfEaten
    {
        get => GetStatusEffectStacks("eatmany") <= 1;
    }

    public void SetIsClone()
    {
        this.isClone = true;
    }

    public bool GetIsClone()
    {
        return this.isClone;
    }

    public void SetWillBurnout()
    {
        this.PrimaryStateInformation.burnedOut = true;
    }

    public bool HasFinishedDying
    {
        get => this.PrimaryStateInformation.hasFinishedDying;
    }

    public bool IsBeingRemoved()
    {
        return this.PrimaryStateInformation.isBeingRemoved;
    }

    public void SetIsBeingRemoved(bool setIsBeingRemoved)
    {
        this.PrimaryStateInformation.isBeingRemoved = setIsBeingRemoved;
    }

    public int GetPreviewBumpAmount()
    {
        return this.PrimaryStateInformation.previewBumpAmount;
    }

    public void SetPreviewBumpAmount(int bumpDirection)
    {
        this.PrimaryStateInformation.previewBumpAmount = bumpDirection;
    }

    public bool GetWasDamagedByLastAction()
    {
        return this.PrimaryStateInformation.wasDamagedByLastAction;
    }

    public void SetWasDamagedByLastAction(bool value)
    {
        this.PrimaryStateInformation.wasDamagedByLastAction = value;
    }

    public int GetUnitAbilityCooldown()
    {
        return this.PrimaryStateInformation.cooldown;
    }

    /// <summary>
    /// The cooldown is floored at 1, so 0 or a negative value is stored as 1.
    /// SetUnitAbilityResolving later adds this many "cooldown" stacks.
    /// </summary>
    public void SetUnitAbilityCooldown(int cooldown)
    {
        cooldown = Math.Max(1, cooldown);
        this.PrimaryStateInformation.cooldown = cooldown;
    }

    public int GetUnitAbilityCooldownAtSpawn()
    {
        return this.PrimaryStateInformation.cooldownAtSpawn;
    }

    /// <summary>
    /// Outside preview mode this always returns true. In preview mode it compares the room owners
    /// of the primary and preview spawn points. Missing state information or a missing spawn point
    /// on either side also counts as the same room.
    /// </summary>
    public bool InSameRoom()
    {
        AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
        if (!this.PreviewMode)
        {
            return true;
        }

        if (this._primaryStateInformation == null || this._previewStateInformation == null)
        {
            return true;
        }

        if (this._primaryStateInformation.spawnPoint == null || this._previewStateInformation.spawnPoint == null)
        {
            return true;
        }

        return this._primaryStateInformation.spawnPoint.GetRoomOwner() == this._previewStateInformation.spawnPoint.GetRoomOwner();
    }
    public bool Initialized
    {
        get => this.PrimaryStateInformation != null;
    }

    /// <summary>
    /// Alive means HP above 0 and no despawn. IsDead is its exact negation, and
    /// IsDeadAndUnrevivable further requires the absence of "undying".
    /// </summary>
    public bool IsAlive
    {
        get => this.GetHP() > 0 && !this.FiredDespawnEvent;
    }

    public bool IsDead
    {
        get => !this.IsAlive;
    }

    public bool IsDeadAndUnrevivable
    {
        get => this.IsDead && !this.HasStatusEffect("undying");
    }

    /// <summary>
    /// Any destroyedState other than the enum's default value counts as destroyed.
    /// </summary>
    public bool IsDestroyed
    {
        get => this.destroyedState != default(CharacterState.DestroyedState);
    }
    public bool GetCanBeHealed()
    {
        AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
        return this.PrimaryStateInformation.canBeHealed;
    }

    /// <summary>
    /// An outer train boss can attack only when validBossAttackPhase includes the boss's current
    /// attack phase flag. Otherwise the stored canAttack value decides.
    /// </summary>
    public bool GetCanAttack()
    {
        AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
        if (this.IsOuterTrainBoss() && !this.validBossAttackPhase.HasFlag(this.bossState.GetCurrentAttackPhase()))
        {
            return false;
        }

        return this.PrimaryStateInformation.canAttack;
    }

    public bool GetAscendsTrainAutomatically()
    {
        AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
        return this.PrimaryStateInformation.ascendsTrainAutomatically;
    }

    public bool GetLoopsBetweenTrainFloors()
    {
        AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
        return this.PrimaryStateInformation.loopsBetweenTrainFloors;
    }

    /// <summary>
    /// Without a spawn point this returns 0. When countStatusEffects is true, it adds the room's
    /// modified buff if the unit has "buff" and the room's valor bonus if it has "valor". In every
    /// case with a spawn point, it adds the room's default-type damage modifier. Example: with
    /// "buff" worth 2 and a room modifier of 1, the result is 3.
    /// </summary>
    private int GetRoomStateModifiedDamage(bool countStatusEffects = true)
    {
        AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
        int damage = 0;
        if (this.PrimaryStateInformation.spawnPoint != null)
        {
            RoomState roomOwner = this.PrimaryStateInformation.spawnPoint.GetRoomOwner();
            if (countStatusEffects)
            {
                if (this.HasStatusEffect("buff"))
                {
                    damage += roomOwner.GetRoomStateModifiedBuff(this);
                }
                if (this.HasStatusEffect("valor"))
                {
                    damage += roomOwner.GetRoomStateModifiedValorBonusPerStack(this);
                }
            }

            damage += roomOwner.GetRoomStateModifiedDamage(this, Damage.Type.Default, true, this.allGameManagers.GetCoreManagers());
        }
        return damage;
    }

    /// <summary>
    /// "equalizer" makes attack equal max HP, bypassing every other term. Otherwise the base is
    /// read unclamped, then room and relic terms are added, and only the total is clamped at 0.
    /// Example: attack 5, buffs -8, room +2 gives -3+2 = -1, which clamps to 0. Clamping the base
    /// first would give 0+2 = 2 instead.
    /// </summary>
    public int GetAttackDamage()
    {
        AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
        if (this.HasStatusEffect("equalizer"))
        {
            return this.GetMaxHP();
        }

        int attackDamage = GetUnmodifiedAttackDamage(false) + this.GetRoomStateModifiedDamage();
        // relicManager is null during preview, so relic bonuses are left out there.
        if (relicManager != null) // null during preview
        {
            attackDamage += relicManager.GetAdditionalAttackFromRelics(this);
        }

        return Mathf.Max(0, attackDamage);
    }

    public int GetAttackDamageAddedFromUpgrades()
    {
        return PrimaryStateInformation.AttackDamageAddedFromUpgrades;
    }

    /// <summary>
    /// Leaves out DamageBuffFromStatusEffects, the room's buff and valor terms, and relic bonuses.
    /// It keeps base attack, DamageBuff and the room's default modifier, clamped at 0.
    /// </summary>
    public int GetAttackDamageWithoutStatusEffectBuffs()
    {
        AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
        if (this.HasStatusEffect("equalizer"))
        {
            return this.GetMaxHP();
        }
        return Mathf.Max(0, this.PrimaryStateInformation.AttackDamage + this.PrimaryStateInformation.DamageBuff + this.GetRoomStateModifiedDamage(false));
    }

    /// <summary>
    /// Base attack plus both buff sources. clampToZero controls whether a negative sum is floored
    /// at 0; GetAttackDamage passes false so its later additions can offset the negative part.
    /// </summary>
    public int GetUnmodifiedAttackDamage(bool clampToZero = true)
    {
        AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
        if (this.HasStatusEffect("equalizer"))
        {
            return this.GetMaxHP();
        }

        int damageBuff = this.PrimaryStateInformation.DamageBuff + this.PrimaryStateInformation.DamageBuffFromStatusEffects;

        if (clampToZero)
        {
            return Mathf.Max(0, this.PrimaryStateInformation.AttackDamage + damageBuff);
        }
        else
        {
            return this.PrimaryStateInformation.AttackDamage + damageBuff;
        }
    }

    public int GetUnbuffedAttackDamage()
    {
        AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
        if (this.HasStatusEffect("equalizer"))
        {
            return this.GetMaxHP();
        }
        return this.PrimaryStateInformation.AttackDamage;
    }

    /// <summary>
    /// Under "equalizer" this returns 0 buff, because attack is pinned to max HP.
    /// </summary>
    public int GetDamageBuff()
    {
        AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
        if (this.HasStatusEffect("equalizer"))
        {
            return 0;
        }
        return this.PrimaryStateInformation.DamageBuff;
    }

    /// <summary>
    /// Uses the character data's endless baseline when it defines an attack, and otherwise falls
    /// back to unbuffed attack. GetEndlessBaselineHealth does the same with max HP.
    /// </summary>
    public int GetEndlessBaselineAttack()
    {
        if (!characterData.GetEndlessBaselineStats().HasAttack())
        {
            return GetUnbuffedAttackDamage();
        }
        return characterData.GetEndlessBaselineStats().GetAttack();
    }

    public int GetEndlessBaselineHealth()
    {
        if (!characterData.GetEndlessBaselineStats().HasHealth())
        {
            return GetMaxHP();
        }
        return characterData.GetEndlessBaselineStats().GetHealth();
    }

    /// <summary>
    /// Starts the count at 1 and lets OnMultistrike status effects adjust it through
    /// TestTriggerStatusEffects. Unlike TriggerMultistrike, it does not call
    /// TriggerStatusEffectOnUnit.
    /// </summary>
    public int GetNumAttacks()
    {
        AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
        StatusEffectState.InputTriggerParams inputTriggerParams = new StatusEffectState.InputTriggerParams
        {
            associatedCharacter = this
        };
        StatusEffectState.OutputTriggerParams outputTriggerParams = new StatusEffectState.OutputTriggerParams
        {
            count = 1
        };
        statusEffectManager.TestTriggerStatusEffects(StatusEffectData.TriggerStage.OnMultistrike, this, inputTriggerParams, outputTriggerParams);
        return outputTriggerParams.count;
    }

    /// <summary>
    /// attackCount only decides whether anything runs: 0 or less yields nothing. Otherwise the
    /// OnMultistrike stage runs once on this unit, starting from a count of 1.
    /// </summary>
    public IEnumerator TriggerMultistrike(int attackCount)
    {
        AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
        if (attackCount <= 0)
        {
            yield break;
        }
        StatusEffectState.InputTriggerParams inputTriggerParams = new StatusEffectState.InputTriggerParams
        {
            associatedCharacter = this
        };
        StatusEffectState.OutputTriggerParams outputTriggerParams = new StatusEffectState.OutputTriggerParams
        {
            count = 1
        };
        yield return statusEffectManager.TriggerStatusEffectOnUnit(StatusEffectData.TriggerStage.OnMultistrike, this, inputTriggerParams, outputTriggerParams);
        yield break;
    }

    /// <summary>
    /// The destroyed check comes first, so the asserting stat reads below are never reached for a
    /// destroyed unit. Damage and attack count are still computed for a dead unit, because they are
    /// evaluated before the &amp;&amp; chain. All four conditions must hold.
    /// </summary>
    public bool CheckAttackConditions()
    {
        if (this.IsDestroyed)
        {
            return false;
        }

        if (this.isOuterTrainBoss && !this.validBossAttackPhase.HasFlag(this.bossState.GetCurrentAttackPhase()))
        {
            return false;
        }

        bool hasDamage = this.GetAttackDamage() > 0;
        bool hasAttacks = this.GetNumAttacks() > 0;

        return this.IsAlive && this.GetCanAttack()
            && hasDamage
            && hasAttacks;
    }

    /// <summary>
    /// Sets the flag and passes the optional color through to the UI.
    /// </summary>
    public void SetPyreHeart(Color? testPyreHeartCharacterColor)
    {
        AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
        this.isPyreHeart = true;
        charUI.SetPyreHeart(testPyreHeartCharacterColor);
    }

    public void SetAttackDamage(int damage)
    {
        AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
        this.PrimaryStateInformation.AttackDamage = damage;
    }

    /// <summary>
    /// No clamping is done here, so an hp above maxHP is stored as given.
    /// </summary>
    public void SetHealth(int hp, int maxHP)
    {
        AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
        this.PrimaryStateInformation.MaxHp = maxHP;
        this.PrimaryStateInformation.Hp = hp;
    }

    public CharacterState GetLinkedCharacterState()
    {
        AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
        return this._primaryStateInformation.linkedCharacterState;
    }

    public void SetLinkedCharacterState(CharacterState characterState)
    {
        AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
        this._primaryStateInformation.linkedCharacterState = characterState;
    }

    /// <summary>
    /// The "sweep" status widens targeting from the front unit in the room to the whole room.
    /// </summary>
    public TargetMode GetAttackTargetMode()
    {
        AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
        if (!this.HasStatusEffect("sweep"))
        {
            return TargetMode.FrontInRoom;
        }
        return TargetMode.Room;
    }

    public CharacterState GetLastAttackerCharacter()
    {
        AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
        return this.PrimaryStateInformation.lastAttackerCharacter;
    }

    public void SetLastFeederCharacter(CharacterState setLastFeederCharacter)
    {
        AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
        this.PrimaryStateInformation.lastFeederCharacter = setLastFeederCharacter;
    }

    public CharacterState GetLastFeederCharacter()
    {
        AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
        return this.PrimaryStateInformation.lastFeederCharacter;
    }

    public bool GetHasEquipment()
    {
        return this.PrimaryStateInformation.equipment.Count > 0;
    }
    /// <summary>
    /// Rejects a null card and a character with no source data. The slot limit is the base limit
    /// plus each relic's extra slots for this card, capped at 4. Example: a base of 1 with two
    /// relics adding 2 each gives 5, capped to 4. Three equipped pieces then allow one more, and
    /// four allow none.
    /// </summary>
    public bool GetCanEquip(CardState equipmentCard, ICoreGameManagers coreGameManagers)
    {
        if (equipmentCard == null)
        {
            return false;
        }

        CharacterData sourceCharacterData = GetSourceCharacterData();
        if (sourceCharacterData == null)
        {
            return false;
        }

        int equipmentLimit = this.PrimaryStateInformation.EquipmentLimit;
        var list = GenericPools.GetList(out List<IAddEquipmentLimitRelicEffect> relicEffects);
        try
        {
            foreach (IAddEquipmentLimitRelicEffect addEquipmentLimitRelicEffect in coreGameManagers.GetRelicManager().GetRelicEffects(relicEffects))
            {
                equipmentLimit += addEquipmentLimitRelicEffect.GetAdditionalEquipmentSlots(equipmentCard, this);
            }

            equipmentLimit = Mathf.Min(equipmentLimit, 4);

            return this.PrimaryStateInformation.equipment.Count < equipmentLimit;
        }
        finally
        {
            list.Dispose();
        }
    }

    /// <summary>
    /// Returns the live list rather than a copy, so callers see later adds and removes.
    /// </summary>
    public List<CardState> GetEquipment()
    {
        return this.PrimaryStateInformation.equipment;
    }
    /// <summary>
    /// Does nothing while the status effect manager has equipment disabled. Grafted cards skip
    /// duplicate handling because SetupGraftedEquipment prepares them. For other cards, a duplicate
    /// is resolved by HandleDupeEquipment and the card is not added again.
    /// </summary>
    public IEnumerator AddEquipment(CardState equipmentCard, ICoreGameManagers coreGameManagers, bool grafted)
    {
        // Check if Equipment Disabled
        if (statusEffectManager.EquipmentDisabled)
        {
            yield break;
        }
        // Handle Dupes
        // Prevent Multiple instances of the same equipment, increase upgrades and play vfx instead
        // NOT running this for graft, dupes wille be handled in setup
        if (!grafted)
        {
            bool isDuplicated;
            IEnumerator duplicationCheckCoroutine = HandleDupeEquipment(equipmentCard, RemoveCardUpgrade, out isDuplicated);
            yield return duplicationCheckCoroutine;
            // if dupe processed we are done
            if (isDuplicated)
            {
                yield break;
            }
        }
        
        AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);

        // Resolve Equipment Modifiers
        CardStateModifiers temporaryCardStateModifiers = equipmentCard.GetTemporaryCardStateModifiers();
        CardStateModifiers cardStateModifiers = equipmentCard.GetCardStateModifiers();
        if (temporaryCardStateModifiers != null)
        {
            foreach (int value in temporaryCardStateModifiers.GetStatModifiers(StatType.HP))
            {
                GetUpgradeStateFromTemporaryModifiers(equipmentCard).SetAdditionalHP(value);
            }

            foreach (int attack in temporaryCardStateModifiers.GetStatModifiers(StatType.Attack))
            {
                GetUpgradeStateFromTemporaryModifiers(equipmentCard).SetAttackDamage(attack);
            }
        }

        // The existing status effect IDs are snapshotted in the same combat-manager coroutine that
        // appends the card, so the check below sees the state from before this card was added.
        HashSet<string> previousStatusEffects = new HashSet<string>();
        yield return coreGameManagers.GetCombatManager().RunCoroutine(delegate
        {
            List<KeyValuePair<string, StatusEffectStateData>> allStatusEffects = GetAllStatusEffects();
            foreach (KeyValuePair<string, StatusEffectStateData> keyValuePair in allStatusEffects)
            {
                previousStatusEffects.Add(keyValuePair.Key);
            }

            PrimaryStateInformation.equipment.Add(equipmentCard);
        });
        equipmentCard.SetEquippedCharacter(this);

        // Only show VFX if equipment not already applied
        if (!previousStatusEffects.Contains("unit_grafted_equipment"))
        {
            RunOnUnitInitUpgrades(equipmentCard);
            charUI.ShowEquipment(this, equipmentCard);
        }
        // cleanup
        previousStatusEffects.Clear();

        combatManager.characterAbilityChangedSignal?.Dispatch(this);
        yield break;
    }

    /// <summary>
    /// Resolves cardState linked in the card's GraftedEquipmentCardState modifier to equip
    /// </summary>
    public IEnumerator SetupGraftedEquipment(CardState spawnedFromCard, bool makeDuplicate = false)
    {
        // graft is severed, don't install what we weren't supposed to.
        if (spawnedFromCard != null && spawnedFromCard.IsGraftSevered())
        {
            // A severed graft installs nothing. A missing save manager or card manager also ends
            // the coroutine without equipping.
            yield break;
        }
        
        if (saveManager == null)
        {
            yield break;
        }
        
        CardManager cardManager = allGameManagers.GetCardManager();
        if (cardManager != null)
        {
            CardState equipmentState = null;
            CardState graftedCardState = spawnedFromCard?.GetCardStateModifiers().GraftedEquipmentCardState;
            // The card state stored in the spawning card's modifiers takes priority. Only when
            // there is none, and the character data names grafted equipment, does the save manager
            // set up a real card.
            if (graftedCardState != null)
            {
                // If the card state is found via modifiers, use it
                equipmentState = graftedCardState;
            }
            else if (spawnedFromCard != null && GetSourceCharacterData()?.GetGraftedEquipment() != null)
            {
                // If no card state found in modifiers, check for graft equipment and set it up
                equipmentState = saveManager.SetupRealCardForGraftIfNecessary(spawnedFromCard);
            }

            if (equipmentState != null)
            {
                // A copy is made only when the card's data ID resolves in the game data, and the
                // copy joins the deck as a non-permanent card.
                if (makeDuplicate && allGameManagers.GetAllGameData().FindCardData(equipmentState.GetCardDataID()) != null)
                {
                    equipmentState = CardManager.CopyCardState(equipmentState, saveManager, allGameManagers.GetAllGameData(), allGameManagers.GetCardStatistics());
                    cardManager.AddNonPermanentCardToDeck(equipmentState);
                }
                // Add the CardTraitGraftedEquipment so we can sever the graft later
                if (!equipmentState.HasTrait(typeof(CardTraitGraftedEquipment)))
                {
                    CardTraitData data = new CardTraitData();
                    data.Setup("CardTraitGraftedEquipment");
                    cardManager.AddTemporaryTraitToCard(equipmentState, data);
                }

                // grafted is true, so AddEquipment skips duplicate handling for this card.
                yield return AddEquipment(equipmentState, allGameManagers.GetCoreManagers(), true);
                // Outside preview spawns, the card goes to the standby pile with a condition that
                // asks the card manager whether it may leave.
                if (!SpawnedInPreviewMode)
                {
                    RemoveFromStandByCondition removeFromStandBy = new RemoveFromStandByCondition(
                        () =>
                        {
                            return cardManager.CheckEquipmentRemoveFromStandByCondition(this, equipmentState);
                        }, null);
                    cardManager.MoveToStandByPile(equipmentState,true,false,removeFromStandBy);
                }
            }
        }
    }
    public IEnumerator RemoveAllEquipment(CombatManager combatManager)
    {
        // Outside preview mode and with equipment present, the spawning card's graft is severed
        // and every grafted trait is marked Severed before removal. In preview mode the pieces are
        // still removed, just without severing.
        if (!PreviewMode && GetHasEquipment())
        {
            if(GetSpawnerCard() != null)
            {
                GetSpawnerCard().SeverGraft();
            }
            // mark equipment as servered
            foreach (CardState state in GetEquipment())
            {
                if (state.TryGetTraitState<CardTraitGraftedEquipment>(out CardTraitGraftedEquipment equipment))
                {
                    equipment.Severed = true;
                }
            }
        }
        // Walks backwards because RemoveEquipment deletes from the same list being indexed. A
        // forward loop would skip entries.
        for (int i = GetEquipment().Count - 1; i >= 0; i--)
        {
            yield return RemoveEquipment(combatManager, GetEquipment()[i]);
        }
        yield break;
    }
    public IEnumerator RemoveEquipment(CombatManager combatManager, CardState equipmentCard)
    {
        AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
        // Upgrades are undone only for a card this unit actually has equipped. Removal order:
        // upgrades built from each effect's upgrade data, then each upgrade in the card's
        // modifiers, then the upgrade rebuilt from its temporary modifiers. The card leaves the
        // list after all of these.
        if (this.PrimaryStateInformation.equipment != null &&
            this.PrimaryStateInformation.equipment.Contains(equipmentCard))
        {
            foreach (CardEffectData cardEffectData in equipmentCard.GetEffects())
            {
                if (cardEffectData.GetParamCardUpgradeData() != null)
                {
                    CardUpgradeState tempUpgradeState = new CardUpgradeState();
                    tempUpgradeState.Setup(cardEffectData.GetParamCardUpgradeData(), false);
                    yield return RemoveCardUpgrade(tempUpgradeState, equipmentCard.GetID(), true);
                    charUI.RemoveEquipment(this, cardEffectData.GetParamCardUpgradeData());
                }
            }
            CardStateModifiers cardStateModifiers = equipmentCard.GetCardStateModifiers();
            foreach (CardUpgradeState cardUpgradeState in cardStateModifiers.GetCardUpgrades())
            {
                yield return RemoveCardUpgrade(cardUpgradeState, equipmentCard.GetID(), true);
            }
            yield return RemoveCardUpgrade(GetUpgradeStateFromTemporaryModifiers(equipmentCard), equipmentCard.GetID(), true);

            this.PrimaryStateInformation.equipment.Remove(equipmentCard);

            // "unit_grafted_equipment" loses one stack only once no remaining equipment carries
            // the grafted trait.
            if (this.HasStatusEffect("unit_grafted_equipment"))
            {
                bool foundGraft = false;
                foreach (CardState equipment in this.PrimaryStateInformation.equipment)
                {
                    if (equipment.HasTrait(typeof(CardTraitGraftedEquipment)))
                    {
                        foundGraft = true;
                    }
                }
                if (!foundGraft)
                {
                    RemoveStatusEffect("unit_grafted_equipment", 1);
                }
            }
            combatManager.QueueTrigger(this, CharacterTriggerData.Trigger.OnEquipmentRemoved, null, true);
        }
        // Runs even when the card was not in the list, so a non-null card always has its equipped
        // character cleared.
        if (equipmentCard != null)
        {
            equipmentCard.RemoveEquippedCharacterState();
        }
        yield break;
    }

    /// <summary>
    /// For each equipped card, checks the attach-equipment effect state found by
    /// TryGetCardEffectState and returns true on the first trigger upgrade matching the query.
    /// Cards without that effect or without upgrade data are skipped.
    /// GetHasEquipmentWithStatusEffectUpgrade does the same with status IDs.
    /// </summary>
    public bool GetHasEquipmentWithTriggerUpgrade(CharacterTriggerData.Trigger triggerQuery)
    {
        foreach (CardState cardState in GetEquipment())
        {
            if (cardState.TryGetCardEffectState(out CardEffectAttachEquipment _, out CardEffectState effectState))
            {
                CardUpgradeData upgradeData = effectState.GetParamCardUpgradeData();
                if (upgradeData != null)
                {
                    foreach (CharacterTriggerData triggerData in upgradeData.GetCharacterTriggerUpgrades())
                    {
                        if (triggerData.GetTrigger() == triggerQuery)
                        {
                            return true;
                        }
                    }
                }
            }
        }

        return false;
    }

    public bool GetHasEquipmentWithStatusEffectUpgrade(string statusIdQuery)
    {
        foreach (CardState cardState in GetEquipment())
        {
            if (cardState.TryGetCardEffectState(out CardEffectAttachEquipment _, out CardEffectState effectState))
            {
                CardUpgradeData upgradeData = effectState.GetParamCardUpgradeData();
                if (upgradeData != null)
                {
                    foreach (StatusEffectStackData statusData in upgradeData.GetStatusEffectUpgrades())
                    {
                        if (statusData.statusId == statusIdQuery)
                        {
                            return true;
                        }
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Builds a new CardUpgradeState on every call from the card's temporary additional HP and
    /// damage values; nothing is cached. The temporary modifiers are used without a null check
    /// here.
    /// </summary>
    private CardUpgradeState GetUpgradeStateFromTemporaryModifiers(CardState equipmentCard)
    {
        CardStateModifiers temporaryCardStateModifiers = equipmentCard.GetTemporaryCardStateModifiers();

        CardUpgradeState upgradeState = new CardUpgradeState();

        foreach (int additionalHp in temporaryCardStateModifiers.GetAdditionalHP())
        {
            upgradeState.SetAdditionalHP(additionalHp);
        }

        foreach (int attack in temporaryCardStateModifiers.GetAdditionalDamage())
        {
            upgradeState.SetAttackDamage(attack);
        }

        return upgradeState;
    }

    /// <summary>
    /// Updates character UI base on current state
    /// </summary>
    public void UpdateCharacterStateUI()
    {
        AssertNotDestroyed(CharacterState.DestroyedState.Destroyed);
        if (this.IsDestroyed)
        {
            return;
        }

        charUI
            .OrNull()?
            .ApplyStateToUI(this, this.popupNotificationManager);
    }

    /// <summary>
    /// Sets character UI visibility based on HideUnitStatsMineModifier modifier
    /// </summary>
    public void RefreshStatsVisibility()
    {
        AssertNotDestroyed(CharacterState.DestroyedState.Destroyed);
        if (IsDestroyed)
        {
            return;
        }

        charUI.RefreshStatsVisibility(this);
    }

    /// <summary>
    /// Only outer train bosses use the boss slide duration; minibosses and the true final boss use
    /// the character duration.
    /// </summary>
    public float GetDeathSlideTiming(BalanceData.TimingData timingData)
    {
        AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
        if (this.IsOuterTrainBoss())
        {
            return timingData.BossDeathSlideDuration;
        }

        return timingData.CharacterDeathSlideDuration;
    }
    /// <summary>
    /// Logs a data error when the assigned ability card is not flagged as a unit ability.
    /// GetUnitAbility treats such a card as no ability.
    /// </summary>
    private void ValidateUnitAbility()
    {
        if (PrimaryStateInformation.unitAbilityCardData != null && !PrimaryStateInformation.unitAbilityCardData.IsUnitAbility())
        {
            Log.Error(LogGroups.Gameplay, $"Data error: {PrimaryStateInformation.unitAbilityCardData.name} is assigned to {this} as an ability but its isUnitAbility field wasn't set to true");
        }
    }

    public bool HasUnitAbility()
    {
        return GetUnitAbility() != null;
    }

    public bool GetUnitAbilityIsFromEquipment()
    {
        if (!HasUnitAbility())
        {
            return false;
        }

        return this.PrimaryStateInformation.isUnitAbilityFromEquipment;
    }

    public CardData GetUnitAbility()
    {

        if (PrimaryStateInformation.unitAbilityCardData == null || !PrimaryStateInformation.unitAbilityCardData.IsUnitAbility())
        {
            return null;
        }

        return PrimaryStateInformation.unitAbilityCardData;
    }


    /// <summary>
    /// Checks run in a fixed order and the first match wins: NoAbility, Disabled, Cooldown,
    /// DeploymentPhase, HandFull, then CanActivate. So a silenced unit that is also on cooldown
    /// reports Disabled. A null combatManager skips the placement check, and a missing card manager
    /// skips the hand check.
    /// </summary>
    public CharacterState.UnitAbilityAvailability GetUnitAbilityAvailability(CombatManager combatManager)
    {
        if (!HasUnitAbility())
        {
            return CharacterState.UnitAbilityAvailability.NoAbility;
        }
        if (IsUnitAbilityDisabled())
        {
            return CharacterState.UnitAbilityAvailability.Disabled;
        }
        if (HasStatusEffect("cooldown"))
        {
            return CharacterState.UnitAbilityAvailability.Cooldown;
        }
        if (combatManager != null && combatManager.IsPlacementPhase)
        {
            return CharacterState.UnitAbilityAvailability.DeploymentPhase;
        }
        CardManager cardManager = this.allGameManagers.GetCardManager();
        if (cardManager != null && !cardManager.GetBelowHandSize() && !this.GetUnitAbilityCardState().CanBePlayedWhenHandFull())
        {
            return CharacterState.UnitAbilityAvailability.HandFull;
        }
        return CharacterState.UnitAbilityAvailability.CanActivate;
    }

    /// <summary>
    /// Acts only when the value changes, so repeating the same value does not add cooldown twice.
    /// Finishing adds GetUnitAbilityCooldown stacks of "cooldown", which is at least 1, ignoring
    /// immunity, and the UI refreshes on either change.
    /// </summary>
    public void SetUnitAbilityResolving(bool isResolving)
    {
        if (PrimaryStateInformation.isUnitAbilityResolving != isResolving)
        {
            PrimaryStateInformation.isUnitAbilityResolving = isResolving;
            // A resolved ability waits out its after-activation cooldown.
            if (!isResolving)
            {
                AddStatusEffect("cooldown", GetUnitAbilityCooldown(), new CharacterState.AddStatusEffectParams { overrideImmunity = true }, null, true, false, true);
            }
            this.charUI.RefreshUnitAbilityUI(this);
        }
    }

    /// <summary>
    /// Disabled while resolving, while silenced or muted, or when any relic from the save manager
    /// has an IDisableUnitAbilitiesRelicEffect.
    /// </summary>
    private bool IsUnitAbilityDisabled()
    {
        if (PrimaryStateInformation.isUnitAbilityResolving)
        {
            return true;
        }

        if (HasStatusEffect("silenced") || HasStatusEffect("muted"))
        {
            return true;
        }

        foreach (RelicState relicState in saveManager.GetAllRelics())
        {
            foreach (IRelicEffect relicEffect in relicState.GetEffects())
            {
                if (relicEffect is IDisableUnitAbilitiesRelicEffect)
                {
                    return true;
                }
            }
        }
        return false;
    }
    public bool CanActivateUnitAbility()
    {
        return GetUnitAbilityAvailability(combatManager) == CharacterState.UnitAbilityAvailability.CanActivate;
    }

    /// <summary>
    /// An ability that cannot target other floors is limited to this unit's current room index. A
    /// unit with no ability is never restricted.
    /// </summary>
    public bool CanTargetUnitAbilityInRoom(int roomIndex)
    {
        CardData unitAbility = this.GetUnitAbility();
        if (unitAbility != null && !unitAbility.CanAbilityTargetOtherFloors() && this.GetCurrentRoomIndex() != roomIndex)
        {
            return false;
        }

        return true;
    }

    public CardState GetUnitAbilityCardState()
    {
        if (GetUnitAbility() == null)
        {
            return null;
        }
        // The card state comes from a shared cache keyed by the ability data plus the relic and
        // save managers.
        return UnitAbilityCardStateCache.Instance.Get(GetUnitAbility(), relicManager, saveManager);
    }

    public bool ActivateUnitAbility(CardManager cardManager)
    {
        // PlayAnyCard is called only when the ability is available, thanks to short-circuiting.
        // The result is true only if the card was played.
        return this.CanActivateUnitAbility() && cardManager.PlayAnyCard(this.GetUnitAbilityCardState(), out CommonSelectionBehavior.SelectionError _, this, null, false, false, true, this);
    }

    public IEnumerator ActivateUnitAbilityCoroutine(CardManager cardManager)
    {
        if (CanActivateUnitAbility())
        {
            // ActivateUnitAbility checks availability again after FocusRoom yields, so a change
            // during focusing cancels the play.
            yield return FocusRoom();
            ActivateUnitAbility(cardManager);
        }
    }
    public IEnumerator SetUnitAbility(CardData unitAbilityToAdd, bool isFromEquipment)
    {
        // Null or unflagged ability data is rejected with a warning before anything changes.
        if (unitAbilityToAdd == null || !unitAbilityToAdd.IsUnitAbility())
        {
            Log.Warning(LogGroups.Gameplay, "CharacterState.SetUnitAbility didn't set ability because it's not marked as an ability [DDI] " + unitAbilityToAdd?.name);
            yield break;
        }

        CharacterData characterData = GetSourceCharacterData();
        // Equipment-granted abilities are ignored for characters whose data prevents them.
        if (isFromEquipment && characterData != null && characterData.GetPreventAblitiesFromEquipment())
        {
            yield break;
        }

        // used to revert superior abilities
        if (!isFromEquipment)
        {
            PrimaryStateInformation.prevUnitAbilityCardData = null;
        }
        else if (!PrimaryStateInformation.isUnitAbilityFromEquipment)
        {
            PrimaryStateInformation.prevUnitAbilityCardData = PrimaryStateInformation.unitAbilityCardData;
        }

        // The old ability is removed before the new one is added with its spawn cooldown. The
        // source flag is recorded afterwards, so the checks above read the old flag.
        if (HasUnitAbility())
        {
            yield return RemoveUnitAbilityInternal(false, false);
        }

        AddUnitAbilityInternal(unitAbilityToAdd, unitAbilityToAdd.GetCooldownAtSpawn());
        PrimaryStateInformation.isUnitAbilityFromEquipment = isFromEquipment;
        combatManager.characterAbilityChangedSignal?.Dispatch(this);
    }
}
