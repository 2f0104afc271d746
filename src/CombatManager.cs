/*
 * Drives a turn-based battle as a Unity component. StartCombat launches the RunCombat coroutine,
 * which loops each turn through pre-combat, the player's monster turn, room-by-room unit combat,
 * the hero turn and end-of-turn phases until StopCombat or a forced stop halts it. Card plays
 * enter effectsQueue and are resolved by ApplyEffects. Character triggers go through a trigger
 * queue that RunTriggerQueue drains, and RemoveDeadCharacters follows it. Battle and card-play
 * previews rerun combat or card effects synchronously with saveManager.PreviewMode set, and card
 * previews also swap in a temporary trigger queue. Collaborating managers arrive through
 * dependency-injection callbacks, and state changes go out through public Signal fields.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using LansaLix;
using LansaLix.Audio;
using LansaLix.Logging;
using UnityEngine;

public sealed partial class CombatManager : MonoBehaviour, IProvider, IClient, ICharacterNotifications
{
    /// <summary>
    /// Source of balance data for GetBalanceData, energy and hand-size limits, and the
    /// deployment-phase lists of disallowed character and card triggers. QueueTrigger skips its
    /// deployment filter when this is null.
    /// </summary>
    [SerializeField]
    private AllGameData allGameData;
    [SerializeField]
    private HeroManager heroManager;
    [SerializeField]
    private MonsterManager monsterManager;
    [SerializeField]
    private RoomManager roomManager;
    [SerializeField]
    private CombatBackgroundManager backgroundManager;
    [SerializeField]
    private CardManager cardManager;
    [SerializeField]
    private RoomUI roomUI;
    [SerializeField]
    private LansaLix.CameraControls gameCamera;
    [SerializeField]
    private Chatter chatter;
    /// <summary>
    /// Fallback damage VFX. GetAppledVfxUsingDefault returns it when no character-located applied
    /// VFX, no affected VFX and no attacker impact VFX decides otherwise.
    /// </summary>
    [SerializeField, VfxAtLoc(VfxAtLoc.LocAttr.All, false, false)]
    private VfxAtLoc combatReactVFXPrefab;
    [SerializeField, VfxAtLoc(VfxAtLoc.LocAttr.Character, false, false)]
    private VfxAtLoc feedingVFX;
    [SerializeField]
    private UnitAbilityCommonData unitAbilityCommonData;
    [SerializeField]
    private MessageUI messageUI;
    /// <summary>
    /// Scenarios whose battles run the trigger-unit intro ftue coroutine on turns after deployment.
    /// RunCombat tests membership with List.Contains.
    /// </summary>
    [SerializeField]
    private List<ScenarioData> triggerFtueCombatScenarios = new List<ScenarioData>();

    public Chatter Chatter => this.chatter;
    /// <summary>
    /// Both capacity queries return -1 instead of throwing while no SaveManager has been injected,
    /// so callers can tell 'not yet known' from a real count.
    /// </summary>
    public int NumSpawnPointsPerFloor(Team.Type team) => saveManager?.GetNumSpawnPointsPerFloor(team) ?? -1;
    public int CharacterCapacityPerFloor => saveManager?.GetCharacterCapacityPerFloor() ?? -1;
    public VfxAtLoc FeedingVFX => this.feedingVFX;
    public CardData LastMixCardSelected { get; set; }
    public CardUpgradeData LastMixUpgradeSelected { get; set; }
    public bool AllScenarioBossesDead { get; set; }
    /// <summary>
    /// Zeroed each time SetCharacterPreviewState switches to Calculating, so each battle preview
    /// starts from 0.
    /// </summary>
    public int TrueFinalBossBattlePreviewHpChange { get; set; }
    /// <summary>
    /// Set through SetCharacterPreviewState, which also pushes the same state to both character
    /// managers and the room manager.
    /// </summary>
    public CharacterState.CombatPreviewState CombatPreviewState { get; private set; }
    /// <summary>
    /// True while the Elixir screen is up. AllowExternalInput then reports true even while the
    /// effect queue has input blocked.
    /// </summary>
    public bool IsMixing => this.screenManager != null && this.screenManager.GetScreenActive(ScreenName.Elixir);
    private ScenarioData currentScenarioData;

    private AllGameManagers allGameManagers;
    private SoundManager soundManager;
    private AdaptiveCombatMusicDriver adaptiveMusic;
    private StatusEffectManager statusEffectManager;
    private RelicManager relicManager;
    private SaveManager saveManager;
    private GameVFXManager vfxManager;
    private PlayerManager playerManager;
    private PopupNotificationManager popupNotificationManager;
    private ScreenManager screenManager;
    private GameStateManager gameStateManager;
    private CardStatistics cardStatistics;
    private ReplayManager replayManager;
    /// <summary>
    /// Projectiles whose DOMove tween is currently running. OnDestroy kills their tweens without
    /// completing them, so none keeps running after this component is gone.
    /// </summary>
    private List<GameObject> projectileTweenGameObjects = new List<GameObject>();
    /// <summary>
    /// Holds the post-impact sequences that move sweep projectiles onward and despawn projectiles.
    /// It is pruned before each new sequence and killed in OnDestroy.
    /// </summary>
    private TweenList tweenList = new TweenList();
    /// <summary>
    /// Handle to the RunCombat coroutine. A non-null value is what GetIsRunningCombat means by
    /// 'running'. StopCombatLoop and ForceStopBattleCoroutine stop it and set it back to null.
    /// </summary>
    private CoroutineController mainCombatLoop;
    /// <summary>
    /// Set by StopRunningBattlePreviewCoroutine. The battle-preview room loop in RunMonsterTurn
    /// checks it, so rooms not yet previewed are skipped after a stop.
    /// </summary>
    private bool battlePreviewStopped;
    private CombatManager.Phase combatPhase;
    /// <summary>
    /// True from the moment RunMonsterTurn hands control to the player until the turn ends or
    /// StopCombat runs. Every change is dispatched on monsterTurnPlayerHasControlSignal.
    /// </summary>
    private bool monsterTurnPlayerHasControl;
    private CharacterState lastAttackedCharacter;
    private CharacterState lastAbilityActivatorCharacter;
    private CharacterState lastAbilityActivatorCharacterPreview;
    /// <summary>
    /// Static, so recorded battle triggers belong to the type rather than to an instance. Each
    /// StartCombat resets the live set. The preview set is rebuilt as a copy of it before each
    /// preview, and GetBattleTriggerEffects picks the preview set while saveManager is in preview
    /// mode, so records made during a preview do not reach the live set.
    /// </summary>
    private static BattleTriggeredEvents battleTriggeredEvents;
    private static BattleTriggeredEvents battleTriggeredEventsPreview;
    /// <summary>
    /// One-shot energy adjustment for the coming turn. GetModifiedEnergyPerTurn adds it, and
    /// RunMonsterTurn zeroes it right after energy is granted. modifiedEnergyEveryTurn is added the
    /// same way, but RunMonsterTurn does not zero it.
    /// </summary>
    private int modifiedEnergyNextTurn;
    private int modifiedEnergyEveryTurn;
    private HandUI handUI;
    /// <summary>
    /// Turn index: 0 is the deployment (placement) phase and 1 is the opening-draw turn. RunCombat
    /// increments it once at the end of each loop iteration. Several rules key off it; for example,
    /// at 0 deployment-disallowed triggers are dropped and feeder rules are skipped.
    /// </summary>
    private int turnCounter;
    private int totalWaves;
    /// <summary>
    /// Dirty flag for battle previews. It is set after each resolved effect batch, at the start of
    /// each turn, on card-pile changes during the monster turn, and by
    /// ToggleCombatPreviewFromExternalSource. RunMonsterTurn recalculates previews only while it is
    /// set, and clears it afterwards.
    /// </summary>
    private bool combatStateChanged;
    /// <summary>
    /// Guards ShowKillCam against overlapping runs. It also makes CheckIfUnitCombatShouldContinue
    /// stop relentless rounds while a kill cam plays.
    /// </summary>
    private bool isKillCamActivated;
    private int bossHPAtGameLoss;
    private int bossMaxHPAtGameLoss;
    /// <summary>
    /// Set to turnCounter + 1 once the turn's hand is drawn, so HaveCardsBeenDrawnForCurrentTurn
    /// (turnCounter &lt; this value) becomes true then. For example, after drawing on turn 3 it
    /// holds 4; when the loop moves to turn 4 the check is false again until that turn's draw.
    /// </summary>
    private int turnCardsNotYetDrawn;
    /// <summary>
    /// Frame deadline set by StopCombatLoop while it waits for a resolving card effect. 0 means no
    /// stop is pending.
    /// </summary>
    private int frameToStopCombatLoop;
    /// <summary>
    /// Mirrors the card manager's OnCardEffectResolving event. StopCombatLoop waits on it before
    /// stopping the loop.
    /// </summary>
    private bool cardEffectResolving;
    private CombatFtue combatFtue = new CombatFtue();
    /// <summary>
    /// Per-character stats captured at the start of PreviewCardPlay. They are compared with the
    /// post-preview stats to drive the preview visuals.
    /// </summary>
    private Dictionary<CharacterState, CharacterState.ComparableStats> previewCardPlayStats = new Dictionary<CharacterState, CharacterState.ComparableStats>();
    /// <summary>
    /// Characters whose turn-start statuses forbade attacking/healing or firing triggers.
    /// DoRoomCombat clears these lists at the start of each round, and DoUnitPostCombat reads them.
    /// </summary>
    private List<CharacterState> cannotAttackOrHealCharacters = new List<CharacterState>();
    private List<CharacterState> cannotFireTriggersCharacters = new List<CharacterState>();
    private List<CharacterState> unitCombatAttackerCharacters = new List<CharacterState>();
    private List<CharacterState> unitCombatTargetCharacters = new List<CharacterState>();
    private List<CharacterState> toPreviewCharacters = new List<CharacterState>();
    private List<CharacterState> unitCombatMonsters = new List<CharacterState>();
    private List<CharacterState> unitCombatHeroes = new List<CharacterState>();
    private List<CharacterState> movingCharacterBuffer = new List<CharacterState>();
    /// <summary>
    /// Free lists for ApplyCardTriggers. Each call takes its own list from here and returns it, so
    /// a nested ApplyCardTriggers reached through fired effects does not clear a list that an outer
    /// call is still iterating.
    /// </summary>
    private List<List<CharacterState>> applyCardTriggersCharactersPoolAvailable = new List<List<CharacterState>>(2);
    private List<CharacterState> unitsInTower = new List<CharacterState>();
    /// <summary>
    /// Shared scratch list for GetTargetCharacters and GetAllCharactersInRoom. In
    /// GetTargetCharacters it collects characters that a damage effect is predicted to kill, so
    /// target collection for later effects skips them.
    /// </summary>
    private List<CharacterState> skipCharacters = new List<CharacterState>(7);
    private HashSet<CharacterState> uniqueTargetCharacters = new HashSet<CharacterState>();
    /// <summary>
    /// Characters that died in RunBossKillPreview's dry run of the current strike. RunUnitTurn uses
    /// it to skip per-target hit-react waits and to time the un-teleport.
    /// </summary>
    private List<CharacterState> killedTargets = new List<CharacterState>();
    /// <summary>
    /// One instance reused by every FireCardTriggers call; only playedCard is assigned before use.
    /// </summary>
    private CardTriggerEventParams triggerEffectParams = new CardTriggerEventParams();
    private TargetHelper.AttackInfo attackInfo = new TargetHelper.AttackInfo();
    /// <summary>
    /// Both stacks are driven with Run() from code that does not yield around the call
    /// (PreviewCardPlay is not a coroutine), so the pushed preview work finishes inside that call.
    /// </summary>
    private EnumeratorStack battlePreviewCoroutine = new EnumeratorStack();
    private EnumeratorStack cardPlayPreviewCoroutine = new EnumeratorStack();
    /// <summary>
    /// The CombatDelayRecorderContext scopes in RunUnitTurn are built on these recorders. Their
    /// Delay values are subtracted from the hit-react waits.
    /// </summary>
    private CombatDelayRecorders combatDelayRecorders = new CombatDelayRecorders();
    public Signal<Phase> combatPhaseSignal = new Signal<Phase>();
    public Signal<bool> monsterTurnPlayerHasControlSignal = new Signal<bool>();
    public Signal<int, int, bool> turnCountSignal { get; } = new Signal<int, int, bool>();
    public Signal combatFinishedSignal = new Signal();
    public Signal killCamEnabledSignal = new Signal();
    public Signal killCamFinishedSignal = new Signal();
    public Signal<int /* damage */, CharacterState.ApplyDamageParams> characterDamageSignal = new Signal<int, CharacterState.ApplyDamageParams>();
    public Signal<CharacterState> characterRemovedSignal = new Signal<CharacterState>();
    public Signal<int /* pyreArmor */> pyreArmorChangedSignal { get; } = new Signal<int>();
    public Signal<BattleResourceIncreaseDisplay.Data> energyNextTurnChangedSignal { get; } = new Signal<BattleResourceIncreaseDisplay.Data>();
    public Signal<BattleResourceIncreaseDisplay.Data> cardDrawNextTurnChangedSignal { get; } = new Signal<BattleResourceIncreaseDisplay.Data>();
    public Signal<CharacterState> characterAbilityChangedSignal = new Signal<CharacterState>();
    public Signal<CharacterState> characterAbilityAvailableSignal = new Signal<CharacterState>();
    public Signal<CharacterState> characterAbilityUnavailableSignal = new Signal<CharacterState>();
    public Signal pyreAbilityChangedSignal = new Signal();
    /// <summary>
    /// Actions queued for the next turn. FireQueuedActions dequeues and calls each one once at the
    /// start of a monster turn, and StopCombat clears any that are left.
    /// </summary>
    private Queue<Action> delayedActionsQueue = new Queue<Action>(5);
    /// <summary>
    /// Actions called at the start of every monster turn, after the one-shot queue. They stay
    /// registered until StopCombat clears the list.
    /// </summary>
    private List<Action> everyTurnActionsList = new List<Action>(5);
    /// <summary>
    /// Pending effect batches from card plays and cheats. ProcessEffectsQueue resolves them in FIFO
    /// order during the monster turn.
    /// </summary>
    private Queue<EffectQueueData> effectsQueue = new Queue<EffectQueueData>(10);

    /// <summary>
    /// Every enqueue, dequeue and count on the trigger queue goes through this property. While a
    /// card-play preview or boss-kill dry run has the temporary queue enabled, it points at
    /// _temporaryTriggerQueue, so those runs consume a copy and leave the real pending triggers
    /// untouched.
    /// </summary>
    private Queue<TriggerQueueData> TriggerQueue => (this.temporaryTriggerQueueEnabled == true) ? _temporaryTriggerQueue : _primaryTriggerQueue;
    private Queue<TriggerQueueData> _primaryTriggerQueue = new Queue<TriggerQueueData>(10);
    private Queue<TriggerQueueData> _temporaryTriggerQueue = new Queue<TriggerQueueData>(10);
    /// <summary>
    /// Cleared while effect batches resolve or the turn is being ended. Set again once
    /// ProcessEffectsQueue has drained the queue. Read through AllowExternalInput.
    /// </summary>
    private bool _allowExternalInput = true;
    private bool temporaryTriggerQueueEnabled;
    /// <summary>
    /// Starts at -1 so the first Cheat_ShakeCamera call produces level 0; later calls cycle through
    /// 1, 2, 3, 0.
    /// </summary>
    private int cheatShakeLevel = -1;
    private List<CharacterState> updateCharacterStates = new List<CharacterState>();
    /// <summary>
    /// Diagnostic counters updated by the constructor. Awake reports them when
    /// characterRemovedSignal is unexpectedly null.
    /// </summary>
    private static bool _debugWasSignalInitializedInCtor = true;
    private static int _debugNumSignalInitializedInCtor = 0;
    private static int _debugNumCtorCalls = 0;

    /// <summary>
    /// Field initializers run before this body, so characterRemovedSignal is expected to be
    /// non-null here; the counters record how often that held.
    /// </summary>
    public CombatManager()
    {
        ++_debugNumCtorCalls;

        _debugWasSignalInitializedInCtor = this.characterRemovedSignal != null;
        if (_debugWasSignalInitializedInCtor) ++_debugNumSignalInitializedInCtor;
    }

    /// <summary>
    /// Hooks this manager into both character managers' notifications and into the card manager's
    /// draw-modifier, pile-change and effect-resolving events. Each hookup has a matching removal
    /// in OnDestroy. Every reference is null-checked because serialized or injected fields may be
    /// unset.
    /// </summary>
    private void Awake()
    {
        Log.Info(LogGroups.Engine, "CombatManager.Awake() - characterRemovedSignal is " + this.characterRemovedSignal?.ToString());
        if (this.characterRemovedSignal == null)
        {
            Log.Error(LogGroups.Engine, $"CombatManager.Awake(): characterRemovedSignal isn't set. Was set in ctor: {_debugNumSignalInitializedInCtor}. Num Ctor calls: {_debugNumCtorCalls}.  Num times it was set in ctor: {_debugNumSignalInitializedInCtor}.");
        }

        this.combatFtue.Initialize();
        this.heroManager?.AddCharactersNotification(this);
        this.monsterManager?.AddCharactersNotification(this);
        this.cardManager?.DrawCountModifierChangedSignal.AddListener(DispatchCardDrawNextTurnSignal);
        this.cardManager?.cardPilesChangedSignal.AddListener(OnCardPileChanged);

        if (this.playerManager != null)
        {
            this.playerManager.moonPhaseChangedSignal.AddListener(HandleMoonPhaseChanged);
        }        
        if (this.cardManager != null)
        {
            this.cardManager.OnCardEffectResolving += OnCardEffectResolveChange;
        }
    }

    /// <summary>
    /// Moon-phase relic bonuses feed the next-turn energy display (see
    /// DispatchEnergyNextTurnSignal), so it is recomputed on every phase change.
    /// </summary>
    private void HandleMoonPhaseChanged(PlayerManager.MoonPhase obj)
    {
        DispatchEnergyNextTurnSignal();
    }

    /// <summary>
    /// Registers this manager as a provider for other clients, then builds the music driver from
    /// the roomManager, statusEffectManager and saveManager references held at this point.
    /// </summary>
    private void Start()
    {
        Log.Info(LogGroups.Engine, "CombatManager.Start() - characterRemovedSignal is " + characterRemovedSignal?.ToString());
        DepInjector.AddProvider(this);
        this.adaptiveMusic = new AdaptiveCombatMusicDriver(this.roomManager, this.statusEffectManager, this.saveManager);
    }

    /// <summary>
    /// Undoes setup. It unregisters the provider, detaches the listeners added in Awake and
    /// NewProviderAvailable, kills in-flight projectile tweens and sequences, clears the KillCam
    /// time scale and ftue state, then drops the cardManager reference.
    /// </summary>
    private void OnDestroy()
    {
        Log.Info(LogGroups.Engine, "CombatManager.OnDestroy()");
        DepInjector.Remove<CombatManager>(this);

        this.combatPhaseSignal?.RemoveAllListeners();
        
        if (this.saveManager)
        {
            this.saveManager.pyreHPChangedSignal.RemoveListener(HandleTowerHPChanged);
            this.saveManager.gameSequenceChangedSignal.RemoveListener(HandleGameSequenceChange);
            // Leaves the shared save manager out of preview mode in case this object is destroyed
            // during a preview.
            this.saveManager.PreviewMode = false;
        }
        this.screenManager?.screenChangedSignal.RemoveListener(HandleScreenChanged);
        this.handUI?.BehaviorStateChangedSignal.RemoveListener(HandleCardSelectionStateChanged);

        // Kills each in-flight projectile tween without jumping it to its end state
        // (DOKill(false)). Entries that Unity has already destroyed compare equal to null and are
        // skipped.
        for (int i = this.projectileTweenGameObjects.Count - 1; i >= 0; --i)
        {
            GameObject gameObject = this.projectileTweenGameObjects[i];
            if (gameObject != null)
            {
                gameObject.transform.DOKill(false);
            }
        }
        this.tweenList.KillAll();

        this.soundManager?.ResetDuplicateIgnore();

        adaptiveMusic.ClearMemory();

        this.allGameManagers?.GetTimeScaleManager()?.ClearTimeScale(TimeScaleType.KillCam);

        this.combatFtue.OnDestroy();

        if (this.playerManager != null)
        {
            this.playerManager.moonPhaseChangedSignal.RemoveListener(HandleMoonPhaseChanged);
        }

        TargetHelper.Clear();
        this.heroManager?.RemoveCharactersNotification(this);
        this.monsterManager?.RemoveCharactersNotification(this);
        this.cardManager?.DrawCountModifierChangedSignal.RemoveListener(DispatchCardDrawNextTurnSignal);
        this.cardManager?.cardPilesChangedSignal.RemoveListener(OnCardPileChanged);
        if (this.cardManager != null)
        {
            this.cardManager.OnCardEffectResolving -= OnCardEffectResolveChange;
        }
        this.cardManager = null;
    }

    /// <summary>
    /// Called for each provider that appears. MapProvider assigns a field when the provider is of
    /// that field's type and reports whether it did. Listeners on the screen manager, hand UI and
    /// save manager are added only when that mapping took place.
    /// </summary>
    public void NewProviderAvailable(IProvider provider)
    {
        DepInjector.MapProvider(provider, ref this.allGameManagers);
        DepInjector.MapProvider(provider, ref this.soundManager);
        DepInjector.MapProvider(provider, ref this.relicManager);
        DepInjector.MapProvider(provider, ref this.statusEffectManager);
        DepInjector.MapProvider(provider, ref this.playerManager);
        DepInjector.MapProvider(provider, ref this.popupNotificationManager);
        DepInjector.MapProvider(provider, ref this.gameStateManager);
        DepInjector.MapProvider(provider, ref this.cardStatistics);
        DepInjector.MapProvider(provider, ref this.replayManager);

        if (DepInjector.MapProvider(provider, ref this.screenManager))
        {
            this.screenManager.screenChangedSignal.AddListener(HandleScreenChanged);
        }

        if (DepInjector.MapProvider(provider, ref this.handUI))
        {
            this.handUI.BehaviorStateChangedSignal.AddListener(HandleCardSelectionStateChanged);
        }

        if (DepInjector.MapProvider(provider, ref this.vfxManager))
        {
            Log.Info(LogGroups.Engine, "GameVFXManager active VFX: " + vfxManager.GetActiveVfxDump(Environment.NewLine));
        }

        // A newly mapped save manager is subscribed to pyre HP and game-sequence changes and
        // forced out of preview mode.
        if (DepInjector.MapProvider(provider, ref this.saveManager))
        {
            this.saveManager.pyreHPChangedSignal.AddListener(HandleTowerHPChanged);
            this.saveManager.gameSequenceChangedSignal.AddListener(HandleGameSequenceChange);

            this.saveManager.PreviewMode = false;
        }
    }

    public void NewProviderFullyInstalled(IProvider provider)
    {
    }

    /// <summary>
    /// Mirror of NewProviderAvailable for a provider that is going away.
    /// </summary>
    public void ProviderRemoved(IProvider provider)
    {
        DepInjector.UnmapProvider(provider, ref this.allGameManagers);
        DepInjector.UnmapProvider(provider, ref this.soundManager);
        DepInjector.UnmapProvider(provider, ref this.relicManager);
        DepInjector.UnmapProvider(provider, ref this.handUI);
        DepInjector.UnmapProvider(provider, ref this.statusEffectManager);
        DepInjector.UnmapProvider(provider, ref this.playerManager);
        DepInjector.UnmapProvider(provider, ref this.popupNotificationManager);
        DepInjector.UnmapProvider(provider, ref this.gameStateManager);
        DepInjector.UnmapProvider(provider, ref this.screenManager);
        DepInjector.UnmapProvider(provider, ref this.vfxManager);
        DepInjector.UnmapProvider(provider, ref this.saveManager);
        DepInjector.UnmapProvider(provider, ref this.cardStatistics);
        DepInjector.UnmapProvider(provider, ref this.replayManager);
    }

    /// <summary>
    /// Dereferences saveManager directly, so it must be mapped before any coroutine here reads
    /// timing.
    /// </summary>
    public BalanceData.TimingData ActiveTiming => this.saveManager.GetActiveTiming();

    public BalanceData GetBalanceData()
    {
        return this.allGameData.GetBalanceData();
    }

    public CombatDelayRecorders CombatDelayRecorders => this.combatDelayRecorders;

    /// <summary>
    /// Checks for unlocks, then shows only the pending class, pyre heart, room and mastery card
    /// frame unlocks. When either manager is missing, nothing happens and callback is not invoked.
    /// </summary>
    public void ShowPostBattleUnlocks(Action callback)
    {
        if (this.saveManager != null && this.gameStateManager != null)
        {
            this.saveManager.CheckForNewUnlocks();
            this.gameStateManager.TryShowPendingUnlocks(callback, new List<MetagameSaveData.UnlockedFeature> { MetagameSaveData.UnlockedFeature.Class, MetagameSaveData.UnlockedFeature.PyreHeart, MetagameSaveData.UnlockedFeature.Room, MetagameSaveData.UnlockedFeature.MasteryCardFrame });
        }
    }

    /// <summary>
    /// Sums every room's hand-size modifier; for example, rooms contributing +1, 0 and -2 give -1.
    /// </summary>
    private int GetRoomStateHandSizeModification()
    {
        var result = 0;
        for (int i = 0; i < this.roomManager.GetNumRooms(); i++)
        {
            var roomState =  this.roomManager.GetRoom(i);
            result += roomState.GetRoomStateModifiedHandSize(this.heroManager, this.monsterManager, this.roomManager);
        }
        return result;
    }

    /// <summary>
    /// Base start-of-turn draw from the save data, plus the room modifiers when
    /// includeTemporaryEffects is true, floored at 0. For example, base 5 with rooms summing -2
    /// gives 3, and rooms summing -7 give 0. The room sum is computed either way.
    /// </summary>
    public int GetStartOfTurnCards(bool includeTemporaryEffects = true)
    {
        int roomStateCards = GetRoomStateHandSizeModification();

        int result = this.saveManager.GetStartOfTurnCards() + ((includeTemporaryEffects == true) ? roomStateCards : 0);
        return Mathf.Max(result, 0);
    }

    public CombatManager.Phase GetCombatPhase()
    {
        return this.combatPhase;
    }

    /// <summary>
    /// Turn 0 is the deployment phase and turn 1 the opening draw; both properties read turnCounter
    /// directly.
    /// </summary>
    public bool IsPlacementPhase => this.turnCounter == 0;

    public bool IsOpeningDrawPhase => this.turnCounter == 1;

    public int GetTurnCount() => this.turnCounter;

    /// <summary>
    /// True from the moment the current turn's hand has been drawn; see turnCardsNotYetDrawn.
    /// </summary>
    public bool HaveCardsBeenDrawnForCurrentTurn() => this.turnCounter < this.turnCardsNotYetDrawn;

    public UnitAbilityCommonData GetUnitAbilityCommonData() => this.unitAbilityCommonData;

    /// <summary>
    /// Prepares a battle and launches RunCombat. Input is blocked until the effect queue first
    /// drains, turn counters restart at 0, card plays start enqueuing effects, and the live
    /// battle-trigger records are reset. The wave counter is then broadcast and the phase becomes
    /// Start before the loop is started.
    /// </summary>
    public void StartCombat(ScenarioData data)
    {
        Log.Info(LogGroups.Gameflow, $"Entered Battle {data.name} (trial enabled: {this.saveManager.GetTrialEnabled()} - {this.saveManager.GetTrialData(false)?.name ?? "None"})");

        currentScenarioData = data;
        this.backgroundManager.SetBackground(data.GetBackgroundData(), this.soundManager);
        this.totalWaves = data.GetSpawnPattern().GetNumGroups(false);

        // A second StartCombat while mainCombatLoop is set logs an error and returns without
        // touching turn state or subscriptions.
        if (this.GetIsRunningCombat())
        {
            Log.Error(LogGroups.Gameplay, "Cannot start combat because combat already is running.");
            return;
        }

        this._allowExternalInput = false;
        this.turnCounter = 0;
        this.turnCardsNotYetDrawn = 0;
        this.saveManager.AnalyticsSetBattleStartTime();
        this.saveManager.SetActiveTimingLudacrisMode(false);
        // From here every played card enqueues its effects. StopCombat removes this handler, so
        // StartCombat and StopCombat must stay paired or plays would be enqueued twice.
        this.cardManager.OnCardPlayedCallback += this.QueueEffect;
        this.adaptiveMusic.StartBattle(data.GetBattleTrackNameData());

        CombatManager.InitializeBattleTriggerEvents(ref CombatManager.battleTriggeredEvents);
        this.turnCountSignal.Dispatch(this.turnCounter, this.totalWaves, data.GetSpawnPattern().GetIsLoopingScenario());
        this.heroManager.StartCombat();

        this.SetCombatPhase(CombatManager.Phase.Start);

        // Storing the controller is what makes GetIsRunningCombat true.
        mainCombatLoop = this.StartCoroutineController(this.RunCombat());
    }

    /// <summary>
    /// Stops the loop at once, without StopCombatLoop's grace frames or StopCombat's bookkeeping.
    /// HandleGameSequenceChange uses it when the sequence becomes GameOver.
    /// </summary>
    private void ForceStopBattleCoroutine()
    {
        mainCombatLoop?.Stop();
        mainCombatLoop = null;
    }

    /// <summary>
    /// Ends a running battle, or returns immediately if none is running. It takes control from the
    /// player, clears the KillCam time scale, finishes the music and room loop sounds, and stops
    /// the loop before entering EndOfCombat. It then runs encounter-complete and player
    /// end-of-combat effects, drops queued actions and the card-play hook, and records waves and
    /// analytics. On defeat it plays the pyre destruction before ending the game.
    /// </summary>
    public IEnumerator StopCombat(bool combatWon)
    {        
        Log.Info(LogGroups.Gameplay, $"Stopping combat - combatWon: {combatWon}, runningCombat: {this.GetIsRunningCombat()}");
        if (!this.GetIsRunningCombat())
        {
            yield break;
        }

        this.monsterTurnPlayerHasControl = false;
        this.monsterTurnPlayerHasControlSignal.Dispatch(this.monsterTurnPlayerHasControl);

        this.allGameManagers.GetTimeScaleManager().ClearTimeScale(TimeScaleType.KillCam);
        this.adaptiveMusic.FinishBattle(combatWon, this.saveManager.GetRunType());
        this.soundManager.StopAllSfxByTag("RoomTargetLoop");

        // Waits out StopCombatLoop's grace period before the phase is set, so a card effect that
        // is still resolving can finish first.
        yield return this.StopCombatLoop();
        this.combatPhase = CombatManager.Phase.EndOfCombat;
        this.combatPhaseSignal.Dispatch(this.combatPhase);

        yield return this.monsterManager.DoEncounterCompleteEffects();
        yield return this.playerManager.OnCombatEnd();

        this.delayedActionsQueue.Clear();
        this.everyTurnActionsList.Clear();

        this.cardManager.OnCardPlayedCallback -= this.QueueEffect;

        if (this.heroManager != null)
        {
            this.heroManager.StopCombat();
        }
        this.roomUI.ClearSelectedRoom();

        // Waves cleared is the turn count, plus one when rooms 0, 1 and 2 are all disabled. For
        // example, stopping on turn 4 records 4, or 5 with those three rooms disabled.
        int wavesCleared = this.turnCounter;
        if (!this.roomManager.GetRoomEnabled(0) && !this.roomManager.GetRoomEnabled(1) && !this.roomManager.GetRoomEnabled(2))
        {
            wavesCleared += 1;
        }
        // The scoring total is the scenario's wave count plus bonus waves; for example, 8 waves
        // and 2 bonus give 10. If the outer train boss is a true final boss, the Hellforged wave
        // count replaces it.
        int totalWaves = this.totalWaves + this.GetBalanceData().GetScoringBonusWaves();
        if (this.heroManager.GetOuterTrainBossCharacter()?.IsTrueFinalBoss() == true)
        {
            totalWaves = this.GetBalanceData().GetScoringHellforgedBossWaves();
        }
        this.saveManager.SetWavesCleared(wavesCleared, totalWaves);
        this.saveManager.AnalyticsTrackBattleEnd(combatWon);
        this.saveManager.IncrementTrackedValueBattleFinished(combatWon);

        if (combatWon)
        {
            this.saveManager.GetReplayData().FinalizeBattleReplayEntries();
        }

        if (!combatWon)
        {
            // Update current boss HP for analytics before the boss is removed so we can report it with the game result
            this.heroManager.GetBossHP(out this.bossHPAtGameLoss, out this.bossMaxHPAtGameLoss);

            PyreRoomState pyreRoom = roomManager.GetPyreRoom();
            // The destruction sequence runs as its own coroutine, so StopCombat finishes first,
            // and EndGame(Defeat) happens only when onComplete fires.
            this.StartCoroutine(pyreRoom.ShowPyreDestruction(this.gameCamera, roomManager, onComplete: () =>
            {
                this.gameStateManager?.EndGame(GameStateManager.EndGameReason.Defeat);
            }));
        }
    }

    public bool IsWaitingToStopCombatLoop()
    {
        return frameToStopCombatLoop > 0;
    }

    /// <summary>
    /// True only once the frame count has passed StopCombatLoop's deadline while a stop is still
    /// pending. For example, a stop begun on frame 100 sets the deadline to 105, so this holds from
    /// frame 106 until the loop is cleared.
    /// </summary>
    public bool IsAtEndOfBattleAndOnDeathNotAllowedToTrigger()
    {
        return frameToStopCombatLoop > 0 && Time.frameCount > frameToStopCombatLoop;
    }

    /// <summary>
    /// Gives a card effect that is mid-resolution up to five frames to finish, then stops and
    /// clears mainCombatLoop; if no effect is resolving, it stops without waiting. The deadline is
    /// reset to 0 first, so IsWaitingToStopCombatLoop no longer holds RunCombat at its turn
    /// boundary.
    /// </summary>
    private IEnumerator StopCombatLoop()
    {
        frameToStopCombatLoop = Time.frameCount + 5;

        // Abilities should be allowed to execute if the specified number of frames have not elapsed since the end
        // of combat started.
        if(cardEffectResolving == true)
        {
            yield return new WaitWhile(() => cardEffectResolving == true && Time.frameCount <= frameToStopCombatLoop);
        }

        frameToStopCombatLoop = 0;

        mainCombatLoop?.Stop();
        mainCombatLoop = null;
    }
    public void GetBossHPAtGameLoss(out int hp, out int maxHP)
    {
        hp = this.bossHPAtGameLoss;
        maxHP = this.bossMaxHPAtGameLoss;
    }
    /// <summary>
    /// Plays the kill cam for a killed character, using its linked state if it has one, and returns
    /// at once if the ediface or this manager already has a kill cam active. It sets the KillCam
    /// time scale to 0.5, disables room selection, waits for the camera to arrive, shakes, and
    /// starts the music's final kill. It then hands a hold time to the ediface transition, whose
    /// onComplete restores time scale and selection and signals the end.
    /// </summary>
    public IEnumerator ShowKillCam(CharacterState killedCharacter)
    {
        if(killedCharacter.GetLinkedCharacterState())
        {
            killedCharacter = killedCharacter.GetLinkedCharacterState();
        }
        if (this.roomManager.GetEdiface().IsKillCamActivated() || this.isKillCamActivated)
        {
            yield break;
        }

        this.isKillCamActivated = true;
        this.killCamEnabledSignal.Dispatch();

        // Hand cards are cleared before the camera moves, so nothing stays playable during the
        // kill cam.
        this.cardManager.ClearCards();
        this.roomManager.ClearRelentlessVFX();

        bool cameraReachedPoint = false;

        this.allGameManagers.GetTimeScaleManager().SetTimeScale(TimeScaleType.KillCam, 0.5f);
        this.roomManager.EnableRoomSelection(false, RoomState.SelectionMode.Normal);
        this.roomManager.GetEdiface().ActivateKillCam(killedCharacter, this.heroManager);

        soundManager.PlaySfx("CameraZoom");

        // The one-time listener flips a local flag captured by the lambda, and the coroutine polls
        // that flag every frame until it is set.
        CoreSignals.CameraArrivedAtDestination.AddOneTimeListener(() => { cameraReachedPoint = true; });
        yield return new WaitUntil(() => cameraReachedPoint);

        this.adaptiveMusic.FinalKill();
        gameCamera.DoDamageShake(saveManager.GetCameraShakeEnabled(), CharacterState.DamageShake.Boss); 

        // Hold time starts at the default and is replaced for the pyre heart, then for a true
        // final boss (which wins if both apply). The ediface's low-performance adjustment is then
        // added, and the result is floored at 0. For example, a boss hold of 2 with an adjustment
        // of -3 gives 0.
        float killCamHoldTime = this.saveManager.GetBalanceData().GetAnimationTimingData().killCamHoldDuration;
        if (killedCharacter.IsPyreHeart())
        {
            killCamHoldTime = this.saveManager.GetBalanceData().GetAnimationTimingData().pyrekillCamHoldDuration;
        }
        if (killedCharacter.IsTrueFinalBoss())
        {
            killCamHoldTime = this.saveManager.GetBalanceData().GetAnimationTimingData().killCamTrueFinalBossHoldDuration;
            var ediface = this.roomManager.GetEdiface();
            if(ediface != null && ediface.UseLowPerformanceTFBOutro())
            {
                killCamHoldTime += this.roomManager.GetEdiface().LowPerformanceTFBTimingAdjustment();
            }
        }
        killCamHoldTime = Mathf.Max(0, killCamHoldTime);

        this.StartCoroutine(this.roomManager.GetEdiface().TransitionKillCamera(killedCharacter, killCamHoldTime, onComplete: () =>
        {
            this.allGameManagers?.GetTimeScaleManager().ClearTimeScale(TimeScaleType.KillCam);
            this.roomManager.GetEdiface()?.DeactivateKillCam();

            // Only a true final boss kill turns on the defeated VFX and leaves room selection
            // disabled.
            if(killedCharacter.IsTrueFinalBoss())
            {
                this.roomManager.GetEdiface().SetTrueFinalBossDefeatedVfxActive(true);
            }

            if (!killedCharacter.IsTrueFinalBoss())
            {
                this.roomManager?.EnableRoomSelection(true, RoomState.SelectionMode.Normal);
            }

            if (this.roomManager != null && killedCharacter.IsPyreHeart())
            {
                // The pyre room is the last room index; for example, with 4 rooms, room 3 is
                // selected after a pyre heart kill.
                int pyreRoomIndex = this.roomManager.GetNumRooms() - 1;
                this.roomUI.SetSelectedRoom(pyreRoomIndex);
            }

            this.isKillCamActivated = false;
            this.killCamFinishedSignal.Dispatch();
        }));
    }

    /// <summary>
    /// Running means a loop handle exists. IsCombatCoroutineExecuting also asks the handle whether
    /// it is actively executing.
    /// </summary>
    public bool GetIsRunningCombat() => mainCombatLoop != null;
    public bool IsCombatCoroutineExecuting() => mainCombatLoop != null && mainCombatLoop.IsExecuting();

    /// <summary>
    /// The music driver sees combat as active in every phase except MonsterTurn. The field is set
    /// before the dispatch, so listeners that call GetCombatPhase read the new phase.
    /// </summary>
    private void SetCombatPhase(CombatManager.Phase newPhase)
    {
        Log.Info(LogGroups.Gameplay, $"Setting combat phase to {newPhase}");
        if(newPhase == CombatManager.Phase.MonsterTurn)
        {
            adaptiveMusic.SetCombatActive(false);
        }
        else
        {
            adaptiveMusic.SetCombatActive(true);
        }
        this.combatPhase = newPhase;
        this.combatPhaseSignal.Dispatch(newPhase);
    }

    /// <summary>
    /// Resolves queued effect batches in FIFO order with external input blocked, removing dead
    /// characters and marking preview state dirty after each one. Input is then re-enabled, and the
    /// default card is refocused if input had been blocked. It ends with one more dead-character
    /// sweep and a one-frame yield, so each call lasts at least one frame even with an empty queue.
    /// </summary>
    private IEnumerator ProcessEffectsQueue()
    {
        while (this.effectsQueue.IsNullOrEmpty() == false)
        {
            this._allowExternalInput = false;
            yield return this.ApplyEffects(this.effectsQueue.Dequeue());
            yield return this.RemoveDeadCharacters();
            this.combatStateChanged = true;
        }
        // Holds whether input was blocked at this point; for example, it is true after any batch
        // ran or after EndMonsterTurn cleared the flag.
        bool inputAllowedCache = this._allowExternalInput == false;
        this._allowExternalInput = true;

        if(inputAllowedCache && this.handUI != null)
        {
            this.handUI.GetSelectionBehaviour().FocusDefaultCard(true);
        }

        yield return this.RemoveDeadCharacters();

        yield return null;
    }

    /// <summary>
    /// Lets outside code force the next battle-preview recalculation.
    /// </summary>
    public void ToggleCombatPreviewFromExternalSource()
    {
        this.combatStateChanged = true;
    }

    /// <summary>
    /// Propagates the preview state to both character managers and the room manager. Entering
    /// Calculating also zeroes TrueFinalBossBattlePreviewHpChange.
    /// </summary>
    private void SetCharacterPreviewState(CharacterState.CombatPreviewState previewState)
    {
        this.CombatPreviewState = previewState;
        if(previewState == CharacterState.CombatPreviewState.Calculating)
        {
            TrueFinalBossBattlePreviewHpChange = 0;
        }
        this.monsterManager.SetCharacterPreviewState(previewState);
        this.heroManager.SetCharacterPreviewState(previewState);
        this.roomManager.SetPreviewState(previewState);
    }

    public void ClearCharacterWasDamagedByLastAction()
    {
        this.monsterManager.ClearCharacterWasDamagedByLastAction();
        this.heroManager.ClearCharacterWasDamagedByLastAction();
    }

    /// <summary>
    /// A preview can stop with triggers half-run (for example after
    /// StopRunningBattlePreviewCoroutine), so the running flag is cleared and leftover queued
    /// triggers are dropped. This clears whichever queue TriggerQueue points at.
    /// </summary>
    private void ResetCombatManagerStateAfterPreview()
    {
        this.IsRunningTriggerQueue = false;
        this.TriggerQueue.Clear();
    }

    /// <summary>
    /// Main loop of a battle. It has no exit of its own and ends only when mainCombatLoop is
    /// stopped. Before turn 0 it runs player combat-start effects, resets rooms, creates the pyre
    /// heart, pauses and plays intros. Each iteration runs early-turn relic and spawn setup,
    /// pre-combat, an optional boss action, the player's monster turn, room combat, the hero turn,
    /// end of monster turn and another optional boss action. It then processes removals and
    /// advances turnCounter.
    /// </summary>
    private IEnumerator RunCombat()
    {
        yield return this.playerManager.OnCombatStart();

        this.cardStatistics.UpdateStatsForFirstTurn();
        this.roomManager.ResetRooms();
        yield return this.roomManager.GetPyreRoom().CreatePyreHeart();

        BalanceData.TimingData timingData = saveManager != null ? this.ActiveTiming : null;
        yield return CoreUtil.WaitForSecondsOrBreak(timingData.PreBattlePause);
        yield return heroManager.ShowOffEnemyRelics(this.screenManager);
        yield return combatFtue.TryPyreIntroCoroutine(roomManager);

        bool isPlacementPhase = true;
        while (true)
        {
            // Turn 1, the first after deployment, applies start-of-scenario relics and the initial
            // hero spawn. Start-of-battle relic effects run on both turn 0 and turn 1.
            if (this.turnCounter == 1)
            {
                yield return relicManager.ApplyTimingRelicEffects<ITurnPhaseStartOfScenarioRelicEffect>();
                yield return this.heroManager.BeginInitialSpawn(timingData, this.combatFtue);
            }
            if (turnCounter <= 1)
            {
                yield return this.relicManager.ApplyStartOfBattleRelicEffects();
            }

            Log.Info(LogGroups.Gameplay, $"Starting combat turn {this.turnCounter}");

            // Spawning randomness is reset with the turn number at the start of each turn.
            RandomManager.ResetRng(RngId.Spawning, this.turnCounter);

            DeterminismLogTurnBegin();

            if (this.turnCounter == 0)
            {
                if (LocalizationExtensions.HasTranslation(key: "CombatMsg_DeploymentPhase"))
                {
                    this.messageUI.ShowMessage(LocalizationExtensions.Localize("CombatMsg_DeploymentPhase"));
                }
            }

            this.turnCountSignal.Dispatch(this.turnCounter, this.totalWaves, this.currentScenarioData.GetSpawnPattern().GetIsLoopingScenario());
            this.SetCombatPhase(CombatManager.Phase.PreCombat);

            yield return this.RunPreCombat();

            // Skipped in deployment. Otherwise it runs only while an outer train boss exists and
            // is alive, and is followed by a dead-character sweep.
            if (this.turnCounter > 0 && heroManager.GetOuterTrainBossCharacter() != null && heroManager.GetOuterTrainBossCharacter().IsAlive)
            {
                this.SetCombatPhase(CombatManager.Phase.BossActionPreCombat);
                yield return this.PerformBossAction(this.heroManager);
                yield return this.RemoveDeadCharacters();
            }

            this.combatStateChanged = true;

            if (this.turnCounter > 0 && this.currentScenarioData != null && this.triggerFtueCombatScenarios.Contains(this.currentScenarioData))
            {
                yield return this.combatFtue.TryShowTriggerUnitIntroCoroutine(heroManager, roomManager);
            }

            this.SetCombatPhase(CombatManager.Phase.MonsterTurn);
            yield return this.RunMonsterTurn(isPlacementPhase);
            saveManager.CheckForNewUnlocks();

            // Only after the deployment turn's monster phase does the discard pile go back into
            // the draw pile.
            if(isPlacementPhase)
            {
                this.cardManager.ShuffleDiscardIntoDrawPile();
            }

            this.SetCombatPhase(CombatManager.Phase.Combat);
            yield return this.ResolveCombat(this.monsterManager, this.heroManager);
            saveManager.CheckForNewUnlocks();

            this.SetCombatPhase(CombatManager.Phase.HeroTurn);
            yield return this.RunHeroTurn();
            saveManager.CheckForNewUnlocks();

            this.SetCombatPhase(CombatManager.Phase.EndMonsterTurn);
            yield return this.RunEndMonsterTurn();
            saveManager.CheckForNewUnlocks();

            // The post-combat boss action has no turn check, so it also runs in deployment when a
            // living outer train boss exists.
            if (heroManager.GetOuterTrainBossCharacter() != null && heroManager.GetOuterTrainBossCharacter().IsAlive)
            {
                this.SetCombatPhase(CombatManager.Phase.BossActionPostCombat);
                yield return this.PerformBossAction(this.heroManager);
                yield return this.RemoveDeadCharacters();
            }

            // When the TFB uses their post turn ability they should be able to level up at that time, need to check for unlocks one last time before the cards are drawn for the next turn
            saveManager.CheckForNewUnlocks(); 

            cardStatistics.UpdateStatsForNextTurn();
            this.ProcessRemovals();

            // If StopCombat has begun stopping the loop, the loop holds here instead of starting a
            // new turn; it is normally stopped during this wait.
            while(IsWaitingToStopCombatLoop())
            {
                yield return null;
            }

            isPlacementPhase = false;
            this.turnCounter++;

            yield return roomManager.HandleRoomUnitOrderPossiblyChanged();
        }
    }

    /// <summary>
    /// Monsters, then heroes, then turn-start relic effects, each awaited in that order.
    /// </summary>
    private IEnumerator RunPreCombat()
    {
        yield return this.monsterManager.PreCombat(this.ActiveTiming);
        yield return this.heroManager.PreCombat(this.ActiveTiming, this.roomUI);
        yield return relicManager.ApplyOnTurnStartRelicEffects();
    }

    /// <summary>
    /// Runs the player's phase; isFirstTurn is RunCombat's deployment flag, true only on turn 0. It
    /// centers characters, grants energy, fires queued actions, draws, fires turn-begin statuses
    /// and queued triggers, and runs ftue steps. It then gives the player control and loops on
    /// effects and previews until the phase leaves MonsterTurn and MonsterTurnQueueClear.
    /// Afterwards it runs end-of-turn discards, energy removal and the monster team's turn-begin
    /// effects.
    /// </summary>
    private IEnumerator RunMonsterTurn(bool isFirstTurn)
    {
        Log.Info(LogGroups.Gameplay, $"Running monster turn (first turn: {isFirstTurn})");
        this.ClearCharacterWasDamagedByLastAction();

        for (int i = 0; i < this.roomManager.GetNumRooms(); ++i)
        {
            RoomState room = this.roomManager.GetRoom(i);
            if (room != null)
            {
                yield return this.roomUI.CenterCharacters(room, true, false, false);
            }
        }

        Log.Info(LogGroups.Gameplay, "Adding player energy at start of turn");

        if (isFirstTurn)
        {
            // Deployment grants base start-of-turn energy plus the deployment bonus plus room,
            // next-turn and every-turn modifiers, without the positive-only check used on later
            // turns.
            this.playerManager.AddEnergy(this.GetModifiedEnergyPerTurn(true, true));

            yield return this.relicManager.ApplyTimingRelicEffects<ITurnPhaseDeploymentAdjustEnergyRelicEffect>();
        }
        else
        {
            // Later turns add energy only when the total is positive; a zero or negative total
            // adds nothing rather than taking energy away.
            int energyToAddThisTurn = this.GetModifiedEnergyPerTurn();
            if (energyToAddThisTurn > 0)
            {
                this.playerManager.AddEnergy(energyToAddThisTurn);
            }
        }

        // The one-shot modifier is used up once energy is granted, and the display is refreshed to
        // drop it.
        this.modifiedEnergyNextTurn = 0;
        this.DispatchEnergyNextTurnSignal();
        this.FireQueuedActions();
        yield return this.relicManager.ApplyTimingRelicEffects<ITurnPhaseStartOfPlayerTurnBeforeDrawRelicEffect>();

        // Deployment draws the deployment hand, turn 1 the opening hand, and later turns a normal
        // hand sized by GetStartOfTurnCards. Relic hooks wrap the first two.
        if (isFirstTurn)
        {
            Log.Info(LogGroups.Gameplay, "Drawing initial hand");
            yield return this.relicManager.ApplyPreOpeningDrawRelicEffects();
            this.cardManager.DrawDeploymentPhaseHand();

            yield return this.relicManager.ApplyPostOpeningDrawRelicEffects();
        }
        else if (this.turnCounter == 1)
        {
            Log.Info(LogGroups.Gameplay, "Drawing initial hand");
            yield return this.cardManager.DrawOpeningHand(this.GetStartOfTurnCards());

            yield return this.relicManager.ApplyPostOpeningDrawRelicEffects();
        }
        else
        {
            Log.Info(LogGroups.Gameplay, "Drawing hand");
            yield return this.cardManager.DrawHand(this.GetStartOfTurnCards());
        }

        this.turnCardsNotYetDrawn = this.turnCounter + 1;
        this.DispatchCardDrawNextTurnSignal();

        BalanceData.AnimationTimingData animTiming = this.saveManager.GetBalanceData().GetAnimationTimingData();
        // Waits for the draw animations: the per-card delay times the larger of the expected draw
        // count and the actual hand size, plus one animation duration. For example, delay 0.1, 5
        // expected, 7 in hand and duration 0.5 give 1.2 seconds.
        yield return CoreUtil.WaitForSecondsOrBreak(animTiming.cardDrawAnimationDelay * Mathf.Max(this.GetStartOfTurnCards(), this.cardManager.GetNumCardsInHand()) + animTiming.cardDrawAnimationDuration);

        yield return this.relicManager.ApplyTimingRelicEffects<ITurnPhaseStartOfPlayerTurnAfterDrawBeforeOtherRelicsRelicEffect>();
        yield return this.relicManager.ApplyTimingRelicEffects<ITurnPhaseStartOfPlayerTurnAfterDrawRelicEffect>();

        // Update energy visuals to new energy amount
        this.playerManager.energyChangedSignal.Dispatch(this.playerManager.GetEnergy());

        // Trigger TurnStart Statuses
        StatusEffectState.InputTriggerParams inputParams = new StatusEffectState.InputTriggerParams();
        StatusEffectState.OutputTriggerParams outputParams = new StatusEffectState.OutputTriggerParams();
        // Rooms are walked from last to first, and within each room monsters before heroes. Each
        // status that triggers refreshes the energy display and pauses.
        for (int i = this.roomManager.GetNumRooms() - 1; i >= 0; --i)
        {
            RoomState room = this.roomManager.GetRoom(i);
            if (room != null)
            {
                this.unitsInTower.Clear();
                room.AddCharactersToList(this.unitsInTower, Team.Type.Monsters);
                room.AddCharactersToList(this.unitsInTower, Team.Type.Heroes);

                foreach (CharacterState unit in unitsInTower)
                {
                    inputParams.associatedCharacter = unit;
                    yield return this.statusEffectManager.TriggerStatusEffectOnUnit(StatusEffectData.TriggerStage.OnMonsterTeamTurnBegin, unit, inputParams, outputParams);
                    if (outputParams.statusTriggered)
                    {
                        this.DispatchEnergyNextTurnSignal();
                        yield return CoreUtil.WaitForSecondsOrBreak(this.saveManager.GetActiveTiming().StatusEffectTriggered);
                    }
                }
            }
        }
        // Triggers queued by those statuses resolve before the hand is refreshed.
        yield return this.RunTriggerQueue();
        this.cardManager.RefreshHandCards(false, false);

        if (this.handUI != null)
        {
            this.handUI.UpdateAllCardUIs();
        }

        // Monsters should automatically select a room upon entering combat
        this.screenManager.SelectDefaultGameObject(false, false, false);

        // The first-monster ftue waits until no screen that delays ftue is active. The using
        // declaration keeps the ftue sequence flagged active until this block ends.
        if(saveManager.HasSeenOneTimeMessage(OneTimeMessage.FirstMonsterPlayed) == false)
        {
            yield return new WaitUntil(() => screenManager.IsScreenActiveThatCausesWaitBeforeShowingFtue() == false);

            using GameStateManager.FtueSequenceActive ftueSequenceActive = default(GameStateManager.FtueSequenceActive).SetActive();
            yield return roomManager.GetRoomUI().SetSelectedRoom(0);
            yield return combatFtue.TryDeploymentTutorialCoroutine();
            yield return combatFtue.TryMonsterIntroCoroutine(handUI);
        }

        yield return combatFtue.TryEquipmentCardCoroutine(handUI);
        yield return combatFtue.TryRoomCardCoroutine(handUI);
        yield return combatFtue.TryMoonPhaseCoroutine();

        // Control passes to the player only after all start-of-turn work and ftue steps are done.
        this.monsterTurnPlayerHasControl = true;
        this.monsterTurnPlayerHasControlSignal.Dispatch(this.monsterTurnPlayerHasControl);

        if (this.turnCounter == 1)
        {
            yield return combatFtue.TryUndoCoroutine();
        }

        // Player-action loop. Each pass drains effects (taking at least one frame), turns
        // MonsterTurnQueueClear into HeroTurn (which ends the loop), and recalculates previews
        // when needed. EndMonsterTurn sets MonsterTurnQueueClear, so plays already queued still
        // resolve before the turn ends.
        while (this.combatPhase == CombatManager.Phase.MonsterTurn || this.combatPhase == CombatManager.Phase.MonsterTurnQueueClear)
        {
            yield return this.ProcessEffectsQueue();

            if (this.combatPhase == Phase.MonsterTurnQueueClear)
            {
                this.SetCombatPhase(Phase.HeroTurn);
            }

            if (this.combatPhase == CombatManager.Phase.MonsterTurn && this.saveManager.GetBattlePreviewEnabled() == true)
            {
                // Don't run the battle previews if the game state eg unit positions hasn't changed since the last battle preview
                if (this.combatStateChanged == true && this.HasGameCalmedDown())
                {
                    Log.Info(LogGroups.Gameplay, "Game state has changed. Recalculating combat results for battle previews.");

                    VerifyTriggerQueueEmpty(); // HAVE TO: Battle preview forces trigger queue to suppress outputs but if the previous actions has not been resolved then it will affect state

                    // Preview mode on the save manager and a fresh copy of the battle-trigger
                    // records keep the simulated combat from writing to live state. Characters
                    // switch to Calculating for the duration.
                    this.saveManager.PreviewMode = true;
                    CombatManager.CopyBattleTriggerEventsToPreview();
                    this.SetCharacterPreviewState(CharacterState.CombatPreviewState.Calculating);

                    this.battlePreviewStopped = false;
                    bool hasDrawnCurrentHand = false;
                    // Previews each room in the same last-to-first order as ResolveCombat, and
                    // each room's coroutine runs to completion synchronously. The unplayed-hand
                    // triggers are pushed once, together with the first room previewed, and the
                    // trigger queue is reset after each run.
                    for (int i = this.roomManager.GetNumRooms() - 1; i >= 0; --i)
                    {
                        var room = this.roomManager.GetRoom(i);
                        if (room != null && this.battlePreviewStopped == false)
                        {
                            this.battlePreviewCoroutine.Push(this.DoRoomCombat(this.monsterManager, this.heroManager, room));
                            if (!hasDrawnCurrentHand)
                            {
                                battlePreviewCoroutine.Push(this.cardManager.TriggerOnUnplayedCardsInHand(true));
                                hasDrawnCurrentHand = true;
                            }

                            this.battlePreviewCoroutine.Run();
                            this.ResetCombatManagerStateAfterPreview();
                        }
                    }

                    this.SetCharacterPreviewState(CharacterState.CombatPreviewState.On);

                    // For a true final boss, predicts whether the pyre falls. Each non-pyre room's
                    // outer train boss contributes minus its PreviewDamageDelta minus its armor,
                    // summed until the total reaches pyreHeartHealth, which is the outer train
                    // boss's own HP. For example, with HP 8, deltas -6 and -4 and armor 1 and 0,
                    // the sum goes 5 then 9, so the loop stops and it kills unless lifelink
                    // protects.
                    if(this.heroManager.GetOuterTrainBossCharacter() != null && this.heroManager.GetOuterTrainBossCharacter().IsTrueFinalBoss())
                    {
                        int damageToPyreHeart = 0;
                        int pyreHeartHealth = heroManager.GetOuterTrainBossCharacter().GetHP();
                        bool willKillPyre = false;
                        bool willBeProtectedByLifelink = false;
                        for (int i = roomManager.GetNumRooms() - 1; i >= 0; --i)
                        {
                            var room = roomManager.GetRoom(i);
                            if (room == null || room.GetIsPyreRoom())
                            {
                                continue;
                            }

                            CharacterState lastRoundMonster = room.GetOuterTrainBoss();
                            if (lastRoundMonster != null)
                            {
                                damageToPyreHeart -= lastRoundMonster.PreviewDamageDelta;
                                damageToPyreHeart -= lastRoundMonster.GetStatusEffectStacks("armor");
                                // Once any room reports lifelink protection, the flag stays true
                                // and later rooms are not asked.
                                willBeProtectedByLifelink |= willBeProtectedByLifelink == true ? true : StatusEffectLifeLinkState.ProtectedByLifeLink(lastRoundMonster, heroManager, monsterManager, this, true);

                                if(damageToPyreHeart >= pyreHeartHealth)
                                {
                                    break;
                                }
                            }
                        }

                        if(damageToPyreHeart >= pyreHeartHealth && willBeProtectedByLifelink == false)
                        {
                            willKillPyre = true;
                        }

                        // A kill is also predicted if any hero with lifelink dies in the preview.
                        // Those heroes are then switched to preview mode to show results, flagging
                        // whether the pyre heart dies too.
                        using var scopedList = GenericPools.GetList(out List<CharacterState> characters);
                        heroManager.AddCharactersToList(characters);
                        characters.RemoveAll(i => !i.HasStatusEffect("lifelink"));
                        foreach (var character in characters)
                        {
                            if (willKillPyre == false)
                            {
                                willKillPyre = character.WillDieInPreview();
                            }
                        }

                        if(willKillPyre)
                        {
                            CharacterState pyreHeart = roomManager.GetPyreRoom().GetPyreHeart();
                            foreach (CharacterState character in characters)
                            {
                                character.PreviewMode = true;
                                character.ShowCombatPreviewResults(true, pyreHeart != null ? pyreHeart.WillDieInPreview() : false);
                            }
                        }
                    }

                    // Leaves preview mode and clears the dirty flag before any yield, so the
                    // following UI and ftue steps run against live state.
                    this.saveManager.PreviewMode = false;
                    this.combatStateChanged = false;

                    VerifyTriggerQueueEmpty();
                    this.RefreshCharacterUIVisuals();

                    yield return this.roomManager.HandleRoomUnitOrderPossiblyChanged();
                    yield return combatFtue.TryShowBattlePreviewIntroCoroutine(this.monsterManager, this.roomManager, this.screenManager);
                    yield return combatFtue.TryUnitAbilitiesCoroutine(this.monsterManager, this.roomManager, cm: this);
                }
            }
            else
            {
                // Previews are switched off whenever the phase has left MonsterTurn or battle
                // previews are disabled.
                this.SetCharacterPreviewState(CharacterState.CombatPreviewState.Off);
            }

            if (this.combatPhase == CombatManager.Phase.MonsterTurn)
            {
                yield return this.combatFtue.TryShowFullRoomCoroutine(this.roomManager);
                yield return this.combatFtue.TryCardDownCoroutine(this.handUI, this);
            }
        }

        // End player's turn!

        this.monsterTurnPlayerHasControl = false;
        this.monsterTurnPlayerHasControlSignal.Dispatch(this.monsterTurnPlayerHasControl);
        this.SetCharacterPreviewState(CharacterState.CombatPreviewState.Off);

        yield return this.monsterManager.EndTurnPreHandDiscard(this.saveManager.GetActiveTiming());
        yield return this.heroManager.EndTurnPreHandDiscard(this.saveManager.GetActiveTiming());
        yield return relicManager.ApplyEndOfTurnPreDiscardRelicEffects();
        yield return this.cardManager.TriggerOnUnplayedCardsInHand(false);
        // The hand is discarded when a relic says so, and always in deployment. Ephemeral cards
        // are removed either way.
        if (relicManager.GetShouldDiscardHand() || (this.turnCounter == 0))
        {
            yield return this.cardManager.DiscardHand();
        }
        cardManager.RemoveEphemeralCardsFromHand();

        // Spend remaining energy
        int energy = this.playerManager.GetEnergy();
        // Relics decide how much energy is taken away, and the rest carries over; for example, 3
        // left with 2 to remove leaves 1.
        int energyToRemove = relicManager.GetEnergyToRemoveAtTurnEnd(energy);
        int energyConserved = energy - energyToRemove;
        if (energyToRemove > 0)
        {
            Log.Info(LogGroups.Gameplay, $"Removing player energy at end of turn: {energyToRemove}. Conserving: {energyConserved}");
            this.playerManager.RemoveEnergy(energyToRemove);
        }

        yield return CoreUtil.WaitForSecondsOrBreak(this.ActiveTiming.MonsterTeamTurnEnd);
        yield return this.monsterManager.DoOnTeamTurnBeginEffects();
        yield return CoreUtil.WaitForSecondsOrBreak(this.ActiveTiming.MonsterTeamBeginTurnTrigger);
    }

    /// <summary>
    /// Stops the stack and sets the flag, so RunMonsterTurn's room loop skips rooms not yet
    /// previewed.
    /// </summary>
    public void StopRunningBattlePreviewCoroutine()
    {
        this.battlePreviewCoroutine.Stop();
        this.battlePreviewStopped = true;
    }

    /// <summary>
    /// Runs monster end-of-turn, dead removal, hero end-of-turn, the relentless intro ftue and
    /// player end-of-monster-turn effects, in that order.
    /// </summary>
    private IEnumerator RunEndMonsterTurn()
    {
        Log.Info(LogGroups.Gameplay, "Entering monster EndTurn phase");

        this.monsterManager.EndTurn();
        yield return this.RemoveDeadCharacters();

        yield return heroManager.DoEndOfTurn(this.ActiveTiming);

        yield return combatFtue.TryRelentlessIntroCoroutine(heroManager);

        yield return playerManager.OnEndOfMonsterTurn();
    }

    /// <summary>
    /// Skipped in preview mode. Passes min(max, current) corruption along with the room's max; for
    /// example, max 5 and current 8 pass 5, and max 5 and current 3 pass 3.
    /// </summary>
    private IEnumerator RemoveOverchargeCorruptionAtEndOfTurn(RoomState room)
    {
        if (saveManager.PreviewMode)
        {
            yield break;
        }

        int max = room.GetMaxCorruption();
        int current = room.GetCurrentCorruption();
        int removal = Mathf.Min(max, current);
        yield return room.AdjustCorruption(this, relicManager, removal, room.GetMaxCorruption());
    }

    private IEnumerator RunHeroTurn()
    {
        yield return heroManager.DoTurn(this.ActiveTiming, this.allGameData.GetBalanceData().GetAnimationTimingData());
    }

    /// <summary>
    /// Calm means no effect batches are pending and no hand card is animating. A missing hand UI
    /// counts as calm.
    /// </summary>
    private bool HasGameCalmedDown()
    {
        if (this.effectsQueue.IsNullOrEmpty() == false)
        {
            return false;
        }

        if (this.handUI != null && this.handUI.AreAnyCardsAnimating())
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Shown only in the monster turn, and only after control has been handed to the player.
    /// </summary>
    public bool ShouldShowEndTurnButton()
    {
        return this.IsPlayerActionPhase() && this.monsterTurnPlayerHasControl;
    }

    /// <summary>
    /// Input is allowed when the effect queue is idle or the Elixir screen is active.
    /// </summary>
    public bool AllowExternalInput => (this._allowExternalInput || this.IsMixing);

    public bool IsPlayerActionPhase()
    {
        return this.combatPhase == Phase.MonsterTurn;
    }

    /// <summary>
    /// Ends the player's turn on request. In MonsterTurn the ftue may ask for confirmation; on
    /// confirm it records a replay entry, blocks input and sets MonsterTurnQueueClear, so
    /// RunMonsterTurn drains pending effects and exits. UNUSED moves to PreCombat. In every case
    /// the callback receives the phase as it stands when invoked, so callers can tell whether the
    /// turn actually ended.
    /// </summary>
    public void EndMonsterTurn(Action<CombatManager.Phase> callback)
    {
        if (this.combatPhase == Phase.MonsterTurn)
        {
            this.combatFtue.ConfirmEndMonsterTurn(() =>
            {
                this.replayManager.RecordEntry(new ReplayEntryEndTurn());
                this._allowExternalInput = false;
                this.SetCombatPhase(CombatManager.Phase.MonsterTurnQueueClear);

                callback?.Invoke(this.combatPhase);
            }, () =>
            {
                callback?.Invoke(this.combatPhase);
            });
        }
        else if (this.combatPhase == Phase.UNUSED)
        {
            this.SetCombatPhase(Phase.PreCombat);
            callback?.Invoke(this.combatPhase);
        }
        else
        {
            callback?.Invoke(this.combatPhase);
        }
    }

    /// <summary>
    /// Creates and initialises the set on first use and clears it on later calls, so the same
    /// instance is reused across battles.
    /// </summary>
    private static void InitializeBattleTriggerEvents(ref BattleTriggeredEvents useBattleTriggeredEvents)
    {
        if (useBattleTriggeredEvents == null)
        {
            useBattleTriggeredEvents = new BattleTriggeredEvents();
            useBattleTriggeredEvents.Init();
        }
        else
        {
            useBattleTriggeredEvents.Clear();
        }
    }

    /// <summary>
    /// Rebuilds the preview set and copies the live records into it. Without live records it stays
    /// empty.
    /// </summary>
    private static void CopyBattleTriggerEventsToPreview()
    {
        CombatManager.InitializeBattleTriggerEvents(ref CombatManager.battleTriggeredEventsPreview);
        if (battleTriggeredEvents != null)
        {
            battleTriggeredEvents.CopyTo(battleTriggeredEventsPreview);
        }
    }

    /// <summary>
    /// Records effects to replay later for a team and trigger, in the preview set when in preview
    /// mode. Non-self effects are marked to ignore drop location, so replays do not reuse the
    /// original drop point; the list stores references to the same CardEffectState objects, so that
    /// mark stays on them. A null list logs an error, and an unknown team or trigger records
    /// nothing.
    /// </summary>
    public void AddSuccessfulBattleTrigger(Team.Type team, CharacterTriggerData.Trigger trigger, List<CardEffectState> effects, CardState spawnerCard)
    {
        if (effects == null)
        {
            Log.Error(LogGroups.Gameplay, $"Cannot cache effects from a null list");
            return;
        }

        BattleTriggeredEvents.BattleTriggers triggerEffects = this.GetBattleTriggerEffects(team, trigger);
        if (triggerEffects == null)
        {
            return;
        }

        foreach (var effect in effects)
        {
            if (effect.GetTargetMode() != TargetMode.Self)
            {
                effect.SetIgnoreDropLocation();
            }
        }

        BattleTriggeredEvents.BattleTriggeredCardEffects battleTriggered = new BattleTriggeredEvents.BattleTriggeredCardEffects();
        battleTriggered.cardEffects.AddRange(effects);
        battleTriggered.spawnerCard = spawnerCard;
        triggerEffects.battleTriggeredCardEffects.Add(battleTriggered);
    }

    /// <summary>
    /// Reapplies each recorded batch in recording order with its own spawner card, using the
    /// caller's self target and drop location and ignoring dead characters in targeting.
    /// </summary>
    public IEnumerator ReplayBattleTriggers(Team.Type team, CharacterTriggerData.Trigger trigger, int room, CardState card, CharacterState self, SpawnPoint drop)
    {
        BattleTriggeredEvents.BattleTriggers battleTriggers = this.GetBattleTriggerEffects(team, trigger);
        if (battleTriggers == null)
        {
            yield break;
        }

        for (int i = 0; i < battleTriggers.battleTriggeredCardEffects.Count; ++i)
        {
            BattleTriggeredEvents.BattleTriggeredCardEffects cardEffects = battleTriggers.battleTriggeredCardEffects[i];
            yield return this.ApplyEffects(cardEffects.cardEffects, room, cardEffects.spawnerCard, fromPlayedCard: false, sourceRelic: null, self, drop, ignoreDeadInTargeting: true);
        }
    }

    /// <summary>
    /// Either missing lookup logs an error and returns null, which callers treat as no recorded
    /// triggers.
    /// </summary>
    private BattleTriggeredEvents.BattleTriggers GetBattleTriggerEffects(Team.Type team, CharacterTriggerData.Trigger trigger)
    {
        if (!(this.saveManager.PreviewMode == true ? battleTriggeredEventsPreview : battleTriggeredEvents).teamTriggerDictionaries.TryGetValue(team, out BattleTriggeredEvents.TriggerDictionaries teamDictionary))
        {
            Log.Error(LogGroups.Gameplay, $"Attempted to get trigger for non-team: {team}");
            return null;
        }

        if (!teamDictionary.triggerDictionary.TryGetValue(trigger, out BattleTriggeredEvents.BattleTriggers triggerEffects))
        {
            Log.Error(LogGroups.Gameplay, $"Attempt to get effect for non-trigger: {trigger}");
            return null;
        }

        return triggerEffects;
    }

    /// <summary>
    /// True if any recorded effect for this team and trigger picks a random target; false when
    /// nothing is recorded.
    /// </summary>
    public bool GetAnyBattleTriggerEffectsRandom(Team.Type team, CharacterTriggerData.Trigger trigger)
    {
        BattleTriggeredEvents.BattleTriggers triggerEffects = this.GetBattleTriggerEffects(team, trigger);
        if (triggerEffects == null)
        {
            return false;
        }

        foreach (var battleTrigger in triggerEffects.battleTriggeredCardEffects)
        {
            foreach (CardEffectState cardEffect in battleTrigger.cardEffects)
            {
                if (cardEffect.HasRandomTarget(this))
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Null or destroyed targets are ignored. The attacking side is the other team from the
    /// target's: heroes when the target belongs to the monster manager, monsters otherwise.
    /// selfTarget is passed as the attacker.
    /// </summary>
    public IEnumerator ApplyDamageToTarget(int damage, CharacterState target, CombatManager.ApplyDamageToTargetParameters parameters)
    {
        if (target == null || target.IsDestroyed)
        {
            yield break;
        }
        ICharacterManager targetsManager = target.GetCharacterManager();
        ICharacterManager attackersManager = this.monsterManager;
        if (targetsManager == this.monsterManager)
        {
            attackersManager = this.heroManager;
        }

        yield return this.ApplyDamageCoroutine(target, parameters.playedCard, parameters.finalEffectInSequence, parameters.relicState, targetsManager, parameters.selfTarget, attackersManager, damage,
            parameters.damageType, parameters.affectedVfx, parameters.appliedVfx, parameters.appliedVfxId);
    }

    public CharacterState GetLastAttackedCharacter()
    {
        return this.lastAttackedCharacter;
    }

    /// <summary>
    /// Preview and live activators are kept apart, so a preview cannot overwrite the live value.
    /// </summary>
    public CharacterState GetLastAbilityActivatorCharacter()
    {
        if(this.saveManager.PreviewMode)
        {
            return this.lastAbilityActivatorCharacterPreview;
        }

        return this.lastAbilityActivatorCharacter;
    }

    public void SetLastAbilityActivatorCharacter(CharacterState character, bool preview = false)
    {
        if(preview)
        {
            this.lastAbilityActivatorCharacterPreview = character;
        }
        else
        {
            this.lastAbilityActivatorCharacter = character;
        }
    }

    /// <summary>
    /// Checks whether effects could apply, without applying them. Null effects, or an activator
    /// that cannot target the room, fail; an empty list passes. A failed sacrifice or recursion
    /// effect, or a failure flagged to fail the cast, returns false at once even after earlier
    /// passes. Otherwise one passing tested effect makes the result true, and untested effects
    /// count neither way, so a list of only those returns false.
    /// </summary>
    public bool TestEffects(List<CardEffectState> effects, int selectedRoom, CardState playedCard, CharacterState selfTarget, SpawnPoint dropLocation, CharacterState characterThatActivatedAbility, out CommonSelectionBehavior.SelectionError lastFailedEffectError)
    {
        lastFailedEffectError = CommonSelectionBehavior.SelectionError.None;

        if (effects == null)
        {
            return false;
        }

        if (characterThatActivatedAbility != null)
        {
            if (characterThatActivatedAbility.CanTargetUnitAbilityInRoom(selectedRoom) == false)
            {
                return false;
            }
        }

        if (effects.Count == 0)
        {
            return true;
        }

        var cardEffectParams = new CardEffectParams { playedCard = playedCard, selfTarget = selfTarget, selectedRoom = selectedRoom, dropLocation = dropLocation, characterThatActivatedAbility = characterThatActivatedAbility };
        bool result = false;
        for (int i = 0; i < effects.Count; i++)
        {
            CardEffectState effectState = effects[i];
            // Targets are cleared for each effect, so each test starts from nothing.
            cardEffectParams.targets.Clear();
            cardEffectParams.targetCards.Clear();
            if (effectState.GetShouldTest())
            {
                bool success = false;
                if (GameEffectHelper.TestEffect(effectState, cardEffectParams, this.allGameManagers.GetCoreManagers(), this.saveManager.PreviewMode))
                {
                    success = true;
                }

                if (!success)
                {
                    if (effectState.GetCardEffect() is CardEffectSacrifice || effectState.GetCardEffect() is CardEffectRecursion)
                    {
                        return false;
                    }
                }

                if (!success && effectState.GetSourceCardEffectData().GetShouldFailToCastIfTestFails())
                {
                    return false;
                }

                // Errors are collected only while nothing has passed. InvalidTarget never
                // overwrites an earlier error: errors A then InvalidTarget keep A, while
                // InvalidTarget then A end as A.
                result |= success;
                if (!result)
                {
                    var errorMessageKey = effectState.GetCardEffect().FailedEffectErrorMessageKey;

                    if (lastFailedEffectError == CommonSelectionBehavior.SelectionError.None || errorMessageKey != CommonSelectionBehavior.SelectionError.InvalidTarget)
                    {
                        lastFailedEffectError = errorMessageKey;
                    }

                    if (lastFailedEffectError == CommonSelectionBehavior.SelectionError.InvalidTarget)
                    {
                        Log.Info(LogGroups.Engine, $"CombatManager.TestEffects: Triggered SelectionError.InvalidTarget");
                    }
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Cheat that queues one effect with the character as self target, in its own room and spawn
    /// point. The callback runs after the trigger queue drains and then marks previews dirty.
    /// </summary>
    public void Cheat_QueueEffectOnCharacter(CardEffectState cardEffectState, CharacterState characterState, Action callback)
    {
        this.effectsQueue.Enqueue(new CombatManager.EffectQueueData()
        {
            effects = new List<CardEffectState>()
            {
                cardEffectState
            },
            selectedRoom = characterState.GetCurrentRoomIndex(),
            dropLocation = characterState.GetSpawnPoint(),
            selfTarget = characterState,
            onEffectsFired = (CharacterState a, List<CharacterState> __) =>
            {
                return Cheat_OnEffectsFiredCallback(callback, a, __);
            }
        });
    }

    /// <summary>
    /// Cheat where -1 means the selected room. Spawn effects get the first empty monster point from
    /// the back or the first empty hero point; other effects have no drop location.
    /// </summary>
    public void Cheat_QueueEffectInRoom(CardEffectState cardEffectState, int selectedRoom, Action callback)
    {
        SpawnPoint dropLocation = null;
        if (selectedRoom == -1)
        {
            selectedRoom = this.roomManager.GetSelectedRoom();
        }
        if (cardEffectState.GetCardEffect() is CardEffectSpawnMonster)
        {
            dropLocation = this.roomManager.GetFirstEmptyMonsterPointFromBack(this.roomManager.GetRoom(selectedRoom));
        }
        else if (cardEffectState.GetCardEffect() is CardEffectSpawnHero)
        {
            dropLocation = this.roomManager.GetFirstEmptyHeroPoint(this.roomManager.GetRoom(selectedRoom));
        }

        this.effectsQueue.Enqueue(new CombatManager.EffectQueueData()
        {
            effects = new List<CardEffectState>()
            {
                cardEffectState
            },
            selectedRoom = selectedRoom,
            dropLocation = dropLocation,
            onEffectsFired = (CharacterState a, List<CharacterState> __) =>
            {
                return Cheat_OnEffectsFiredCallback(callback, a, __);
            }
        });
    }

    private IEnumerator Cheat_OnEffectsFiredCallback(Action callback, CharacterState characterState, List<CharacterState> targets)
    {
        yield return RunTriggerQueue();
        callback?.Invoke();

        ToggleCombatPreviewFromExternalSource();
    }

    /// <summary>
    /// Card-play handler subscribed in StartCombat. It enqueues the card's effects as one batch
    /// that ignores dead characters in targeting and always fires post effects. If any effect
    /// spawns a monster, it marks the room as about to spawn one before anything resolves.
    /// </summary>
    public void QueueEffect(CardState cardState, int roomIndex = -1, CharacterState selfTarget = null, SpawnPoint dropLocation = null, bool fromPlayedCard = false, CharacterState characterThatActivatedAbility = null, CombatManager.ApplyPreEffectsVfxAction onPreEffectsFiredVfx = null, CombatManager.ApplyEffectsAction onEffectsFired = null)
    {
        this.effectsQueue.Enqueue(new CombatManager.EffectQueueData()
        {
            effects = cardState.GetEffectStates(),
            selectedRoom = roomIndex,
            playedCard = cardState,
            fromPlayedCard = fromPlayedCard,
            selfTarget = selfTarget,
            dropLocation = dropLocation,
            ignoreDeadInTargeting = true,
            onPreEffectsFiredVfx = onPreEffectsFiredVfx,
            onEffectsFired = onEffectsFired,
            alwaysFirePostEffects = true,
            characterThatActivatedAbility = characterThatActivatedAbility
        });

        foreach (CardEffectState effect in cardState.GetEffectStates())
        {
            if (effect.GetCardEffect() is CardEffectSpawnMonster)
            {
                this.roomManager.MarkRoomWillSpawnMonster(roomIndex);
                break;
            }
        }
    }

    // Called by cheats
    public IEnumerator ManuallyProcessEffectsQueue()
    {
        while (this.effectsQueue.IsNullOrEmpty() == false)
        {
            yield return this.ApplyEffects(this.effectsQueue.Dequeue());
            yield return this.RemoveDeadCharacters();
            this.combatStateChanged = true;
        }
    }

    /// <summary>
    /// Unpacks a queued batch. Values a queue entry does not carry are passed as defaults: no
    /// triggered or dying character, fire count 1, no override target, not from a trigger, and
    /// trigger type OnDiscard.
    /// </summary>
    public IEnumerator ApplyEffects(EffectQueueData effectQueueData)
    {
        yield return ApplyEffects(
            effectQueueData.effects,
            effectQueueData.selectedRoom,
            effectQueueData.playedCard,
            effectQueueData.fromPlayedCard,
            effectQueueData.sourceRelic,
            effectQueueData.selfTarget,
            effectQueueData.dropLocation,
            effectQueueData.ignoreDeadInTargeting,
            effectQueueData.onPreEffectsFiredVfx,
            effectQueueData.onEffectsFired,
            effectQueueData.alwaysFirePostEffects,
            null,
            null,
            1,
            null,
            false,
            CardTriggerType.OnDiscard,
            effectQueueData.characterThatActivatedAbility);
    }

    /// <summary>
    /// Applies effects in order on one shared CardEffectParams. Played cards first run their
    /// traits' pre-play hooks, with CardTraitCorruptRestricted traits last. Each effect's targets
    /// are merged into a de-duplicated list, which onEffectsFired receives with the summoned
    /// monster, only if some effect fired or alwaysFirePostEffects is set. An effect whose failed
    /// test is flagged to cancel subsequent effects ends the loop.
    /// </summary>
    public IEnumerator ApplyEffects(List<CardEffectState> effects, int selectedRoom, CardState playedCard = null, bool fromPlayedCard = false, RelicState sourceRelic = null, CharacterState selfTarget = null,
        SpawnPoint dropLocation = null, bool ignoreDeadInTargeting = true, CombatManager.ApplyPreEffectsVfxAction onPreEffectsFiredVfx = null, CombatManager.ApplyEffectsAction onEffectsFired = null, 
        bool alwaysFirePostEffects = false, CharacterState triggeredCharacter = null, CharacterState dyingCharacter = null,
        int fireCount = 1, CharacterState overrideTargetCharacter = null, bool fromTrigger = false,
        CardTriggerType triggerType = CardTriggerType.OnDiscard, CharacterState characterThatActivatedAbility = null, bool isFromHiddenTrigger = false)
    {
        bool willFirePostEffects = alwaysFirePostEffects;
        CharacterState characterSummoned = null;
        bool shouldCancelProcessingEffects = false;

        if (fromPlayedCard && playedCard != null)
        {
            // are any traits responsible for restricting the use of this card prior to playing it?
            foreach (var trait in playedCard.GetTraitStates())
            {
                if (trait is CardTraitCorruptRestricted)
                    continue;

                yield return trait.OnPreCardPlayed(playedCard, this.allGameManagers.GetCoreManagers());
            }
            foreach (var trait in playedCard.GetTraitStates())
            {
                if (trait is CardTraitCorruptRestricted restricted)
                {
                    yield return restricted.OnPreCardPlayed(playedCard, this.allGameManagers.GetCoreManagers());
                }
            }
        }

        // -1 means the room currently selected in the room manager.
        selectedRoom = selectedRoom == -1 ? this.roomManager.GetSelectedRoom() : selectedRoom;

        // Caches monster locations here if this card spawns a monster, so that the locations of trigger effects can use the correct monster positions
        playedCard?.CacheRoomStateCharactersAtTimeOfCardPlay(roomManager.GetRoom(selectedRoom));

        CardEffectParams cardEffectParams = new CardEffectParams()
        {
            playedCard = playedCard,
            selfTarget = selfTarget,
            cardTriggeredCharacter = triggeredCharacter,
            dyingCharacter = dyingCharacter,
            selectedRoom = selectedRoom,
            dropLocation = dropLocation,
            ignoreDeadInTargeting = ignoreDeadInTargeting,
            sourceRelic = sourceRelic,
            fireCount = fireCount,
            triggerType = triggerType,
            fromTrigger = fromTrigger,
            characterThatActivatedAbility = characterThatActivatedAbility,
            isFromHiddenTrigger = isFromHiddenTrigger
        };

        using var targetPool = GenericPools.GetList(out List<CharacterState> cachedTargets, cardEffectParams.targets);
        List<CharacterState> allTargetedCharacters = new List<CharacterState>();
        for (int i = 0; i < effects.Count; ++i)
        {
            CardEffectState effectState = effects[i];
            cardEffectParams.selectedRoom = selectedRoom;
            cardEffectParams.finalEffectInSequence = i == effects.Count - 1;
            // Each effect gets its own VFX id.
            cardEffectParams.appliedVfxId = this.vfxManager.GetNextUniqueId();

            // Caster summons a monster and then calls additional effects on the monster
            if (characterSummoned != null && effectState.GetCardEffect() is CardEffectReplayTrigger)
            {
                // Once switched, selfTarget stays the summoned monster for every later effect,
                // because the params object is shared across iterations.
                cardEffectParams.selfTarget = characterSummoned;
            }
            cardEffectParams.overrideTargetCharacter = overrideTargetCharacter;

            yield return this.FireCardEffectInternal(effectState, cardEffectParams, onPreEffectsFiredVfx, () =>
            {
                willFirePostEffects = true;
                CardEffectSpawnMonster cardEffectSummonMonster = effectState.GetCardEffect() as CardEffectSpawnMonster;
                if(cardEffectSummonMonster != null)
                {
                    characterSummoned = cardEffectSummonMonster.GetSpawnedMonster();
                }
            }, () =>
            {
                if (effectState != null && effectState.GetSourceCardEffectData() != null && effectState.GetSourceCardEffectData().GetShouldCancelSubsequentEffectsIfTestFails())
                {
                    shouldCancelProcessingEffects = true;
                }
            });

            // An effect that found no targets takes over the previous effect's targets, which also
            // carry forward. For example, effect 1 hits A and B and effect 2 finds none, so its
            // targets become A and B, and so does the cache for effect 3.
            if(cardEffectParams.targets.Count == 0)
            {
                cardEffectParams.targets.AddRange(cachedTargets);
            }

            cachedTargets.Clear();
            cachedTargets.AddRange(cardEffectParams.targets);

            foreach (CharacterState target in cardEffectParams.targets)
            {
                if(allTargetedCharacters.Contains(target) == false)
                {
                    allTargetedCharacters.Add(target);
                }
            }

            if(shouldCancelProcessingEffects)
            {
                break;
            }
        }

        cachedTargets.Clear();

        if (willFirePostEffects && onEffectsFired != null)
        {
            yield return onEffectsFired(characterSummoned, allTargetedCharacters);
        }
    }

    /// <summary>
    /// Clears per-effect targets and drops the drop location when the effect ignores it; it stays
    /// null for later effects in the same ApplyEffects call, since the params are shared. The
    /// effect is applied only if its test passes, with pre-effects VFX suppressed in preview mode.
    /// Exactly one of the two callbacks runs.
    /// </summary>
    private IEnumerator FireCardEffectInternal(CardEffectState cardEffectState, CardEffectParams cardEffectParams, CombatManager.ApplyPreEffectsVfxAction onPreEffectsFiredVfx, Action effectsFiredAction = null, Action effectsFailedAction = null)
    {
        cardEffectParams.targets.Clear();
        cardEffectParams.targetCards.Clear();

        if (cardEffectState.GetIgnoreDropLocation())
        {
            cardEffectParams.dropLocation = null;
        }

        if (GameEffectHelper.TestEffect(cardEffectState, cardEffectParams, this.allGameManagers.GetCoreManagers(), this.saveManager.PreviewMode))
        {
            onPreEffectsFiredVfx = this.saveManager.PreviewMode ? null : onPreEffectsFiredVfx;
            yield return GameEffectHelper.ApplyEffect(cardEffectState, cardEffectParams, onPreEffectsFiredVfx, this.allGameManagers.GetCoreManagers(), this.allGameManagers.GetSystemManagers());
            effectsFiredAction?.Invoke();
        }
        else
        {
            effectsFailedAction?.Invoke();
        }
    }

    /// <summary>
    /// Asserts that no trigger run is in progress and nothing is pending, before previews or room
    /// combat that rely on a clean queue.
    /// </summary>
    private void VerifyTriggerQueueEmpty()
    {
        Log.Assert(IsRunningTriggerQueue == false, LogGroups.Gameplay, "Error: IsRunningTriggerQueue is true");
        Log.Assert(this.TriggerQueue.Count == 0, LogGroups.Gameplay, "Error: TriggerQueue isn't empty");
    }

    /// <summary>
    /// Runs once, at the start of the next monster turn.
    /// </summary>
    public void QueueActionForNextTurn(Action applyEffectCallback)
    {
        this.delayedActionsQueue.Enqueue(applyEffectCallback);
    }

    /// <summary>
    /// Runs at the start of every monster turn until StopCombat.
    /// </summary>
    public void QueueEveryTurnsAction(Action everyTurnsAction)
    {
        this.everyTurnActionsList.Add(everyTurnsAction);
    }

    /// <summary>
    /// Both modifiers accumulate and refresh the next-turn energy display immediately; for example,
    /// +2 then -1 leaves +1.
    /// </summary>
    public void ModifyEnergyForNextTurn(int modification)
    {
        this.modifiedEnergyNextTurn += modification;
        this.DispatchEnergyNextTurnSignal();
    }

    public void ModifyEnergyForEveryTurn(int modification)
    {
        this.modifiedEnergyEveryTurn += modification;
        this.DispatchEnergyNextTurnSignal();
    }

    /// <summary>
    /// Queues a trigger without running it; RunTriggerQueue fires it later. During deployment (turn
    /// 0), triggers on the balance data's disallowed list are dropped silently. The entry lands in
    /// whichever queue TriggerQueue currently points to.
    /// </summary>
    public void QueueTrigger(CharacterState character, CharacterTriggerData.Trigger trigger, CharacterState dyingCharacter = null, bool canAttackOrHeal = true, bool canFireTriggers = true, CharacterState.FireTriggersData fireTriggersData = null, int triggerCount = 1, CharacterTriggerState exclusiveTrigger = null)
    {
        if (allGameData != null)
        {
            BalanceData balanceData = allGameData.GetBalanceData();
            if (balanceData != null && turnCounter == 0 && balanceData.GetDisallowedDeploymentPhaseCharacterTriggers().Contains(trigger))
            {
                return;
            }
        }

        this.TriggerQueue.Enqueue(new TriggerQueueData() {character = character, dyingCharacter = dyingCharacter, trigger = trigger, canAttackOrHeal = canAttackOrHeal, canFireTriggers = canFireTriggers, fireTriggersData = fireTriggersData, triggerCount = triggerCount, exclusiveTrigger = exclusiveTrigger});
    }

    /// <summary>
    /// Same deployment filter, applied to a prebuilt entry.
    /// </summary>
    public void QueueTrigger(TriggerQueueData triggerQueueData)
    {
        if (allGameData != null)
        {
            BalanceData balanceData = allGameData.GetBalanceData();
            if (turnCounter == 0 && balanceData.GetDisallowedDeploymentPhaseCharacterTriggers().Contains(triggerQueueData.trigger))
            {
                return;
            }
        }

        this.TriggerQueue.Enqueue(triggerQueueData);
    }

    /// <summary>
    /// Re-entrancy guard for RunTriggerQueue. Sweep attacks also set it to hold triggers until all
    /// targets have been hit.
    /// </summary>
    public bool IsRunningTriggerQueue { get; private set; }

    /// <summary>
    /// Queues one trigger and drains the queue. If a run is already in progress, the trigger fires
    /// in that outer run instead.
    /// </summary>
    public IEnumerator QueueAndRunTrigger(CharacterState character, CharacterTriggerData.Trigger trigger, CharacterState dyingCharacter = null, bool canAttackOrHeal = true, bool canFireTriggers = true, CharacterState.FireTriggersData fireTriggersData = null, int triggerCount = 1, CharacterTriggerState exclusiveTrigger = null)
    {
        this.QueueTrigger(character, trigger, dyingCharacter, canAttackOrHeal, canFireTriggers, fireTriggersData, triggerCount, exclusiveTrigger);
        yield return this.RunTriggerQueue();
    }

    /// <summary>
    /// Drains the trigger queue in FIFO order. A nested call returns at once, and its new entries
    /// are picked up by the running outer loop because they land in the same queue. Destroyed-state
    /// access is enabled around each FireTriggers call, since the character may already be
    /// destroyed, and the previous setting is restored afterwards. It finishes with
    /// RemoveDeadCharacters, which runs the queue again if removals queued more triggers.
    /// </summary>
    public IEnumerator RunTriggerQueue()
    {
        if (IsRunningTriggerQueue == true)
        {
            yield break;
        }

        IsRunningTriggerQueue = true;

        while (this.TriggerQueue.Count > 0)
        {
            TriggerQueueData data = this.TriggerQueue.Dequeue();

            if (data.character != null)
            {
                bool previousAccess = data.character.SetAllowDestroyedAccess(true);
                yield return data.character.FireTriggers(data.trigger, data.dyingCharacter, data.canAttackOrHeal, data.canFireTriggers, data.fireTriggersData, data.triggerCount, true, data.exclusiveTrigger);
                data.character.SetAllowDestroyedAccess(previousAccess);
            }
        }

        IsRunningTriggerQueue = false;

        yield return RemoveDeadCharacters();
    }

    /// <summary>
    /// Predicts which characters a card would touch in a room, for UI. Each effect's targets are
    /// collected in testing mode, and characters a damage effect is predicted to kill join
    /// skipCharacters so later effects skip them. For non-ability cards, the effects of each card
    /// trigger are collected the same way. Results are de-duplicated through a HashSet at the end,
    /// so the final order is not the collection order.
    /// </summary>
    public void GetTargetCharacters(List<CharacterState> outCharacters, CardState cardState, RoomState room, CharacterState optionalSelfTarget = null)
    {
        if (outCharacters == null)
        {
            Log.Error(LogGroups.Gameplay, "CombatManager expects a non-NULL list to fill with characters!");
            return;
        }

        if (cardState != null && room != null)
        {
            this.skipCharacters.Clear();

            List<CardEffectState> effectStates = cardState.GetEffectStates();
            int firstEffectInPlayedCardIndex = 0;
            bool firstEffectInPlayedCard = false;

            for (int i = 0; i < effectStates.Count; ++i)
            {
                CardEffectState cardstate = effectStates[i];
                // A leading CardEffectNULL that ignores the last target drops the index to -1, so
                // it is not flagged as the first effect and the effect after it is. For example,
                // [NULL, Damage] gives NULL false and Damage true.
                if (i == 0 && cardstate.GetCardEffect() is CardEffectNULL && ((CardEffectNULL)cardstate.GetCardEffect()).ShouldIgnoreLastTarget())
                {
                    --firstEffectInPlayedCardIndex;
                }

                TargetHelper.CollectTargetsData data = new TargetHelper.CollectTargetsData()
                {
                    targetMode = cardstate.GetTargetMode(),
                    targetModeStatusEffectsFilter = cardstate.GetTargetModeStatusEffectsFilter(),
                    targetModeHealthFilter = cardstate.GetTargetModeHealthFilter(),
                    targetTeamType = cardstate.GetTargetTeamType(),
                    targetSubtype = cardstate.GetTargetCharacterSubtype(),
                    statusId = cardstate.GetParamStr(),
                    roomIndex = room.GetRoomIndex(),
                    inCombat = false,
                    skipCharacters = this.skipCharacters,
                    isLimitedRangeCard = cardState.HasTrait(typeof(CardTraitLimitedRange)),
                    isTesting = true,
                    firstEffectInPlayedCard = firstEffectInPlayedCardIndex == 0,
                    selfTarget = optionalSelfTarget,
                    isCardEffectDamage = cardstate != null && cardstate.GetCardEffect() is CardEffectDamage
                };
                // After the loop this holds the flag of the last main effect only; for example, it
                // is true for a one-effect card.
                firstEffectInPlayedCard = firstEffectInPlayedCardIndex == 0;

                TargetHelper.CollectTargets(data, this.allGameManagers.GetCoreManagers(), ref outCharacters);

                CardEffectDamage asDamage = cardstate.GetCardEffect() as CardEffectDamage;
                if (asDamage != null)
                {
                    foreach (var outCharacter in outCharacters)
                    {
                        int killAmount;
                        if (asDamage.WillEffectKillTarget(outCharacter, cardState, cardstate, out killAmount))
                        {
                            this.skipCharacters.Add(outCharacter);
                        }
                    }
                }
                
                ++firstEffectInPlayedCardIndex;
            }

            // Pruning against the effect list runs once for the main effects and once per trigger.
            TargetHelper.PruneEffectTargets(effectStates, outCharacters);
            if (cardState.IsUnitAbility() == false)
            {
                foreach (CardTriggerEffectState cardTriggerEffectState in cardState.GetTriggers())
                {
                    effectStates = cardTriggerEffectState.GetCardEffectParams();
                    for (int i = 0; i < effectStates.Count; ++i)
                    {
                        CardEffectState cardstate = effectStates[i];
                        // Trigger effects get an explicit false for firstEffectInPlayedCard when
                        // the last main effect was flagged first, and null otherwise.
                        TargetHelper.CollectTargetsData data = new TargetHelper.CollectTargetsData()
                        {
                            targetMode = cardstate.GetTargetMode(),
                            targetModeStatusEffectsFilter = cardstate.GetTargetModeStatusEffectsFilter(),
                            targetModeHealthFilter = cardstate.GetTargetModeHealthFilter(),
                            targetTeamType = cardstate.GetTargetTeamType(),
                            targetSubtype = cardstate.GetTargetCharacterSubtype(),
                            statusId = cardstate.GetParamStr(),
                            roomIndex = room.GetRoomIndex(),
                            inCombat = false,
                            skipCharacters = this.skipCharacters,
                            isLimitedRangeCard = cardState.HasTrait(typeof(CardTraitLimitedRange)),
                            isTesting = true,
                            selfTarget = optionalSelfTarget,
                            firstEffectInPlayedCard = firstEffectInPlayedCard ? (bool?)false : null,
                            isCardEffectDamage = cardstate != null && cardstate.GetCardEffect() is CardEffectDamage
                        };

                        TargetHelper.CollectTargets(data, this.allGameManagers.GetCoreManagers(), ref outCharacters);

                        CardEffectDamage asDamage = cardstate.GetCardEffect() as CardEffectDamage;
                        if (asDamage != null)
                        {
                            foreach (var outCharacter in outCharacters)
                            {
                                int killAmount;
                                if (asDamage.WillEffectKillTarget(outCharacter, cardState, cardstate, out killAmount))
                                {
                                    this.skipCharacters.Add(outCharacter);
                                }
                            }
                        }
                    }

                    TargetHelper.PruneEffectTargets(effectStates, outCharacters);
                }
            }

            // De-duplication means a character hit by several effects appears once.
            this.uniqueTargetCharacters.Clear();
            this.uniqueTargetCharacters.UnionWith(outCharacters);
            outCharacters.Clear();

            outCharacters.AddRange(this.uniqueTargetCharacters);

            this.uniqueTargetCharacters.Clear();
            this.skipCharacters.Clear();
        }
    }

    /// <summary>
    /// Collects every hero and monster in the room in testing mode. A null list logs an error, and
    /// a null room adds nothing.
    /// </summary>
    public void GetAllCharactersInRoom(List<CharacterState> outCharacters, RoomState room)
    {
        if (outCharacters == null)
        {
            Log.Error(LogGroups.Gameplay, "CombatManager expects a non-NULL list to fill with characters!");
            return;
        }

        if (room != null)
        {
            this.skipCharacters.Clear();

            TargetHelper.CollectTargetsData data = new TargetHelper.CollectTargetsData()
            {
                targetMode = TargetMode.Room,                                  // always the room targetmode for now
                targetTeamType = Team.Type.Heroes | Team.Type.Monsters,
                roomIndex = room.GetRoomIndex(),
                inCombat = false,
                skipCharacters = this.skipCharacters,
                isTesting = true
            };

            TargetHelper.CollectTargets(data, this.allGameManagers.GetCoreManagers(), ref outCharacters);
        }
    }

    /// <summary>
    /// One-shot actions are dequeued before they run, so an action queued by one of them fires in
    /// this same pass. Every-turn actions are iterated with foreach, so they must not register
    /// further every-turn actions while running.
    /// </summary>
    private void FireQueuedActions()
    {
        Log.Info(LogGroups.Gameplay, $"Firing delayed effects (count: {this.delayedActionsQueue.Count})");
        while (this.delayedActionsQueue.Count > 0)
        {
            Action action = this.delayedActionsQueue.Dequeue();
            action();
        }

        Log.Info(LogGroups.Gameplay, $"Firing every turn effects (count: {this.everyTurnActionsList.Count})");
        foreach (Action action in this.everyTurnActionsList)
        {
            action();
        }
    }

    /// <summary>
    /// Applies the card's triggers of the given type, each fireCount times: first the trigger's own
    /// card-trigger effects, then its effect list with fromTrigger set. A trait implementing
    /// ICardTriggerModifierCardTrait can rewrite fireCount, and a result of 0 stops here. A null
    /// card or a card without triggers does nothing.
    /// </summary>
    private IEnumerator FireCardTriggers(CardTriggerType triggerType, CardState playedCard, int roomIndex, bool ignoreDeadInTargeting, CharacterState triggeredCharacter, CharacterState dyingCharacter, int fireCount, Action cardTriggerFiredCallback = null, SpawnPoint dropLocation = null, CombatManager.ApplyPreEffectsVfxAction onPreEffectsFiredVfx = null)
    {
        if (playedCard == null)
        {
            yield break;
        }

        List<CardTriggerEffectState> triggerStates = playedCard.GetTriggers();
        if (triggerStates.Count == 0)
        {
            yield break;
        }

        if(playedCard.TryGetTraitState(out ICardTriggerModifierCardTrait modifier))
        {
            fireCount = modifier.GetModifiedCardTriggerFireCount(triggerType, fireCount, playedCard, triggeredCharacter, dyingCharacter);
            if(fireCount == 0)
            {
                yield break;
            }
        }

        Log.Info(LogGroups.Gameplay, $"Firing card triggers for {playedCard.GetAssetName()} - count: {triggerStates.Count}");

        this.triggerEffectParams.playedCard            = playedCard;
        foreach (var triggerState in triggerStates)
        {
            if (triggerState.GetTrigger() == triggerType)
            {
                for (int i = 0; i < fireCount; ++i)
                {
                    yield return GameEffectHelper.ApplyCardTriggerEffects(triggerState, this.triggerEffectParams, this.ActiveTiming, this.saveManager.PreviewMode, this.allGameManagers.GetCoreManagers());

                    yield return this.ApplyEffects(
                        triggerState.GetCardEffectParams(),
                        selectedRoom: roomIndex,
                        playedCard: playedCard,
                        dropLocation: dropLocation,
                        ignoreDeadInTargeting: ignoreDeadInTargeting,
                        triggeredCharacter: triggeredCharacter,
                        dyingCharacter: dyingCharacter,
                        triggerType: triggerType,
                        fromTrigger: true,
                        onPreEffectsFiredVfx: onPreEffectsFiredVfx);
                    cardTriggerFiredCallback?.Invoke();
                }
            }
        }
    }

    /// <summary>
    /// Pops the last free list, creating one when none is free.
    /// </summary>
    private List<CharacterState> GetApplyCardTriggersCharactersFromPool()
    {
        if(applyCardTriggersCharactersPoolAvailable.Count == 0)
        {
            applyCardTriggersCharactersPoolAvailable.Add(new List<CharacterState>());
        }

        int lastIndex = applyCardTriggersCharactersPoolAvailable.Count - 1;
        List<CharacterState> pooledList = applyCardTriggersCharactersPoolAvailable[lastIndex];
        applyCardTriggersCharactersPoolAvailable.RemoveAt(lastIndex);
        return pooledList;
    }

    /// <summary>
    /// The Contains check keeps a double release from adding the same list twice.
    /// </summary>
    private void ReleaseApplyCardTriggersCharactersToPool(List<CharacterState> applyCardTriggersCharacters)
    {
        if(applyCardTriggersCharactersPoolAvailable.Contains(applyCardTriggersCharacters) == false)
        {
            applyCardTriggersCharactersPoolAvailable.Add(applyCardTriggersCharacters);
        }
    }

    /// <summary>
    /// Skipped on turn 0 for deployment-disallowed card trigger types. The fire count is the
    /// triggered character's count for the matching character trigger, unless a relic says to
    /// ignore modification, in which case it is 1. With fireAllMonsterTriggersInRoom, the spawner
    /// card of every monster in the room fires instead of playedCard, and the pre-effects VFX
    /// callback is not passed.
    /// </summary>
    public IEnumerator ApplyCardTriggers(CardTriggerType triggerType, CardState playedCard, bool fireAllMonsterTriggersInRoom = false, int roomIndex = -1, bool ignoreDeadInTargeting = true, CharacterState triggeredCharacter = null, CharacterState dyingCharacter = null, Action cardTriggerFiredCallback = null, SpawnPoint dropLocation = null, CombatManager.ApplyPreEffectsVfxAction onPreEffectsFiredVfx = null)
    {
        if (this.turnCounter == 0 && this.allGameData.GetBalanceData().GetDisallowedDeploymentPhaseCardTriggers().Contains(triggerType))
        {
            yield break;
        }

        int fireCount = 1;
        if (triggeredCharacter != null && !this.relicManager.ShouldIgnoreFireCountModification(triggerType))
        {
            CharacterTriggerData.Trigger? triggerTypeMatch = CardTriggerTypeMethods.GetAssociatedCharacterTrigger(triggerType);
            if (triggerTypeMatch != null)
            {
                fireCount = triggeredCharacter.GetTriggerFireCount(triggerTypeMatch.Value);
            }
        }

        if (fireAllMonsterTriggersInRoom)
        {
            List<CharacterState> applyCardTriggersCharacters = this.GetApplyCardTriggersCharactersFromPool();
            applyCardTriggersCharacters.Clear();
            this.monsterManager.AddCharactersInRoomToList(applyCardTriggersCharacters, roomIndex);
            foreach (CharacterState applyCardTriggersCharacter in applyCardTriggersCharacters)
            {
                yield return FireCardTriggers(triggerType, applyCardTriggersCharacter.GetSpawnerCard(), roomIndex, ignoreDeadInTargeting, triggeredCharacter, dyingCharacter, fireCount, cardTriggerFiredCallback, dropLocation);
            }
            applyCardTriggersCharacters.Clear();
            this.ReleaseApplyCardTriggersCharactersToPool(applyCardTriggersCharacters);
        }
        else
        {
            yield return FireCardTriggers(triggerType, playedCard, roomIndex, ignoreDeadInTargeting, triggeredCharacter, dyingCharacter, fireCount, cardTriggerFiredCallback, dropLocation, onPreEffectsFiredVfx);
        }
    }

    /// <summary>
    /// Queues the trigger for every monster in the room, then every hero, draining the queue after
    /// each team when runTriggerQueue is set, so monster reactions resolve before heroes are
    /// listed. With runTriggerQueue false, both teams are only queued. Room -1 or an index past the
    /// last room does nothing.
    /// </summary>
    public IEnumerator ApplyCharacterEffectsForRoom(CharacterTriggerData.Trigger triggerType, int roomIndex, bool runTriggerQueue = true, int triggerCount = 1)
    {
        if (roomIndex == -1 || roomIndex >= this.roomManager.GetNumRooms())
        {
            yield break;
        }

        RoomState room = this.roomManager.GetRoom(roomIndex);
        List<CharacterState> applyRoomCharacterEffects = new List<CharacterState>();
        room.AddCharactersToList(applyRoomCharacterEffects, Team.Type.Monsters);

        foreach (CharacterState character in applyRoomCharacterEffects)
        {
            this.QueueTrigger(character, triggerType, triggerCount: triggerCount);
        }
        if (runTriggerQueue == true)
        {
            yield return this.RunTriggerQueue();
        }

        applyRoomCharacterEffects.Clear();
        room.AddCharactersToList(applyRoomCharacterEffects, Team.Type.Heroes);
        foreach (CharacterState character in applyRoomCharacterEffects)
        {
            this.QueueTrigger(character, triggerType, triggerCount: triggerCount);
        }
        if (runTriggerQueue == true)
        {
            yield return this.RunTriggerQueue();
        }
    }

    private IEnumerator PerformBossAction(HeroManager heroManager)
    {
        yield return heroManager.PerformBossAction(this.ActiveTiming, this.roomUI, this.combatPhase);
    }

    /// <summary>
    /// Resolves rooms from the highest index down to 0, recentering each room's characters
    /// afterwards, then applies end-of-combat relic effects.
    /// </summary>
    private IEnumerator ResolveCombat(MonsterManager monsterManager, HeroManager heroManager)
    {
        Log.Info(LogGroups.Gameplay, "Entering resolve combat phase");

        for (int i = this.roomManager.GetNumRooms() - 1; i >= 0; --i)
        {
            RoomState room = this.roomManager.GetRoom(i);
            yield return this.DoRoomCombat(monsterManager, heroManager, room);
            yield return this.roomUI.CenterCharactersAfterRoomCombatDone(room);
        }

        yield return this.relicManager.ApplyEndOfCombatRelicEffects();
    }

    /// <summary>
    /// Resolves combat in one room, and is also used by battle previews. Pre-combat room modifiers
    /// may disable combat. When combat is allowed it loops rounds of unit combat, feeder rules,
    /// hatch removal, post-room-combat hooks and status clearing, as long as
    /// CheckIfUnitCombatShouldContinue says so. Then, if characters remain, post-combat triggers
    /// and completion hooks run, followed by post-combat modifiers, end-of-turn relics, corruption
    /// removal and dead removal.
    /// </summary>
    public IEnumerator DoRoomCombat(MonsterManager monsterManager, HeroManager heroManager, RoomState room)
    {
        VerifyTriggerQueueEmpty();

        this.roomManager.GetRoomUI().ResetSelectedRoomCalled();
        int roomIndex = room.GetRoomIndex();
        // Starts as GetCombatAllowed. When combat is still allowed after the modifiers, it is
        // recomputed as 'units or a living boss are in this room'.
        bool roomHasUnits = room.GetCombatAllowed();

        yield return room.ApplyPreCombatRoomStateModifiers(allGameManagers.GetCoreManagers());
        if (room.GetCombatAllowed())
        {
            CharacterState outerTrainBoss = heroManager.GetOuterTrainBossCharacter();
            bool hasBoss = outerTrainBoss != null && (outerTrainBoss.IsDead == false && outerTrainBoss.GetCurrentRoomIndex() == roomIndex);
            roomHasUnits = room.HasCharacters(Team.Type.Heroes | Team.Type.Monsters) || hasBoss;
            bool relentlessRoom = false;

            yield return CheckTriggerRelentless(room, hasRelentless =>
            {
                relentlessRoom = hasRelentless;
            });

            int numCombats = 0;
            bool shouldSpawnNextBoss = false;

            // At least one round runs. Later rounds come only from relentless rooms or from the
            // boss-spawn case in CheckIfUnitCombatShouldContinue. When that case asks for a boss,
            // it is spawned at the start of the next round outside preview.
            do
            {
                if (shouldSpawnNextBoss && this.saveManager.PreviewMode == false)
                {
                    shouldSpawnNextBoss = false;

                    yield return heroManager.SpawnNextTrueFinalBossDuringPyreCombat(this.ActiveTiming);
                }

                this.cannotAttackOrHealCharacters.Clear();
                this.cannotFireTriggersCharacters.Clear();

                if(this.saveManager.PreviewMode == false)
                {
                    // After two completed rounds outside preview, the speed-up ftue may show.
                    if (numCombats == 2)
                    {
                        yield return this.combatFtue.TrySpeedUpCombatIntroCoroutine();
                    }
                }

                // Every N completed rounds, with N from balance data, the player is asked whether
                // to continue; for example, N = 5 asks before rounds 6, 11 and so on. A preview
                // ends the whole method here, skipping post-combat steps, and the pyre room never
                // asks.
                if(numCombats != 0 && numCombats % GetBalanceData().GetRelentlessIterationsUntilNotification() == 0)
                {
                    if (this.saveManager.PreviewMode == true)
                    {
                        yield break;
                    }

                    bool isPyre = room.GetIsPyreRoom();

                    if(!isPyre)
                    {
                        bool continueBattling = false;
                        yield return this.screenManager.WaitForDialog(new Dialog.Data
                        {
                            content = "Combat_Relentless_Description".Localize(),
                            button1Text = "Combat_Relentless_Abandon".Localize(),
                            button2Text = "Combat_Relentless_Continue".Localize(),
                            button2ControlMapping = InputManager.Controls.Close,
                            hideButtonHints = true,
                            callback1 = () => { continueBattling = false; },
                            callback2 = () => { continueBattling = true; },
                            anchor = Dialog.Anchor.Top,
                            showOverlay = false
                        });

                        if (!continueBattling)
                        {
                            // Abandoning only leaves the round loop; post-combat steps still run.
                            break;
                        }
                    }
                }

                if (roomHasUnits)
                {
                    if(relentlessRoom && numCombats > 0)
                    {
                        // Between relentless rounds, post-combat status updates run before the
                        // next unit combat.
                        yield return this.ClearStatusEffects(room, runningAfterPostCombat: true);
                    }

                    yield return this.DoUnitCombat(room, monsterManager, heroManager);
                    numCombats++;
                }

                if (roomHasUnits)
                {
                    yield return this.DoFeederRules(room, Team.Type.Monsters);
                    yield return this.DoFeederRules(room, Team.Type.Heroes);

                    yield return this.DoRemoveHatch(monsterManager, room);

                    yield return heroManager.PostRoomCombat(roomIndex, this.ActiveTiming);
                    yield return monsterManager.PostRoomCombat(roomIndex, this.ActiveTiming);
                    yield return this.RunTriggerQueue();
                }

                // Each round ends with turn-end status updates for everyone in the room, even when
                // no units fought.
                yield return ClearStatusEffects(room, runningAfterPostCombat: false);
            }
            while (CheckIfUnitCombatShouldContinue(room, relentlessRoom, out shouldSpawnNextBoss));
        }

        if (room.HasCharacters(Team.Type.Heroes | Team.Type.Monsters))
        {
            yield return heroManager.RoomCombatAlmostComplete(roomIndex, this.ActiveTiming);
            yield return monsterManager.RoomCombatAlmostComplete(roomIndex, this.ActiveTiming);

            yield return DoUnitPostCombat(room, monsterManager, heroManager);

            yield return heroManager.RoomCombatComplete(roomIndex, this.ActiveTiming);
            yield return monsterManager.RoomCombatComplete(roomIndex, this.ActiveTiming);

            yield return ClearStatusEffects(room, runningAfterPostCombat: true);
        }

        yield return room.ApplyPostCombatRoomStateModifiers(allGameManagers.GetCoreManagers());

        yield return this.relicManager.ApplyEndOfTurnRelicEffects(room);

        yield return this.RemoveOverchargeCorruptionAtEndOfTurn(room);

        yield return this.RemoveDeadCharacters();

        // The pause is taken only when units fought and the room UI was actually selected during
        // this room's combat.
        if (roomHasUnits && this.roomUI.SetSelectedRoomCalled)
        {
            yield return CoreUtil.WaitForSecondsOrBreak(this.ActiveTiming.RoomCombatPause);
        }
    }

    /// <summary>
    /// Resolves turn-end status updates for each hero and monster in the room, then drains the
    /// triggers they queued.
    /// </summary>
    private IEnumerator ClearStatusEffects(RoomState room, bool runningAfterPostCombat)
    {
        using var scopedList = GenericPools.GetList(out List<CharacterState> charactersInRoom);
        room.AddCharactersToList(charactersInRoom, Team.Type.Heroes | Team.Type.Monsters);
        foreach (CharacterState character in charactersInRoom)
        {
            yield return character.ResolveTurnEndStatusEffectUpdates(runningAfterPostCombat);
        }
        yield return this.RunTriggerQueue();
    }

    /// <summary>
    /// True only for the pyre room when every living hero in it has lifelink, including when no
    /// living hero is there. Always false for other rooms.
    /// </summary>
    public bool IsCombatInRoomDisabledForFinalBoss(RoomState room)
    {
        bool willBecomeOneWhenPyreIsOutOfHealth = false;
        if (room.GetIsPyreRoom() == true)
        {
            using var scopedList = GenericPools.GetList(out List<CharacterState> pyreHeroes);
            room.AddCharactersToList(pyreHeroes, Team.Type.Heroes);
            bool pyreAllLifeLinks = true;
            foreach (var c in pyreHeroes)
            {
                if (c.IsAlive && !c.HasStatusEffect("lifelink"))
                {
                    pyreAllLifeLinks = false;
                }
            }

            willBecomeOneWhenPyreIsOutOfHealth = pyreAllLifeLinks;
        }

        return willBecomeOneWhenPyreIsOutOfHealth;
    }

    /// <summary>
    /// One round in a room. Ambush monsters whose ambush status triggers act first, then every
    /// hero, then the remaining monsters. Each list is rebuilt between phases, so units killed or
    /// added earlier are reflected. The room is selected only when monsters face heroes or a living
    /// boss here, and outside preview characters return to the foreground at the end.
    /// </summary>
    private IEnumerator DoUnitCombat(RoomState room, MonsterManager monsterManager, HeroManager heroManager)
    {
        Log.Info(LogGroups.Gameplay, $"Performing unit combat for room {room.GetRoomIndex()}");

        this.unitCombatHeroes.Clear();
        this.unitCombatMonsters.Clear();
        room.AddCharactersToList(this.unitCombatMonsters, Team.Type.Monsters);
        room.AddCharactersToList(this.unitCombatHeroes, Team.Type.Heroes);

        bool hasBoss = heroManager.GetOuterTrainBossCharacter() != null && heroManager.GetOuterTrainBossCharacter().IsAlive && heroManager.GetOuterTrainBossCharacter().GetCurrentRoomIndex() == room.GetRoomIndex();
        if (this.unitCombatMonsters.Count > 0 && (this.unitCombatHeroes.Count > 0 || hasBoss))
        {
            yield return this.roomUI.SetSelectedRoom(room.GetRoomIndex());
        }

        var ambushMonsters = new List<CharacterState>();
        room.GetCharactersWithStatus(Team.Type.Monsters, "ambush", out List<CharacterState> ambushMonstersInRoom);
        if (ambushMonstersInRoom.Count > 0)
        {
            foreach(CharacterState monster in ambushMonstersInRoom)
            {
                StatusEffectState.InputTriggerParams inputParams = new StatusEffectState.InputTriggerParams();
                StatusEffectState.OutputTriggerParams outputParams = new StatusEffectState.OutputTriggerParams();
                yield return statusEffectManager.TriggerStatusEffectOnUnit(StatusEffectData.TriggerStage.OnAmbush, monster, inputParams, outputParams, true);
                if (outputParams.statusTriggered == true)
                {
                    ambushMonsters.Add(monster);
                    yield return this.RunUnitTurn(monster, monsterManager, heroManager, room.GetRoomIndex(), allowTheft: false);
                }
            }
            // Heroes are listed again after ambushes, since the ambushers may have killed some.
            this.unitCombatHeroes.Clear();
            room.AddCharactersToList(this.unitCombatHeroes, Team.Type.Heroes);
        }

        for (int i = 0; i < this.unitCombatHeroes.Count; ++i)
        {
            yield return this.RunUnitTurn(this.unitCombatHeroes[i], heroManager, monsterManager, room.GetRoomIndex(), allowTheft: true);
        }

        this.unitCombatMonsters.Clear();
        room.AddCharactersToList(this.unitCombatMonsters, Team.Type.Monsters);

        // Ambushers are skipped so they do not act twice in one round.
        for (int i = 0; i < this.unitCombatMonsters.Count; ++i)
        {
            CharacterState monster = this.unitCombatMonsters[i];
            if (ambushMonsters.Contains(monster))
            {
                continue;
            }

            yield return this.RunUnitTurn(monster, monsterManager, heroManager, room.GetRoomIndex(), allowTheft: false);
        }

        this.unitCombatMonsters.Clear();
        this.unitCombatHeroes.Clear();
        room.AddCharactersToList(this.unitCombatMonsters, Team.Type.Monsters);
        room.AddCharactersToList(this.unitCombatHeroes, Team.Type.Heroes);

        if (this.saveManager.PreviewMode == false)
        {
            yield return this.DoForegroundMoveAnimations(TargetHelper.SetAttackInfo(attackInfo, heroManager, monsterManager, room.GetRoomIndex()));
        }

        this.unitCombatHeroes.Clear();
        this.unitCombatMonsters.Clear();
    }

    /// <summary>
    /// True if any unit has a PostCombatHealing or PostCombat trigger whose effects test
    /// successfully in its room. On turn 0, deployment-disallowed triggers are ignored.
    /// </summary>
    private bool CheckIfAnyUnitWillTriggerInPostCombat(List<CharacterState> units)
    {
        foreach (var unit in units)
        {
            foreach (var trigger in unit.GetTriggers())
            {
                var triggerType = trigger.GetTrigger();
                if (GetBalanceData().GetDisallowedDeploymentPhaseCharacterTriggers().Contains(triggerType) && turnCounter == 0)
                {
                    continue;
                }

                if (triggerType != CharacterTriggerData.Trigger.PostCombatHealing && triggerType != CharacterTriggerData.Trigger.PostCombat)
                {
                    continue;
                }

                CommonSelectionBehavior.SelectionError selectionError;
                if (TestEffects(trigger.GetEffects(true), unit.GetCurrentRoom().GetRoomIndex(), null, unit, null, null, out selectionError))
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Runs post-combat triggers in a room: heroes first, then monsters, each running
    /// PostCombatHealing then PostCombat, with the attack/heal and trigger permissions recorded
    /// during the round. The room is selected, and a pause added, only when some trigger would
    /// actually pass its test.
    /// </summary>
    private IEnumerator DoUnitPostCombat(RoomState room, MonsterManager monsterManager, HeroManager heroManager)
    {
        Log.Info(LogGroups.Gameplay, $"Performing unit combat for room {room.GetRoomIndex()}");

        this.unitCombatHeroes.Clear();
        this.unitCombatMonsters.Clear();

        room.AddCharactersToList(this.unitCombatHeroes, Team.Type.Heroes);
        room.AddCharactersToList(this.unitCombatMonsters, Team.Type.Monsters);

        this.unitCombatHeroes.RemoveAll(character => { return character.HasEffectTrigger(CharacterTriggerData.Trigger.PostCombatHealing) == false && character.HasEffectTrigger(CharacterTriggerData.Trigger.PostCombat) == false; });
        this.unitCombatMonsters.RemoveAll(character => { return character.HasEffectTrigger(CharacterTriggerData.Trigger.PostCombatHealing) == false && character.HasEffectTrigger(CharacterTriggerData.Trigger.PostCombat) == false; });

        bool anyUnitWillTrigger = CheckIfAnyUnitWillTriggerInPostCombat(this.unitCombatMonsters) || CheckIfAnyUnitWillTriggerInPostCombat(this.unitCombatHeroes);
        if(anyUnitWillTrigger)
        {
            yield return this.roomUI.SetSelectedRoom(room.GetRoomIndex());
        }

        // One index walks both lists; for example, 2 heroes and 3 monsters give i 0-1 for heroes
        // and i 2-4 for monsters, read at i - 2.
        for (int i = 0; i < this.unitCombatHeroes.Count + this.unitCombatMonsters.Count; ++i)
        {
            CharacterState unit;
            if(i < this.unitCombatHeroes.Count)
            {
                unit = this.unitCombatHeroes[i];
            }
            else
            {
                unit = this.unitCombatMonsters[i - this.unitCombatHeroes.Count];
            }

            if (unit.HasEffectTrigger(CharacterTriggerData.Trigger.PostCombatHealing) == false && unit.HasEffectTrigger(CharacterTriggerData.Trigger.PostCombat) == false)
            {
                continue;
            }

            bool canAttackOrHeal = !this.cannotAttackOrHealCharacters.Contains(unit);
            bool canFireTriggers = !this.cannotFireTriggersCharacters.Contains(unit);

            yield return this.RunActionPhase(CharacterTriggerData.Trigger.PostCombatHealing, unit, canAttackOrHeal, canFireTriggers);
            yield return this.RunActionPhase(CharacterTriggerData.Trigger.PostCombat, unit, canAttackOrHeal, canFireTriggers);
        }

        if (anyUnitWillTrigger)
        {
            yield return CoreUtil.WaitForSecondsOrBreak(this.ActiveTiming.RoomActionPause);
        }

        this.unitCombatHeroes.Clear();
        this.unitCombatMonsters.Clear();
    }

    /// <summary>
    /// Feeder rules for one team, skipped in deployment. They run only when the team has both food
    /// and feeder units, with the same list passed as both arguments. unitCombatMonsters is used as
    /// the scratch list for either team.
    /// </summary>
    public IEnumerator DoFeederRules(RoomState room, Team.Type teamType, RelicState srcRelicState = null)
    {
        if (this.turnCounter == 0)
        {
            yield break;
        }

        this.unitCombatMonsters.Clear();
        room.AddCharactersToList(this.unitCombatMonsters, teamType);

        if (CombatFeederRules.GetAnyFoodUnits(this.unitCombatMonsters) && CombatFeederRules.GetAnyFeederUnits(this.unitCombatMonsters))
        {
            yield return this.roomUI.SetSelectedRoom(room.GetRoomIndex());
            yield return CombatFeederRules.RunFoodRules(this.saveManager, this, this.statusEffectManager, this.unitCombatMonsters, this.unitCombatMonsters, 1, srcRelicState, teamType: teamType);
        }
    }

    /// <summary>
    /// Runs OnRemoveHatch for each monster in the room that has that trigger, with full
    /// permissions.
    /// </summary>
    private IEnumerator DoRemoveHatch(MonsterManager monsterManager, RoomState room)
    {
        this.unitCombatMonsters.Clear();
        room.AddCharactersToList(this.unitCombatMonsters, Team.Type.Monsters);

        for (int i = 0; i < this.unitCombatMonsters.Count; ++i)
        {
            CharacterState unit = this.unitCombatMonsters[i];
            if (unit.HasEffectTrigger(CharacterTriggerData.Trigger.OnRemoveHatch))
            {
                yield return this.RunActionPhase(CharacterTriggerData.Trigger.OnRemoveHatch, unit, canAttackOrHeal: true, canFireTriggers: true);
            }
        }
    }

    /// <summary>
    /// Collects the attacker's targets into targets and returns the query so SetAttackInfo can
    /// reuse it. Testing mode follows preview mode.
    /// </summary>
    private TargetHelper.CollectTargetsData CollectTargetDataInRunAttack(CharacterState attackerState, ICharacterManager targetsManager,
        int roomIndex, List<CharacterState> targets, out TargetMode attackTargetMode)
    {
        attackTargetMode = attackerState.GetAttackTargetMode();
        var data = new TargetHelper.CollectTargetsData
        {
            targetMode = attackTargetMode,
            targetModeHealthFilter = CardEffectData.HealthFilter.Both,
            targetTeamType = targetsManager.GetTeamType(),
            roomIndex = roomIndex,
            selfTarget = attackerState,
            inCombat = true,
            isTesting = this.saveManager.PreviewMode  // Only preview battle targets while testing.
        };

        TargetHelper.CollectTargets(data, this.allGameManagers.GetCoreManagers(), ref targets);
        return data;
    }

    /// <summary>
    /// One unit's combat turn. Turn-start statuses decide whether it may attack/heal and fire
    /// triggers, then its OnTurnBegin triggers run. If attack conditions hold, it makes
    /// GetNumAttacks strikes, re-collecting targets for each. Preview mode applies damage without
    /// visuals, while live play adds teleport, projectile, a boss-kill dry run, waits and
    /// animations. Sweep (Room-mode) attacks hold triggers until all targets are hit.
    /// </summary>
    public IEnumerator RunUnitTurn(CharacterState attackerState, ICharacterManager attackersManager, ICharacterManager targetsManager, int roomIndex, bool allowTheft)
    {
        this.unitCombatAttackerCharacters.Clear();
        this.unitCombatTargetCharacters.Clear();

        StatusEffectState.InputTriggerParams inputParams = new StatusEffectState.InputTriggerParams() { associatedCharacter = attackerState };
        StatusEffectState.OutputTriggerParams outputParams = new StatusEffectState.OutputTriggerParams();
        // Dazed, inert and spark are tried in that order with the same output params. The
        // permissions left in them afterwards decide the turn.
        yield return this.statusEffectManager.TriggerStatusEffectOnUnit(StatusEffectData.TriggerStage.OnCombatTurnDazed, attackerState, inputParams, outputParams);
        if (outputParams.statusTriggered == true)
        {
            yield return CoreUtil.WaitForSecondsOrBreak(this.ActiveTiming.StatusEffectTriggered);
        }

        yield return this.statusEffectManager.TriggerStatusEffectOnUnit(StatusEffectData.TriggerStage.OnCombatTurnInert, attackerState, inputParams, outputParams);
        if (outputParams.statusTriggered == true)
        {
            yield return CoreUtil.WaitForSecondsOrBreak(this.ActiveTiming.StatusEffectTriggered);
        }

        yield return this.statusEffectManager.TriggerStatusEffectOnUnit(StatusEffectData.TriggerStage.OnCombatTurnSpark, attackerState, inputParams, outputParams);
        if (outputParams.statusTriggered == true)
        {
            yield return CoreUtil.WaitForSecondsOrBreak(this.ActiveTiming.StatusEffectTriggered);
        }


        // Recorded so DoUnitPostCombat applies the same limits.
        if (!outputParams.canAttackOrHeal)
        {
            this.cannotAttackOrHealCharacters.Add(attackerState);
        }
        if (!outputParams.canFireTriggers)
        {
            this.cannotFireTriggersCharacters.Add(attackerState);
        }

        yield return this.QueueAndRunTrigger(attackerState, CharacterTriggerData.Trigger.OnTurnBegin, canAttackOrHeal: outputParams.canAttackOrHeal, canFireTriggers: outputParams.canFireTriggers);

        // When attack conditions fail, a unit that still exists shows a no-attack notice and
        // pauses only if it would have had targets. The turn then ends.
        if (attackerState.CheckAttackConditions() == false)
        {
            if (attackerState.IsDestroyed == false)
            {
                TargetMode attackTargetMode;
                var data = this.CollectTargetDataInRunAttack(attackerState, targetsManager, roomIndex, this.unitCombatAttackerCharacters, out attackTargetMode);

                if (this.unitCombatAttackerCharacters.Count > 0)
                {
                    attackerState.ShowNotification(LocalizationExtensions.Localize("NoAttack_NotificationText"), PopupNotificationUI.Source.General);
                    yield return CoreUtil.WaitForSecondsOrBreak(this.ActiveTiming.NoAttackPause);
                }
            }
            yield break;
        }

        // Attack phase
        if (outputParams.canAttackOrHeal == true)
        {
            int numAttacks = attackerState.GetNumAttacks();
            bool attackKillsBoss = false;

            for (int i = 0; i < numAttacks; i++)
            {
                // A unit killed by an earlier strike's triggers stops attacking.
                if (attackerState.IsDead)
                {
                    break;
                }

                    TargetMode attackTargetMode;
                    var dataTestTrigger = this.CollectTargetDataInRunAttack(attackerState, targetsManager, roomIndex, this.unitCombatAttackerCharacters, out attackTargetMode);
                // Targets are re-collected for each strike. Finding none skips this strike only,
                // not the remaining ones.
                if (this.unitCombatAttackerCharacters.Count <= 0)
                {
                    continue;
                }

                yield return attackerState.TriggerMultistrike(i);
                TargetHelper.SetAttackInfo(this.attackInfo, dataTestTrigger, this.unitCombatAttackerCharacters, this.allGameManagers.GetCoreManagers());

                if (this.saveManager.PreviewMode == false)
                {
                    Log.Info(LogGroups.Gameplay, $"Character {attackerState} attacking in room {roomIndex} - target count: {this.unitCombatAttackerCharacters.Count}");
                    this.chatter.CharacterAttacking(attackerState);

                    attackerState.PlayCharacterSound("Combat_AttackPrep");

                    yield return this.DoBackgroundMoveAnimations(attackInfo);
                    yield return this.DoTeleportAnimation(attackInfo);
                }

                // A Room-mode attack hits all targets. Forcing IsRunningTriggerQueue true makes
                // RunTriggerQueue calls during the hits return at once, so queued triggers run
                // together after the last target; duplicate sound cues are gated for the same
                // span.
                bool isSweepAttack = attackTargetMode == TargetMode.Room;
                if (isSweepAttack)
                {
                    this.IsRunningTriggerQueue = true;
                }
                GameObject projectile = null;
                this.killedTargets.Clear();
                int ignoreDuplicateSoundsHandle = SoundManager.INVALID_SOUND_GATE;
                if (isSweepAttack)
                {
                    ignoreDuplicateSoundsHandle = this.soundManager.IgnoreDuplicateSoundCues();
                }

                // Delay recorders measure time already spent inside each hit, and the waits below
                // subtract it; for example, HitReactTime 0.6 with 0.2 recorded waits 0.4.
                using (CombatDelayRecorderContext allAttackDelay = new CombatDelayRecorderContext(combatDelayRecorders))
                {
                    for (int targetIdx = 0; targetIdx < this.unitCombatAttackerCharacters.Count; targetIdx++)
                    {
                        CharacterState target = this.unitCombatAttackerCharacters[targetIdx];
                        RoomState attackRoom = this.roomManager.GetRoom(roomIndex);
                        using (CombatDelayRecorderContext attackDelay = new CombatDelayRecorderContext(combatDelayRecorders))
                        {
                            // Preview applies damage without VFX or animation and removes the dead
                            // after each target.
                            if (this.saveManager.PreviewMode == true)
                            {
                                this.unitCombatTargetCharacters.Clear();
                                attackRoom.AddCharactersToList(this.unitCombatTargetCharacters, Team.Type.Heroes | Team.Type.Monsters);

                                int damage = attackerState.IsDestroyed ? 0 : attackerState.GetAttackDamage();
                                yield return this.ApplyDamageCoroutine(target, null, false, null, targetsManager, attackerState, attackersManager, damage, Damage.Type.DirectAttack, appliedVfxId: 0, showDamageVFX: false);
                                yield return this.RemoveDeadCharacters();
                            }
                            else
                            {
                                // A dry run comes first to learn whether this hit kills a
                                // boss-class character; if it does, the kill cam plays before the
                                // real hit.
                                yield return RunBossKillPreview(attackRoom, target, attackerState, targetsManager, attackersManager, ifAttackKillsBoss: () => { attackKillsBoss = true; });

                                // Sweep attacks wind up and spawn a projectile only for the first
                                // target; later targets reuse it.
                                if (isSweepAttack == false || targetIdx == 0)
                                {
                                    attackerState.DoMovementAttacking(this.ActiveTiming.UnitAttackWindUpDuration, this.ActiveTiming.UnitAttackDuration, 
                                        CharacterState.MovementActionType.Attack, callback: null, CharacterUI.Anim.Attack);
                                    projectile = this.SpawnAttackerProjectile(attackerState);
                                }
                                yield return this.FlyProjectile(projectile, attackerState, targetIdx, this.unitCombatAttackerCharacters, isSweepAttack);

                                this.unitCombatTargetCharacters.Clear();
                                attackRoom.AddCharactersToList(this.unitCombatTargetCharacters, Team.Type.Heroes | Team.Type.Monsters);

                                int damage = attackerState.IsDestroyed ? 0 : attackerState.GetAttackDamage();
                                yield return this.ApplyDamageCoroutine(target, null, false, null, targetsManager, attackerState, attackersManager, damage, Damage.Type.DirectAttack, appliedVfxId: 0, showDamageVFX: true);

                                if (attackKillsBoss == true)
                                {
                                    yield return CoreUtil.WaitForSecondsOrBreak(this.allGameData.GetBalanceData().GetAnimationTimingData().bossKillDeathPause);
                                }

                                // Single-target hits remove the dead immediately. Sweeps defer
                                // removal until after the held triggers, but stop hitting once all
                                // scenario bosses are dead and the hero manager reports a true
                                // final boss.
                                if (isSweepAttack == false)
                                {
                                    yield return this.RemoveDeadCharacters();
                                }
                                else if (this.AllScenarioBossesDead && this.heroManager.IsTrueFinalBoss)
                                {
                                    break;
                                }

                                // Surviving single targets get a hit-react wait: the full one
                                // after the last strike, or the shorter multi-attack delay between
                                // strikes, minus time already spent.
                                if (isSweepAttack == false && killedTargets.Contains(target) == false)
                                {
                                    if (numAttacks <= 1 || i == numAttacks - 1)
                                    {
                                        // Don't have to wait as long between an attack to trigger runtriggerqueue because of visual causality
                                        yield return CoreUtil.WaitForSecondsOrBreak(this.ActiveTiming.HitReactTime - attackDelay.Delay);
                                    }
                                    else
                                    {
                                        yield return CoreUtil.WaitForSecondsOrBreak(this.ActiveTiming.MultiAttackDelay - attackDelay.Delay);
                                    }
                                }
                            }
                        }
                    }

                    this.soundManager.ReleaseIgnoreDuplicateCuesHandle(ignoreDuplicateSoundsHandle);

                    // Delay before triggers are fired but after all the hurt anims play
                    if (isSweepAttack == true)
                    {
                        // The sweep wait subtracts the delay recorded across all targets;
                        // afterwards the held triggers run and the dead are removed.
                        if (numAttacks <= 1 || i == numAttacks - 1)
                        {
                            // Don't have to wait as long between an attack to trigger runtriggerqueue because of visual causality
                            yield return CoreUtil.WaitForSecondsOrBreak(this.ActiveTiming.HitReactTime - allAttackDelay.Delay);
                        }
                        else
                        {
                            yield return CoreUtil.WaitForSecondsOrBreak(this.ActiveTiming.MultiAttackDelay - allAttackDelay.Delay);
                        }

                        this.IsRunningTriggerQueue = false;
                        yield return this.RunTriggerQueue();
                        yield return RemoveDeadCharacters();
                    }

                    if (this.saveManager.PreviewMode == false)
                    {
                        // Live play waits for all hit-react animations, then un-teleports after
                        // the last strike or when someone died, unless a boss kill is in progress.
                        // Characters return to the foreground if any in the room died.
                        yield return new WaitUntil(() => this.HitReactAnimsAreDone(this.attackInfo));

                        if (attackKillsBoss == false)
                        {
                            if (i == numAttacks - 1 || killedTargets.Count > 0)
                            {
                                if (killedTargets.Count > 0)
                                {
                                    yield return CoreUtil.WaitForSecondsOrBreak(this.ActiveTiming.HitReactTime);
                                }
                                yield return this.DoUnTeleportAnimation(this.attackInfo);
                            }
                        }
                        if (this.CheckAnyCharactersAreDead(this.unitCombatTargetCharacters))
                        {
                            yield return this.DoForegroundMoveAnimations(this.attackInfo);
                        }
                    }
                    this.killedTargets.Clear();
                    this.unitCombatAttackerCharacters.Clear();
                }
                projectile = null;
            }
        }

        yield return RemoveDeadCharacters();

        this.unitCombatAttackerCharacters.Clear();
        this.unitCombatTargetCharacters.Clear();

        VerifyTriggerQueueEmpty();
    }

    /// <summary>
    /// Dry run of one hit to detect a boss-class kill, only in rooms with a boss. With temporary
    /// state on (preview mode and a copied trigger queue), it applies the damage, runs triggers and
    /// removal, then adds every character now dead to killedTargets. A dead miniboss, an outer
    /// train boss with no next boss, or the pyre heart sets the flag and plays the kill cam before
    /// temporary state is switched off.
    /// </summary>
    private IEnumerator RunBossKillPreview(RoomState attackRoom, CharacterState target, CharacterState attackerState, ICharacterManager targetsManager, ICharacterManager attackersManager, Action ifAttackKillsBoss)
    {
        if (attackRoom.HasBoss() == false)
        {
            // Boss non existent
            yield break;
        }

        this.unitCombatTargetCharacters.Clear();
        attackRoom.AddCharactersToList(this.unitCombatTargetCharacters, Team.Type.Heroes | Team.Type.Monsters, true);
        this.SetTemporaryStateEnabled(true, this.unitCombatTargetCharacters);

        // Process an attack but don't actually do anything, just to see if it kills the boss
        yield return this.ApplyDamageCoroutine(target, null, false, null, targetsManager, attackerState, attackersManager, attackerState.GetAttackDamage(), Damage.Type.DirectAttack, appliedVfxId: 0, showDamageVFX: false);
        yield return this.RunTriggerQueue();
        yield return this.RemoveDeadCharacters();

        foreach(CharacterState character in this.unitCombatTargetCharacters)
        {
            if (!character.IsDead)
                continue;

            killedTargets.Add(character);
            if(character.IsMiniboss() || (character.IsOuterTrainBoss() && this.heroManager.HasNextBoss() == false) || character.IsPyreHeart())
            {
                ifAttackKillsBoss?.Invoke();
                yield return ShowKillCam(character);
            }
        }
        this.SetTemporaryStateEnabled(false, this.unitCombatTargetCharacters); 
    }

    /// <summary>
    /// Previews a card play for UI. It snapshots the stats of every character the card may affect.
    /// If the play is valid, it runs the card synchronously under temporary state and compares
    /// stats before and after. Random targeting, including random OnSpawn effects on a spawned
    /// character, stops effects from being applied, but the preview run still goes ahead. Otherwise
    /// previews are cleared and characters show their unchanged stats.
    /// </summary>
    public void PreviewCardPlay(bool setEnabled, CardState card, RoomState room, CharacterState selfTarget, SpawnPoint dropLocation, CharacterState characterThatActivatedAbility)
    {
        this.previewCardPlayStats.Clear();

        this.toPreviewCharacters.Clear();
        this.SetLastAbilityActivatorCharacter(characterThatActivatedAbility, true);
        CombatManager.CopyBattleTriggerEventsToPreview();

        TargetHelper.CollectPreviewTargets(card, this.roomManager, room, ref this.toPreviewCharacters);

        foreach (CharacterState previewCharacter in this.toPreviewCharacters)
        {
            if (previewCharacter.IsPyreHeart())
            {
                // The pyre heart is given the tower HP for its preview first.
                previewCharacter.PreviewHpOnPyreHeart(this.saveManager.GetTowerHP());
            }

            this.previewCardPlayStats.Add(previewCharacter, new CharacterState.ComparableStats
            {
                hp = previewCharacter.GetHP(),
                maxHp = previewCharacter.GetMaxHP(),
                armor = previewCharacter.GetStatusEffectStacks("armor"),
                canAttack = previewCharacter.GetCanAttack(),
                attack = previewCharacter.GetAttackDamage(),
                numAttacks = previewCharacter.GetNumAttacks(),
                unmodifiedAttack = previewCharacter.GetAttackDamageWithoutStatusEffectBuffs(),
                bumpAmount = previewCharacter.GetPreviewBumpAmount()
            });
        }

        // A valid preview needs a card and a room, plus a drop location unless the card is
        // targetless.
        setEnabled = setEnabled && card != null && room != null && ((!card.GetTargetless()) ? dropLocation != null : true);
        // runPreview keeps this result. setEnabled may still be turned off below, which only
        // switches the run from applying effects to the pre-play hook.
        bool runPreview = setEnabled;

        if (card != null)
        {
            foreach (CardEffectState effectState in card.GetEffectStates())
            {
                if (effectState.HasRandomTarget(this) == true)
                {
                    // We would have to make snapshots of all units who could be randomly targeted in order to correctly preview random trigger targeting
                    // Card at the moment is too expensive
                    // EX: Preview is supposed to only show the effects of attacking the remaining 2 units in order as they are - the preview of which units remain should not be affected by rng previews
                    setEnabled = false;
                    break;
                }
            }

            // Ooze and Nullify both have the requirement where if the preview doesn't show them you can't play the card - but previews of random targets are discouraged
            // So we want an activation of the trigger to be the basis on if they are previewed
            CharacterData spawnCharacterData = card.GetSpawnCharacterData();
            if(setEnabled == true && card.IsSpawnerCard() && spawnCharacterData != null)
            {
                foreach (CharacterTriggerData cd in spawnCharacterData.GetTriggers())
                {
                    if(cd.GetTrigger() == CharacterTriggerData.Trigger.OnSpawn)
                    {
                        foreach (CardEffectData cardEffectData in cd.GetEffects())
                        {
                            // Some examples of this are Fallen Looters and Pillarsspire Basilisk who are likely to show up in preview, but their triggers cannot be easily previewed at this time.
                            if (cardEffectData.GetTargetMode() == TargetMode.RandomInRoom)
                            {
                                setEnabled = false;
                                break;
                            }
                        }
                    }
                }
            }
        }

        if (runPreview)
        {
            this.monsterManager.ClearPreviewList();
            this.heroManager.ClearPreviewList();

            this.roomManager.ResetRoomCorruptionPreviews();
            this.roomManager.SetCorruptionUIPreviewsAllowed(true);

            // Change visuals so it looks like the card is going to play
            this.SetTemporaryStateEnabled(true, this.toPreviewCharacters, true);

            // Queued like a real play. onEffectsFired also previews the card's OnCast triggers,
            // unit reactions and exhaust triggers.
            EffectQueueData data = new EffectQueueData
            {
                effects = card.GetEffectStates(),
                selectedRoom = room.GetRoomIndex(),
                playedCard = card,
                fromPlayedCard = true,
                dropLocation = dropLocation,
                selfTarget = selfTarget,
                ignoreDeadInTargeting = true,
                alwaysFirePostEffects = true,
                characterThatActivatedAbility = characterThatActivatedAbility,
                onEffectsFired = (CharacterState characterSummoned, List<CharacterState> targets) =>
                {
                    return OnCardPreviewPlayed(card, room, dropLocation, characterThatActivatedAbility); // also preview what happens when a card is played
                }
            };

            // Runs to completion inside this call; temporary state is switched off only
            // afterwards.
            cardPlayPreviewCoroutine.Push(CardPlayPreviewStack(data, card, room, setEnabled));
            cardPlayPreviewCoroutine.Run();

            this.roomManager.SetCorruptionUIPreviewsAllowed(false);

            this.ResetCombatManagerStateAfterPreview();
            this.cardManager.RefreshCardInHand(card, true, false, false);

            foreach (CharacterState character in this.toPreviewCharacters)
            {
                bool displayMaxHpPreview = this.ShouldShowMaxHPOnUnit(character, card, dropLocation);
                // The snapshot taken before the run is compared with the current, previewed stats.
                character.UpdateCardPlayPreviewVisuals(setEnabled, displayMaxHpPreview, previewCardPlayStats[character], new CharacterState.ComparableStats
                { 
                    hp = character.GetHP(), 
                    maxHp = character.GetMaxHP(), 
                    armor = character.GetStatusEffectStacks("armor"), 
                    canAttack = character.GetCanAttack(), 
                    attack = character.GetAttackDamage(), 
                    numAttacks = character.GetNumAttacks(),
                    unmodifiedAttack = character.GetAttackDamageWithoutStatusEffectBuffs(),
                    bumpAmount = character.GetPreviewBumpAmount()
                }); // All of the 'final' stats are really the preview stats at this point
                // Update unit UI
                character.GetCharacterUI().UpdatePreviewState(character);
            }

            this.roomManager.ShowRoomUIDisplay();

            this.SetTemporaryStateEnabled(false, this.toPreviewCharacters, true);
        }
        else
        {
            // No valid preview: previews are cleared, each character shows its snapshot as both
            // before and after, and any preview equip on the card is removed.
            this.monsterManager.ClearPreviewCharacterStates();
            this.handUI.UpdateAllCardUIs();

            foreach (CharacterState character in this.toPreviewCharacters)
            {
                bool displayMaxHpPreview = this.ShouldShowMaxHPOnUnit(character, card, dropLocation);
                character.UpdateCardPlayPreviewVisuals(setEnabled, displayMaxHpPreview, this.previewCardPlayStats[character], this.previewCardPlayStats[character]);

                // Update unit UI
                character.GetCharacterUI().UpdatePreviewState(character);
            }
            
            this.roomManager.ClearCurrentlyPreviewedTrainRoomAttachments();

            if (card != null)
            {
                card.RemoveEquippedCharacterState();
            }
            cardManager.RefreshCardInHand(card, true, false, false);
            this.roomManager.ShowRoomUIDisplay();
        }
                
        this.toPreviewCharacters.Clear();
        // Room attachment previews are synced back to the real attachments in either case.
        if (room != null)
        {
            room.SyncPreviewTrainRoomAttachmentsToRealAttachments();
        }
    }

    /// <summary>
    /// With effects allowed, it applies the card's effects, drains triggers, applies card-played
    /// relic effects with the drop-location character included, then removes characters at 0 HP
    /// among the previewed ones. Otherwise only the card manager's pre-play preview runs.
    /// </summary>
    private IEnumerator CardPlayPreviewStack(EffectQueueData queueData, CardState card, RoomState room, bool allowEffects)
    {
        if (allowEffects)
        {
            yield return ApplyEffects(queueData);
        }
        else
        {
            var effectetsDone = cardManager.OnPreviewPreCardPlayed(card, room.GetRoomIndex(), room, queueData.dropLocation, true);
            yield return effectetsDone;
            yield break;
        }

        yield return RunTriggerQueue();
        var more = new List<CharacterState>();
        if (queueData.dropLocation != null && queueData.dropLocation.GetCharacterState() != null)
            more.Add(queueData.dropLocation.GetCharacterState());
        yield return relicManager.ApplyCardPlayedRelicEffects(card, room.GetRoomIndex(), more, true);
        yield return RemoveDeadCharacters(overrideList: toPreviewCharacters, doNotFullyRemove: false);
        ClearCharacterWasDamagedByLastAction();
    }

    /// <summary>
    /// Mirrors what a real play fires afterwards: OnCast card triggers, unit reactions on both
    /// teams limited to the previewed characters, and CardExhausted triggers in the room if the
    /// card exhausts.
    /// </summary>
    private IEnumerator OnCardPreviewPlayed(CardState card, RoomState room, SpawnPoint dropLocation = null, CharacterState characterThatActivatedAbility = null)
    {
        yield return this.ApplyCardTriggers(CardTriggerType.OnCast, card, false, dropLocation: dropLocation);
        yield return this.cardManager.FireUnitTriggersForCardPlayed(this.monsterManager, card, room.GetRoomIndex(), this.toPreviewCharacters, characterThatActivatedAbility);
        yield return this.cardManager.FireUnitTriggersForCardPlayed(this.heroManager, card, room.GetRoomIndex(), this.toPreviewCharacters, characterThatActivatedAbility);
        if (card.HasTrait(typeof(CardTraitExhaustState)) || card.HasTemporaryTrait(typeof(CardTraitExhaustState)))
        {
            yield return ApplyCharacterEffectsForRoom(CharacterTriggerData.Trigger.CardExhausted, room.GetRoomIndex());
        }
    }

    /// <summary>
    /// Decides whether to preview max HP on a unit, checking only tested effects in order.
    /// HealTrain on the pyre heart shows it at once, while a team mask that misses the unit's team
    /// hides it. A Heal effect shows it, except on the pyre heart. A shown preview also needs the
    /// unit at the drop location, unless the last tested effect was Room-mode; for example, a
    /// single-target heal on a monster at another spawn point returns false.
    /// </summary>
    private bool ShouldShowMaxHPOnUnit(CharacterState unit, CardState card, SpawnPoint dropLocation)
    {
        if (card == null)
        {
            return false;
        }

        bool showPreview = false;
        bool roomPreview = false;
        foreach (CardEffectState cardEffectState in card.GetEffectStates())
        {
            ICardEffect cardEffect = cardEffectState.GetCardEffect();

            if (cardEffectState.GetShouldTest())
            {
                roomPreview = cardEffectState.GetTargetMode() == TargetMode.Room;
                if (cardEffect is CardEffectHealTrain && unit.IsPyreHeart())
                {
                    showPreview = true;
                    break;
                }

                if ((cardEffectState.GetTargetTeamType() & unit.GetTeamType()) != unit.GetTeamType())
                {
                    // Character not targeted in succesfull test, shouldn't be previewed
                    return false;
                }

                if (cardEffect is CardEffectHeal)
                {
                    showPreview = true;

                    if (unit.IsPyreHeart())
                    {
                        return false;
                    }
                }
            }
        }

        // Unit heal preview was triggered in one of the tests: attempt to show preview
        if (showPreview == false)
        {
            return false;
        }

        // Unit wasn't targeted in an effect that works on the entire room
        if (roomPreview == false)
        {
            // Unit isn't at the drop location
            if (dropLocation != null && (unit.GetSpawnPoint() != dropLocation))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Enabling copies the primary trigger queue's pending entries into the temporary queue,
    /// refreshes the preview battle triggers and points TriggerQueue at the copy. Disabling points
    /// it back without merging, so triggers queued during the temporary run are dropped. Preview
    /// flags follow on the save manager, player, rooms and characters, and UI is refreshed on
    /// disable except for card previews.
    /// </summary>
    private void SetTemporaryStateEnabled(bool enable, List<CharacterState> characters, bool isCardPreview = false)
    {
        if (enable)
        {
            this._temporaryTriggerQueue.Clear();
            foreach (var data in this._primaryTriggerQueue)
            {
                this._temporaryTriggerQueue.Enqueue(data);
            }
            CombatManager.CopyBattleTriggerEventsToPreview();
        }

        this.temporaryTriggerQueueEnabled = enable;
        this.saveManager.PreviewMode = enable;
        this.playerManager.PreviewMode = enable;
        this.roomManager.SetPreviewState(enable ? CharacterState.CombatPreviewState.Temporary : CharacterState.CombatPreviewState.Off);
        characters.ForEach((CharacterState character) => { character.TemporaryPreviewsEnabled = enable; });

        if (enable == false && isCardPreview == false)
        {
            RefreshCharacterUIVisuals();
        }
    }

    /// <summary>
    /// Fires one trigger for a unit, then sweeps the dead.
    /// </summary>
    private IEnumerator RunActionPhase(CharacterTriggerData.Trigger trigger, CharacterState attackerState, bool canAttackOrHeal, bool canFireTriggers)
    {
        yield return this.QueueAndRunTrigger(attackerState, trigger, canAttackOrHeal: canAttackOrHeal, canFireTriggers: canFireTriggers);
        yield return this.RemoveDeadCharacters();
    }

    /// <summary>
    /// Dead or destroyed targets take nothing. Otherwise it records the target as last attacked,
    /// plays the TakeDamage anim event on the state that owns the mesh, then applies damage. An
    /// applied VFX is chosen only when showDamageVFX is set.
    /// </summary>
    private IEnumerator ApplyDamageCoroutine(CharacterState target, CardState damageSourceCard, bool finalEffectInSequence, RelicState sourceRelicState, ICharacterManager targetsManager, CharacterState attacker, ICharacterManager attackersManager, int damage, Damage.Type damageType = Damage.Type.Default, VfxAtLoc affectedVfx = null, VfxAtLoc appliedVfx = null, int appliedVfxId = 0, bool showDamageVFX = true)
    {
        if (target.IsDead || target.IsDestroyed)
        {
            yield break;
        }

        CharacterState.ApplyDamageParams damageParams = new CharacterState.ApplyDamageParams();
        damageParams.attacker = attacker;
        damageParams.damageSourceCard = damageSourceCard;
        damageParams.damageSourceCardFinishingResolution = finalEffectInSequence;
        damageParams.damageSourceRelic = sourceRelicState;
        damageParams.damageType = damageType;
        damageParams.affectedVfx = affectedVfx;
        damageParams.appliedVfx = showDamageVFX ? GetAppledVfxUsingDefault(attacker, target, affectedVfx, appliedVfx, this.combatReactVFXPrefab) : null;
        damageParams.appliedVfxId = appliedVfxId;

        lastAttackedCharacter = target;
        target.GetCharacterStateThatHasMesh().GetCharacterUI().OnAnimEvent(CharacterUI.AnimNote.TakeDamage);

        yield return target.ApplyDamage(damage, damageParams, this.playerManager, this.cardStatistics);
    }

    /// <summary>
    /// An explicit applied VFX located on the character wins. Any affected VFX then suppresses
    /// applied VFX. Otherwise the attacker's impact VFX is used, then the default.
    /// </summary>
    private static VfxAtLoc GetAppledVfxUsingDefault(CharacterState attacker, CharacterState target, VfxAtLoc affectedVfx, VfxAtLoc appliedVfx, VfxAtLoc appliedVfxDefault)
    {
        // Cast was focused on a unit, bypass damage VFX selection logic
        if (appliedVfx != null && appliedVfx.GetSpawnLocation().HasAttributes(VfxAtLoc.LocAttr.Character))
        {
            return appliedVfx;
        }

        if (affectedVfx != null)
        {
            return null;
        }

        // focused on target, target receives attackers vfx
        if (attacker != null && attacker.GetSourceCharacterData().GetImpactVfx().IsEmpty() == false)
        {
            return attacker.GetSourceCharacterData().GetImpactVfx();
        }

        // fallback
        return appliedVfxDefault;
    }

    private bool CheckAnyCharactersAreDead(List<CharacterState> characters)
    {
        foreach (CharacterState c in characters)
        {
            if (c.IsDead)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Reports true through the callback only if the room has a relentless character, monsters, and
    /// heroes or an outer train boss, and at least one relentless status triggers. In the
    /// early-return cases the callback is not called, so the caller's default stands.
    /// </summary>
    private IEnumerator CheckTriggerRelentless(RoomState room, Action<bool> hasRelentless)
    {
        room.GetCharactersWithStatus(Team.Type.Heroes | Team.Type.Monsters, "relentless", out List<CharacterState> result);
        if (result.Count == 0)
        {
            yield break;
        }

        if (room.HasCharacters(Team.Type.Monsters) == false)
        {
            yield break;
        }

        if (room.HasCharacters(Team.Type.Heroes) == false && room.HasOuterTrainBoss() == false)
        {
            yield break;
        }

        bool anyEffectTriggered = false;
        foreach (CharacterState character in result)
        {
            StatusEffectState.InputTriggerParams inputParams = new StatusEffectState.InputTriggerParams();
            StatusEffectState.OutputTriggerParams outputParams = new StatusEffectState.OutputTriggerParams();
            yield return this.statusEffectManager.TriggerStatusEffectOnUnit(StatusEffectData.TriggerStage.OnRelentless, character, inputParams, outputParams);
            anyEffectTriggered |= outputParams.statusTriggered;
        }
        hasRelentless(anyEffectTriggered);
    }

    /// <summary>
    /// Decides whether DoRoomCombat fights another round, and an active kill cam ends it. With
    /// monsters and heroes or a boss present, combat continues only in a relentless room where a
    /// monster and a hero remain that are alive, not destroyed, and without untouchable or
    /// lifelink. The boss-spawn case (relentless pyre room, a next boss, room 0 disabled) stands in
    /// for missing heroes and asks for a spawn.
    /// </summary>
    private bool CheckIfUnitCombatShouldContinue(RoomState room, bool relentlessRoom, out bool shouldSpawnNextBoss)
    {
        shouldSpawnNextBoss = false;
        bool doFtueSpawnBoss = relentlessRoom && 
            room.GetIsPyreRoom() && 
            this.heroManager.HasNextBoss() && 
            this.roomManager.GetRoom(0).IsRoomEnabled() == false;

        if(this.isKillCamActivated)
        {
            return false;
        }

        if (room.HasCharacters(Team.Type.Monsters))
        {
            if (room.HasCharacters(Team.Type.Heroes) || room.HasOuterTrainBoss())
            {
                bool monstersAlive = false;
                bool heroesAlive = false;

                List<CharacterState> charactersInRoom = new List<CharacterState>();
                room.AddCharactersToList(charactersInRoom, Team.Type.Monsters | Team.Type.Heroes);

                foreach (var character in charactersInRoom)
                {
                    if (character.GetTeamType() == Team.Type.Monsters)
                    {
                        monstersAlive |= character.IsAlive == true && character.IsDestroyed == false && character.HasStatusEffect("untouchable") == false && character.HasStatusEffect("lifelink") == false;
                    }
                    else if (character.GetTeamType() == Team.Type.Heroes)
                    {
                        heroesAlive |= character.IsAlive == true && character.IsDestroyed == false && character.HasStatusEffect("untouchable") == false && character.HasStatusEffect("lifelink") == false;
                    }
                }

                if (!heroesAlive && doFtueSpawnBoss)
                {
                    heroesAlive = true;
                    shouldSpawnNextBoss = true;
                }

                return relentlessRoom && monstersAlive && heroesAlive;
            }
        }

        if (doFtueSpawnBoss)
        {
            shouldSpawnNextBoss = true;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Damage is old HP minus newHP; for example, 30 to 24 gives a shake for 6 and an adjustment of
    /// -6.
    /// </summary>
    public void AttackTower(CharacterState character, int newHP)
    {
        int deltaHP = saveManager.GetTowerHP() - newHP;
        gameCamera.DoDamageShake(saveManager.GetCameraShakeEnabled(), GetTowerAttackShake(deltaHP));
        playerManager.AdjustTowerHP(-deltaHP, true);
    }

    /// <summary>
    /// Large from the large bucket minimum up, medium from the medium minimum, else small; for
    /// example, minimums 10 and 5 give large for 12, medium for 7 and small for 3.
    /// </summary>
    private CharacterState.DamageShake GetTowerAttackShake(int damage)
    {
        CharacterState.DamageShake shake = CharacterState.DamageShake.Small;

        if (damage >= GetBalanceData().GetAnimationTimingData().damageShakeLargeBucketMin)
        {
            shake = CharacterState.DamageShake.Large;
        }
        else if (damage >= GetBalanceData().GetAnimationTimingData().damageShakeMediumBucketMin)
        {
            shake = CharacterState.DamageShake.Medium;
        }

        return shake;
    }

    /// <summary>
    /// Adds characters that are initialised, dead, done dying and not yet being removed. A null
    /// list adds nothing.
    /// </summary>
    private void CopyDeadCharactersToListForRemoval(ICharacterManager characterManager, ref List<CharacterState> list)
    {
        if (list == null)
        {
            return;
        }

        for (int i = 0; i < characterManager.GetNumCharacters(); ++i)
        {
            CharacterState character = characterManager.GetCharacter(i);

            if (character.Initialized && character.IsDead && character.HasFinishedDying && character.IsBeingRemoved() == false)
            {
                list.Add(character);
            }
        }
    }

    /// <summary>
    /// Removes dead characters. With overrideList, that means anyone in it at 0 HP or below who is
    /// not already being removed; otherwise, dead characters from both managers that have finished
    /// dying. Each removal is signalled and awaited, with the last one flagged as the team's final
    /// removal. Then queued triggers run, or a zero-frame break is yielded.
    /// </summary>
    public IEnumerator RemoveDeadCharacters(List<CharacterState> overrideList = null, bool ignoreTriggers = false, bool doNotFullyRemove = false)
    {
        using var scopedPool = GenericPools.GetList(out List<CharacterState> characters);

        if (overrideList != null)
        {
            foreach (CharacterState character in overrideList)
            {
                if (character.GetHP() <= 0 && character.IsBeingRemoved() == false)
                {
                    characters.Add(character);
                }
            }
        }
        else
        {
            this.CopyDeadCharactersToListForRemoval(this.heroManager, ref characters);
            this.CopyDeadCharactersToListForRemoval(this.monsterManager, ref characters);
        }

        if(characters.Count > 0)
        {
            foreach (CharacterState character in characters)
            {
                // Marking everyone before any removal runs keeps re-entrant calls from removal
                // triggers from picking these characters again.
                character.SetIsBeingRemoved(true);
            }
            for(int charIdx = 0; charIdx < characters.Count; ++charIdx)
            {
                CharacterState character = characters[charIdx];
                Log.Info(LogGroups.Gameplay, $"Removing dead character {character}");

                this.characterRemovedSignal?.Dispatch(character);
                yield return character.GetCharacterManager().RemoveCharacter(character, removeFromRoom: true, diedOnTeamThisTurn: true, isTeamRemoveLast: charIdx == characters.Count - 1, ignoreTriggers: ignoreTriggers, doNotFullyRemove: doNotFullyRemove);
            }

            yield return roomManager.HandleRoomUnitOrderPossiblyChanged();
        }

        if (this.TriggerQueue.Count > 0)
        {
            yield return this.RunTriggerQueue();
        }
        else
        {
            yield return new BreakZeroFrame();
        }
    }

    /// <summary>
    /// Returns false, with pyreAttack 0, when there is no room manager or pyre room.
    /// </summary>
    public bool TryGetPyreAttack(out int pyreAttack)
    {
        pyreAttack = 0;
        return roomManager?.GetPyreRoom()?.TryGetPyreAttack(out pyreAttack) == true;
    }

    /// <summary>
    /// Base pyre attack plus the upgrades on the pyre heart when one exists; for example, base 10
    /// and +3 give 13.
    /// </summary>
    public int GetModifiedPyreDamage(bool notifyRelicsTriggered = false)
    {
        int pyreAttack = this.saveManager.GetBasePyreAttack(notifyRelicsTriggered);

        var pyreHeart = this.roomManager?.GetPyreRoom()?.GetPyreHeart();
        if (pyreHeart != null)
        {
            pyreAttack += pyreHeart.GetAttackDamageAddedFromUpgrades();
        }

        return pyreAttack;
    }

    /// <summary>
    /// Any HP loss updates adaptive music and plays the damage sound. HP at or below 0 starts
    /// StopCombat(false), which does nothing if combat is not running.
    /// </summary>
    public void HandleTowerHPChanged(SaveManager.PyreHPChangedSignalData data)
    {
        if (data.newHP < data.prevHP)
        {
            CoreSignals.AdaptiveMusicBoardUpdated.Dispatch();
            this.soundManager.PlaySfx("Combat_TrainTakeDamage");
        }

        if (data.newHP <= 0)
        {
            this.StartCoroutine(this.StopCombat(false));
        }
    }

    /// <summary>
    /// Unit ability source cards win. Otherwise, when there is an attacker, its sacrifice card (if
    /// it was sacrificed) or its spawner card replaces damageSourceCard; damageSourceCard is kept
    /// only when there is no attacker.
    /// </summary>
    public static CardState GetResponsibleCard(CharacterState attacker, CardState damageSourceCard)
    {
        if (damageSourceCard != null && damageSourceCard.IsUnitAbility())
        {
            return damageSourceCard; // unit abilities needs to take presidence
        }

        CardState responsibleCard = damageSourceCard;
        if (attacker != null)
        {
            if (attacker.IsSacrifice && attacker.SacrificeCard != null)
            {
                responsibleCard = attacker.SacrificeCard;
            }
            else
            {
                responsibleCard = attacker.GetSpawnerCard();
            }
        }

        return responsibleCard;
    }

    /// <summary>
    /// With background true, living bystanders fade into the background while the attacker and
    /// defenders already there come forward. With false, bystanders come back too. Either way it
    /// waits for every movement that was started.
    /// </summary>
    private IEnumerator DoBackgroundMoveAnimations(TargetHelper.AttackInfo attackInfo, bool background = true)
    {
        float backgroundFadeTime = this.ActiveTiming.BackgroundFadeTime;
        float backgroundFadeAlpha = this.allGameData.GetBalanceData().GetCharacterAnimationData().backgroundFadeAlpha;
        float backgroundFadeDetailsAlpha = this.allGameData.GetBalanceData().GetCharacterAnimationData().backgroundFadeDetailsAlpha;
        float backgroundGrayscale = this.allGameData.GetBalanceData().GetCharacterAnimationData().backgroundGrayscale;
        float backgroundFadeDistZ = this.allGameData.GetBalanceData().GetCharacterAnimationData().backgroundFadeDistZ;

        List<CharacterState.MovementDoneToken> movingChars = new List<CharacterState.MovementDoneToken>(attackInfo.othersInRoom.Count + attackInfo.defenders.Count + 1);

        foreach (CharacterState character in attackInfo.othersInRoom)
        {
            if (character.IsDead)
            {
                continue;
            }

            if (background)
            {
                CharacterState.MovementDoneToken moveToken = character.DoMovementBackgroundIn(backgroundFadeTime, backgroundFadeAlpha, backgroundFadeDetailsAlpha, backgroundGrayscale, backgroundFadeDistZ);
                if (!moveToken.IsDone())
                {
                    movingChars.Add(moveToken);
                }
            }
            else
            {
                CharacterState.MovementDoneToken moveToken = character.DoMovementBackgroundOut(backgroundFadeTime, 0);
                if (!moveToken.IsDone())
                {
                    movingChars.Add(moveToken);
                }
            }
        }
        
        if (attackInfo.attacker != null && !attackInfo.attacker.IsDead && attackInfo.attacker.GetMovementState() == CharacterState.MovementState.Background)
        {
            CharacterState.MovementDoneToken moveToken = attackInfo.attacker.DoMovementBackgroundOut(backgroundFadeTime, 2);
            if (!moveToken.IsDone())
            {
                movingChars.Add(moveToken);
            }
        }

        foreach (CharacterState character in attackInfo.defenders)
        {
            if (character.IsDead == false && character.GetMovementState() == CharacterState.MovementState.Background)
            {
                CharacterState.MovementDoneToken moveToken = character.DoMovementBackgroundOut(backgroundFadeTime, 1);
                if (!moveToken.IsDone())
                {
                    movingChars.Add(moveToken);
                }
            }
        }

        yield return CoreUtil.WaitUntilOrBreak(
            () =>
            {
                for (int i = 0; i < movingChars.Count; ++i)
                {
                    if (!movingChars[i].IsDone())
                    {
                        return false;
                    }
                }
                return true;
            }
        );
    }

    public IEnumerator DoForegroundMoveAnimations(TargetHelper.AttackInfo attackInfo)
    {
        yield return this.DoBackgroundMoveAnimations(attackInfo, background: false);
    }

    /// <summary>
    /// Moves teleporting attackers next to the nearest defender. Target x is defender x minus
    /// separation times facing; for example, defender at 10, separation 3 and facing 1 give 7. Boss
    /// defenders use a fixed world x and are not moved, and with no defender the tower x is used.
    /// Non-teleporting attackers, or a missing attacker or target, do nothing.
    /// </summary>
    private IEnumerator DoTeleportAnimation(TargetHelper.AttackInfo attackInfo)
    {
        if (attackInfo.attacker == null || (attackInfo.defenderNearest == null && !attackInfo.defenderIsTower))
        {
            yield break;
        }

        float moveDuration = this.ActiveTiming.TeleportTime;
        bool teleportToDefender = attackInfo.attacker.GetSourceCharacterData().IsAttackTeleportsToDefender();
        bool useBufferDistance = attackInfo.attacker.GetCharacterUI().ShouldUseTeleportSeparationDist();
        float teleportSeparationDist = useBufferDistance ? attackInfo.attacker.GetCharacterUI().GetTeleportSeparationDist() : 3.0f;
        float towerTargetWorldX = this.allGameData.GetBalanceData().GetCharacterAnimationData().teleportTowerWorldX;
        float bossTargetWorldX = this.allGameData.GetBalanceData().GetCharacterAnimationData().teleportBossWorldX;

        if (teleportToDefender == false)
        {
            yield break;
        }

        Transform attackerTransform = attackInfo.attacker.transform;
        float attackerFacing = attackInfo.attacker.GetFacing();
        float defenderWorldX = towerTargetWorldX;
        if (attackInfo.defenderNearest != null)
        {
            defenderWorldX = attackInfo.defenderNearest.IsOuterTrainBoss() ? bossTargetWorldX : attackInfo.defenderNearest.transform.position.x;
        }
        bool useDefenderWorldOffset = attackInfo.defenderNearest != null && !attackInfo.defenderNearest.IsOuterTrainBoss();

        float attackTarget = defenderWorldX + teleportSeparationDist * -attackerFacing;
        float defenderPostTarget = defenderWorldX;
        // For example, an attacker at 8 facing 1 with target 7 gives (7 - 8) * 1 < 0, so the
        // attacker stays at 8 and the defender moves to 11.
        if ((attackTarget - attackerTransform.position.x) * attackerFacing < 0 )
        {
            // don't teleport towards the player, after teleporting ensure that if (when starting on the left)
            // the attacking unit is left of the target that is left of the center of the screen.
            attackTarget = attackerTransform.position.x;
            defenderPostTarget = attackerTransform.position.x + teleportSeparationDist * attackerFacing;
        }

        CharacterState.MovementDoneToken movementDoneAttacker = attackInfo.attacker.DoMovementTeleportingIn(teleportTime: moveDuration, attackTarget, attacker: true);
        CharacterState.MovementDoneToken movementDoneDefender = useDefenderWorldOffset ? 
            attackInfo.defenderNearest.DoMovementTeleportingIn(teleportTime: moveDuration, defenderPostTarget, attacker: false) : default;

        yield return CoreUtil.WaitUntilOrBreak(() => (movementDoneAttacker.IsDone() && movementDoneDefender.IsDone()));
    }

    /// <summary>
    /// Sends the attacker and the nearest defender back to their spawn points if they are alive and
    /// placed, waiting for both.
    /// </summary>
    private IEnumerator DoUnTeleportAnimation(TargetHelper.AttackInfo attackInfo)
    {
        float moveDuration = this.ActiveTiming.TeleportTime;
        CharacterState.MovementDoneToken movementDoneAttacker = default;
        if (attackInfo.attacker != null && attackInfo.attacker.IsDead == false && attackInfo.attacker.GetSpawnPoint() != null)
        {
            movementDoneAttacker = attackInfo.attacker.DoMovementTeleportingOut(moveDuration, attackInfo.attacker.GetSpawnPoint().GetPosition().x);
        }
        CharacterState.MovementDoneToken movementDoneDefender = default;
        if (attackInfo.defenderNearest != null && attackInfo.defenderNearest.IsDead == false && attackInfo.defenderNearest.GetSpawnPoint() != null)
        {
            movementDoneDefender = attackInfo.defenderNearest.DoMovementTeleportingOut(moveDuration, attackInfo.defenderNearest.GetSpawnPoint().GetPosition().x);
        }

        yield return CoreUtil.WaitUntilOrBreak(() => (movementDoneAttacker.IsDone() && movementDoneDefender.IsDone()));
    }

    /// <summary>
    /// False while any living attacker, defender or bystander is still in HitReact.
    /// </summary>
    private bool HitReactAnimsAreDone(TargetHelper.AttackInfo attackInfo)
    {
        if (attackInfo.attacker != null && attackInfo.attacker.IsDead == false && attackInfo.attacker.GetMovementState() == CharacterState.MovementState.HitReact)
        {
            return false;
        }
        for (int i = 0; i < attackInfo.defenders.Count; ++i)
        {
            if (attackInfo.defenders[i].IsDead == false && attackInfo.defenders[i].GetMovementState() == CharacterState.MovementState.HitReact)
            {
                return false;
            }
        }
        for (int i = 0; i < attackInfo.othersInRoom.Count; ++i)
        {
            if (attackInfo.othersInRoom[i].IsDead == false && attackInfo.othersInRoom[i].GetMovementState() == CharacterState.MovementState.HitReact)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// No projectile when CastTldSpell handles the attack, for teleporting attackers, for a
    /// non-positive speed or for a missing prefab. Otherwise one pooled VFX is spawned at the
    /// attacker's projectile start point.
    /// </summary>
    private GameObject SpawnAttackerProjectile(CharacterState attacker)
    {
        if (this.CastTldSpell(attacker))
        {
            return null;
        }

        if (attacker.GetSourceCharacterData().IsAttackTeleportsToDefender())
        {
            return null;
        }

        float projectileSpeed = attacker.IsPyreHeart() ? this.ActiveTiming.PyreProjectileSpeed : this.ActiveTiming.UnitProjectileSpeed;
        if (projectileSpeed <= 0)
        {
            return null;
        }

        VfxAtLoc projectileSpawnLocation = attacker.GetSourceCharacterData().GetProjectilePrefab();
        GameObject projectileVfxPrefab = projectileSpawnLocation?.GetVfxPrefab(attacker.GetFacing());
        if (projectileVfxPrefab == null)
        {
            return null;
        }

        this.vfxManager.SetupVfxPool(projectileVfxPrefab, parent: null, maxSimultaneous: 1, capacityForMoreSimultaneous: 1U, tryReuseExisting: true);

        Vector3 projectileStartLocation = attacker.GetCharacterUI().GetProjectileStartPt(position: projectileSpawnLocation.GetSpawnLocation());
        return this.vfxManager.SpawnVfx(projectileVfxPrefab, projectileStartLocation, CharacterUI.GetVfxRotation(projectileSpawnLocation.GetFacing(), attacker.GetFacing()));
    }

    /// <summary>
    /// Moves the projectile to the target at constant speed; for example, 12 units at speed 6 take
    /// 2 seconds. willKillTarget is set true here, so only the first target's call flies it, and
    /// that flight counts as the last. Afterwards a sweep projectile flies on to the team's sweep
    /// end x before a despawn delay; otherwise it just waits the delay. Either way it is then
    /// stopped gently.
    /// </summary>
    private IEnumerator FlyProjectile(GameObject projectile, CharacterState attacker, int targetIdx, List<CharacterState> targets, bool sweep)
    {
        if (projectile == null)
        {
            yield break;
        }

        bool willKillTarget = true;

        if (willKillTarget && (targetIdx > 0))
        {
            // don't fly multiple projectiles
            yield break;
        }

        float projectileSpeed = attacker.IsPyreHeart() ? this.ActiveTiming.PyreProjectileSpeed : this.ActiveTiming.UnitProjectileSpeed;

        CharacterState target = targets[targetIdx];
        bool isFirstTarget = targetIdx == 0;
        bool isLastTarget = willKillTarget || targetIdx == targets.Count - 1;

        Vector3 startPt = projectile.transform.position;
        Vector3 endPt = target.GetCharacterUI().GetProjectileHitPt();
        // NOTE: so the projectile doesn't fly from levels height to the sky
        if (attacker.IsPyreHeart() || isFirstTarget == false)
        {
            endPt.y = startPt.y;
        }

        this.projectileTweenGameObjects.Add(projectile);
        float travelTime = (startPt - endPt).magnitude / projectileSpeed;
        yield return projectile.transform.DOMove(endPt, travelTime).SetEase(Ease.Linear).WaitForCompletion();
        this.projectileTweenGameObjects.Remove(projectile);

        if (isLastTarget)
        {
            float waitTime = CombatManager.GetProjectileDespawnDelay(projectile);
            if (sweep && target.IsPyreHeart() == false)
            {
                float pastTargetWorldX = this.allGameData.GetBalanceData().GetSweepProjectileEndWorldX(attacker.GetTeamType());
                Vector3 travelPt = new Vector3(pastTargetWorldX, endPt.y, endPt.z);
                float pastTravelTime = (projectile.transform.position - travelPt).magnitude / projectileSpeed;

                this.projectileTweenGameObjects.Add(projectile);

                this.tweenList.Prune();
                Sequence seq = this.tweenList.CreateSequence(debugLabel: "");
                seq.Append(projectile.transform.DOMove(travelPt, pastTravelTime).SetEase(Ease.Linear));
                seq.AppendInterval(waitTime);
                seq.OnComplete(() =>
                {
                    GameVFXManager.StopVfxGently(vfx: projectile);
                    this.projectileTweenGameObjects.Remove(projectile);
                });
            }
            else
            {
                this.tweenList.Prune();
                Sequence seq = tweenList.CreateSequence(debugLabel: "");
                seq.AppendInterval(waitTime);
                seq.OnComplete(() =>
                {
                    GameVFXManager.StopVfxGently(vfx: projectile);
                });
            }
        }
    }
    /// <summary>
    /// Delay taken from the first child's VFXData, or 0 when there is no child or component.
    /// </summary>
    private static float GetProjectileDespawnDelay(GameObject projectile)
    {
        return (projectile != null && projectile.transform.childCount > 0)
            ? (projectile.transform.GetChild(0).GetComponent<VFXData>()?.GetProjectileDespawnDelay() ?? 0)
            : 0;
    }

    /// <summary>
    /// For a true final boss acting as outer train boss, plays the boss spell-cast VFX, animation
    /// and room VFX instead of a projectile and returns true.
    /// </summary>
    private bool CastTldSpell(CharacterState attacker)
    {
        if (attacker.IsTrueFinalBoss() && attacker.IsOuterTrainBoss())
        {
            attacker.GetCharacterUI().ShowEffectVFX(attacker, attacker.GetCharacterStateThatHasMesh().GetSourceCharacterData().GetBossSpellCastVfx());
            attacker.GetCharacterStateThatHasMesh().GetCharacterUI().OnAnimEvent(CharacterUI.AnimNote.BossSpellCast);
            this.roomManager.GetRoom(attacker.GetCurrentRoomIndex()).ShowEffectVFX(this.vfxManager, attacker.GetCharacterStateThatHasMesh().GetSourceCharacterData().GetBossRoomSpellCastVfx());
            return true;
        }

        return false;
    }

    public bool CheatUnitInfoEnabled { get; private set; }
    /// <summary>
    /// Toggles cheat ids on every character and hitboxes on every room.
    /// </summary>
    public void Cheat_ToggleUnitInfo()
    {
        this.CheatUnitInfoEnabled = !this.CheatUnitInfoEnabled;
        // display unit ids
        for (int i = 0; i < this.heroManager.GetNumCharacters(); i++)
        {
            CharacterState character = this.heroManager.GetCharacter(i);
            if (character != null)
            {
                character.GetCharacterUI().DisplayCheatIds(this.CheatUnitInfoEnabled);
            }
        }
        for (int i = 0; i < this.monsterManager.GetNumCharacters(); i++)
        {
            CharacterState character = this.monsterManager.GetCharacter(i);
            if (character != null)
            {
                character.GetCharacterUI().DisplayCheatIds(this.CheatUnitInfoEnabled);
            }
        }
        for (int i = 0; i < this.roomManager.GetNumRooms(); i++)
        {
            this.roomManager.GetRoom(i).DisplayHitbox(this.CheatUnitInfoEnabled);
        }
    }

    /// <summary>
    /// For example, 'P3' looks up monster-manager id 3. Empty, one-character, non-numeric or
    /// other-prefix input gives UnitMarkerParseError, and an unknown id gives UnitNotFound.
    /// </summary>
    public CheatManager.CheatTestResult Cheat_TryGetCharacterById(string unitId, out CharacterState value)
    {
        value = null;
        if (string.IsNullOrEmpty(unitId) || unitId.Length < 2 || !int.TryParse(unitId.Substring(1), out int id))
        {
            return CheatManager.CheatTestResult.UnitMarkerParseError;
        }

        // "P" prefix for characters controlled by the player (monster manager),
        // "E" prefix for characters controlled by the AI (hero manager).
        switch (unitId[0])
        {
            case 'E':
                value = this.heroManager.Cheat_GetCharacterById(id);
                break;
            case 'P':
                value = this.monsterManager.Cheat_GetCharacterById(id);
                break;
            default:
                return CheatManager.CheatTestResult.UnitMarkerParseError;
        }

        return value == null ? CheatManager.CheatTestResult.UnitNotFound : CheatManager.CheatTestResult.Pass;
    }

    /// <summary>
    /// Heroes first, then monsters.
    /// </summary>
    public IEnumerable<CharacterState> Cheat_GetAllCharacters()
    {
        foreach (var character in heroManager.GetCharactersReadOnly())
        {
            yield return character;
        }

        foreach (var character in monsterManager.GetCharactersReadOnly())
        {
            yield return character;
        }
    }

    /// <summary>
    /// Pass when the room has no characters of the team, OperationFailed otherwise, and Fail for a
    /// missing room.
    /// </summary>
    public void Cheat_RoomValidateEmpty(Team.Type teamType, int roomIndex, out CheatManager.CheatTestResult result)
    {
        var room = this.roomManager.GetRoom(roomIndex);
        if (room == null)
        {
            result = CheatManager.CheatTestResult.Fail;
            return;
        }

        int instanceCount = room.GetNumCharacters(teamType, true);
        result = instanceCount == 0 ? CheatManager.CheatTestResult.Pass : CheatManager.CheatTestResult.OperationFailed;
    }

    /// <summary>
    /// Adjusts monster capacity by the difference; for example, going from 4 to 6 passes +2.
    /// </summary>
    public IEnumerator Cheat_SetCapacity(int capacity, int roomIndex)
    {
        RoomState room = this.roomManager.GetRoom(roomIndex);
        if (room == null)
        {
            yield break;
        }

        int prevCapacity = room.GetCapacityInfo(Team.Type.Monsters).max;
        yield return room.AdjustCapacity(Team.Type.Monsters, capacity - prevCapacity);
    }

    /// <summary>
    /// A null argument keeps the room's current value.
    /// </summary>
    public IEnumerator Cheat_SetCorruption(int? corruption, int? corruptionMax, int roomIndex)
    {
        RoomState room = this.roomManager.GetRoom(roomIndex);
        if (room == null)
        {
            yield break;
        }

        var corruptionValue = corruption ?? room.GetCurrentCorruption();
        var corruptionMaxValue = corruptionMax ?? room.GetMaxCorruption();
        yield return room.AdjustCorruption(this, this.relicManager, corruptionValue, corruptionMaxValue);
    }

    public Vector3 Cheat_GetCameraPosition()
    {
        return this.gameCamera.MainCameraPosition;
    }

    /// <summary>
    /// Cycles through levels 0-3 and shakes at that level.
    /// </summary>
    public void Cheat_ShakeCamera()
    {
        this.cheatShakeLevel = (this.cheatShakeLevel + 1) % 4;
        this.gameCamera.DoDamageShake(this.saveManager.GetCameraShakeEnabled(), (CharacterState.DamageShake)this.cheatShakeLevel);
    }

    /// <summary>
    /// Writes one determinism log line containing tower HP, every card pile, then a JSON-like array
    /// giving each hero's and then each monster's team, key, room, order, attack and HP, with null
    /// or -1 where a value is missing.
    /// </summary>
    public void DeterminismLogTurnBegin()
    {
        var sb = SaveManager.DeterminsimLog.stringBuilder;
        sb.Clear();
        sb.Append("Hand [");
        SaveManager.DeterminismLogSetupCards_GetCardsDesc(sb, false, this.cardManager.GetHand(false));
        sb.Append("] DrawPile [");
        SaveManager.DeterminismLogSetupCards_GetCardsDesc(sb, false, this.cardManager.GetDrawPile(false));
        sb.Append("] DiscardPile [");
        SaveManager.DeterminismLogSetupCards_GetCardsDesc(sb, false, this.cardManager.GetDiscardPile(false));
        sb.Append("] ConsumedPile [");
        SaveManager.DeterminismLogSetupCards_GetCardsDesc(sb, false, this.cardManager.GetExhaustedPile(false));
        sb.Append("] EatenPile [");
        SaveManager.DeterminismLogSetupCards_GetCardsDesc(sb, false, this.cardManager.GetEatenPile(false));
        sb.Append("] Chars [");
        sb.Append("{ \"chars\": [");
        for (int i = 0; i < (this.heroManager.GetNumCharacters() + this.monsterManager.GetNumCharacters()); ++i)
        {
            ICharacterManager characterManager = i >= this.heroManager.GetNumCharacters() ? monsterManager : heroManager;
            int characterIndex = i < this.heroManager.GetNumCharacters() ? i : i - this.heroManager.GetNumCharacters();
            var character = GameObjectUtil.OrNull(characterManager.GetCharacter(characterIndex));
            var teamType = characterManager.GetTeamType();

            if (i > 0) sb.Append(", ");
            sb.Append("{");
            sb.Append("\"side\": \"");
            sb.Append(teamType);
            sb.Append("\", \"name\": \"");
            sb.Append(character?.GetSourceCharacterData()?.GetAssetKey() ?? "null");
            sb.Append("\", \"room\": \"");
            sb.Append(character?.GetSpawnPoint()?.GetRoomOwner()?.GetRoomIndex() ?? -1);
            sb.Append("\", \"order\": \"");
            sb.Append(character?.GetSpawnPoint()?.GetIndexInRoom() ?? -1);
            sb.Append("\", \"strength\": \"");
            sb.Append(character?.GetAttackDamage() ?? -1);
            sb.Append("\", \"health\": \"");
            sb.Append(character?.GetHP() ?? -1);
            sb.Append("\"}");
        }
        sb.Append("] }");
        sb.Append("]");
        Log.Info(LogGroups.Determinism, $"TurnBegin TowerHP [{this.saveManager.GetTowerHP()}] {sb}");
    }

    public IEnumerator TryExhaustIntroFtue()
    {
        yield return this.combatFtue.TryExhaustIntroCoroutine();
    }

    /// <summary>
    /// Skipped in preview mode.
    /// </summary>
    public IEnumerator TryCapacityFtue()
    {
        if (this.saveManager.PreviewMode == false)
        {
            yield return this.combatFtue.TryCapacityIntroCoroutine(this.monsterManager, this.roomManager);
        }
    }

    /// <summary>
    /// Monsters first, then heroes.
    /// </summary>
    private void ProcessRemovals()
    {
        this.monsterManager.ProcessRemovals();
        this.heroManager.ProcessRemovals();
    }

    /// <summary>
    /// Returns a gate handle for ReleaseIgnoreDuplicateCuesHandle. It returns INVALID_SOUND_GATE
    /// without opening a gate when ignoreGameSpeed is false and the active game speed, cast to int,
    /// is below 2.
    /// </summary>
    public int IgnoreDuplicateSounds(bool ignoreGameSpeed = false)
    {
        bool shouldIgnore = true;
        if (!ignoreGameSpeed)
        {
            shouldIgnore = (int)this.saveManager.GetActiveGameSpeed() >= 2;
        }

        if (!shouldIgnore)
        {
            return SoundManager.INVALID_SOUND_GATE;
        }

        return this.soundManager.IgnoreDuplicateSoundCues();
    }

    public void ReleaseIgnoreDuplicateCuesHandle(int soundGateId)
    {
        this.soundManager.ReleaseIgnoreDuplicateCuesHandle(soundGateId);
    }

    /// <summary>
    /// Reapplies every room character's state to its UI.
    /// </summary>
    private void RefreshCharacterUIVisuals()
    {
        for (int i = 0; i < this.roomManager.GetNumRooms(); i++)
        {
            RoomState room = this.roomManager.GetRoom(i);
            this.updateCharacterStates.Clear();
            room.AddCharactersToList(this.updateCharacterStates, Team.Type.Heroes | Team.Type.Monsters);
            foreach (CharacterState character in this.updateCharacterStates)
            {
                character.GetCharacterUI().ApplyStateToUI(character, this.popupNotificationManager, int.MaxValue, true, true, null);
            }
        }
    }

    /// <summary>
    /// Energy for a turn. Deployment gives start-of-turn plus deployment energy; later turns give
    /// start-of-turn energy, or 0 when a relic conserves energy. With temporary effects, room
    /// modifiers and the next-turn and every-turn adjustments are added; for example, 3 base, +1
    /// room and -1 next turn give 3.
    /// </summary>
    private int GetModifiedEnergyPerTurn(bool includeTemporaryEffects = true, bool isDeploymentPhase = false)
    {
        int energy = 0;
        if (isDeploymentPhase)
        {
            energy = this.allGameData.GetBalanceData().GetStartOfTurnEnergy() + this.allGameData.GetBalanceData().GetStartOfDeploymentPhaseEnergy();
        }
        else
        {
            energy = this.relicManager.ShouldConserveEnergyStartOfTurn() ? 0 : this.allGameData.GetBalanceData().GetStartOfTurnEnergy();
        }

        if (includeTemporaryEffects)
        {
            for (int i = 0; i < this.roomManager.GetNumRooms(); i++)
            {
                RoomState room = this.roomManager.GetRoom(i);
                if (room != null)
                {
                    energy += room.GetRoomStateModifiedEnergy(this.heroManager, this.monsterManager, this.roomManager);
                }
            }

            energy += this.modifiedEnergyNextTurn;
            energy += this.modifiedEnergyEveryTurn;
        }

        return energy;
    }

    /// <summary>
    /// Adds the relic per-turn modification and clamps between 0 and max energy; for example, 3 + 2
    /// with max 4 gives 4.
    /// </summary>
    private int GetEnergyNextTurn(bool includeTemporaryEffects = true)
    {
        return Mathf.Clamp(this.GetModifiedEnergyPerTurn(includeTemporaryEffects, false) + this.relicManager.GetEnergyPerTurnModification(), 0, this.GetBalanceData().GetMaxEnergy());
    }

    /// <summary>
    /// Sends base and modified next-turn energy, except in preview mode. On turn 0 a first-combat
    /// relic bonus is added to the modified value, and the moon-phase bonus is added on every turn.
    /// </summary>
    private void DispatchEnergyNextTurnSignal()
    {
        if (this.saveManager.PreviewMode)
        {
            return;
        }

        int baseEnergy = this.GetEnergyNextTurn(false);
        int modifiedEnergy = this.GetEnergyNextTurn(true);
        if (this.relicManager != null)
        {
            if (this.turnCounter == 0)
            {
                this.relicManager.GetFirstCombatRelicEnergyBonus(ref modifiedEnergy);
            }
            this.relicManager.GetMoonPhaseRelicEnergyBonus(ref modifiedEnergy);
        }

        this.energyNextTurnChangedSignal.Dispatch(new BattleResourceIncreaseDisplay.Data { baseValue = baseEnergy, modifiedValue = modifiedEnergy, highlightModification = true });
    }

    /// <summary>
    /// A pile change marks the preview dirty only during the monster turn, with previews enabled
    /// and outside a trigger run.
    /// </summary>
    public void OnCardPileChanged(CardManager.CardPileInformation information)
    {
        if (this.combatPhase == Phase.MonsterTurn && this.saveManager.GetBattlePreviewEnabled() && !this.IsRunningTriggerQueue)
        {
            this.combatStateChanged = true;
        }
    }

    /// <summary>
    /// Sends base and modified next-turn draw counts, except in preview mode. The modified count
    /// adds room effects and the card manager's draw modifier. Both are clamped between 0 and max
    /// hand size; for example, 5 + 3 with max 7 gives 7.
    /// </summary>
    public void DispatchCardDrawNextTurnSignal()
    {
        if (this.saveManager.PreviewMode)
        {
            return;
        }

        int baseCards = this.GetStartOfTurnCards(false);
        int modifiedCards = this.GetStartOfTurnCards(true);
        modifiedCards += this.cardManager.GetDrawCountModifier();
        baseCards = Mathf.Clamp(baseCards, 0, this.GetBalanceData().GetMaxHandSize());
        modifiedCards = Mathf.Clamp(modifiedCards, 0, this.GetBalanceData().GetMaxHandSize());
        this.cardDrawNextTurnChangedSignal.Dispatch(new BattleResourceIncreaseDisplay.Data { baseValue = baseCards, modifiedValue = modifiedCards, highlightModification = true });
    }

    /// <summary>
    /// Added or removed characters may change room energy or hand-size modifiers, so both displays
    /// refresh. Additions outside preview also mark the character as discovered.
    /// </summary>
    public IEnumerator CharacterAdded(CharacterState character, CardState fromCard)
    {
        this.DispatchEnergyNextTurnSignal();
        this.DispatchCardDrawNextTurnSignal();
        if (this.saveManager.PreviewMode == false)
        {
            this.saveManager.GetMetagameSave().MarkCharacterDiscovered(character.GetSourceCharacterData());
        }
        yield break;
    }

    public IEnumerator CharacterRemoved(CharacterState character, SpawnPoint usedPoint)
    {
        this.DispatchEnergyNextTurnSignal();
        this.DispatchCardDrawNextTurnSignal();
        yield break;
    }

    /// <summary>
    /// A status can change next-turn energy, so the energy display refreshes.
    /// </summary>
    public void CharacterStatusEffectApplied(CharacterState character, StatusEffectState statusEffect, bool spawnEffect)
    {
        this.DispatchEnergyNextTurnSignal();
    }

    public void CharacterSpawnPointChanged(CharacterState character, SpawnPoint prev, SpawnPoint current)
    {
    }

    public IEnumerator NoMoreHeroes()
    {
        yield break;
    }

    /// <summary>
    /// Screen changes drop any hovered stats panels.
    /// </summary>
    private void HandleScreenChanged()
    {
        this.monsterManager.UnhoverCharacterStats();
        this.heroManager.UnhoverCharacterStats();
    }

    /// <summary>
    /// Stats interactivity follows the hand's selection state.
    /// </summary>
    private void HandleCardSelectionStateChanged()
    {
        bool interactable = this.handUI.ShouldCharacterStatsBeInteractable();
        this.monsterManager.SetCharacterStatsInteractable(interactable);
        this.heroManager.SetCharacterStatsInteractable(interactable);
    }

    private void OnCardEffectResolveChange(bool resolveState, CardState cardState)
    {
        this.cardEffectResolving = resolveState;
    }

    /// <summary>
    /// Reaching GameOver force-stops the loop without running StopCombat.
    /// </summary>
    private void HandleGameSequenceChange(SaveData.GameSequence previousGameSequence)
    {
        if (this.saveManager == null)
        {
            return;
        }

        if (this.saveManager.GetGameSequence() == SaveData.GameSequence.GameOver)
        {
            this.ForceStopBattleCoroutine();
        }
    }

    /// <summary>
    /// Starts the final animation as a coroutine on this component and returns without waiting.
    /// </summary>
    public void MoveAllTFBBossesIntoFinalAnimation(CharacterState dyingCharacter)
    {
        this.StartCoroutine(this.MoveAllTFBBossesIntoFinalAnimationAsync(dyingCharacter));
    }

    /// <summary>
    /// Hides the details of the dying character and of everyone in the rooms, clears chatter and
    /// marks every room destroyed. It then waits the pause, fades the bottom fader, and plays each
    /// true final boss's death animation.
    /// </summary>
    private IEnumerator MoveAllTFBBossesIntoFinalAnimationAsync(CharacterState dyingCharacter)
    {
        using var bossesPool = GenericPools.GetList(out List<CharacterState> bosses);
        this.GetAllTFBBosses(bosses, this.heroManager);

        using var charactersPool = GenericPools.GetList(out List<CharacterState> characters);
        for (int i = 0; i < this.roomManager.GetNumRooms(); i++)
        {
            RoomState room = this.roomManager.GetRoom(i);
            if (room != null)
            {
                room.AddCharactersToList(characters, Team.Type.Heroes | Team.Type.Monsters, true);
            }
        }

        dyingCharacter.GetCharacterUI()?.SetDetailsAlpha(0f);

        foreach (CharacterState character in characters)
        {
            this.chatter?.ClearCharacterChatter(character);
            character.ChatterClearedSignal?.Dispatch(true);
            character.GetCharacterUI()?.SetDetailsAlpha(0f);
        }

        for (int i = 0; i < this.roomManager.GetNumRooms(); i++)
        {
            this.roomUI.SetRoomIsDestroyed(true, this.roomManager.GetRoom(i));
        }

        yield return CoreUtil.WaitForSecondsOrBreak(this.GetBalanceData().GetAnimationTimingData().postTfbDeathAnimationPause);

        GameScreen gameScreen = this.screenManager.GetScreen(ScreenName.Game) as GameScreen;
        if (gameScreen != null)
        {
            gameScreen.FadeOutBottomScreenFader();
        }

        foreach (CharacterState boss in bosses)
        {
            if (boss != null)
            {
                boss.PlayDeathAnimation(false);
            }
        }
    }

    /// <summary>
    /// Keeps only characters whose IsTrueFinalBoss is true, removing from the back so indexes stay
    /// valid.
    /// </summary>
    private void GetAllTFBBosses(List<CharacterState> results, HeroManager heroManager)
    {
        heroManager.AddCharactersInTowerToList(results);
        for (int i = results.Count - 1; i >= 0; i--)
        {
            if (!results[i].IsTrueFinalBoss())
            {
                results.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// Options for ApplyDamageToTarget; selfTarget becomes the attacker.
    /// </summary>
    public struct ApplyDamageToTargetParameters
    {
        public CardState playedCard;
        public bool finalEffectInSequence;
        public RelicState relicState;
        public Damage.Type damageType;
        public CharacterState selfTarget;
        public VfxAtLoc affectedVfx;
        public VfxAtLoc appliedVfx;
        public int appliedVfxId;
    }

    /// <summary>
    /// Post-effects callback that receives the summoned monster (or null) and every targeted
    /// character.
    /// </summary>
    public delegate IEnumerator ApplyEffectsAction(CharacterState characterState, List<CharacterState> targets);

    public delegate void ApplyPreEffectsVfxAction(CardEffectState effectState, CardEffectParams cardEffectParams);

    /// <summary>
    /// One queued batch for ApplyEffects; selectedRoom -1 means the selected room.
    /// </summary>
    public struct EffectQueueData
    {
        public List<CardEffectState> effects;
        public int selectedRoom;
        public CardState playedCard;
        public bool fromPlayedCard;
        public RelicState sourceRelic;
        public CharacterState selfTarget;
        public SpawnPoint dropLocation;
        public bool ignoreDeadInTargeting;
        public CombatManager.ApplyPreEffectsVfxAction onPreEffectsFiredVfx;
        public CombatManager.ApplyEffectsAction onEffectsFired;
        public bool alwaysFirePostEffects;
        public CharacterState characterThatActivatedAbility;
    }

    /// <summary>
    /// Declaration order is not run order. RunCombat goes PreCombat, BossActionPreCombat,
    /// MonsterTurn, MonsterTurnQueueClear, Combat, HeroTurn, EndMonsterTurn, BossActionPostCombat.
    /// EndMonsterTurn moves UNUSED to PreCombat.
    /// </summary>
    public enum Phase
    {
        Start,
        UNUSED,
        PreCombat,
        MonsterTurn,
        MonsterTurnQueueClear,
        BossActionPreCombat,
        Combat,
        HeroTurn,
        EndMonsterTurn,
        BossActionPostCombat,
        EndOfCombat,
    }

    /// <summary>
    /// One pending trigger for RunTriggerQueue; an entry with a null character is skipped.
    /// </summary>
    public struct TriggerQueueData
    {
        public CharacterState character;
        public CharacterState dyingCharacter;
        public CharacterTriggerData.Trigger trigger;
        public bool canAttackOrHeal;
        public bool canFireTriggers;
        public CharacterState.FireTriggersData fireTriggersData;
        public int triggerCount;
        public CharacterTriggerState exclusiveTrigger;
    }
}
