/*
 * Holds a combat character's runtime state. Setup copies stats from its character data and spawner
 * card into a StateInformation record, then adds triggers, subtypes, room modifiers, the unit
 * ability and starting status effects on top. Stat reads and writes go through
 * PrimaryStateInformation, which picks one of three records so previews can change a copy while
 * the primary record stays unchanged. Setup is a coroutine: InitialSetup runs first to fetch
 * managers and build the record, then spawn point placement, spawner-card stat modifiers and
 * starting status effects follow in that order. Card upgrades are applied and removed by
 * coroutines that change size before HP and end by running the combat manager's trigger queue.
 */
using Coffee.UIExtensions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using Febucci.UI;
using LansaLix;
using LansaLix.Audio;
using LansaLix.Logging;
using UnityEngine.UI;

public sealed partial class CharacterState : MonoBehaviour, IHasWeakRef<CharacterState>
{
    public const int NoHealthFloor = 0;
    public const int HealthFloor = 1;
    public const int HealthCeiling = 99999;
    public const int AttackDamageFloor = 0;
    public const int StatusEffectStacksFloor = 0;
    public const int StatusEffectStacksCeiling = 9999;
    public const int MovementSpeedFloor = 0;
    public const float AscensionFadeoutDuration = 0.1f;
    public const int RemoveAllStatusEffectsFlag = -1;
    public const char TeamEnemyMarker = 'E';
    public const char TeamPlayerMarker = 'P';

    /// <summary>
    /// Worked example: a HeroAscensionPause of 0.7 seconds gives 0.2 seconds; with no active timing
    /// the duration is 0.
    /// </summary>
    public float AscensionMoveDuration => (ActiveTiming?.HeroAscensionPause ?? 0f) / 3.5f;
    
    [SerializeField] private CharacterUI charUI;
    
    private bool _temporaryPreviewsEnabled;
    public bool PreviewMode { get; set; }
    public bool TemporaryPreviewsEnabled
    {
        get => _temporaryPreviewsEnabled;
        set
        {
            // Enabling takes a deep preview copy of the current record. Because the flag is stored
            // only afterwards, a first enable copies the preview or primary record, not an old
            // temporary copy.
            if(value)
            {
                _temporaryStateInformation = PrimaryStateInformation.DeepCopyForPreview();
            }

            _temporaryPreviewsEnabled = value;

            // PreviewMode follows the flag, so turning temporary previews off also turns preview
            // mode off.
            PreviewMode = value;
            PrepareEnchantmentsForPreview();

            // Turning previews off moves the character back to its primary spawn point when the
            // temporary copy had moved it. The last argument is true only when the room owner has
            // no spawning character point.
            SpawnPoint primaryStateSpawnPoint = _primaryStateInformation.spawnPoint;
            SpawnPoint tmpStateSpawnPoint = _temporaryStateInformation.spawnPoint;
            if (!value && primaryStateSpawnPoint != tmpStateSpawnPoint)
            {
                SetSpawnPoint(primaryStateSpawnPoint, false, !primaryStateSpawnPoint.GetRoomOwner().HasSpawningCharacterPoint());
            }
        }
    }

    public bool SpawnedInPreviewMode { get; private set; }

    #region Repersist

    /// <summary>
    /// Three records of mutable stats. Only one is active at a time, chosen by
    /// PrimaryStateInformation below.
    /// </summary>
    private StateInformation _primaryStateInformation;
    private StateInformation _previewStateInformation;
    private StateInformation _temporaryStateInformation;
    /// <summary>
    /// Temporary previews win over preview mode, which wins over the primary record. For example,
    /// with PreviewMode true and TemporaryPreviewsEnabled false, every stat change goes to
    /// _previewStateInformation.
    /// </summary>
    private StateInformation PrimaryStateInformation => 
        TemporaryPreviewsEnabled ? _temporaryStateInformation : (PreviewMode ? _previewStateInformation : _primaryStateInformation);
    private Sprite sprite;
    private RuntimeAnimatorController animationController;

    private CharacterDeathVFX.Type deathType;
    private bool isOuterTrainBoss;
    private bool isTrueFinalBoss;
    private BossState.AttackPhase validBossAttackPhase;
    private bool isMiniboss;
    private bool isPyreHeart;

    private bool blockVisualSizeIncrease;
    private bool isClone;
    private BossAnchor anchor;

    private bool additionalInfoHidden;
    private List<CharacterTriggerState> triggers;
    private List<SubtypeData> subtypes;
    private BossState bossState;
    private CharacterChatterData characterChatterData;
    private string characterNameKey;
    private List<string> characterLoreTooltipKeys;
    private CoreSoundEffectData soundEffectData;
    private Team.Type teamType;
    private DestroyedState destroyedState;
    private bool allowDestroyedAccess;
    private CardState spawnerCard;

    private CharacterData characterData;
    private CharacterData originalCharacterData;

    #endregion

    #region Startup
    private ICharacterManager characterManager;
    private AllGameManagers allGameManagers;
    private CombatManager combatManager;
    private PreferencesManager preferencesManager;
    private StatusEffectManager statusEffectManager;
    private RelicManager relicManager;
    private SaveManager saveManager;
    private SoundManager soundManager;
    private GameVFXManager vfxManager;
    private SceneVFXManager sceneVfxManager;
    private RoomManager roomManager;
    private PopupNotificationManager popupNotificationManager;
    private CameraControls gameCamera;

    private BalanceData.TimingData overrideTimingData;
    private BalanceData overrideBalanceData;
    #endregion

    private bool hasPlayedDeathAnimation;
    
    private CoroutineController movementCoroutineController;

    private QueuedWorldMovementData queuedWorldMovementData;
    
    /// <summary>
    /// Registers this instance with the weak reference as soon as the object exists, so
    /// GetWeakReference can return a handle before setup runs.
    /// </summary>
    private void Awake()
    {
        _weakReference.Set(this);
    }

