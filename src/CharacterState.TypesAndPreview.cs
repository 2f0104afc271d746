/*
 * Declares the nested data types of a partial Unity character component, plus its preview, revive,
 * destroyed-state and moon-phase methods. Pooled parameter objects carry the context for adding
 * and removing status effects. StateInformation holds hp, stats, status-effect stacks, flags and
 * signals. Its hp and max hp can be redirected to a linked character, and it can be deep-copied so
 * a combat preview can change the copy without touching the primary state. MovementStateCur counts
 * finished movements and fires done callbacks, and MovementDoneToken lets a caller wait for one
 * completion by comparing those counts. The methods compare primary and preview state to drive the
 * health bar, bring a character back from undying, and log any access made after destruction.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using JetBrains.Annotations;
using LansaLix;
using LansaLix.Logging;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

public sealed partial class CharacterState : MonoBehaviour, IHasWeakRef<CharacterState>
{
	/*
	 *	Class Declarations
	 *	===========================================================
	 */

	public struct WorldMovementData
	{
		/// <summary>
		/// Reset restores animationTime to this default.
		/// </summary>
		const float DEFAULT_ANIM_TIME = 1f;

		public Vector3 position;
		public float animationTime;
		public float delay;
		public bool animate;

		/// <summary>
		/// Zeroes position and delay and restores the default animation time; willAnim decides
		/// whether the move animates and defaults to true.
		/// </summary>
		public void Reset(bool willAnim = true)
		{
			position = Vector3.zero;
			animate = willAnim;

			animationTime = DEFAULT_ANIM_TIME;
			delay = 0f;
		}
	}

	/// <summary>
	/// Pairs the spawn point a character leaves with the one it arrives at.
	/// </summary>
	public struct SpawnPointAscensionData
	{
		public SpawnPoint oldSpawnPoint;
		public SpawnPoint newSpawnPoint;

		public SpawnPointAscensionData(SpawnPoint oldSpawnPoint, SpawnPoint newSpawnPoint)
		{
			this.oldSpawnPoint = oldSpawnPoint;
			this.newSpawnPoint = newSpawnPoint;
		}
	};

	/// <summary>
	/// Options for adding a status effect. Because it implements the pool release hook, Clear runs
	/// when an instance goes back to the pool, so no source reference carries over into its next
	/// use.
	/// </summary>
	public class AddStatusEffectParams : IGenericPoolObjectOnRelease
	{
		public bool spawnEffect = false;
		public bool fromRoomModifier = false;
		public bool overrideImmunity = false;
		public List<IOnStatusEffectAddedRelicEffect> relicEffects;

		//specific card effect implementors to track for later checks
		public RelicState sourceRelicState;
		public CardState sourceCardState;

		public Type fromEffectType;
		public bool sourceIsHero;

		/// <summary>
		/// Copies the source relic and played card from the effect params; sourceIsHero is true
		/// only when the effect's source team is Heroes.
		/// </summary>
		public void ApplyEffectParams(CardEffectState cardEffectState, CardEffectParams cardEffectParams)
		{
			sourceRelicState = cardEffectParams.sourceRelic;
			sourceCardState = cardEffectParams.playedCard;
			sourceIsHero = cardEffectState.GetSourceTeamType() == Team.Type.Heroes;
		}

		/// <summary>
		/// Same as the non-generic overload, but also records the effect type T so later checks can
		/// tell which kind of effect added the status.
		/// </summary>
		public void ApplyEffectParams<T>(CardEffectState cardEffectState, CardEffectParams cardEffectParams) where T : ICardEffect
		{
			ApplyEffectParams(cardEffectState, cardEffectParams);

			fromEffectType = typeof(T);
		}

		/// <summary>
		/// Puts every field back to its initializer value, including the references that would
		/// otherwise keep relics, cards and types alive.
		/// </summary>
		public void Clear()
		{
			spawnEffect = false;
			fromRoomModifier = false;
			overrideImmunity = false;
			relicEffects = null;

			//null out our card effect references
			sourceRelicState = null;
			sourceCardState = null;
			fromEffectType = null;
			sourceIsHero = false;
		}

		public void OnReleaseGenericPoolObject()
		{
			Clear();
		}
	}

	/// <summary>
	/// Shared static instance. It holds the defaults only as long as no caller assigns to its
	/// public fields.
	/// </summary>
	public static readonly AddStatusEffectParams defaultAddStatusEffectParams = new AddStatusEffectParams();

	/// <summary>
	/// Counterpart of AddStatusEffectParams for removal. It has no hero flag and takes only
	/// CardEffectParams when copying its sources.
	/// </summary>
	public class RemoveStatusEffectParams : IGenericPoolObjectOnRelease
	{
		public bool removeAtEndOfTurn = false;
		public bool showNotification = false;
		public bool fromCardUpgrade = false;

		//specific card effect implementors to track for later checks
		public RelicState sourceRelicState;
		public CardState sourceCardState;

		//source info that needs to be cleared out on release to the pool
		public Type fromEffectType;

		public void ApplyEffectParams(CardEffectParams cardEffectParams)
		{
			sourceRelicState = cardEffectParams.sourceRelic;
			sourceCardState = cardEffectParams.playedCard;
		}

		public void ApplyEffectParams<T>(CardEffectParams cardEffectParams) where T : ICardEffect
		{
			ApplyEffectParams(cardEffectParams);

			fromEffectType = typeof(T);
		}

		public void Clear()
		{
			removeAtEndOfTurn = false;
			showNotification = false;
			fromCardUpgrade = false;

			//null out our card effect references
			sourceRelicState = null;
			sourceCardState = null;
			fromEffectType = null;
		}

		public void OnReleaseGenericPoolObject()
		{
			Clear();
		}
	}

	/// <summary>
	/// Shared removal defaults; like the add defaults, its public fields must stay unassigned to
	/// keep these values.
	/// </summary>
	public static readonly RemoveStatusEffectParams defaultRemoveStatusEffectParams = new RemoveStatusEffectParams();

	/// <summary>
	/// Pairs a status effect state with its stack count and decides when that effect's VFX should
	/// appear or go away.
	/// </summary>
	public sealed class StatusEffectStack
	{
		/// <summary>
		/// The count is kept in a wrapped number type and converted to int on each read.
		/// </summary>
		private ObfuscatedNumber _count = new ObfuscatedNumber(0);

		public StatusEffectState State { get; }
		public int Count
		{
			get => Convert.ToInt32(_count.Value);
			// Clamps writes. A non-stackable effect caps at 1, a stackable one at
			// StatusEffectStacksCeiling. For example, writing 5 to a non-stackable effect stores
			// 1, and writing -2 stores 0.
			set
			{
				int max = State.IsStackable() ? StatusEffectStacksCeiling : 1;
				_count.Value = Mathf.Clamp(value, 0, max);
			}
		}

		/// <summary>
		/// The constructor writes the backing value directly, so the clamp in the Count setter is
		/// not applied to setCount.
		/// </summary>
		public StatusEffectStack(StatusEffectState setState, int setCount = 0)
		{
			State = setState;
			_count.Value = setCount;
		}

		public override string ToString()
		{
			return JsonUtility.ToJson(this);
		}

		/// <summary>
		/// With Default display, VFX show whenever stacks were added. With LastStack, they show
		/// only while exactly one stack remains. Any other display type never shows them.
		/// </summary>
		public bool ShouldShowVFX(bool stacksAdded)
		{
			var type = State.GetSourceStatusEffectData().GetVFXDisplayType();

			switch (type)
			{
				case StatusEffectData.VFXDisplayType.Default   : return stacksAdded;
				case StatusEffectData.VFXDisplayType.LastStack : return Count == 1;
				default : return false;
			}
		}

		/// <summary>
		/// With Default display, VFX go away once the count reaches 0 or less. With LastStack, they
		/// go away whenever the count is not 1, so going from 1 to 2 stacks removes them again.
		/// </summary>
		public bool ShouldRemoveVFX()
		{
			var type = State.GetSourceStatusEffectData().GetVFXDisplayType();

			switch (type)
			{
				case StatusEffectData.VFXDisplayType.Default   : return Count <= 0;
				case StatusEffectData.VFXDisplayType.LastStack : return Count != 1;
				default : return false;
			}
		}
	}

	/// <summary>
	/// Mutable per-character state. The methods below read a primary instance
	/// (PrimaryStateInformation) and a preview instance (_previewStateInformation) of this class.
	/// </summary>
	private sealed class StateInformation
	{
		private ObfuscatedNumber maxHp = new ObfuscatedNumber(0);
		private ObfuscatedNumber hp = new ObfuscatedNumber(0);
		private ObfuscatedNumber size = new ObfuscatedNumber(0);

		public ObfuscatedNumber attackDamage = new ObfuscatedNumber(0);
		public ObfuscatedNumber attackDamageAddedFromUpgrades = new ObfuscatedNumber(0);
		public ObfuscatedNumber damageBuff = new ObfuscatedNumber(0);
		public ObfuscatedNumber damageBuffFromStatusEffects = new ObfuscatedNumber(0);
		/// <summary>
		/// equipmentLimit starts at 1; the other numbers start at 0.
		/// </summary>
		public ObfuscatedNumber equipmentLimit = new ObfuscatedNumber(1);

		/// <summary>
		/// When this is set, MaxHp and Hp read and write the linked character's primary state
		/// instead of the local values, so both characters share one health pool.
		/// </summary>
		public CharacterState linkedCharacterState { get; set; }
		public int MaxHp
		{
			get
			{
				if (linkedCharacterState)
				{
					return linkedCharacterState.PrimaryStateInformation.MaxHp;
				}
				return Convert.ToInt32(maxHp.Value);
			}
			// Caps the value at HealthCeiling and applies no lower bound. hpDirtied is set on this
			// instance even when the value is stored on the linked character.
			set
			{
				if (linkedCharacterState)
				{
					linkedCharacterState.PrimaryStateInformation.MaxHp = Mathf.Min(value, HealthCeiling);
				}
				else
				{
					maxHp.Value = Mathf.Min(value, HealthCeiling);
				}

				hpDirtied = true;
			}
		}

		public int Hp
		{
			get
			{
				if (linkedCharacterState)
				{
					return linkedCharacterState.PrimaryStateInformation.Hp;
				}
				return Convert.ToInt32(hp.Value);
			}
			// Same cap and routing as MaxHp. For example, with HealthCeiling 999, writing 1200
			// stores 999, and a negative value is stored unchanged.
			set
			{
				if (linkedCharacterState)
				{
					linkedCharacterState.PrimaryStateInformation.Hp = Mathf.Min(value, HealthCeiling);
				}
				else
				{
					hp.Value = Mathf.Min(value, HealthCeiling);
				}

				hpDirtied = true;
			}
		}

		public int Size
		{
			get => Convert.ToInt32(size.Value);
			set => size.Value = value;
		}

		public int AttackDamage
		{
			get => Convert.ToInt32(attackDamage.Value);
			set => attackDamage.Value = value;
		}

		public int AttackDamageAddedFromUpgrades
		{
			get => Convert.ToInt32(attackDamageAddedFromUpgrades.Value);
			set => attackDamageAddedFromUpgrades.Value = value;
		}

		public int DamageBuff
		{
			get => Convert.ToInt32(damageBuff.Value);
			set => damageBuff.Value = value;
		}

		public int DamageBuffFromStatusEffects
		{
			get => Convert.ToInt32(damageBuffFromStatusEffects.Value);
			set => damageBuffFromStatusEffects.Value = value;
		}

		public int EquipmentLimit
		{
			get => Convert.ToInt32(equipmentLimit.Value);
			set => equipmentLimit.Value = value;
		}

		public bool canBeHealed;
		public bool canAttack;
		public bool ascendsTrainAutomatically;
		public bool loopsBetweenTrainFloors;
		public bool firedDeathTrigger;

		public HashSet<CharacterTriggerState> deathWishSources = new HashSet<CharacterTriggerState>();
		public PlayerManager.MoonPhase moonPhaseMask = PlayerManager.MoonPhase.None;
		/// <summary>
		/// Names of status effects changed by the last action; ShowCombatPreviewResults looks for
		/// "armor" here.
		/// </summary>
		public List<string> statusEffectsDirtied = new List<string>();
		/// <summary>
		/// Stacks keyed by status effect id string; a key can appear only once.
		/// </summary>
		public Dictionary<string, StatusEffectStack> statusEffects = new Dictionary<string, StatusEffectStack>();
		public Dictionary<string, int> synergizeStatusEffects = new Dictionary<string, int>();

		public List<IRoomStateModifier> roomStateModifiers = new List<IRoomStateModifier>();

		public bool spawning;
		public bool despawned;
		public bool eaten;
		public bool diedFromEaten;
		public bool burnedOut;
		public bool hasFinishedDying;
		public bool isBeingRemoved;
		public bool isSacrifice;
		public bool isRecruitedUnit;

		public int cooldown;
		public int cooldownAtSpawn;

		public bool isUnitAbilityFromEquipment;
		public bool isUnitAbilityResolving;
		public CardData unitAbilityCardData;
		public CardData prevUnitAbilityCardData;

		public bool hpDirtied;
		public bool wasDamagedByLastAction;
		public int previewBumpAmount;

		public SpawnPoint lastKnownSpawnPoint;
		public SpawnPoint spawnPoint;
		public List<CardState> equipment = new List<CardState>();
		public List<CardUpgradeState> appliedCardUpgrades = new List<CardUpgradeState>();

		public CharacterState lastAttackerCharacter;
		public CharacterState lastFeederCharacter;

		/// <summary>
		/// OnDestroy removes these listeners, and DeepCopyForPreview gives the copy its own clones
		/// of these signals.
		/// </summary>
		public CoroutineSignal<CharacterDeathParams> deathSignal = new CoroutineSignal<CharacterDeathParams>();
		public CoroutineSignal characterRemovedSignal = new CoroutineSignal();
		public Signal<CharacterState, int> hpChangedSignal = new Signal<CharacterState, int>();
		public Signal<string, int> statusEffectChangedSignal = new Signal<string, int>();

		/// <summary>
		/// Drops outside references and signal listeners. The status-effect dictionaries and flags
		/// are left as they are.
		/// </summary>
		public void OnDestroy()
		{
			linkedCharacterState = null;
			lastKnownSpawnPoint = null;
			spawnPoint = null;
			lastAttackerCharacter = null;
			lastFeederCharacter = null;
			equipment.Clear();
			appliedCardUpgrades.Clear();
			deathSignal.RemoveAllListeners();
			characterRemovedSignal.RemoveAllListeners();
			hpChangedSignal.RemoveAllListeners();
			statusEffectChangedSignal.RemoveAllListeners();
		}

		/// <summary>
		/// The copy's linkedCharacterState stays null, so its hp and max hp are the values read
		/// through the link at copy time and are stored locally. Fields not assigned here, such as
		/// attackDamageAddedFromUpgrades, equipmentLimit, synergizeStatusEffects and
		/// isRecruitedUnit, keep their initializer values in the copy.
		/// </summary>
		public StateInformation DeepCopyForPreview()
		{
			var stateCopy = new StateInformation();

			stateCopy.maxHp = new ObfuscatedNumber(linkedCharacterState?.GetMaxHP() ?? maxHp.Value);
			stateCopy.hp = new ObfuscatedNumber(linkedCharacterState?.GetHP() ?? hp.Value);
			stateCopy.size = new ObfuscatedNumber(size.Value);
			stateCopy.canBeHealed = canBeHealed;
			stateCopy.canAttack = canAttack;
			stateCopy.ascendsTrainAutomatically = ascendsTrainAutomatically;
			stateCopy.loopsBetweenTrainFloors = loopsBetweenTrainFloors;
			stateCopy.attackDamage = new ObfuscatedNumber(attackDamage.Value);
			stateCopy.damageBuff = new ObfuscatedNumber(damageBuff.Value);
			stateCopy.damageBuffFromStatusEffects = new ObfuscatedNumber(damageBuffFromStatusEffects.Value);
			stateCopy.spawning = spawning;
			stateCopy.despawned = despawned;
			stateCopy.eaten = eaten;
			stateCopy.diedFromEaten = diedFromEaten;
			stateCopy.burnedOut = burnedOut;
			stateCopy.hpDirtied = hpDirtied;
			stateCopy.firedDeathTrigger = firedDeathTrigger;
			stateCopy.hasFinishedDying = hasFinishedDying;
			stateCopy.isBeingRemoved = isBeingRemoved;
			stateCopy.isSacrifice = isSacrifice;
			stateCopy.cooldown = cooldown;
			stateCopy.cooldownAtSpawn = cooldownAtSpawn;
			stateCopy.isUnitAbilityFromEquipment = isUnitAbilityFromEquipment;
			stateCopy.isUnitAbilityResolving = isUnitAbilityResolving;
			stateCopy.unitAbilityCardData = unitAbilityCardData;
			stateCopy.prevUnitAbilityCardData = prevUnitAbilityCardData;
			stateCopy.previewBumpAmount = previewBumpAmount;
			stateCopy.wasDamagedByLastAction = wasDamagedByLastAction;
			stateCopy.moonPhaseMask = moonPhaseMask;

			//clone our collection objects
			stateCopy.statusEffectsDirtied = new List<string>(statusEffectsDirtied);

			// Collections get new containers, so adding to or removing from them does not touch
			// the primary lists. The elements, such as triggers, spawn points, characters,
			// equipment cards and upgrades, are the same references.
			stateCopy.deathWishSources = new HashSet<CharacterTriggerState>();
			foreach (var source in deathWishSources)
			{
				stateCopy.deathWishSources.Add(source);
			}

			stateCopy.roomStateModifiers = new List<IRoomStateModifier>();
			foreach (var source in roomStateModifiers)
			{
				stateCopy.roomStateModifiers.Add(source);
			}

			stateCopy.spawnPoint = spawnPoint;
			stateCopy.lastKnownSpawnPoint = lastKnownSpawnPoint;
			stateCopy.lastAttackerCharacter = lastAttackerCharacter;
			stateCopy.lastFeederCharacter = lastFeederCharacter;
			stateCopy.equipment = new List<CardState>(equipment);
			stateCopy.appliedCardUpgrades = new List<CardUpgradeState>(appliedCardUpgrades);
			// Each signal is replaced by the result of Clone, so the copy does not hold the
			// primary's signal objects.
			stateCopy.deathSignal = deathSignal.Clone();
			stateCopy.characterRemovedSignal = characterRemovedSignal.Clone();
			stateCopy.hpChangedSignal = hpChangedSignal.Clone();
			stateCopy.statusEffectChangedSignal = statusEffectChangedSignal.Clone();
			stateCopy.statusEffects = new Dictionary<string, StatusEffectStack>();
			// Each status effect state is deep copied against the copy's own roomStateModifiers
			// list, and its current stack count is kept.
			foreach (var entry in statusEffects)
			{
				var curStatusEffectStack = entry.Value;
				var curStatusEffectState = curStatusEffectStack.State;
				var statusEffectStack = new StatusEffectStack(curStatusEffectState.DeepCopyForPreview(stateCopy.roomStateModifiers), curStatusEffectStack.Count);
				stateCopy.statusEffects.Add(entry.Key, statusEffectStack);
			}

			return stateCopy;
		}
	}

	/// <summary>
	/// Inputs for setting up a character: its data, team, spawner card, visuals and the managers it
	/// works with.
	/// </summary>
	public class CharacterStateSetup
	{
		public int cheatId = 0;
		public CharacterData characterData = null;
		public CharacterData originalCharacterData = null;
		public CardState spawnerCard = null;
		public Team.Type characterTeam = Team.Type.None;
		public GameObject displayIconPrefab = null;
		public Sprite characterSprite;
		public bool isRecruitedUnit;
		public ICharacterManager characterManager = null;
		public AllGameManagers allGameManagers;
	}

	public class SetupVfxData
	{
		public GameObject prefab;
		public bool previewMode;

		public SetupVfxData(GameObject prefab, bool previewMode)
		{
			this.prefab = prefab;
			this.previewMode = previewMode;
		}
	}

	/// <summary>
	/// Extra arguments for a queued trigger: two ints defaulting to 0, an optional target, a string
	/// and a replayable flag that defaults to true.
	/// </summary>
	public class FireTriggersData
	{
		public const int ParamIntDefault = 0;
		public int paramInt = ParamIntDefault;
		public int paramInt2 = ParamIntDefault;
		public CharacterState overrideTargetCharacter = null;
		public string paramString = string.Empty;
		public bool isReplayable = IsReplayable;

		/// <summary>
		/// C# constants can be used before their declaration, so the initializer above can read
		/// this value.
		/// </summary>
		public const bool IsReplayable = true;
	}
	/*
	 *	Movement Structures
	 *	===========================================================
	 */

	public class MovementStateCur
	{
		/// <summary>
		/// _statePrev and _state hold the last two states. _stateHitReactReturn holds the latest
		/// state that was not HitReact, so a hit reaction knows which state to resume.
		/// </summary>
		private CharacterState.MovementState _statePrev = CharacterState.MovementState.None;
		private CharacterState.MovementState _state = CharacterState.MovementState.None;
		private CharacterState.MovementState _stateHitReactReturn = CharacterState.MovementState.None;
		private bool _movementDone = true;
		private int _doneCount = 0;
		private int _setStateCount = 0;
		private CharacterState.MovementDoneCallback _movementDoneCallback = null;

		public CharacterState.MovementState StatePrev => _statePrev;
		public CharacterState.MovementState State => _state;
		public CharacterState.MovementState StateHitReactReturn => _stateHitReactReturn;
		public int DoneCount => _doneCount;

		public int GetSetStateCount() { return _setStateCount; }

		/// <summary>
		/// Finishes the current movement first with wasInterrupted true, which fires its callbacks.
		/// A HitReact state leaves the return state unchanged; for example, Idle followed by
		/// HitReact keeps the return state at Idle.
		/// </summary>
		public void IncrState(CharacterState.MovementState stateNew, CharacterState.MovementDoneCallback callback)
		{
			SetDone(true);

			_statePrev = _state;
			_state = stateNew;
			_stateHitReactReturn = (stateNew == CharacterState.MovementState.HitReact) ? _stateHitReactReturn : stateNew;

			// The state must be marked not done before AddCallback, because AddCallback rejects
			// callbacks for a finished state.
			_movementDone = false;
			_setStateCount++;

			AddCallback(callback);
		}

		/// <summary>
		/// A null callback is ignored. If the state is already done, the callback is logged and
		/// dropped, because nothing would ever call it. Otherwise it joins a multicast delegate so
		/// that every added callback fires together.
		/// </summary>
		public void AddCallback(CharacterState.MovementDoneCallback callback)
		{
			if (callback == null)
				return;

			if (IsDone())
			{
				Log.Error(LogGroups.Animation, "MovementStateCur.AddCallback: Callback not added because state [{0}] is already done, so callback would never have been called.", _state);
				return;
			}

			_movementDoneCallback = (_movementDoneCallback == null) ? (callback) : (_movementDoneCallback += callback);
		}

		/// <summary>
		/// Only the first call after a state change raises _doneCount and invokes the callbacks;
		/// later calls change nothing but the cleared delegate. Clearing the callbacks afterward
		/// means each one fires at most once.
		/// </summary>
		public void SetDone(bool wasInterrupted = false)
		{
			if (!_movementDone)
			{
				_doneCount++;
				_movementDoneCallback?.Invoke(wasInterrupted);
			}

			_movementDone = true;
			_movementDoneCallback = null;
		}

		public bool IsDone()
		{
			return _movementDone;
		}

		/// <summary>
		/// Raises the set-state counter without changing the state or finishing the movement.
		/// </summary>
		public void IncrSetStateCount() { _setStateCount++; }
	}
	
	//this is a token that will be returned whenever calls
	//attempt to produce movement that must be watched.
	//if the calls can do nothing, the token will remain null.
	//it works by comparing the perspective at the time of creation, capturing
	//the current movement's done count, then returning done if it increments.
	//otherwise, if the movement did nothing, this thing will always return true.
	public struct MovementDoneToken
	{
		private int _doneCountRequired;
		private CharacterState.MovementStateCur _movementStateCur;

		/// <summary>
		/// If the movement is already done, the required count equals the current count, so IsDone
		/// is true at once. If it is running with DoneCount 3, the token requires 4 and reports
		/// done once SetDone raises the count to 4.
		/// </summary>
		public MovementDoneToken(CharacterState.MovementStateCur movementStateCur)
		{
			_doneCountRequired = (movementStateCur.IsDone()) ? movementStateCur.DoneCount : movementStateCur.DoneCount + 1;
			_movementStateCur = movementStateCur;
		}

		public bool IsDone()
		{
			//if the movement thing we wanted to watch still says it is done,
			//no other change happened, so we are done.
			return IsNull() || !(_movementStateCur.DoneCount < _doneCountRequired);
		}

		/// <summary>
		/// A default-constructed token has no movement and counts as done.
		/// </summary>
		public bool IsNull()
		{
			return _movementStateCur == null;
		}
	}
    private sealed partial class QueuedWorldMovementData
    {
        /// <summary>
        /// A queued world move together with the action to run when its point is reached.
        /// </summary>
        public CharacterState.WorldMovementData worldMovementData;
        public Action onReachedPoint;
    }
	/*
	 *	Member Variables
	 *	===========================================================
	 */

	private List<StatusEffectStackData> allStartingStatusEffects = new List<StatusEffectStackData>();
	/// <summary>
	/// Ids of status effects this character is immune to.
	/// </summary>
	private List<string> statusEffectImmunities = new List<string>();

	private string debugName = string.Empty;

	private MovementStateCur movementStateCur = new MovementStateCur();

	/// <summary>
	/// The nine triggers listed here. readonly fixes only the array reference; its elements can
	/// still be written.
	/// </summary>
	private readonly CharacterTriggerData.Trigger[] runStatsTriggersTracked = new CharacterTriggerData.Trigger[]
	{
		CharacterTriggerData.Trigger.OnSpawn,
		CharacterTriggerData.Trigger.PostCombat,
		CharacterTriggerData.Trigger.OnHeal,
		CharacterTriggerData.Trigger.CardSpellPlayed,
		CharacterTriggerData.Trigger.OnDeath,
		CharacterTriggerData.Trigger.OnKill,
		CharacterTriggerData.Trigger.OnAnyUnitDeathOnFloor,
		CharacterTriggerData.Trigger.OnFeed,
		CharacterTriggerData.Trigger.OnEaten
	};

	private WeakRef<CharacterState> _weakReference = new WeakRef<CharacterState>();

	public Signal<bool> ChatterClearedSignal = new Signal<bool>();

	/*
	 *	CharacterState Methods
	 *	===========================================================
	 */

	public void ShowCombatPreviewResults(bool linkedStateDeath = false, bool pyreWillDieFirst = false)
	{
		AssertNotDestroyed(DestroyedState.InRemoveList); // No accessing the primary state from preview mode
		if (!PreviewMode)
			return;

		int armor = 0;
		int armorAfter = 0;
		GetCombatPreviewEffectStacks("armor", out armor, out armorAfter);
		// Example: primary hp 10 and preview hp 6 give deltaHp -4; armor 3 going to 1 gives
		// deltaArmor -2; PreviewDamageDelta is then -6.
		int deltaHp = -(PrimaryStateInformation.Hp - _previewStateInformation.Hp);
		int deltaArmor = -(armor - armorAfter);
		PreviewDamageDelta = deltaHp + deltaArmor;
		// Flags a change when the preview's hp was written or "armor" is in the primary state's
		// dirtied list.
		var stateHasChanged = _previewStateInformation.hpDirtied || _primaryStateInformation.statusEffectsDirtied.Contains("armor");

		var willDie = _previewStateInformation.Hp <= 0;
		// A linked-state death overrides the preview hp check: the character is shown as dying
		// unless the pyre dies first.
		if (linkedStateDeath)
		{
			willDie = !pyreWillDieFirst;
		}
		charUI.GetHealthBarUI().EnableHealthPreview(new HealthBarUI.HealthPreviewParameters
		{
			damageDealt = PreviewDamageDelta,
			willDie = willDie,
			willDespawn = _previewStateInformation.despawned,
			willBeEaten = _previewStateInformation.diedFromEaten,
			willBurnout = _previewStateInformation.burnedOut,
			willBeSacrifice = _previewStateInformation.isSacrifice,

			stateHasChanged = stateHasChanged
		});

		// Preview mode is turned off before the spawn point and UI are restored below, so those
		// calls run outside preview mode.
		PreviewMode = false;

		// If the preview moved the character, it is put back on the primary state's spawn point.
		if(PrimaryStateInformation.spawnPoint != _previewStateInformation.spawnPoint)
        {
			SetSpawnPoint(PrimaryStateInformation.spawnPoint, false);
        }

		charUI.ApplyStateToUI(this, popupNotificationManager, int.MaxValue, true, true);
		SetWasDamagedByLastAction(false);
	}

	/// <summary>
	/// Reads the preview state directly, so that state must exist; PreviewHP is the variant that
	/// handles its absence.
	/// </summary>
	public bool WillDieInPreview()
	{
		return _previewStateInformation.Hp <= 0;
	}

	/// <summary>
	/// Falls back to the real hp when no preview state exists.
	/// </summary>
	public int PreviewHP()
	{
		if (_previewStateInformation == null)
		{
			return GetHP();
		}

		return _previewStateInformation.Hp;
	}

	public void UpdateCardPlayPreviewVisuals(bool setEnabled, bool showMaxHp, ComparableStats before, ComparableStats after)
	{
		AssertNotDestroyed(DestroyedState.InRemoveList);
		CharacterUI charUI = GetCharacterUI();
		if (charUI == null) { return; }

		PrimaryAbilityDisplay primaryAbilityDisplay = charUI.GetPrimaryAbilityDisplay();
		HealthBarUI healthBarUI = charUI.GetHealthBarUI();
		if (healthBarUI == null || primaryAbilityDisplay == null) { return; }

		// An hp change decides the color before a max hp change does. For example, with equal hp
		// and max hp going from 10 to 12, the color is Heal.
		HealthBarUI.HealthColor healthColor = HealthBarUI.HealthColor.Normal;
		if (after.hp > before.hp)
		{
			healthColor = HealthBarUI.HealthColor.Heal;
		}
		else if (after.hp < before.hp)
		{
			healthColor = HealthBarUI.HealthColor.Damage;
		}
		else if (after.maxHp > before.maxHp)
		{
			healthColor = HealthBarUI.HealthColor.Heal;
		}
		else if (after.maxHp < before.maxHp)
		{
			healthColor = HealthBarUI.HealthColor.Damage;
		}

		HealthBarUI.HealthColor armorColor = HealthBarUI.HealthColor.Normal;
		if (after.armor > before.armor)
		{
			armorColor = HealthBarUI.HealthColor.Heal;
		}
		else if (after.armor < before.armor)
		{
			armorColor = HealthBarUI.HealthColor.Damage;
		}

		PrimaryAbilityDisplay.AttackColor attackColor = PrimaryAbilityDisplay.AttackColor.Normal;
		// Compares total attack per turn. Going from 5x2=10 to 4x3=12 gives Increase even though
		// each single hit is weaker.
		var totalAttackBefore = before.attack * before.numAttacks;
		var totalAttackAfter = after.attack * after.numAttacks;
		if (totalAttackAfter > totalAttackBefore)
		{
			attackColor = PrimaryAbilityDisplay.AttackColor.Increase;
		}
		else if (totalAttackAfter < totalAttackBefore)
		{
			attackColor = PrimaryAbilityDisplay.AttackColor.Decrease;
		}

		// The bars are unlocked so the new values can be written, then locked again while the
		// preview is enabled. When the preview is disabled, they are left modifiable.
		healthBarUI.SetModifiable(true);
		healthBarUI.SetShowMaxHp(showMaxHp);
		// Armor is shown if it is nonzero either before or after.
		healthBarUI.SetHealth(after.hp, after.armor, after.maxHp, before.armor != 0 || after.armor != 0);
		healthBarUI.SetCurrentHealthColor(healthColor, armorColor);

		healthBarUI.SetModifiable(!setEnabled);

		primaryAbilityDisplay.SetModifiable(true);
		primaryAbilityDisplay.SetShowMaxAttack(false);
		// Attack availability comes from the before stats; the numbers and color come from the
		// after stats.
		primaryAbilityDisplay.Set(before.canAttack, after.attack, after.numAttacks, after.unmodifiedAttack, attackColor);
		primaryAbilityDisplay.SetModifiable(!setEnabled);

		// A bump of 0 hides the ascend/descend preview, which is what happens when the preview is
		// disabled.
		charUI.ToggleAscendDescendPreview(setEnabled ? after.bumpAmount : 0);

		charUI.ToggleCharacterHover(showMaxHp, this);
	}

	//wait a bit then bring back to life w/ one hp, bop
	public IEnumerator ReviveFromUndyingStatus(CardState damageSourceCard = null, CharacterState attacker = null)
	{
		// The unit returns at 1 hp and loses one undying stack, and its dying and sacrifice flags
		// are cleared before any trigger runs.
		SetHealth(1, GetMaxHP());
		RemoveStatusEffect("undying", 1, true);
		PrimaryStateInformation.hasFinishedDying = false;
		PrimaryStateInformation.isSacrifice = false;

		float hitReactTime = ActiveTiming.HitReactTime;
		float hitReactBackTimePct = GetBalanceData().GetCharacterAnimationData().hitReactBackTimePct;
		float hitReactBackDist = GetBalanceData().GetCharacterAnimationData().hitReactBackDist;
		DoMovementHitReact(hitReactTime, hitReactBackTimePct, hitReactBackDist, null);
		// Waits half the hit-react time so the revive effects start partway through the knockback.
		yield return CoreUtil.WaitForSecondsOrBreak(hitReactTime * 0.5f);

		//apply the harvest triggers first
		yield return ApplyHarvestTriggers(GetSpawnPoint());
		
		CombatManager combatManager = this.allGameManagers.GetCoreManagers().GetCombatManager();
		// OnReanimated and OnDeath are queued only after the harvest triggers have run.
		combatManager.QueueTrigger(this, CharacterTriggerData.Trigger.OnReanimated, null,  true, canFireTriggers: true);

		var fireTrigData = new FireTriggersData();
		fireTrigData.paramInt = 1;
		combatManager.QueueTrigger(this, CharacterTriggerData.Trigger.OnDeath, null, true, canFireTriggers: true, fireTriggersData: fireTrigData);

		// same as trigger block in damage
		yield return roomManager.UpdateTrainRoomAttachments();
		RefreshStatsVisibility();
		UpdateCharacterStateUI();		
		
		CharacterDeathParams deathParams = new CharacterDeathParams{ deadCharacter = this, attackingCharacter = attacker, attackingCard = damageSourceCard, coreGameManagers = this.allGameManagers.GetCoreManagers(), popupNotificationManager = popupNotificationManager};
		yield return PrimaryStateInformation.deathSignal.Invoke(deathParams);
		saveManager.IncrementTrackedValueForUnlocks(MetagameSaveData.TrackedValue.UnitsResurrectedAfterCrewUnlocked, 1);
		var timeForBackgroundFadeOut = ActiveTiming.BackgroundFadeTime;
		MovementDoneToken token = DoMovementBackgroundOut(timeForBackgroundFadeOut);
		// If DoMovementBackgroundOut returns a null token, IsDone is already true and the wait
		// ends at once.
		yield return new WaitUntil(() => token.IsDone());
	}

	/// <summary>
	/// The destroyed state may only move forward; a value equal to or below the current one trips
	/// the assert. The UI is updated before the new value is stored.
	/// </summary>
	public void SetDestroyedState(DestroyedState destroyedState)
	{
		Log.Assert(destroyedState > this.destroyedState, LogGroups.Engine, "Error: CharacterState.SetDestroyedState: {0}: Current destroyed state {1}, New destroyed state {2}", this, this.destroyedState, destroyedState);

		Log.Assert(SpawnedInPreviewMode || !PreviewMode, LogGroups.Engine, "Error: CharacterState.SetDestroyedState: {0}: called in preview mode", this);
		Log.Info(LogGroups.Engine, "CharacterState.SetDestroyedState: {0}: Current destroyed state {1}, New destroyed state {2}, Coroutine stack: [{3}]", this, this.destroyedState, destroyedState, CoroutineController.CurrentExecuting?.PrintStack());
		charUI.SetDestroyedState(destroyedState);

		this.destroyedState = destroyedState;
	}

	/// <summary>
	/// Returns the previous setting so the caller can put it back afterward.
	/// </summary>
	public bool SetAllowDestroyedAccess(bool allow)
	{
		var old = allowDestroyedAccess;
		charUI.SetAllowDestroyedAccess(allow);
		allowDestroyedAccess = allow;
		return old;
	}

	/// <summary>
	/// For the true final boss, only the Destroyed state logs. In the InRemoveList state, access is
	/// tolerated while allowDestroyedAccess is set, but any later state always logs. Production
	/// builds log an error; other builds log an assert.
	/// </summary>
	public void AssertNotDestroyed(DestroyedState destroyedStateNotAllowed = DestroyedState.InRemoveList)
	{
		if (isTrueFinalBoss)
		{
			destroyedStateNotAllowed = DestroyedState.Destroyed;
		}

		if (destroyedState >= destroyedStateNotAllowed)
		{
			if (destroyedState != DestroyedState.InRemoveList || !allowDestroyedAccess)
			{
				Log.LogAType(CoreUtil.IsProductionBuild() ? LansaLix.Logging.LogType.Error : LansaLix.Logging.LogType.Assert, 
					LogGroups.Engine, "Error: CharacterState.AssertNotDestroyed: [DDI] {0}: destroyed state {1}, Coroutine stack: [{2}]",
					debugName, destroyedState, CoroutineController.CurrentExecuting?.PrintStack());
			}
		}
	}

	//returns the mask that this character has for the passed in moon phase
	public PlayerManager.MoonPhase GetMoonPhaseMask() => PrimaryStateInformation.moonPhaseMask;

	/// <summary>
	/// Drains every pending value from the player manager. A value equal to or above the number of
	/// MoonPhase names is logged and skipped; the rest are ORed into the mask. The UI refreshes
	/// only if something was merged, and the coroutine ends without yielding.
	/// </summary>
	public IEnumerator UpdateMoonPhaseUnderstanding()
	{
		//get our moon phase buff
		IntReference statusEffectType;

		bool needsUpdate = false;
		while (allGameManagers.GetPlayerManager().TryPopupMoonPhaseMask(out statusEffectType))
		{
			if (statusEffectType.Value >= Enum.GetNames(typeof(PlayerManager.MoonPhase)).Length)
			{
				Log.Error(LogGroups.Engine, "CharacterState.UpdateMoonPhaseUnderstanding: error encountered when trying to convert int value to moon type");
				continue;
			}

			// OR only adds bits and never removes them; ResetMoonPhaseUnderstanding is what clears
			// the mask.
			PrimaryStateInformation.moonPhaseMask |= (PlayerManager.MoonPhase)statusEffectType.Value;
			needsUpdate = true;
		}

		if (needsUpdate)
		{
			charUI.ApplyStateToUI(this, popupNotificationManager);
		}
		yield break;
	}

	/// <summary>
	/// Clears the mask first, so afterward it holds only the values popped by this call.
	/// </summary>
	public IEnumerator ResetMoonPhaseUnderstanding()
	{
		PrimaryStateInformation.moonPhaseMask = PlayerManager.MoonPhase.None;
		yield return UpdateMoonPhaseUnderstanding();
	}

	/// <summary>
	/// Unlocks whichever of the two displays exists and skips any that is missing.
	/// </summary>
	private void SetBarsModifiable()
	{
		CharacterUI charUI = GetCharacterUI();
		if (charUI == null) { return; }

		PrimaryAbilityDisplay primaryAbilityDisplay = charUI.GetPrimaryAbilityDisplay();
		if (primaryAbilityDisplay != null)
		{
			primaryAbilityDisplay.SetModifiable(true);
		}

		HealthBarUI healthBarUI = charUI.GetHealthBarUI();
		if (healthBarUI != null)
		{
			healthBarUI.SetModifiable(true);
		}
	}

	/// <summary>
	/// Lets every enchant effect on this character's triggers get ready for preview; the as-cast
	/// yields null for other effects, so they are skipped.
	/// </summary>
	private void PrepareEnchantmentsForPreview()
	{
		foreach (CharacterTriggerState trigger in triggers)
		{
			foreach(var cardEffectState in trigger.GetEffects())
			{
				var enchantCardEffect = cardEffectState.GetCardEffect() as ICardEffectEnchant;
				enchantCardEffect?.PrepareForPreview();
			}
		}
	}

	/// <summary>
	/// Removes the "(Clone)" suffix Unity adds to instantiated object names and appends CheatId in
	/// brackets.
	/// </summary>
	public override string ToString()
	{
		return $"{name.Replace("(Clone)", "")} [{CheatId}]";
	}
}
