/*
 * Runs relic effects at fixed points of a battle and around card purges, as Unity-style
 * coroutines. Every method fills a pooled list with the current relics, walks each relic's
 * effects, and keeps only effects that implement the interface for that moment. An effect runs
 * only if preview mode allows it, its conditions on the card statistics hold, and (where present)
 * its Test check passes. Each effect is yielded as a nested enumerator, so relics resolve one
 * after another in list order, and no effect starts before the previous one finishes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public sealed partial class RelicManager : MonoBehaviour, ICharacterNotifications, IDeckNotifications, IProvider, IClient
{
	/// <summary>
	/// Gives every purge-reacting relic effect a chance to respond to the purged card. The caller's
	/// relicManager is handed to each effect unchanged, separately from this instance.
	/// </summary>
	public IEnumerator OnCardPurged(CardState purgedCardState, RelicManager relicManager, Action onComplete)
	{
		// A purge-specific parameter object is built from the shared relicEffectParams, and the
		// purged card is added to it. The same object is reused for every effect in the loop.
		CardPurgedRelicEffectParams purgeParams = new CardPurgedRelicEffectParams(this.relicEffectParams);
		purgeParams.purgedCardState = purgedCardState;
		List<RelicState> relicStates;
		// The list comes from a generic pool and goes back when this using block ends. The
		// coroutine holds it across every yield until the loop finishes.
		using (LansaLix.UsingGenericPoolObject<List<RelicState>> relicPool = LansaLix.GenericPools.GetList<RelicState>(out relicStates))
		{
			// Relics are enumerated from this filled list rather than from the manager's own
			// storage.
			this.GetCurrentRelics(relicStates);
			using (List<RelicState>.Enumerator enumerator = relicStates.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					RelicState relicState = enumerator.Current;
					// A relic is skipped only when all three hold: it is flagged
					// DisallowedInPlacementPhase, a combat manager exists, and that manager
					// reports the placement phase. For example, a flagged relic with no combat
					// manager still runs.
					if (!relicState.DisallowedInPlacementPhase || !(this.combatManager != null) || !this.combatManager.IsPlacementPhase)
					{
						using (List<IRelicEffect>.Enumerator enumerator2 = relicState.GetEffects().GetEnumerator())
						{
							while (enumerator2.MoveNext())
							{
								IRelicEffect relicEffect = enumerator2.Current;
								IOnPurgeRelicEffect onCardPurge = relicEffect as IOnPurgeRelicEffect;
								if (onCardPurge != null)
								{
									// Preview mode blocks an effect unless the effect opts in.
									// With PreviewMode true and CanApplyInPreviewMode false, the
									// effect is skipped before its conditions are checked. Because
									// of short-circuiting, AreConditionsTrue is not called in that
									// case.
									if ((onCardPurge.CanApplyInPreviewMode || !this.saveManager.PreviewMode) && onCardPurge.AreConditionsTrue(this.cardStatistics))
									{
										// The flag is cleared before each effect, so a true value
										// left by an earlier effect cannot cause a false trigger
										// notification here.
										purgeParams.outRelicTriggered = false;
										// The effect sets outRelicTriggered on the shared params
										// while it runs. That is why the flag is read only after
										// this yield returns.
										yield return onCardPurge.OnCardPurgedNotInCombat(purgeParams, relicManager);
										if (purgeParams.outRelicTriggered)
										{
											this.NotifyRelicTriggered(relicState, onCardPurge);
										}
									}
								}
							}
						}
					}
				}
			}
		}
		// The callback fires once, after every relic has been processed. It is skipped when null.
		if (onComplete != null)
		{
			onComplete();
		}
		yield break;
	}

	/// <summary>
	/// Runs start-of-turn relic effects, waiting a pre-fire and post-fire delay from ActiveTiming
	/// around each one. Unlike the purge and hero-spawn handlers, it sends no trigger notification.
	/// </summary>
	public IEnumerator WaitForStartOfTurnRelics()
	{
		List<RelicState> relicStates;
		using (LansaLix.UsingGenericPoolObject<List<RelicState>> relicPool = LansaLix.GenericPools.GetList<RelicState>(out relicStates))
		{
			this.GetCurrentRelics(relicStates);
			using (List<RelicState>.Enumerator enumerator = relicStates.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					RelicState relicState = enumerator.Current;
					if (!relicState.DisallowedInPlacementPhase || !(this.combatManager != null) || !this.combatManager.IsPlacementPhase)
					{
						using (List<IRelicEffect>.Enumerator enumerator2 = relicState.GetEffects().GetEnumerator())
						{
							while (enumerator2.MoveNext())
							{
								IRelicEffect relicEffect = enumerator2.Current;
								ITurnPhaseStartOfTurnRelicEffect startOfTurn = relicEffect as ITurnPhaseStartOfTurnRelicEffect;
								if (startOfTurn != null)
								{
									// Conditions are checked before TestEffectStartOfTurn, so the
									// test runs only for effects whose card-statistics conditions
									// already hold. The core managers are fetched again for each
									// call.
									if ((startOfTurn.CanApplyInPreviewMode || !this.saveManager.PreviewMode) && startOfTurn.AreConditionsTrue(this.cardStatistics) && startOfTurn.TestEffectStartOfTurn(this.relicEffectParams, this.allGameManagers.GetCoreManagers()))
									{
										// The delays are paid only for effects that pass every
										// check. Skipped effects add no waiting time.
										yield return CoreUtil.WaitForSecondsOrBreak(this.ActiveTiming.RelicEffectPreFire);
										yield return startOfTurn.ApplyEffectStartOfTurn(this.relicEffectParams, this.allGameManagers.GetCoreManagers());
										yield return CoreUtil.WaitForSecondsOrBreak(this.ActiveTiming.RelicEffectPostFire);
									}
								}
							}
						}
					}
				}
			}
		}
		yield break;
	}

	/// <summary>
	/// Runs effects that react after the hero group has spawned. It uses the core managers passed
	/// in by the caller instead of fetching them from allGameManagers.
	/// </summary>
	public IEnumerator OnPostHeroGroupSpawn(ICoreGameManagers coreGameManagers)
	{
		List<RelicState> relicStates;
		using (LansaLix.UsingGenericPoolObject<List<RelicState>> relicPool = LansaLix.GenericPools.GetList<RelicState>(out relicStates))
		{
			this.GetCurrentRelics(relicStates);
			using (List<RelicState>.Enumerator enumerator = relicStates.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					RelicState relicState = enumerator.Current;
					if (!relicState.DisallowedInPlacementPhase || !(this.combatManager != null) || !this.combatManager.IsPlacementPhase)
					{
						using (List<IRelicEffect>.Enumerator enumerator2 = relicState.GetEffects().GetEnumerator())
						{
							while (enumerator2.MoveNext())
							{
								IRelicEffect iRelicEffect = enumerator2.Current;
								// The original reference is kept in iRelicEffect so the trigger
								// notification below can receive the effect as the base interface.
								IRelicEffect relicEffect = iRelicEffect;
								IPostHeroGroupSpawnRelicEffect postHeroGroupSpawnEffect = relicEffect as IPostHeroGroupSpawnRelicEffect;
								if (postHeroGroupSpawnEffect != null)
								{
									// The same three gates apply here: the preview mode opt-in,
									// then conditions, then TestPostHeroGroupSpawnEffect. Each
									// later gate runs only if the earlier ones passed.
									if ((postHeroGroupSpawnEffect.CanApplyInPreviewMode || !this.saveManager.PreviewMode) && postHeroGroupSpawnEffect.AreConditionsTrue(this.cardStatistics) && postHeroGroupSpawnEffect.TestPostHeroGroupSpawnEffect(this.relicEffectParams, coreGameManagers))
									{
										yield return CoreUtil.WaitForSecondsOrBreak(this.ActiveTiming.RelicEffectPreFire);
										yield return postHeroGroupSpawnEffect.ApplyPostHeroGroupSpawnEffect(this.relicEffectParams, coreGameManagers);
										yield return CoreUtil.WaitForSecondsOrBreak(this.ActiveTiming.RelicEffectPostFire);
										// Here notification follows every applied effect. No out
										// flag is consulted, and the notice is sent only after the
										// post-fire delay.
										this.NotifyRelicTriggered(relicState, iRelicEffect);
									}
								}
							}
						}
					}
				}
			}
		}
		yield break;
	}

	/// <summary>
	/// Runs relic effects right after the opening hand is drawn. Each one is paced by the same
	/// pre-fire and post-fire delays.
	/// </summary>
	public IEnumerator OnPostOpeningDraw()
	{
		List<RelicState> relicStates;
		using (LansaLix.UsingGenericPoolObject<List<RelicState>> relicPool = LansaLix.GenericPools.GetList<RelicState>(out relicStates))
		{
			this.GetCurrentRelics(relicStates);
			using (List<RelicState>.Enumerator enumerator = relicStates.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					RelicState relicState = enumerator.Current;
					if (!(this.combatManager != null) || relicState.DisallowedInPlacementPhase != this.combatManager.IsPlacementPhase)
					{
						using (List<IRelicEffect>.Enumerator enumerator2 = relicState.GetEffects().GetEnumerator())
						{
							while (enumerator2.MoveNext())
							{
								IRelicEffect relicEffect = enumerator2.Current;
								IPostOpeningDrawRelicEffect postOpeningDraw = relicEffect as IPostOpeningDrawRelicEffect;
								if (postOpeningDraw != null)
								{
									// The effect must allow preview mode or the game must not be
									// in it. Its conditions must also hold, and
									// TestEffectOnPostOpeningDraw must return true, before
									// anything is applied.
									if ((postOpeningDraw.CanApplyInPreviewMode || !this.saveManager.PreviewMode) && postOpeningDraw.AreConditionsTrue(this.cardStatistics) && postOpeningDraw.TestEffectOnPostOpeningDraw(this.relicEffectParams, this.allGameManagers.GetCoreManagers()))
									{
										yield return CoreUtil.WaitForSecondsOrBreak(this.ActiveTiming.RelicEffectPreFire);
										yield return postOpeningDraw.ApplyEffectOnPostOpeningDraw(this.relicEffectParams, this.allGameManagers.GetCoreManagers());
										yield return CoreUtil.WaitForSecondsOrBreak(this.ActiveTiming.RelicEffectPostFire);
									}
								}
							}
						}
					}
				}
			}
		}
		yield break;
	}

	/// <summary>
	/// Runs relic effects just before the opening hand is drawn. It mirrors the post-draw handler
	/// but calls the pre-draw test and apply methods.
	/// </summary>
	public IEnumerator OnPreOpeningDraw()
	{
		List<RelicState> relicStates;
		using (LansaLix.UsingGenericPoolObject<List<RelicState>> relicPool = LansaLix.GenericPools.GetList<RelicState>(out relicStates))
		{
			this.GetCurrentRelics(relicStates);
			using (List<RelicState>.Enumerator enumerator = relicStates.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					RelicState relicState = enumerator.Current;
					if (!(this.combatManager != null) || relicState.DisallowedInPlacementPhase != this.combatManager.IsPlacementPhase)
					{
						using (List<IRelicEffect>.Enumerator enumerator2 = relicState.GetEffects().GetEnumerator())
						{
							while (enumerator2.MoveNext())
							{
								IRelicEffect relicEffect = enumerator2.Current;
								IPreOpeningDrawRelicEffect preOpeningDraw = relicEffect as IPreOpeningDrawRelicEffect;
								if (preOpeningDraw != null)
								{
									// The gates are checked in order: preview mode, then
									// conditions, then TestEffectOnPreOpeningDraw. A false result
									// at any step skips the delays and the apply for this effect.
									if ((preOpeningDraw.CanApplyInPreviewMode || !this.saveManager.PreviewMode) && preOpeningDraw.AreConditionsTrue(this.cardStatistics) && preOpeningDraw.TestEffectOnPreOpeningDraw(this.relicEffectParams, this.allGameManagers.GetCoreManagers()))
									{
										yield return CoreUtil.WaitForSecondsOrBreak(this.ActiveTiming.RelicEffectPreFire);
										yield return preOpeningDraw.ApplyEffectOnPreOpeningDraw(this.relicEffectParams, this.allGameManagers.GetCoreManagers());
										yield return CoreUtil.WaitForSecondsOrBreak(this.ActiveTiming.RelicEffectPostFire);
									}
								}
							}
						}
					}
				}
			}
		}
		yield break;
	}

	/// <summary>
	/// Runs start-of-battle relic effects one by one, fully finishing each before the next relic is
	/// examined.
	/// </summary>
	public IEnumerator WaitForStartOfBattleRelics()
	{
		List<RelicState> relicStates;
		using (LansaLix.UsingGenericPoolObject<List<RelicState>> relicPool = LansaLix.GenericPools.GetList<RelicState>(out relicStates))
		{
			this.GetCurrentRelics(relicStates);
			using (List<RelicState>.Enumerator enumerator = relicStates.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					RelicState relicState = enumerator.Current;
					if (!(this.combatManager != null) || relicState.DisallowedInPlacementPhase != this.combatManager.IsPlacementPhase)
					{
						using (List<IRelicEffect>.Enumerator enumerator2 = relicState.GetEffects().GetEnumerator())
						{
							while (enumerator2.MoveNext())
							{
								IRelicEffect relicEffect = enumerator2.Current;
								ITurnPhaseStartOfBattleRelicEffect turnPhaseStartOfBattle = relicEffect as ITurnPhaseStartOfBattleRelicEffect;
								if (turnPhaseStartOfBattle != null)
								{
									// The start-of-battle test receives the same shared
									// relicEffectParams that the apply call gets next.
									if ((turnPhaseStartOfBattle.CanApplyInPreviewMode || !this.saveManager.PreviewMode) && turnPhaseStartOfBattle.AreConditionsTrue(this.cardStatistics) && turnPhaseStartOfBattle.TestEffectStartOfBattle(this.relicEffectParams, this.allGameManagers.GetCoreManagers()))
									{
										yield return CoreUtil.WaitForSecondsOrBreak(this.ActiveTiming.RelicEffectPreFire);
										// Yielding the returned enumerator makes this coroutine
										// wait until the effect's own coroutine ends before the
										// post-fire delay begins.
										yield return turnPhaseStartOfBattle.ApplyEffectStartOfBattle(this.relicEffectParams, this.allGameManagers.GetCoreManagers());
										yield return CoreUtil.WaitForSecondsOrBreak(this.ActiveTiming.RelicEffectPostFire);
									}
								}
							}
						}
					}
				}
			}
		}
		yield break;
	}
}