    /// <summary>
    /// Stops tweens first, then drops manager references and tears down all three state records.
    /// The weak reference is cleared last.
    /// </summary>
    private void OnDestroy()
    {
        KillTweens();

        combatManager = null;
        allGameManagers = null;
        characterManager = null;
        roomManager = null;
        anchor = null;
            
        _temporaryStateInformation?.OnDestroy();
        _previewStateInformation?.OnDestroy();
        _primaryStateInformation?.OnDestroy();
        
        _weakReference.Clear();
    }
    
    /// <summary>
    /// Synchronous first stage of setup: fetches managers, builds the primary record from character
    /// data, then installs triggers, subtypes, room modifiers and the boss state. The order
    /// matters. The record must exist before UpdateHp and IsRecruitedUnit write to it,
    /// SetupTriggers reads the unit ability from it, and SetupUpgradeRoomModifiers reads the
    /// spawnerCard field set by SetSpawnerCard.
    /// </summary>
    public void InitialSetup(CharacterStateSetup setup)
    {
        Log.Info(LogGroups.Gameplay, $"Running CharacterState.Setup for {setup.characterData.GetAssetKey()}");
        AssertNotDestroyed(DestroyedState.InRemoveList);
        
        allGameManagers = setup.allGameManagers;
        combatManager = allGameManagers.GetCombatManager();
        preferencesManager = allGameManagers.GetPreferencesManager();
        statusEffectManager = allGameManagers.GetStatusEffectManager();
        relicManager = allGameManagers.GetRelicManager();
        saveManager = allGameManagers.GetSaveManager();
        soundManager = allGameManagers.GetSoundManager();
        vfxManager = allGameManagers.GetGameVfxManager();
        sceneVfxManager = allGameManagers.GetSceneVfxManager();
        
        // Room manager, popup notifications and camera are fetched only once main-scene managers
        // are initialized. Otherwise they stay null, which the roomManager null checks in trigger
        // code allow for.
        if(allGameManagers.AreMainSceneOnlyManagersInitialized())
        {
            roomManager = allGameManagers.GetRoomManager();
            popupNotificationManager = allGameManagers.GetPopupNotificationManager();
            gameCamera = allGameManagers.GetGameCamera();
        }

        characterManager = setup.characterManager;
        CheatId = setup.cheatId;
        
        debugName = ToString();
        
        characterData = setup.characterData;
        // Resolves the unit ability with spawner-card upgrades applied. A permanently disabled
        // ability is then dropped, so both cooldowns below fall back to 0.
        CardData initialUnitAbilityCardData = GetInitialUnitAbility(characterData, setup.spawnerCard, out _);

        if (initialUnitAbilityCardData != null && saveManager.HasAbilityBeenPermanentlyDisabled(initialUnitAbilityCardData.GetID()))
        {
            initialUnitAbilityCardData = null;
        }

        // Status effects start empty and are filled later by SetupStartingStatusEffects.
        _primaryStateInformation = new StateInformation
        {
            MaxHp = characterData.GetHealth(),
            Size = characterData.GetSize(),
            canBeHealed = characterData.GetCanBeHealed(),
            canAttack = characterData.GetCanAttack(),
            ascendsTrainAutomatically = characterData.GetAscendsTrainAutomatically(),
            loopsBetweenTrainFloors = characterData.GetLoopsBetweenTrainFloors(),
            AttackDamage = characterData.GetAttackDamage(),
            cooldown = initialUnitAbilityCardData?.GetCooldownAfterActivated() ?? 0,
            cooldownAtSpawn = initialUnitAbilityCardData?.GetCooldownAtSpawn() ?? 0,
            isUnitAbilityFromEquipment = false,
            isUnitAbilityResolving = false,
            unitAbilityCardData = initialUnitAbilityCardData,
            prevUnitAbilityCardData = null,
            statusEffects = new Dictionary<string, StatusEffectStack>(),
            EquipmentLimit = characterData.GetEquipmentLimit()
        };
        // Set after the record exists, because the property writes into PrimaryStateInformation.
        IsRecruitedUnit = setup.isRecruitedUnit;

        deathType = setup.characterData.GetDeathType();
        isOuterTrainBoss = setup.characterData.IsOuterTrainBoss();
        validBossAttackPhase = setup.characterData.GetValidBossAttackPhase();
        isMiniboss = setup.characterData.IsMiniboss();
        blockVisualSizeIncrease = setup.characterData.BlockVisualSizeIncrease();

        // Starts at full health, using the max HP just stored.
        UpdateHp(PrimaryStateInformation.MaxHp);
        
        teamType = setup.characterTeam;
        // SetupUpgradeRoomModifiers and ApplyBasicAbilityModifiers read this field and do nothing
        // without a spawner card.
        SetSpawnerCard(setup.spawnerCard);
        
        sprite = setup.characterSprite;
        animationController = setup.characterData.GetAnimatorController();
        
        ValidateUnitAbility();
        // The triggers list is created here. AddTrigger, RemoveTrigger and
        // AddNewCharacterTriggerState use it, so they depend on InitialSetup having run.
        SetupTriggers(setup.characterData);
        SetupUpgradeTriggers(setup.spawnerCard);
        
        SetupSubtypes(setup.characterData);
        
        SetupRoomModifiers(setup.characterData, roomManager);
        SetupUpgradeRoomModifiers(setup.characterData, roomManager);

        bossState = new BossState(this, characterData.GetBossActionData());

        characterNameKey = setup.characterData.GetNameKey();
        characterChatterData = setup.characterData.GetCharacterChatterData();
        characterLoreTooltipKeys = setup.characterData.GetCharacterLoreTooltipKeys();

        // gameCamera can be null outside the main scene, in which case a null camera is passed.
        charUI.Setup(this, allGameManagers, gameCamera?.mainCamera);
        // Sound data is optional: without a CoreSoundEffectHolder component it stays null.
        soundEffectData = GameObjectUtil.OrNull<CoreSoundEffectHolder>(GetComponent<CoreSoundEffectHolder>())?.SoundEffectData;

        DoMovementIdle();
    }

    public string GetName()
    {
        // Localizes the name key stored by InitialSetup.
        return LocalizationExtensions.Localize(characterNameKey, null);
    }

    /// <summary>
    /// Plays the idle animation without running setup. It then disables the component, so Unity
    /// stops calling Update and its per-frame UI refreshes.
    /// </summary>
    public void PlayIdleWithoutSetup()
    {
        AssertNotDestroyed(DestroyedState.InRemoveList);
        charUI.PlayIdleWithoutSetup(this);
        enabled = false;
    }

