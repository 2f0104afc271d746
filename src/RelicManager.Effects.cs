/*
 * Gathers the relics in play and runs their effects at each point of the game. Every entry point
 * rebuilds the list of current relics: the run's relics plus, in battle, the cached enemy sins. It
 * then picks the effects of one interface, filters them by preview mode and conditions, and
 * applies them. Coroutine timings pause before and after each effect and then report it through
 * NotifyRelicTriggered, which dispatches RelicTriggered and calls every registered
 * IRelicNotifications. Manager references arrive through the dependency injector as providers
 * appear and are dropped when they go. Value queries fold the effects into one number by summing,
 * multiplying or chaining them in relic order, and first-match queries stop at the first relic
 * that answers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LansaLix;
using LansaLix.Logging;
using UnityEngine;

/// <summary>
/// The relics in play (SaveManager.GetAllRelics) and the entry points through which the game calls
/// their effects, each through the interface of its timing.
/// </summary>
public sealed partial class RelicManager
{
	private AllGameManagers allGameManagers;
	private SaveManager saveManager;
	private CombatManager combatManager;
	private RoomManager roomManager;
	private ScreenManager screenManager;
	private CardManager cardManager;
	/// <summary>
	/// True by default and after ResetRelicCounters; the pre-discard effects overwrite it at each
	/// end of turn, and GetShouldDiscardHand reports it.
	/// </summary>
	private bool shouldDiscardHand = true;
	/// <summary>
	/// The current battle's enemy and trial-sin relics, kept between calls so their RelicState
	/// objects and any state they hold survive while the battle lasts; battleSinsScenario and
	/// battleTrialSin are the key that decides when to rebuild it.
	/// </summary>
	private readonly List<RelicState> battleSins = new List<RelicState>();
	private ScenarioData battleSinsScenario;
	private RelicData battleTrialSin;

	/// <summary>
	/// Read from the save manager at every pause, so the pre-fire and post-fire delays follow
	/// whichever timing is active at that moment.
	/// </summary>
	private BalanceData.TimingData ActiveTiming => saveManager.GetActiveTiming();

	private void Start()
	{
		// The shared effect parameters point back here before any effect can run and before the
		// manager is offered to others.
		relicEffectParams.relicManager = this;
		RelicAdded.AddListener(OnRelicAdded);
		DepInjector.AddProvider(this);
	}

	private void OnDestroy()
	{
		// Mirrors Start, so a destroyed manager gets no more relic-added events and is no longer
		// offered as a provider.
		RelicAdded.RemoveListener(OnRelicAdded);
		DepInjector.Remove<RelicManager>(this);
	}

	public void NewProviderAvailable(IProvider newProvider)
	{
		DepInjector.MapProvider(newProvider, ref allGameManagers);
		DepInjector.MapProvider(newProvider, ref playerManager);
		DepInjector.MapProvider(newProvider, ref cardStatistics);
		// The phase listener is attached only when the combat manager is actually mapped, which
		// pairs it with the removal in ProviderRemoved.
		if (DepInjector.MapProvider(newProvider, ref combatManager))
		{
			combatManager.combatPhaseSignal.AddListener(HandleCombatPhase);
		}
		DepInjector.MapProvider(newProvider, ref roomManager);
		DepInjector.MapProvider(newProvider, ref cardManager);
		// The save and screen managers are also copied into the shared effect parameters, which
		// effects read instead of this manager's fields.
		if (DepInjector.MapProvider(newProvider, ref saveManager))
		{
			relicEffectParams.saveManager = saveManager;
		}
		if (DepInjector.MapProvider(newProvider, ref screenManager))
		{
			relicEffectParams.screenManager = screenManager;
		}
		// A provider that implements IRelicNotifications is registered once, even if it is
		// announced again.
		if (newProvider is IRelicNotifications notifications && !relicNotifications.Contains(notifications))
		{
			relicNotifications.Add(notifications);
		}
	}

	public void NewProviderFullyInstalled(IProvider newProvider)
	{
	}

	public void ProviderRemoved(IProvider removeProvider)
	{
		DepInjector.UnmapProvider(removeProvider, ref allGameManagers);
		DepInjector.UnmapProvider(removeProvider, ref playerManager);
		DepInjector.UnmapProvider(removeProvider, ref cardStatistics);
		// The listener is detached before the reference is unmapped, and only when the removed
		// provider is the one tracked here.
		if (removeProvider is CombatManager removedCombatManager && removedCombatManager == combatManager)
		{
			combatManager.combatPhaseSignal.RemoveListener(HandleCombatPhase);
		}
		DepInjector.UnmapProvider(removeProvider, ref combatManager);
		DepInjector.UnmapProvider(removeProvider, ref roomManager);
		DepInjector.UnmapProvider(removeProvider, ref cardManager);
		if (DepInjector.UnmapProvider(removeProvider, ref saveManager))
		{
			relicEffectParams.saveManager = null;
		}
		if (DepInjector.UnmapProvider(removeProvider, ref screenManager))
		{
			relicEffectParams.screenManager = null;
		}
		// Dropped from the listeners that NotifyRelicTriggered calls.
		if (removeProvider is IRelicNotifications notifications)
		{
			relicNotifications.Remove(notifications);
		}
	}

	#region Relics

	/// <summary>
	/// Fills relics with the relics in play: the run's, and in battle the sins the enemy brings.
	/// </summary>
	private void GetCurrentRelics(List<RelicState> relics)
	{
		// Cleared first, so a pooled list arriving with stale entries still yields only current
		// relics; without a save manager it stays empty and the entry points find no effects.
		relics.Clear();
		if (saveManager == null)
		{
			return;
		}
		// Run relics come first, so every effect of a run relic acts before the effects of the
		// battle sins.
		relics.AddRange(saveManager.GetAllRelics());
		// Sins count only while in battle; outside a battle the cached sins are left as they are.
		if (saveManager.IsInBattle())
		{
			relics.AddRange(GetBattleSins());
		}
	}

	/// <summary>
	/// The current battle's enemy relics and the trial's sin, made again when either changes.
	/// </summary>
	private List<RelicState> GetBattleSins()
	{
		ScenarioData scenario = saveManager.GetCurrentScenarioData();
		RelicData trialSin = saveManager.GetTrialSin();
		// Compared by reference. Moving to a new scenario or changing the trial sin rebuilds the
		// list with fresh RelicState objects, while repeated calls within the same battle return
		// the same ones.
		if (scenario != battleSinsScenario || trialSin != battleTrialSin)
		{
			battleSinsScenario = scenario;
			battleTrialSin = trialSin;
			battleSins.Clear();
			// A null scenario still allows the trial sin on its own.
			if (scenario != null)
			{
				foreach (RelicData sin in scenario.GetEnemyRelicData())
				{
					battleSins.Add(new RelicState(sin));
				}
			}
			if (trialSin != null)
			{
				battleSins.Add(new RelicState(trialSin));
			}
		}
		return battleSins;
	}

	private bool CanApply(IRelicEffect effect)
	{
		// An effect passes when preview mode is off, no save manager is mapped, or the effect
		// allows preview, and its conditions also hold for the current card statistics.
		return (effect.CanApplyInPreviewMode || saveManager == null || !saveManager.PreviewMode) && effect.AreConditionsTrue(cardStatistics);
	}

	/// <summary>
	/// Null while no AllGameManagers is mapped, and effects then receive that null.
	/// </summary>
	private ICoreGameManagers CoreManagers => allGameManagers != null ? allGameManagers.GetCoreManagers() : null;

	/// <summary>
	/// Adds every effect of type T of the relics in play to effects, and returns it.
	/// </summary>
	public List<T> GetRelicEffects<T>(List<T> effects)
	{
		// The pooled list is given back when the using block ends, so the relics are only read
		// inside it.
		using (GenericPools.GetList<RelicState>(out List<RelicState> relics))
		{
			GetCurrentRelics(relics);
			foreach (RelicState relic in relics)
			{
				// Effects are appended in relic order, run relics first and battle sins last; no
				// preview or condition check is made here.
				effects.AddRange(relic.GetEffectsOfType<T>());
			}
		}
		return effects;
	}

	public T GetRelicEffect<T>() where T : class
	{
		// Null when no relic has an effect of type T.
		TryGetRelicEffect(out T effect);
		return effect;
	}

	public bool TryGetRelicEffect<T>(out T effect) where T : class
	{
		using (GenericPools.GetList<T>(out List<T> effects))
		{
			GetRelicEffects(effects);
			// Takes the first match in relic order, so when two relics share the effect type, the
			// run relic wins over a battle sin.
			effect = effects.Count > 0 ? effects[0] : null;
		}
		return effect != null;
	}

	public void NotifyRelicTriggered(RelicState relicState, IRelicEffect relicEffect)
	{
		RelicTriggered.Dispatch(relicState, relicEffect);
		// Iterates a copy, so a listener may register or unregister during its callback without
		// breaking the loop.
		foreach (IRelicNotifications notifications in relicNotifications.ToArray())
		{
			notifications.RelicTriggeredNotification(relicState, relicEffect);
		}
	}

	/// <summary>
	/// Queues an effect that has something to show once the screen allows it.
	/// </summary>
	public void AddPendingNotification(IRelicEffect relicEffect)
	{
		// Queued in arrival order; ResetRelicCounters empties the queue.
		pendingRelicNotifications.Enqueue(relicEffect);
	}

	public void ShowRelicActivatedInScreenCenter(string relicDataId)
	{
		using (GenericPools.GetList<RelicState>(out List<RelicState> relics))
		{
			GetCurrentRelics(relics);
			// Only the first relic with that id is reported, with its first effect; a relic that
			// has no effects shows nothing.
			RelicState relic = relics.Find(relicState => relicState.GetRelicDataID() == relicDataId);
			if (relic != null && relic.GetEffects().Count > 0)
			{
				NotifyRelicTriggered(relic, relic.GetEffects()[0]);
			}
		}
	}

	/// <summary>
	/// A new relic's acquire effects run once; a relic announced again (after a load) keeps its state.
	/// </summary>
	private void OnRelicAdded(IReadOnlyList<RelicState> allRelics, RelicState relicState, Team.Type team, bool newlyAcquired)
	{
		// A load announces relics again with newlyAcquired false, and the stored flag stops a
		// second run for a relic already handled.
		if (!newlyAcquired || relicState.GetAcquireTriggered())
		{
			return;
		}
		// Set before the effects run, so a nested announcement of the same relic caused by one of
		// its effects returns early.
		relicState.SetAcquireTriggered(true);
		foreach (IRelicAcquireRelicEffect effect in relicState.GetEffectsOfType<IRelicAcquireRelicEffect>())
		{
			// Each acquire effect of the relic runs once, with the shared parameters, in the
			// relic's effect order.
			effect.OnRelicAcquired(relicEffectParams);
		}
	}

	/// <summary>
	/// Forgets the per-run counts that the relics set up, before the relics are announced again.
	/// </summary>
	public void ResetRelicCounters()
	{
		// Cleared so counts from the previous run don't add to those the relics register again.
		triggerFireCountModifiers.Clear();
		excludedCardTriggersFromCountModifiers.Clear();
		pendingRelicNotifications.Clear();
		shouldDiscardHand = true;
	}

	#endregion

	#region Notifications

	/// <summary>
	/// Card modifiers reach new cards as they are added (CardManager), so a deck change asks nothing more.
	/// </summary>
	public void DeckChangedNotification(List<CardState> deck, int visibleDeckCount)
	{
	}

	public IEnumerator CharacterAdded(CharacterState character, CardState fromCard)
	{
		// The two-argument form only runs the spawn room-change effects and never the stat
		// adjustments.
		yield return OnCharacterRoomChanged(character, CharacterTriggerData.Trigger.OnSpawn);
	}

	/// <summary>
	/// Gives a spawned unit the stat changes of the relics in play (covenants and sins raise enemy
	/// stats); with applyStatAdjustments false it only runs the room-change effects.
	/// </summary>
	public IEnumerator CharacterAdded(CharacterState character, CardState fromCard, bool applyStatAdjustments)
	{
		// A null unit yields nothing.
		if (character == null)
		{
			yield break;
		}
		if (applyStatAdjustments)
		{
			using (GenericPools.GetList<RelicState>(out List<RelicState> relics))
			{
				GetCurrentRelics(relics);
				foreach (RelicState relic in relics)
				{
					foreach (ICharacterStatAdjustmentRelicEffect effect in relic.GetEffectsOfType<ICharacterStatAdjustmentRelicEffect>())
					{
						// Each effect reads the unit's source data and team; a zero attack or
						// health part is skipped, so a zero adjustment neither buffs nor shows.
						CharacterStatAdjustment adjustment = effect.GetStatAdjustment(character.GetSourceCharacterData(), character.GetTeamType(), this);
						if (adjustment.attack != 0)
						{
							// Attack is buffed at once; the health buff is a coroutine and is
							// awaited before the next effect.
							character.BuffDamage(adjustment.attack, relic);
						}
						if (adjustment.health != 0)
						{
							yield return character.BuffMaxHP(adjustment.health, false, relic);
						}
					}
				}
			}
		}
		else
		{
			// With adjustments off, the unit still gets the spawn room-change effects.
			yield return OnCharacterRoomChanged(character, CharacterTriggerData.Trigger.OnSpawn);
		}
	}

	public IEnumerator CharacterRemoved(CharacterState character, SpawnPoint usedPoint)
	{
		yield break;
	}

	public void CharacterSpawnPointChanged(CharacterState character, SpawnPoint prev, SpawnPoint current)
	{
	}

	public void CharacterStatusEffectApplied(CharacterState character, StatusEffectState statusEffect, bool spawnEffect)
	{
	}

	public IEnumerator NoMoreHeroes()
	{
		yield break;
	}

	#endregion

	#region Timings

	/// <summary>
	/// Runs the relic effects of the turn-phase timing T (test, pause, apply, pause).
	/// </summary>
	public IEnumerator ApplyTimingRelicEffects<T>() where T : class, ITurnPhaseTimingRelicEffect
	{
		// The pooled relic list stays rented across the pauses until the coroutine finishes.
		using (GenericPools.GetList<RelicState>(out List<RelicState> relics))
		{
			GetCurrentRelics(relics);
			foreach (RelicState relic in relics)
			{
				// During the placement phase, relics flagged as disallowed there are skipped
				// entirely; with no combat manager the flag is ignored.
				if (relic.DisallowedInPlacementPhase && combatManager != null && combatManager.IsPlacementPhase)
				{
					continue;
				}
				foreach (T effect in relic.GetEffectsOfType<T>())
				{
					// CanApply runs first, so an effect that fails preview or conditions is never
					// asked to test the timing.
					if (CanApply(effect) && effect.TestEffectTurnPhaseTiming(relicEffectParams, CoreManagers))
					{
						// Each firing pauses before and after its effect and notifies only once
						// the effect has finished, so effects fire one after another and never
						// overlap.
						yield return CoreUtil.WaitForSecondsOrBreak(ActiveTiming.RelicEffectPreFire);
						yield return effect.ApplyEffectTurnPhaseTiming(relicEffectParams, CoreManagers);
						yield return CoreUtil.WaitForSecondsOrBreak(ActiveTiming.RelicEffectPostFire);
						NotifyRelicTriggered(relic, effect);
					}
				}
			}
		}
	}

	public IEnumerator ApplyStartOfBattleRelicEffects()
	{
		yield return WaitForStartOfBattleRelics();
	}

	public IEnumerator ApplyOnTurnStartRelicEffects()
	{
		yield return WaitForStartOfTurnRelics();
	}

	public IEnumerator ApplyPreOpeningDrawRelicEffects()
	{
		yield return OnPreOpeningDraw();
	}

	public IEnumerator ApplyPostOpeningDrawRelicEffects()
	{
		yield return OnPostOpeningDraw();
	}

	public IEnumerator ApplyEndOfCombatRelicEffects()
	{
		yield return OnEndOfTurnPhaseTriggered();
	}

	/// <summary>
	/// When a battle ends, its scenario goes to the end-of-battle effects.
	/// </summary>
	private void HandleCombatPhase(CombatManager.Phase phase)
	{
		// Only the end-of-combat phase matters; other phases return at once.
		if (phase != CombatManager.Phase.EndOfCombat)
		{
			return;
		}
		// Read when the phase signal arrives; the effects then run synchronously, without pauses
		// or notification.
		ScenarioData completedScenario = saveManager.GetCurrentScenarioData();
		foreach ((RelicState relic, ITurnPhaseEndOfBattleRelicEffect effect) in GetApplicable<ITurnPhaseEndOfBattleRelicEffect>())
		{
			effect.ApplyEffectEndOfBattle(completedScenario, relicEffectParams, CoreManagers);
		}
	}

	public IEnumerator ApplyAdjustedGoldRelicEffects()
	{
		yield return OnModifyGoldTriggered();
	}

	public IEnumerator ApplyCardPlayedRelicEffects(CardState cardState, int roomIndex, List<CharacterState> targets, bool fromDirectPlay)
	{
		yield return OnCardPlayed(roomIndex, cardState, targets, fromDirectPlay);
	}

	public IEnumerator ApplyCharacterTriggerRelicEffect(CharacterTriggerData.Trigger trigger, CharacterState characterState, int paramInt, int paramInt2, string paramString)
	{
		yield return OnCharacterTriggered(characterState, trigger, paramInt, paramInt2, paramString);
	}

	public IEnumerator ApplyCorruptionAddedRelicEffects(int roomIndex)
	{
		yield return OnCorruptionAdded(roomIndex);
	}

	public IEnumerator ApplyEndOfTurnRelicEffects(RoomState room)
	{
		// One parameter object, carrying the room, is shared by every end-of-turn effect of this
		// call.
		EndOfTurnRelicEffectParams effectParams = new EndOfTurnRelicEffectParams(relicEffectParams)
		{
			roomState = room
		};
		using (GenericPools.GetList<RelicState>(out List<RelicState> relics))
		{
			GetCurrentRelics(relics);
			foreach (RelicState relic in relics)
			{
				foreach (ITurnPhaseEndOfTurnRelicEffect effect in relic.GetEffectsOfType<ITurnPhaseEndOfTurnRelicEffect>())
				{
					if (CanApply(effect) && effect.TestEffectEndOfTurn(effectParams, CoreManagers))
					{
						yield return CoreUtil.WaitForSecondsOrBreak(ActiveTiming.RelicEffectPreFire);
						yield return effect.ApplyEffectEndOfTurn(effectParams, CoreManagers);
						yield return CoreUtil.WaitForSecondsOrBreak(ActiveTiming.RelicEffectPostFire);
						NotifyRelicTriggered(relic, effect);
					}
				}
			}
		}
	}

	/// <summary>
	/// Before the hand is discarded at the end of the turn; an effect may keep the hand
	/// (GetShouldDiscardHand).
	/// </summary>
	public IEnumerator ApplyEndOfTurnPreDiscardRelicEffects()
	{
		EndTurnPreHandDiscardRelicEffectParams effectParams = new EndTurnPreHandDiscardRelicEffectParams(relicEffectParams);
		using (GenericPools.GetList<RelicState>(out List<RelicState> relics))
		{
			GetCurrentRelics(relics);
			foreach (RelicState relic in relics)
			{
				foreach (ITurnPhaseEndTurnPreHandDiscardRelicEffect effect in relic.GetEffectsOfType<ITurnPhaseEndTurnPreHandDiscardRelicEffect>())
				{
					if (CanApply(effect) && effect.TestEffect(effectParams, CoreManagers))
					{
						// Unlike the other end-of-turn effects, these run without pauses.
						yield return effect.ApplyEffect(effectParams, CoreManagers);
						NotifyRelicTriggered(relic, effect);
					}
				}
			}
		}
		// Taken from the shared parameters after all effects have run, so whichever effect set
		// outDiscardHand last decides.
		shouldDiscardHand = effectParams.outDiscardHand;
	}

	public bool GetShouldDiscardHand()
	{
		return shouldDiscardHand;
	}

	/// <summary>
	/// Effects that change the run when it starts: starting deck purges, start-of-run cards and
	/// the cards they showcase.
	/// </summary>
	public void ApplyStartOfRunRelicEffects(ref List<CardData> startOfRunShowcaseCards, ref List<SaveManager.StartOfRunReward> startOfRunRewards)
	{
		using (GenericPools.GetList<RelicState>(out List<RelicState> relics))
		{
			GetCurrentRelics(relics);
			foreach (RelicState relic in relics)
			{
				// For each relic, deck purges run before that relic's start-of-run effects; purges
				// check neither preview mode nor conditions.
				foreach (IPurgeDeckRelicEffect effect in relic.GetEffectsOfType<IPurgeDeckRelicEffect>())
				{
					effect.PurgeStarterDeck(relicEffectParams);
				}
				foreach (ITurnPhaseStartOfRunRelicEffect effect in relic.GetEffectsOfType<ITurnPhaseStartOfRunRelicEffect>())
				{
					// Start-of-run effects check conditions but not preview mode.
					if (!effect.AreConditionsTrue(cardStatistics))
					{
						continue;
					}
					effect.ApplyEffect(relicEffectParams);
					// Only card-set effects add to the showcase list, which is passed by reference
					// and filled in place.
					if (effect is RelicEffectAddCardSetStartOfRun cardSetEffect)
					{
						cardSetEffect.CopyStartOfRunShowcaseCards(ref startOfRunShowcaseCards);
					}
				}
			}
		}
	}

	public IEnumerator ApplyMoonPhaseChangedRelicEffects()
	{
		// Moon phase changes reuse the generic turn-phase path, with its pauses and notification.
		yield return ApplyTimingRelicEffects<IMoonPhaseChangedRelicEffect>();
	}

	#endregion

	#region Cards

	public void ApplyCardStateModifiers(List<CardState> cards)
	{
		// Each card is modified without notification.
		foreach (CardState cardState in cards)
		{
			ApplyCardStateModifiers(cardState);
		}
	}

	/// <summary>
	/// Lets the card modifier effects change a card; notify reports the relics that changed it.
	/// </summary>
	public void ApplyCardStateModifiers(CardState cardState, bool notify = false)
	{
		// A null card is ignored.
		if (cardState == null)
		{
			return;
		}
		using (GenericPools.GetList<RelicState>(out List<RelicState> relics))
		{
			GetCurrentRelics(relics);
			foreach (RelicState relic in relics)
			{
				foreach (ICardModifierRelicEffect effect in relic.GetEffectsOfType<ICardModifierRelicEffect>())
				{
					// notify is tested last, so every modifier is applied whatever notify is, and
					// a relic is reported only when its effect says it changed the card.
					if (CanApply(effect) && effect.ApplyCardStateModifiers(cardState, this, saveManager, cardManager) && notify)
					{
						NotifyRelicTriggered(relic, effect);
					}
				}
			}
		}
	}

	public void ApplyCardDrawnRelicEffects(CardState cardState)
	{
		// The parameters carry the drawn card and the card statistics to each draw effect.
		CardDrawnRelicEffectParams effectParams = new CardDrawnRelicEffectParams(relicEffectParams)
		{
			cardState = cardState,
			cardStatistics = cardStatistics
		};
		using (GenericPools.GetList<RelicState>(out List<RelicState> relics))
		{
			GetCurrentRelics(relics);
			foreach (RelicState relic in relics)
			{
				foreach (ICardDrawnRelicEffect effect in relic.GetEffectsOfType<ICardDrawnRelicEffect>())
				{
					// Reported only when the effect says it applied.
					if (CanApply(effect) && effect.ApplyEffectOnCardDrawn(effectParams, CoreManagers))
					{
						NotifyRelicTriggered(relic, effect);
					}
				}
			}
		}
	}

	public void ApplyCardAddedToHandRelicEffects(CardState cardState)
	{
		CardAddedToHandRelicEffectParams effectParams = new CardAddedToHandRelicEffectParams(relicEffectParams)
		{
			cardState = cardState
		};
		// GetApplicable has already checked preview mode and conditions, so each effect only
		// decides whether it applies.
		foreach ((RelicState relic, ICardAddedToHandRelicEffect effect) in GetApplicable<ICardAddedToHandRelicEffect>())
		{
			if (effect.ApplyEffectOnCardAddedToHand(effectParams, CoreManagers))
			{
				NotifyRelicTriggered(relic, effect);
			}
		}
	}

	/// <summary>
	/// While a card is selected: the place it is aimed at, null when none.
	/// </summary>
	public void ApplySelectedCardUpdateRelicEffects(CardState selectedCardState, SpawnPoint focusSpawnPoint)
	{
		// Runs on every selection update, so nothing is notified; each effect tests first and
		// applies only when the test passes.
		foreach ((RelicState _, ISelectedCardUpdateRelicEffect effect) in GetApplicable<ISelectedCardUpdateRelicEffect>())
		{
			if (effect.TestEffectSelectedCardUpdate(relicEffectParams, selectedCardState, CoreManagers))
			{
				effect.ApplyEffectSelectedCardUpdate(relicEffectParams, selectedCardState, focusSpawnPoint, CoreManagers);
			}
		}
	}

	public void ApplyOnCardTraitAddedRelicEffects(CardState cardState, CardTraitData cardTraitData)
	{
		OnCardTraitAddedRelicEffectParams effectParams = new OnCardTraitAddedRelicEffectParams(relicEffectParams)
		{
			cardState = cardState,
			cardTraitData = cardTraitData
		};
		foreach ((RelicState relic, IOnCardTraitAddedRelicEffect effect) in GetApplicable<IOnCardTraitAddedRelicEffect>())
		{
			if (effect.ApplyEffectOnCardTraitAdded(effectParams, CoreManagers))
			{
				NotifyRelicTriggered(relic, effect);
			}
		}
	}

	/// <summary>
	/// Discard effects that run at once, as a played card leaves the hand; no relic has one. Those
	/// that run on every discard wait for the full discard (ApplyOnDiscardRelicEffects), after the
	/// played card's effects, which they may depend on.
	/// </summary>
	public void InstantApplyOnDiscardRandomRelicEffects(CardManager.DiscardCardParams discardCardParams)
	{
	}

	public IEnumerator ApplyOnDiscardRelicEffects(CardManager.DiscardCardParams discardCardParams)
	{
		CardDiscardedRelicEffectParams effectParams = new CardDiscardedRelicEffectParams(relicEffectParams)
		{
			discardCardParams = discardCardParams
		};
		// Conditioned discard effects pause and notify like the other timings.
		foreach ((RelicState relic, IOnDiscardRelicEffect effect) in GetApplicable<IOnDiscardRelicEffect>())
		{
			if (effect.TestEffectOnCardDiscarded(effectParams, CoreManagers))
			{
				yield return CoreUtil.WaitForSecondsOrBreak(ActiveTiming.RelicEffectPreFire);
				yield return effect.ApplyEffectOnCardDiscarded(effectParams, CoreManagers);
				yield return CoreUtil.WaitForSecondsOrBreak(ActiveTiming.RelicEffectPostFire);
				NotifyRelicTriggered(relic, effect);
			}
		}
		// The no-conditions effects are gathered with checkConditions false, still honouring
		// preview mode, and run after all the conditioned ones without pauses or notification.
		foreach ((RelicState _, IOnDiscardNoConditionsRelicEffect effect) in GetApplicable<IOnDiscardNoConditionsRelicEffect>(false))
		{
			if (effect.TestEffectOnCardDiscarded(effectParams, CoreManagers))
			{
				yield return effect.ApplyEffectOnCardDiscarded(effectParams, CoreManagers);
			}
		}
	}

	public void HandleDiscardModifierRelicEffects(CardState playedCard, CardManager.DiscardCardParams discardCardParams)
	{
		DiscardModifierRelicEffectParams effectParams = new DiscardModifierRelicEffectParams(relicEffectParams)
		{
			playedCard = playedCard,
			triggeredByCard = discardCardParams.triggeredByCard,
			triggeredCard = discardCardParams.triggeredCard
		};
		// Every effect receives the same discardCardParams, so a later effect sees what an earlier
		// one changed.
		foreach ((RelicState relic, IDiscardModifierRelicEffect effect) in GetApplicable<IDiscardModifierRelicEffect>())
		{
			if (effect.ApplyDiscardModification(effectParams, discardCardParams))
			{
				NotifyRelicTriggered(relic, effect);
			}
		}
	}

	public void ApplyOnPostDiscardRelicEffects(CardState cardState)
	{
		CardPostDiscardRelicEffectParams effectParams = new CardPostDiscardRelicEffectParams(relicEffectParams)
		{
			cardState = cardState
		};
		foreach ((RelicState relic, ICardPostDiscardRelicEffect effect) in GetApplicable<ICardPostDiscardRelicEffect>())
		{
			if (effect.ApplyEffectOnPostDiscard(effectParams, CoreManagers))
			{
				NotifyRelicTriggered(relic, effect);
			}
		}
	}

	public IEnumerator ApplyOnPurgeRelicEffectsInCombat(CardState purgedCardState, ICoreGameManagers coreGameManagers)
	{
		yield return OnCardPurged(purgedCardState, this, null);
	}

	public IEnumerator ApplyOnMonsterCardReturnedRelicEffects(CardState cardState, CardPile cardPile, CharacterState characterState)
	{
		OnMonsterCardReturnedRelicEffectParams effectParams = new OnMonsterCardReturnedRelicEffectParams(relicEffectParams)
		{
			card = cardState,
			cardPile = cardPile,
			character = characterState
		};
		// Every applicable effect runs, with no test and no notification.
		foreach ((RelicState relic, IOnMonsterCardReturnedRelicEffect effect) in GetApplicable<IOnMonsterCardReturnedRelicEffect>())
		{
			yield return effect.OnMonsterCardReturned(effectParams, CoreManagers);
		}
	}

	public bool HasPayCardCostWithoutEmberRelicEffect(CardState cardToPlay, RoomState roomState, bool isCurrentlyAffordable, ICoreGameManagers coreGameManagers)
	{
		// Shares its lookup with the apply method, so for the same state both pick the same
		// effect.
		return GetPayCardCostWithoutEmberEffect(cardToPlay, roomState, isCurrentlyAffordable, coreGameManagers, out _) != null;
	}

	public void ApplyPayCardCostWithoutEmberRelicEffect(CardState cardToPlay, RoomState roomState, bool isCurrentlyAffordable, ICoreGameManagers coreGameManagers)
	{
		IPayCardCostWithoutEmberRelicEffect effect = GetPayCardCostWithoutEmberEffect(cardToPlay, roomState, isCurrentlyAffordable, coreGameManagers, out RelicState relic);
		// Without a matching effect the card is left alone and nothing is notified.
		if (effect != null)
		{
			effect.ApplyRelicEffectPayCardCostWithoutEmber(cardToPlay, roomState, isCurrentlyAffordable, relicEffectParams, coreGameManagers);
			NotifyRelicTriggered(relic, effect);
		}
	}

	private IPayCardCostWithoutEmberRelicEffect GetPayCardCostWithoutEmberEffect(CardState cardToPlay, RoomState roomState, bool isCurrentlyAffordable, ICoreGameManagers coreGameManagers, out RelicState relicState)
	{
		// First match in relic order; later relics are never asked.
		foreach ((RelicState relic, IPayCardCostWithoutEmberRelicEffect effect) in GetApplicable<IPayCardCostWithoutEmberRelicEffect>())
		{
			if (effect.TestRelicEffectPayCardCostWithoutEmber(cardToPlay, roomState, isCurrentlyAffordable, relicEffectParams, coreGameManagers))
			{
				relicState = relic;
				return effect;
			}
		}
		relicState = null;
		return null;
	}

	/// <summary>
	/// The effects of type T of the relics in play that may apply now (preview and conditions);
	/// checkConditions false skips the relics' conditions.
	/// </summary>
	private List<(RelicState, T)> GetApplicable<T>(bool checkConditions = true) where T : IRelicEffect
	{
		// A new list rather than a pooled one, so callers can keep iterating it while effects
		// change the relics or call back into these methods.
		List<(RelicState, T)> applicable = new List<(RelicState, T)>();
		using (GenericPools.GetList<RelicState>(out List<RelicState> relics))
		{
			GetCurrentRelics(relics);
			foreach (RelicState relic in relics)
			{
				foreach (T effect in relic.GetEffectsOfType<T>())
				{
					// The same test as CanApply, with conditions optional: during preview, an
					// effect that doesn't allow preview is dropped even when checkConditions is
					// false.
					bool previewAllowed = effect.CanApplyInPreviewMode || saveManager == null || !saveManager.PreviewMode;
					if (previewAllowed && (!checkConditions || effect.AreConditionsTrue(cardStatistics)))
					{
						applicable.Add((relic, effect));
					}
				}
			}
		}
		return applicable;
	}

	#endregion

	#region Characters and status effects

	public int GetUnitSpawnCountModifiedByRelics(CharacterData characterData, int baseCount = 1, Team.Type team = Team.Type.Monsters)
	{
		int count = baseCount;
		// Spawn-count effects read the unit data and team, and the team defaults to monsters.
		foreach ((RelicState relic, IUnitSpawnCountModifierRelicEffect effect) in GetApplicable<IUnitSpawnCountModifierRelicEffect>())
		{
			count += effect.GetUnitSpawnCountModifier(characterData, team);
		}
		// Example: a base of 1 with modifiers +2 and -4 gives -1, which is clamped to 0; with no
		// relic, the base count is returned unchanged.
		return Mathf.Max(0, count);
	}

	public int GetAdditionalAttackFromRelics(CharacterState character)
	{
		int attack = 0;
		// Reads every attack effect directly, without the preview and condition filtering of
		// GetApplicable.
		foreach (IAddAttackRelicEffect effect in GetRelicEffects(new List<IAddAttackRelicEffect>()))
		{
			attack += effect.GetAdditionalAttack(character);
		}
		return attack;
	}

	public int GetMagicPowerModification()
	{
		int magicPower = 0;
		foreach ((RelicState relic, IAddMagicPowerRelicEffect effect) in GetApplicable<IAddMagicPowerRelicEffect>())
		{
			magicPower += effect.GetAdditionalMagicPowerModifier();
		}
		return magicPower;
	}

	/// <summary>
	/// The product of the magic power multipliers; 1 without any.
	/// </summary>
	public int GetRelicMagicPowerMultiplier()
	{
		// Starts at 1, so with no multiplier the magic power is unchanged.
		int multiplier = 1;
		foreach ((RelicState relic, IMultiplyMagicPowerRelicEffect effect) in GetApplicable<IMultiplyMagicPowerRelicEffect>())
		{
			// Example: multipliers 2 and 3 give 6, and a multiplier of 0 makes the product 0.
			multiplier *= effect.GetMagicPowerMultiplier();
		}
		return multiplier;
	}

	public int GetStatusEffectStacksModifiedByRelics(StatusEffectStackData statusEffect, CharacterState target = null, Type fromEffectType = null)
	{
		int count = statusEffect.count;
		foreach ((RelicState relic, IModifyStatusEffectStacksRelicEffect effect) in GetApplicable<IModifyStatusEffectStacksRelicEffect>())
		{
			// Chained: each effect gets the previous result, so with 2 stacks, an effect returning
			// 3 hands 3 to the next one.
			count = effect.GetModifiedStacks(statusEffect.statusId, count, target, fromEffectType);
		}
		return count;
	}

	public void OnStatusEffectAddedApplyMultiplier(CharacterState character, string statusId, ref int numStacks, List<IOnStatusEffectAddedRelicEffect> appliedEffects, Type fromEffectType)
	{
		// The parameters are built once and updated as effects fire, so later effects see the
		// stacks and the effect list so far.
		OnStatusEffectAddedRelicEffectParams effectParams = CreateStatusEffectAddedParams(character, statusId, numStacks, appliedEffects, fromEffectType);
		foreach ((RelicState relic, IOnStatusEffectAddedRelicEffect effect) in GetApplicable<IOnStatusEffectAddedRelicEffect>())
		{
			int multiplier = effect.GetStacksMultiplier(effectParams);
			if (multiplier != 1)
			{
				// Example: 3 stacks with multipliers 2 and 2 become 6 and then 12; a multiplier of
				// 1 leaves them as they are and isn't recorded.
				numStacks *= multiplier;
				effectParams.stacksAdded = numStacks;
				effectParams.relicEffects.Add(effect);
				NotifyRelicTriggered(relic, effect);
			}
		}
	}

	public void OnStatusEffectAddedApplyAdder(CharacterState character, string statusId, ref int numStacks, List<IOnStatusEffectAddedRelicEffect> appliedEffects, Type fromEffectType)
	{
		OnStatusEffectAddedRelicEffectParams effectParams = CreateStatusEffectAddedParams(character, statusId, numStacks, appliedEffects, fromEffectType);
		foreach ((RelicState relic, IOnStatusEffectAddedRelicEffect effect) in GetApplicable<IOnStatusEffectAddedRelicEffect>())
		{
			int added = effect.GetStacksToAdd(effectParams);
			if (added != 0)
			{
				// Example: 3 stacks with adders 2 and -1 become 5 and then 4; an adder of 0 is
				// skipped.
				numStacks += added;
				effectParams.stacksAdded = numStacks;
				effectParams.relicEffects.Add(effect);
				NotifyRelicTriggered(relic, effect);
			}
		}
	}

	private OnStatusEffectAddedRelicEffectParams CreateStatusEffectAddedParams(CharacterState character, string statusId, int numStacks, List<IOnStatusEffectAddedRelicEffect> appliedEffects, Type fromEffectType)
	{
		OnStatusEffectAddedRelicEffectParams effectParams = new OnStatusEffectAddedRelicEffectParams(relicEffectParams)
		{
			characterState = character,
			statusId = statusId,
			stacksAdded = numStacks,
			fromEffectType = fromEffectType
		};
		if (appliedEffects != null)
		{
			// Effects that already acted in an earlier pass are listed, so each effect can see
			// them.
			effectParams.relicEffects.AddRange(appliedEffects);
		}
		return effectParams;
	}

	public void ApplyStatusEffectRemoved(CharacterState character, string statusId, ref int numStacks, CharacterState.RemoveStatusEffectParams removeParams)
	{
		foreach ((RelicState relic, IStatusEffectRemovedRelicEffect effect) in GetApplicable<IStatusEffectRemovedRelicEffect>())
		{
			// Chained by ref: each effect gets the count left by the previous one.
			numStacks = effect.GetModifiedStacksToRemove(character, statusId, numStacks);
		}
	}

	/// <summary>
	/// False when a relic keeps the status effect from being removed; relicState is that relic.
	/// </summary>
	public bool GetShouldRemove(bool notifyTriggered, string statusId, CharacterState character, out RelicState relicState)
	{
		GetShouldRemoveRelicEffectParams effectParams = new GetShouldRemoveRelicEffectParams(relicEffectParams)
		{
			characterState = character,
			statusId = statusId
		};
		foreach ((RelicState relic, IShouldRemoveStatusEffectRelicEffect effect) in GetApplicable<IShouldRemoveStatusEffectRelicEffect>())
		{
			// The first relic that refuses stops the search, and later ones are not asked.
			if (!effect.GetShouldRemove(effectParams))
			{
				relicState = relic;
				if (notifyTriggered)
				{
					NotifyRelicTriggered(relic, effect);
				}
				return false;
			}
		}
		relicState = null;
		// No relic refused, so removal goes ahead.
		return true;
	}

	public int GetPyreStatusEffectCount(string statusId)
	{
		// 0 when there is no room manager, no pyre room or no pyre heart.
		CharacterState pyreHeart = roomManager != null && roomManager.GetPyreRoom() != null ? roomManager.GetPyreRoom().GetPyreHeart() : null;
		return pyreHeart != null ? pyreHeart.GetStatusEffectStacks(statusId) : 0;
	}

	public bool HasTriggerCountModifierRelicEffect(CharacterTriggerData.Trigger trigger, Team.Type team)
	{
		// True for any registered entry, even one whose modifier is 0.
		return triggerFireCountModifiers.ContainsKey(trigger);
	}

	public int GetTriggerFireCountModifier(CharacterTriggerData.Trigger trigger)
	{
		// 0 for a trigger that has no entry.
		return triggerFireCountModifiers.TryGetValue(trigger, out int modifier) ? modifier : 0;
	}

	public bool ShouldIgnoreFireCountModification(CardTriggerType cardTriggerType)
	{
		return excludedCardTriggersFromCountModifiers.Contains(cardTriggerType);
	}

	/// <summary>
	/// Revives the pyre heart with the first resurrection relic that still may; percent is the
	/// share of max health it comes back with.
	/// </summary>
	public bool TryApplyPyreHeartResurrection(out float percent)
	{
		// Conditions are skipped; only preview mode filters these effects.
		foreach ((RelicState relic, IPyreDeathResurrect effect) in GetApplicable<IPyreDeathResurrect>(false))
		{
			if (effect.IsResurrectionAllowed(saveManager))
			{
				// Marked before returning, so the same effect can refuse the next death; only one
				// relic resurrects per call.
				effect.MarkResurrected(saveManager);
				percent = effect.HealthResurrectionPercentage;
				NotifyRelicTriggered(relic, effect);
				return true;
			}
		}
		// No relic allowed it, so percent is 0.
		percent = 0f;
		return false;
	}

	#endregion

	#region Pyre and energy

	public void ApplyTowerDamageTakenRelicEffects(int damage)
	{
		// Effects receive null while AllGameManagers isn't mapped.
		IGameRunManagers gameRunManagers = allGameManagers != null ? allGameManagers.GetGameRunManagers() : null;
		foreach ((RelicState relic, ITowerDamageTakenRelicEffect effect) in GetApplicable<ITowerDamageTakenRelicEffect>())
		{
			effect.TriggerEffectOnDamage(damage, gameRunManagers);
		}
	}

	public int ApplyTowerDamageTakenModifiedRelicEffects(int damage, RelicEffectParams effectParams)
	{
		foreach ((RelicState relic, ITowerDamageTakenModifiedRelicEffect effect) in GetApplicable<ITowerDamageTakenModifiedRelicEffect>())
		{
			// Chained. Example: 10 damage halved to 5 by one effect notifies that effect, and a
			// next effect returning 5 unchanged isn't notified.
			int modified = effect.ApplyModifiedDamage(damage, effectParams, CoreManagers);
			if (modified != damage)
			{
				NotifyRelicTriggered(relic, effect);
			}
			damage = modified;
		}
		return damage;
	}

	/// <summary>
	/// Whether a relic keeps all unspent energy, so the turn starts from it rather than from the
	/// start-of-turn energy.
	/// </summary>
	public bool ShouldConserveEnergyStartOfTurn()
	{
		foreach ((RelicState relic, IConserveEnergyEndOfTurnRelicEffect effect) in GetApplicable<IConserveEnergyEndOfTurnRelicEffect>())
		{
			// A flat-amount conserve doesn't count here; only an all-energy one does.
			if (effect.GetConserveParameters().Mode == IConserveEnergyEndOfTurnRelicEffect.ConserveMode.All)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// How much of the unspent energy is lost at the end of the turn; the conserve relics keep some
	/// or all of it.
	/// </summary>
	public int GetEnergyToRemoveAtTurnEnd(int energy)
	{
		// The flat amounts of all relics add up.
		int conserved = 0;
		foreach ((RelicState relic, IConserveEnergyEndOfTurnRelicEffect effect) in GetApplicable<IConserveEnergyEndOfTurnRelicEffect>())
		{
			IConserveEnergyEndOfTurnRelicEffect.ConserveParamaters parameters = effect.GetConserveParameters();
			if (parameters.Mode == IConserveEnergyEndOfTurnRelicEffect.ConserveMode.All)
			{
				// Any all-energy conserve means nothing is lost, whatever flat amounts came before
				// it.
				return 0;
			}
			if (parameters.Mode == IConserveEnergyEndOfTurnRelicEffect.ConserveMode.FlatAmount)
			{
				conserved += parameters.Amount ?? 0;
			}
		}
		// Example: 5 energy with flat amounts 2 and 1 conserves 3 and removes 2; 2 energy with 3
		// conserved removes 0, not -1. A null amount adds nothing.
		return Mathf.Max(0, energy - conserved);
	}

	public int GetEnergyPerTurnModification()
	{
		int energy = 0;
		foreach ((RelicState relic, IEnergyPerTurnRelicEffect effect) in GetApplicable<IEnergyPerTurnRelicEffect>())
		{
			// Summed without clamping, so the result may be negative.
			energy += effect.GetEnergyPerTurnModification();
		}
		return energy;
	}

	public bool GetShouldAddAlliedChampionCardToStartingDeck()
	{
		// One applicable effect from any relic is enough.
		return GetApplicable<IAddAlliedChampionRelicEffect>().Count > 0;
	}

	#endregion
}