    /// <summary>
    /// Full spawn coroutine: runs InitialSetup, places the character, plays spawn VFX and sound,
    /// then applies spawner-card stat modifiers before adding starting status effects. With
    /// createInPreviewState, several steps change: the room does not recompute monster positions or
    /// mark the spawn complete, no spawn VFX plays, and combat previews are enabled.
    /// </summary>
    public IEnumerator Setup(CharacterStateSetup setup, SpawnPoint startingSpawnPoint = null, SetupVfxData setupVfxData = null, bool createInPreviewState = false)
    {
        AssertNotDestroyed(DestroyedState.InRemoveList);
        InitialSetup(setup);
        
        SetSpawnPoint(startingSpawnPoint, false, !createInPreviewState);
        // Monsters are placed once and then placed again after their room recomputes monster spawn
        // positions.
        if (GetTeamType() == Team.Type.Monsters)
        {
            if (!createInPreviewState)
            {
                startingSpawnPoint?.GetRoomOwner().UpdateSpawnPointPositions(Team.Type.Monsters);
                roomManager.MarkRoomSpawnComplete();
            }

            SetSpawnPoint(startingSpawnPoint, false, !createInPreviewState);
        }
        
        if (setupVfxData != null && !setupVfxData.previewMode && !createInPreviewState)
        {
            // The sprite fades out while creation VFX spawns at the first character-floor VFX
            // location. No VFX spawns when there is no such location.
            GetCharacterUI().DoSpriteFadeout();
            if (GetFirstVFXPosition(VfxAtLoc.Location.CharacterFloor, out Vector3 creationVfxPos))
            {
                vfxManager.SpawnVfx(
                    setupVfxData.prefab,
                    creationVfxPos,
                    previewMode: setupVfxData.previewMode, forStaticSceneOverride: false);
            }
        }

        if (createInPreviewState)
        {
            SpawnedInPreviewMode = true;
            EnableCombatPreviews();
        }
        
        PlayCharacterSound("Combat_Spawn");
        // Starting status effects are added only after both coroutines finish. The removal check
        // is repeated afterwards because the character may have been removed while these steps
        // yielded.
        yield return ApplyBasicAbilityModifiers();
        
        yield return UpdateMoonPhaseUnderstanding();
        
        AssertNotDestroyed(DestroyedState.InRemoveList);
        
        SetupStartingStatusEffects(setup.characterData);
        UpdateCharacterStateUI();
    }

    /// <summary>
    /// Runs the stat parts of setup with charUI set to null, so these steps run with no character
    /// UI attached. The finally block puts the UI back even if a step throws.
    /// </summary>
    public IEnumerator SetupForLogbook()
    {
        AssertNotDestroyed(DestroyedState.InRemoveList);
        var backupCharUI = charUI;
        try
        {
            charUI = null;
            yield return ApplyBasicAbilityModifiers();
            
            yield return SetupGraftedEquipment(null, false);
            AssertNotDestroyed(DestroyedState.InRemoveList);
        
            SetupStartingStatusEffects(characterData);
            UpdateCharacterStateUI();
        }
        finally
        {
            charUI = backupCharUI;
        }
    }

    public int CheatId { get; private set; }

    /// <summary>
    /// Stored in the active record, so preview and primary state can hold different values.
    /// </summary>
    public bool IsSacrifice
    {
        get => PrimaryStateInformation.isSacrifice;
        private set => PrimaryStateInformation.isSacrifice = value;
    }
    public bool IsRecruitedUnit
    {
        get => PrimaryStateInformation.isRecruitedUnit;
        private set => PrimaryStateInformation.isRecruitedUnit = value;
    }
    public bool IsEnchanter { get; private set; }
    public CardState SacrificeCard { get; private set; }

    /// <summary>
    /// Override data wins when set. Otherwise the combat manager supplies the value, so
    /// combatManager must be assigned when there is no override.
    /// </summary>
    public BalanceData.TimingData ActiveTiming => overrideTimingData ?? combatManager.ActiveTiming;
    public BalanceData GetBalanceData() => overrideBalanceData ?? combatManager.GetBalanceData();

    public WeakRef<CharacterState> GetWeakReference() => _weakReference;

    /// <summary>
    /// Refreshes clipping, gradient and dissolve effects every frame. The null-conditional calls
    /// skip all three when there is no character UI.
    /// </summary>
    void Update()
    {
        GetCharacterUI()?.UpdateClipBottom(this, gameCamera, roomManager);
        GetCharacterUI()?.UpdateGradientEffect();
        GetCharacterUI()?.UpdateDissolveEffect();
    }

    public IReadOnlyList<CardUpgradeState> GetAppliedCardUpgrades()
    {
        return PrimaryStateInformation.appliedCardUpgrades;
    }

    /// <summary>
    /// Applies one upgrade's stat, trigger, ability, room modifier and status effect changes to the
    /// active record and reports the outcome through onUpgradeFinished. Success is reported only
    /// after the trigger queue runs. A unique upgrade that is already present ends the coroutine
    /// without calling the callback at all.
    /// </summary>
    public IEnumerator ApplyCardUpgrade(CardUpgradeState cardUpgradeState, bool fromSpawn = false, string upgradeId = "", bool addRoomStateModifiers = true, bool forceCharacterTriggerTooltipsHidden = false, CardState sourceEquipment = null, Action<UpgradeApplicationResult> onUpgradeFinished = null, TrainRoomAttachmentState sourceTrainRoomAttachment = null, bool isFromHiddenTrigger = false)
    {
        AssertNotDestroyed(DestroyedState.InRemoveList);
        
        // Uniqueness is checked by data id, so an upgrade with an empty id is never treated as a
        // duplicate.
        if (cardUpgradeState.IsUnique() && !String.IsNullOrEmpty(cardUpgradeState.GetCardUpgradeDataId()))
        {
            if (PrimaryStateInformation.appliedCardUpgrades.Find(x => x.GetCardUpgradeDataId() == cardUpgradeState.GetCardUpgradeDataId()) != null)
            {
                yield break; // don't apply the same upgrade more than once
            }
        }
        // The upgrade is recorded before the capacity check, and taken back out of the applied
        // list when the room-full case returns Failed_RoomFull below.
        PrimaryStateInformation.appliedCardUpgrades.Add(cardUpgradeState);
        
        // apply size first so a failure case for going over capacity can stop HP increases.
        int additionalSize = cardUpgradeState.GetAdditionalSize();
        
        bool characterInRoom = PrimaryStateInformation.spawnPoint != null;
        // Capacity is checked only for size increases that the upgrade limits to room capacity.
        // Worked example: with count 5 and max 7, an additionalSize of 2 passes because 5 <= 5,
        // while 3 fails and the upgrade is removed again.
        if (additionalSize > 0 && cardUpgradeState.GetRestrictSizeToRoomCapacity())
        {
            // If we're not in a room, then we don't know what capacity we're going to go under (if any).
            // Assume we can fit if unslotted.
            bool roomHasCapacity = !characterInRoom;
            if (characterInRoom)
            {
                CapacityInfo capacityInfo = roomManager.GetRoom(PrimaryStateInformation.spawnPoint.GetRoomOwner().GetRoomIndex())
                    .GetCapacityInfo(teamType);
                roomHasCapacity = capacityInfo.count <= capacityInfo.max - additionalSize;
            }

            if (!roomHasCapacity)
            {
                PrimaryStateInformation.appliedCardUpgrades.Remove(cardUpgradeState);
                onUpgradeFinished?.Invoke(UpgradeApplicationResult.Failed_RoomFull);
                yield break;
            }
        }
        
        // Attack damage and its upgrade total are each clamped at 0 after adding. For example, 3
        // damage plus a -5 upgrade becomes 0.
        PrimaryStateInformation.Size += additionalSize;
        PrimaryStateInformation.AttackDamage += cardUpgradeState.GetAttackDamage();
        PrimaryStateInformation.AttackDamageAddedFromUpgrades += cardUpgradeState.GetAttackDamage();
        PrimaryStateInformation.AttackDamage = Mathf.Max(PrimaryStateInformation.AttackDamage, 0);
        PrimaryStateInformation.AttackDamageAddedFromUpgrades = Mathf.Max(PrimaryStateInformation.AttackDamageAddedFromUpgrades, 0);
        PrimaryStateInformation.DamageBuff += cardUpgradeState.GetAttackDamageBuff();
        PrimaryStateInformation.EquipmentLimit += cardUpgradeState.GetAdditionalEquipmentLimit();
        // Equipment limit is capped at 4 on this path.
        PrimaryStateInformation.EquipmentLimit = Mathf.Min(PrimaryStateInformation.EquipmentLimit, 4);
        // Outside preview mode, a healer's effect parameter follows attack damage changes and is
        // clamped at 0. For example, a parameter of 4 with a +2 damage upgrade becomes 6.
        if (GetHealerEffect() != null && !PreviewMode)
        {
            int value = GetHealerEffect().GetParamInt() + cardUpgradeState.GetAttackDamage();
            value = Mathf.Max(value, 0);
            GetHealerEffect().SetParamInt(value);
        }
        
        // ...Then add HP.
        int addedHP = cardUpgradeState.GetAdditionalHP();
        // HP loss runs first and can kill the character. In that case the rest of the upgrade is
        // skipped and Failed_Dead is reported. The upgrade stays in the applied list, and its size
        // and damage changes are kept.
        if (addedHP < 0)
        {
            yield return DebuffMaxHP(Mathf.Abs(addedHP));

            if (!IsAlive)
            {
                onUpgradeFinished?.Invoke(UpgradeApplicationResult.Failed_Dead);
                yield break;
            }
        }
        else if (addedHP > 0)
        {
            yield return BuffMaxHP(addedHP);
        }
        
        // Checked again after the HP coroutines, which can yield.
        AssertNotDestroyed(DestroyedState.InRemoveList);
        foreach (CharacterTriggerData triggerData in cardUpgradeState.GetTriggerUpgrades())
        {
            // Each trigger is tagged with upgradeId, so RemoveTrigger can later remove only the
            // triggers this upgrade added.
            AddNewCharacterTriggerState(triggerData, upgradeId, forceCharacterTriggerTooltipsHidden, sourceEquipment);
        }

        if (cardUpgradeState.GetUnitAbilityUpgrade() != null)
        {
            // The upgrade's ability replaces the current one unless the upgrade forbids replacing
            // and an ability already exists.
            if (!cardUpgradeState.GetDoNotReplaceExistingUnitAbility() || !HasUnitAbility())
            {
                yield return SetUnitAbility(
                    cardUpgradeState.GetUnitAbilityUpgrade(),
                    isFromEquipment: sourceEquipment != null
                );
            }
        }

        if (addRoomStateModifiers)
        {
            foreach (RoomModifierData roomModifierData in cardUpgradeState.GetRoomModifierUpgrades())
            {
                AddNewCharacterRoomModifierState(roomModifierData);
            }
        }

        List<StatusEffectStackData> statusEffectUpgrades = cardUpgradeState.GetStatusEffectUpgrades();

        // Upgrade stacks are added without naming this character as the triggering character.
        // Duality doubling applies only when the upgrade comes from neither a train room
        // attachment nor a hidden trigger.
        AddStatusEffectStacks(statusEffectUpgrades, fromSpawn, true, sourceTrainRoomAttachment == null && !isFromHiddenTrigger);

        // Triggers queued by the changes above resolve before the UI refresh and the success
        // callback.
        yield return combatManager.RunTriggerQueue();
        UpdateCharacterStateUI();
        onUpgradeFinished?.Invoke(UpgradeApplicationResult.Success);
    }

    /// <summary>
    /// Reverses an upgrade's effects. In two train-attachment cases it also damages the character
    /// for what is taken away. Unlike ApplyCardUpgrade, it reports no result.
    /// </summary>
    public IEnumerator RemoveCardUpgrade(CardUpgradeState cardUpgradeState, string upgradeId = "", bool removeRoomStateModifiers = true, TrainRoomAttachmentState sourceTrainRoomAttachment = null)
    {
        AssertNotDestroyed(DestroyedState.InRemoveList);
        switch (sourceTrainRoomAttachment)
        {
            // Removes the upgrade, recomputes basic stats from the spawner card, then deals the
            // lost max HP as damage. Example: max HP 12 before and 8 after gives a difference of
            // -4, so the upgrade records 4 for this source and the character takes 4 damage.
            case AlphaTrainUpgradeState:
            {
                // Remove Size/HP increase and then deal damage for the removed amount
                int originalHitPoints = PrimaryStateInformation.MaxHp;
                PrimaryStateInformation.appliedCardUpgrades.Remove(cardUpgradeState);
                yield return ApplyBasicAbilityModifiers();
                int newHp = PrimaryStateInformation.MaxHp;
                int difference = newHp - originalHitPoints;
                cardUpgradeState.AddDamageForSourceType(sourceTrainRoomAttachment.GetRoomDefinitionKey(), -difference);
                yield return DamageCharacter(Mathf.Abs(difference), CharacterEventData.Type.TrainUpgradeHealthPenalty);
                break;
            }
            case BetaTrainUpgradeState:
            {
                // Apply damage first and then remove the value
                int difference = PrimaryStateInformation.AttackDamage - PrimaryStateInformation.AttackDamageAddedFromUpgrades;
                cardUpgradeState.AddDamageForSourceType(sourceTrainRoomAttachment.GetRoomDefinitionKey(), difference);
                yield return combatManager.QueueDamage(this, this, difference, CharacterEventData.Type.TrainUpgradeDamagePenalty);
                PrimaryStateInformation.appliedCardUpgrades.Remove(cardUpgradeState);
                break;
            }
            default:
                PrimaryStateInformation.appliedCardUpgrades.Remove(cardUpgradeState);
                break;
        }

        // The shared stat reversal below runs in every case, including the two train cases above.
        int additionalSize = -cardUpgradeState.GetAdditionalSize();
        
        PrimaryStateInformation.Size += additionalSize;
        PrimaryStateInformation.AttackDamage += -cardUpgradeState.GetAttackDamage();
        PrimaryStateInformation.AttackDamageAddedFromUpgrades += -cardUpgradeState.GetAttackDamage();
        PrimaryStateInformation.AttackDamage = Mathf.Max(PrimaryStateInformation.AttackDamage, 0);
        PrimaryStateInformation.AttackDamageAddedFromUpgrades = Mathf.Max(PrimaryStateInformation.AttackDamageAddedFromUpgrades, 0);
        PrimaryStateInformation.DamageBuff += -cardUpgradeState.GetAttackDamageBuff();
        PrimaryStateInformation.EquipmentLimit += -cardUpgradeState.GetAdditionalEquipmentLimit();
        // Equipment limit is held between UNIT_EQUIPMENT_SLOTS and MAX_EQUIPMENT_ALLOWED. The
        // lower bound is applied last, so it wins if the two bounds cross.
        PrimaryStateInformation.EquipmentLimit = Mathf.Min(PrimaryStateInformation.EquipmentLimit, CardPlayerActionState.MAX_EQUIPMENT_ALLOWED);
        PrimaryStateInformation.EquipmentLimit = Mathf.Max(PrimaryStateInformation.EquipmentLimit, CardPlayerActionState.UNIT_EQUIPMENT_SLOTS);
        if (GetHealerEffect() != null && !PreviewMode)
        {
            int value = GetHealerEffect().GetParamInt() + -cardUpgradeState.GetAttackDamage();
            value = Mathf.Max(value, 0);
            GetHealerEffect().SetParamInt(value);
        }
        
        // The HP change is negated. An upgrade that added 5 HP leads to DebuffMaxHP(5), an upgrade
        // that removed HP gets it back through BuffMaxHP, and zero calls BuffMaxHP(0).
        int addedHP = -cardUpgradeState.GetAdditionalHP();
        if (addedHP < 0)
        {
            yield return DebuffMaxHP(Mathf.Abs(addedHP));
        }
        else
        {
            yield return BuffMaxHP(addedHP);
        }

        foreach (CharacterTriggerData triggerData in cardUpgradeState.GetTriggerUpgrades())
        {
            // Passes upgradeId through, so only triggers tagged with it are removed. An empty id
            // removes every trigger of that type.
            yield return RemoveTrigger(triggerData, upgradeId);
        }

        if (cardUpgradeState.GetUnitAbilityUpgrade() != null)
        {
            // remove the unit ability as long as there is a unit ability that doesn't replace
            if ( !cardUpgradeState.GetDoNotReplaceExistingUnitAbility() || !HasUnitAbility() )
            {
                ValidateUnitAbility(); // validate unit ability removed
            }
        }

        if (removeRoomStateModifiers)
        {
            foreach (RoomModifierData roomModifierData in cardUpgradeState.GetRoomModifierUpgrades())
            {
                RemoveCharacterRoomModifier(roomModifierData);
            }
        }

        List<StatusEffectStackData> statusEffectUpgrades = cardUpgradeState.GetStatusEffectUpgrades();

        foreach (StatusEffectStackData statusEffect in statusEffectUpgrades)
        {
            // Stacks are removed by the counts listed on the upgrade.
            RemoveStatusEffect(statusEffect.statusId, statusEffect.count);
        }
        yield return combatManager.RunTriggerQueue();
        SetupStartingStatusEffects(characterData); // Add back any statuses if needed
        UpdateCharacterStateUI();
    }

    private bool CharacterHasDuality(CharacterState characterState)
    {
        // Duality counts as present once the character holds at least one stack.
        return characterState.GetStatusEffectStacks("duality") > 0;
    }

    private bool IsStatusEffectedByDuality(string statusId)
    {
        return StatusEffectDualityState.IsStatusEffectedByDuality(statusId, statusEffectManager);
    }

    /// <summary>
    /// Recomputes attack damage, HP, size and equipment limit from the source character data plus
    /// the spawner card's permanent and temporary modifiers. Without a spawner card nothing
    /// changes. Attack damage, size and equipment limit are overwritten, while HP changes by the
    /// difference from base health. Example: base health 10 modified to 14 calls BuffMaxHP(4), and
    /// modified to 7 calls DebuffMaxHP(3, 1, true).
    /// </summary>
    private IEnumerator ApplyBasicAbilityModifiers()
    {
        AssertNotDestroyed(DestroyedState.InRemoveList);
        if (spawnerCard == null)
        {
            yield break;
        }

        CardStateModifiers modifiers = spawnerCard.GetCardStateModifiers();
        CardStateModifiers temporaryModifiers = spawnerCard.GetTemporaryCardStateModifiers();

        PrimaryStateInformation.AttackDamage = CardStateModifiers.GetUpgradedStatValue(
            GetSourceCharacterData().GetAttackDamage(), CardStateModifiers.StatType.Damage, 
            modifiers, temporaryModifiers);

        int healthDifference = CardStateModifiers.GetUpgradedStatValue(
            GetSourceCharacterData().GetHealth(), CardStateModifiers.StatType.HP,
            modifiers, temporaryModifiers) - GetSourceCharacterData().GetHealth();
        if (healthDifference < 0)
        {
            yield return DebuffMaxHP(Mathf.Abs(healthDifference), 1, true);
        }
        else if (healthDifference > 0)
        {
            yield return BuffMaxHP(healthDifference);
        }
       
        AssertNotDestroyed(DestroyedState.InRemoveList);
        PrimaryStateInformation.Size = CardStateModifiers.GetUpgradedStatValue(
            GetSourceCharacterData().GetSize(), CardStateModifiers.StatType.Size, false, 
            modifiers, temporaryModifiers);

        PrimaryStateInformation.EquipmentLimit = CardStateModifiers.GetUpgradedStatValue(
            GetSourceCharacterData().GetEquipmentLimit(), CardStateModifiers.StatType.EquipmentLimit,
            modifiers, temporaryModifiers);

        // Clamped to 1 through 4, whatever the modifiers give.
        PrimaryStateInformation.EquipmentLimit = Mathf.Clamp(
            PrimaryStateInformation.EquipmentLimit, 1, 4);
    }

    private void SetupRoomModifiers(
        CharacterData characterData, RoomManager roomManager)
    {
        Log.Info(LogGroups.Gameplay, "Setting up room modifiers");
        AssertNotDestroyed(DestroyedState.InRemoveList);
        // Attaches each room modifier listed on the character data, in order.
        foreach (RoomModifierData roomModifierData in characterData.GetRoomModifiersData())
        {
            AddNewCharacterRoomModifierState(roomModifierData);
        }
    }

    private void SetupUpgradeRoomModifiers(
        CharacterData characterData, RoomManager roomManager)
    {
        AssertNotDestroyed(DestroyedState.InRemoveList);
        if (spawnerCard == null)
        {
            return;
        }

        // Reads room modifiers from permanent upgrades only; temporary upgrades are not read here.
        List<CardUpgradeState> cardUpgrades = spawnerCard.GetCardStateModifiers().GetCardUpgrades();

        foreach (CardUpgradeState cardUpgradeState in cardUpgrades)
        {
            foreach (RoomModifierData roomModifierData in cardUpgradeState.GetRoomModifierUpgrades())
            {
                AddNewCharacterRoomModifierState(roomModifierData);
            }
        }
    }

    public List<IRoomStateModifier> GetRoomStateModifiers()
    {
        AssertNotDestroyed(DestroyedState.InRemoveList);
        return PrimaryStateInformation.roomStateModifiers;
    }

    /// <summary>
    /// Yields modifiers of type T lazily in list order. Changing the list during iteration makes
    /// the List enumerator throw.
    /// </summary>
    public IEnumerable<T> GetRoomStateModifiers<T>()
    {
        foreach (IRoomStateModifier roomStateModifier in PrimaryStateInformation.roomStateModifiers)
        {
            if (roomStateModifier is T roomStateModifierResult)
            {
                yield return roomStateModifierResult;
            }
        }
    }

    private void AddNewCharacterRoomModifierState(RoomModifierData roomModifierData)
    {
        AssertNotDestroyed(DestroyedState.InRemoveList);
        // Builds the modifier from the class name in the data, through TypeNameCache and a
        // parameterless constructor. The as cast gives null if the type does not implement
        // IRoomStateModifier.
        IRoomStateModifier roomModifierState = Activator.CreateInstance(TypeNameCache.GetType(roomModifierData.GetRoomStateModifierClassName())) as IRoomStateModifier;
        roomModifierState.Initialize(roomModifierData, allGameManagers.GetCoreManagers());
        AddNewCharacterRoomModifierState(roomModifierState);
    }
    public void AddNewCharacterRoomModifierState(IRoomStateModifier newModifier)
    {
        AssertNotDestroyed(DestroyedState.InRemoveList);
        // The modifier is in the list before it is told about its owner.
        PrimaryStateInformation.roomStateModifiers.Add(newModifier);
        newModifier.OnRoomModifierAttachedToOwner(this);
    }

    private void RemoveCharacterRoomModifier(RoomModifierData roomModifierData)
    {
        AssertNotDestroyed(DestroyedState.InRemoveList);
        IRoomStateModifier roomModifierStateToRemove = null;
        // Matches by data reference. When several modifiers share the data, the last match is
        // removed, and only one is removed per call.
        foreach (IRoomStateModifier roomModifier in PrimaryStateInformation.roomStateModifiers)
        {
            if (roomModifier.GetRoomModifierData() == roomModifierData)
            {
                roomModifierStateToRemove = roomModifier;
            }
        }
        if (roomModifierStateToRemove != null)
        {
            PrimaryStateInformation.roomStateModifiers.Remove(roomModifierStateToRemove);
        }
    }
    #region Triggers

    /// <summary>
    /// Adds a trigger outside preview mode, at the front when prepend is set, and refreshes trigger
    /// icons right away. AddNewCharacterTriggerState does not refresh the icons.
    /// </summary>
    public void AddTrigger(CharacterTriggerData triggerData,
        bool displayIcon = true,
        bool prepend = false,
        int tooltipPriority = 0,
        bool isNoCountModifiersAllowed = false)
    {
        if(PreviewMode)
        {
            return;
        }

        AssertNotDestroyed(DestroyedState.InRemoveList);
        CharacterTriggerState triggerState = new CharacterTriggerState();
        triggerState.Setup(triggerData, teamType, saveManager);
        triggerState.canDisplayOnCharacter = displayIcon;
        triggerState.tooltipPriority = tooltipPriority;
        triggerState.isNoCountModifiersAllowed = isNoCountModifiersAllowed;
        triggers.Insert(prepend ? 0 : triggers.Count, triggerState);
        if (roomManager != null && triggerData.GetTrigger() == CharacterTriggerData.Trigger.OnDeathwish)
        {
            // we aren't really handling the update here, just signaling that it happened
            roomManager.UpdateDeathwish();
        }
        charUI.SetTriggersDirty();
        charUI.RefreshIcons(this);
    }
    
    /// <summary>
    /// Removes matching triggers outside preview mode. A lost-deathwish trigger fires once just
    /// before it is removed.
    /// </summary>
    public IEnumerator RemoveTrigger(CharacterTriggerData triggerData, string upgradeId = "")
    {
        if(PreviewMode)
        {
            yield break;
        }

        AssertNotDestroyed(DestroyedState.InRemoveList);
        CharacterTriggerData.Trigger triggerType = triggerData.GetTrigger();
        
        for (int i = triggers.Count - 1; i >= 0; --i) //reverse iteration for where we remove. 
        {
            CharacterTriggerState characterTriggerState = triggers[i];
            if (characterTriggerState.GetTrigger() == triggerType)
            {
                // An empty upgradeId matches every trigger of this type; otherwise only triggers
                // tagged with that id match.
                if (String.IsNullOrEmpty(upgradeId) || characterTriggerState.triggerId == upgradeId)
                {
                    if (characterTriggerState.GetTrigger() == CharacterTriggerData.Trigger.OnDeathwishLost)
                    {
                        // Queues and runs this trigger with it set as the exclusive trigger,
                        // waiting for it to finish before removal.
                        yield return combatManager.QueueAndRunTrigger(this, characterTriggerState.GetTrigger(), null, true, true, exclusiveTrigger: characterTriggerState);
                    }

                    triggers.RemoveAt(i);
                }
            }
        }
        charUI.SetTriggersDirty();
        charUI.RefreshIcons(this);
    }

    public void RemoveAllTriggers()
    {
        AssertNotDestroyed(DestroyedState.InRemoveList);
        // Clears every trigger, including common unit ability and upgrade triggers.
        triggers.Clear();
        
        charUI.SetTriggersDirty();
        charUI.RefreshIcons(this);
    }

    public void RemoveTriggersOnRelentlessChange()
    {
        AssertNotDestroyed(DestroyedState.InRemoveList);
        for (int i = triggers.Count - 1; i >= 0; --i) //reverse iteration for where we remove. 
        {
            if (triggers[i].GetTriggerData().GetRemoveOnRelentlessChange())
            {
                triggers.RemoveAt(i);
            }
        }

        charUI.RefreshIcons(this);
    }
    
    /// <summary>
    /// Rebuilds the list. Common unit ability triggers come first when the character has a unit
    /// ability, then the character data's own triggers in order. For a pyre heart, the common
    /// triggers are set up with their notifications suppressed.
    /// </summary>
    private void SetupTriggers(CharacterData characterData)
    {
        AssertNotDestroyed(DestroyedState.InRemoveList);
        triggers = new List<CharacterTriggerState>();
        IReadOnlyList<CharacterTriggerData> originalTriggers = characterData.GetTriggers();
        
        if (PrimaryStateInformation.unitAbilityCardData != null)
        {
            if (combatManager != null)
            {
                foreach (CharacterTriggerData common in combatManager.GetUnitAbilityCommonData().GetCommonTriggers())
                {
                    AddNewCharacterTriggerState(common, suppressTriggerNotificationOverride: IsPyreHeart());
                }
            }
        }

        for (int i = 0; i < originalTriggers.Count; i++)
        {
            AddNewCharacterTriggerState(originalTriggers[i]);
        }
    }

    /// <summary>
    /// Adds triggers from permanent upgrades and then from temporary ones. They follow the base
    /// triggers that SetupTriggers added.
    /// </summary>
    private void SetupUpgradeTriggers(CardState spawnerCard)
    {
        AssertNotDestroyed(DestroyedState.InRemoveList);
        if (spawnerCard != null)
        {
            List<CardUpgradeState> cardUpgrades = spawnerCard.GetCardStateModifiers().GetCardUpgrades();

            foreach (CardUpgradeState cardUpgradeState in cardUpgrades)
            {
                foreach (CharacterTriggerData characterTriggerData in cardUpgradeState.GetTriggerUpgrades())
                {
                    AddNewCharacterTriggerState(characterTriggerData);
                }
            }

            // Handle the case where we have additional, temporary upgrades that apply to just this unit ability and this unit ability only.
            foreach (var tempCardModfiers in spawnerCard.GetTemporaryCardStateModifiers().GetCardUpgrades())
            {
                foreach (CharacterTriggerData characterTriggerData in tempCardModfiers.GetTriggerUpgrades())
                {
                    AddNewCharacterTriggerState(characterTriggerData);
                }
            }
        }
    }
    
    /// <summary>
    /// Gets the initial unit ability, including overrides from the spawner card's upgrades
    /// </summary>
    public static CardData GetInitialUnitAbility(CharacterData characterData, CardState spawnerCard, out bool isTemporaryUpgrade)
    {
        // Later upgrades override earlier ones, and temporary upgrades are scanned last. Example:
        // base ability A, a permanent upgrade B that may replace, and a temporary upgrade C that
        // may not, give B with isTemporaryUpgrade false.
        CardData unitAbility = characterData.GetUnitAbilityCardData();
        isTemporaryUpgrade = false;

        if (spawnerCard != null)
        {
            // Apply initial ability upgrade
            foreach (CardUpgradeState cardUpgradeState in spawnerCard.GetCardStateModifiers().GetCardUpgrades())
            {
                if (cardUpgradeState.GetUnitAbilityUpgrade() != null)
                {
                    if (unitAbility == null || cardUpgradeState.GetDoNotReplaceExistingUnitAbility() == false)
                    {
                        unitAbility = cardUpgradeState.GetUnitAbilityUpgrade();
                    }
                }
            }

            // Apply temporary initial ability upgrade
            foreach (var tempCardModfiers in spawnerCard.GetTemporaryCardStateModifiers().GetCardUpgrades())
            {
                if (tempCardModfiers.GetUnitAbilityUpgrade() != null)
                {
                    if (unitAbility == null || tempCardModfiers.GetDoNotReplaceExistingUnitAbility() == false)
                    {
                        isTemporaryUpgrade = true;
                        unitAbility = tempCardModfiers.GetUnitAbilityUpgrade();
                    }
                }
            }
        }

        return unitAbility;
    }
    
    /// <summary>
    /// Appends a trigger without refreshing icons, unlike AddTrigger. Triggers from equipment are
    /// set up as equipment triggers and tagged with the given id.
    /// </summary>
    private void AddNewCharacterTriggerState(
        CharacterTriggerData triggerData, 
        string id = "", 
        bool forceTooltipHidden = false, 
        CardState sourceEquipment = null,
        bool suppressTriggerNotificationOverride = false)
    {
        if(PreviewMode)
        {
            return;
        }

        AssertNotDestroyed(DestroyedState.InRemoveList);
        CharacterTriggerState newTriggerState = new CharacterTriggerState();
        newTriggerState.Setup(triggerData, teamType, saveManager, suppressTriggerNotificationOverride, sourceEquipment != null);
        newTriggerState.triggerId = id;
        // Bind trigger to equipment
        if (sourceEquipment != null)
        {
            foreach (CardEffectState cardEffectState in newTriggerState.GetEffectStates())
            { 
                cardEffectState.BindToParentEquipment(sourceEquipment);
            }
        }
        if (forceTooltipHidden)
        {
            newTriggerState.SetHideTriggerTooltip(forceTooltipHidden);
        }

        triggers.Add(newTriggerState);
        if (roomManager != null && newTriggerState.GetTrigger() == CharacterTriggerData.Trigger.OnDeathwish)
        {
            roomManager.UpdateDeathwish();
        }
    }
    #endregion
    #region StatusEffects

    /// <summary>
    /// Adds positive counts, removes negative counts and ignores zero. With applyDuality and a
    /// duality stack present, counts of affected effects double: 3 becomes 6, and -2 becomes -4, so
    /// 4 stacks are removed. hasDuality is read once before the loop, so duality added by this same
    /// call does not change later entries.
    /// </summary>
    private void AddStatusEffectStacks(IEnumerable<StatusEffectStackData> statusEffectStacks, bool fromSpawn = true, bool ignoreTriggeringCharacter = false, bool applyDuality = false)
    {
        AssertNotDestroyed(DestroyedState.InRemoveList);
        if (statusEffectStacks != null)
        {
            AddStatusEffectParams addParams = new AddStatusEffectParams()
            {
                spawnEffect = fromSpawn,
                sourceIsHero = GetTeamType() == Team.Type.Heroes
            };
            bool hasDuality = CharacterHasDuality(this);

            foreach (StatusEffectStackData statusStackData in statusEffectStacks)
            {
                int equipmentCount = statusStackData.count;

                if (applyDuality && hasDuality && IsStatusEffectedByDuality(statusStackData.statusId))
                {
                    equipmentCount *= 2;
                }

                if (equipmentCount > 0)
                {
                    AddStatusEffect(statusStackData.statusId, equipmentCount, addParams, ignoreTriggeringCharacter ? null : this, true);
                }
                else if (statusStackData.count < 0)
                {
                    RemoveStatusEffect(statusStackData.statusId, Mathf.Abs(equipmentCount), true);
                }
            }
        }
    }

    private void SetupStartingStatusEffects(CharacterData setupCharacterData)
    {
        AssertNotDestroyed(DestroyedState.InRemoveList);
        if (PrimaryStateInformation.unitAbilityCardData != null)
        {
            // A unit ability brings one unit_ability stack and a cooldown stack sized to the spawn
            // cooldown.
            allStartingStatusEffects.Add(new StatusEffectStackData()
            {
                statusId = "unit_ability",
                count = 1
            });
            allStartingStatusEffects.Add(new StatusEffectStackData()
            {
                statusId = "cooldown",
                count = GetUnitAbilityCooldownAtSpawn()
            });
        }
        foreach (StatusEffectStackData seStackDatum in setupCharacterData.GetStartingStatusEffects())
        {
            allStartingStatusEffects.Add(seStackDatum);
        }

        if (spawnerCard != null)
        {
            // Merges in status effects from permanent and then temporary spawner-card upgrades.
            allStartingStatusEffects =
                StatusEffectHelper.MergeStatusEffectDatas(false, allStartingStatusEffects, spawnerCard.GetCardStateModifiers().GetCardUpgrades());
            allStartingStatusEffects =
                StatusEffectHelper.MergeStatusEffectDatas(false, allStartingStatusEffects, spawnerCard.GetTemporaryCardStateModifiers().GetCardUpgrades());
        }

        // Moves duality entries ahead of all others. List.Sort is not stable, so the relative
        // order of the remaining entries can change.
        allStartingStatusEffects.Sort((a, b) => (b.statusId == "duality").CompareTo(a.statusId == "duality"));
        AddStatusEffectStacks(allStartingStatusEffects, ignoreTriggeringCharacter: false, fromSpawn: true, applyDuality: true);
        // Immunities are added after all starting stacks.
        foreach (string immunityStatusId in setupCharacterData.GetStatusEffectImmunities())
        {
            AddImmunity(immunityStatusId);
        }
    }
    #endregion
    #region Subtypes
    private void SetupSubtypes(CharacterData characterData)
    {
        AssertNotDestroyed(DestroyedState.InRemoveList);
        subtypes = characterData.GetSubtypes();
    }
    
    public Vector3 GetWorldPosition()
    {
        // Asserts the character has not been removed before reading its transform position.
        AssertNotDestroyed(DestroyedState.InRemoveList);
        return transform.position;
    }
    #endregion Subtypes
}
