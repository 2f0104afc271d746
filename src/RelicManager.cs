/*
 * Runs the current relics' effects at points in a run or combat. Each method fills a pooled list
 * with the current relics, walks every effect of every relic in order and keeps only effects of
 * one interface whose conditions pass against the shared card statistics. The synchronous getters
 * add those effects' results to a caller's value or list. The coroutine handlers instead run each
 * passing effect as a timed step, usually with a pre-fire wait, the effect's own enumerator and a
 * post-fire wait. All of them share relicEffectParams, either directly or as the seed for a
 * per-event params object.
 */
using LansaLix;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public sealed partial class RelicManager : MonoBehaviour, ICharacterNotifications, IDeckNotifications, IProvider, IClient
{
    private PlayerManager playerManager;
    private CardStatistics cardStatistics;

    /// <summary>
    /// Adds every passing effect's bonus to the caller's value and never resets it, so the starting
    /// energy is kept. For example, with a base of 3 and two passing effects worth +1 and +2,
    /// baseEnergy ends at 6. With no relics or no matching effects, it stays 3.
    /// </summary>
    public void GetFirstCombatRelicEnergyBonus(ref int baseEnergy)
    {
        // The list comes through a disposable handle that this using block disposes once the loops
        // end, so no reference to currentRelics should outlive the block.
        using (GenericPools.GetList<RelicState>(out List<RelicState> currentRelics))
        {
            // GetCurrentRelics fills the supplied list, and its order decides the order in which
            // effects are summed here and run in the coroutines below.
            GetCurrentRelics(currentRelics);

            foreach (RelicState currentRelic in currentRelics)
            {
                foreach (IRelicEffect effect in currentRelic.GetEffects())
                {
                    IModifyEnergyStartOfCombatRelicEffect modifyEnergyEffect = effect as IModifyEnergyStartOfCombatRelicEffect;

                    if (modifyEnergyEffect != null && modifyEnergyEffect.AreConditionsTrue(cardStatistics))
                    {
                        // These effects get the shared base params rather than a per-call object,
                        // so they see only what relicEffectParams holds at this moment.
                        baseEnergy += modifyEnergyEffect.GetEnergyModification(this.relicEffectParams);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Builds its result the same way as the first-combat bonus. Each effect receives the collapsed
    /// moon phase instead of the params object, so what a relic grants depends only on that phase
    /// and the effect's own data.
    /// </summary>
    public void GetMoonPhaseRelicEnergyBonus(ref int baseEnergy)
    {
        // Only Full is kept as its own phase; every other moon phase is passed to the relic
        // effects as New, so an effect cannot tell the non-full phases apart.
        PlayerManager.MoonPhase moonPhaseType = this.playerManager.CurrentMoonPhase == PlayerManager.MoonPhase.Full ? PlayerManager.MoonPhase.Full : PlayerManager.MoonPhase.New;

        using (GenericPools.GetList<RelicState>(out List<RelicState> currentRelics))
        {
            GetCurrentRelics(currentRelics);

            foreach (RelicState currentRelic in currentRelics)
            {
                foreach (IRelicEffect effect in currentRelic.GetEffects())
                {
                    IRelicEffectModifyEnergyOnMoonPhase modifyEnergyEffect = effect as IRelicEffectModifyEnergyOnMoonPhase;

                    if (modifyEnergyEffect != null && modifyEnergyEffect.AreConditionsTrue(cardStatistics))
                    {
                        baseEnergy += modifyEnergyEffect.GetEnergyModification(moonPhaseType);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Appends to the caller's list and does not clear it first. Each passing effect adds a new
    /// CovenantState, so two effects returning the same covenant data add two entries, and nothing
    /// here filters duplicates.
    /// </summary>
    public void GetAdditionalSpawnPatternCovenants(List<CovenantState> covenantStates)
    {
        using (GenericPools.GetList<RelicState>(out List<RelicState> currentRelics))
        {
            GetCurrentRelics(currentRelics);

            foreach (RelicState currentRelic in currentRelics)
            {
                foreach (IRelicEffect effect in currentRelic.GetEffects())
                {
                    IRelicEffectForceBonusEnemyCovenant bonusCovenant = effect as IRelicEffectForceBonusEnemyCovenant;

                    if (bonusCovenant != null && bonusCovenant.AreConditionsTrue(cardStatistics))
                    {
                        covenantStates.Add(new CovenantState(bonusCovenant.GetCovenantData()));
                    }
                }
            }
        }
    }

    private List<IRelicNotifications> relicNotifications = new List<IRelicNotifications>();
    private Queue<IRelicEffect> pendingRelicNotifications = new Queue<IRelicEffect>();
    private Dictionary<CharacterTriggerData.Trigger, int> triggerFireCountModifiers = new Dictionary<CharacterTriggerData.Trigger, int>();
    private List<CardTriggerType> excludedCardTriggersFromCountModifiers = new List<CardTriggerType>();
    public static Signal<IReadOnlyList<RelicState>, RelicState, Team.Type, bool> RelicAdded = new Signal<IReadOnlyList<RelicState>, RelicState, Team.Type, bool>();
    public static Signal<RelicState, IRelicEffect> RelicTriggered = new Signal<RelicState, IRelicEffect>();
    public static Signal<RelicState, IRelicEffect> RelicTriggerAttempted = new Signal<RelicState, IRelicEffect>();
    public static Signal<RewardType> DelayedDisplayRequest = new Signal<RewardType>();
    /// <summary>
    /// Base params shared by every method here; the coroutine handlers build their own event params
    /// objects from it, and the synchronous getters pass it as it is.
    /// </summary>
    private RelicEffectParams relicEffectParams = new RelicEffectParams();

    // -- coroutine stuff

    private IEnumerator OnModifyGoldTriggered()
    {
        // Each passing effect runs as a pre-fire wait, then the effect's own enumerator, then a
        // post-fire wait. Because each step is yielded, the next effect starts only after the
        // previous one's steps have been run by whatever drives this coroutine.
        using (GenericPools.GetList<RelicState>(out List<RelicState> list1))
        {
            GetCurrentRelics(list1);

            foreach (RelicState currentRelic in list1)
            {
                // Relics flagged as disallowed in the placement phase are skipped only while a
                // combat manager exists and reports that phase. With no combat manager the relic
                // is processed normally.
                if (currentRelic.DisallowedInPlacementPhase && combatManager != null && combatManager.IsPlacementPhase)
                    continue;

                foreach (IRelicEffect effect in currentRelic.GetEffects())
                {
                    IAdjustGoldRelicEffect relicEffect1 = effect as IAdjustGoldRelicEffect;

                    // In preview mode only effects that allow preview are considered. The && chain
                    // short-circuits, so TestEffectAdjustGold runs only after the conditions hold,
                    // and a failing test skips that effect without any wait.
                    if (relicEffect1 != null && (relicEffect1.CanApplyInPreviewMode || !saveManager.PreviewMode) && (relicEffect1.AreConditionsTrue(cardStatistics) && relicEffect1.TestEffectAdjustGold(relicEffectParams, allGameManagers.GetCoreManagers())))
                    {
                        // Notify about to modify gold
                        yield return CoreUtil.WaitForSecondsOrBreak(ActiveTiming.RelicEffectPreFire);

                        // Modify gold
                        yield return relicEffect1.ApplyEffectAdjustGold(relicEffectParams, allGameManagers.GetCoreManagers());

                        // Notify after gold was modified
                        yield return CoreUtil.WaitForSecondsOrBreak(ActiveTiming.RelicEffectPostFire);
                    }
                }
            }
        }
    }

    private IEnumerator OnCardPlayed(int roomIndex, CardState cardState, List<CharacterState> targets, bool fromDirectPlay)
    {
        // A negative room index means no room was given, and the selected room is used instead.
        // For example, -1 becomes whatever GetSelectedRoom returns.
        if (roomIndex < 0)
        {
            roomIndex = roomManager.GetSelectedRoom();
        }

        // A fresh params object per played card carries the card, room, statistics, targets and
        // the direct-play flag alongside the base params, and every effect examined for this card
        // gets that same object.
        CardPlayedRelicEffectParams effectParams = new CardPlayedRelicEffectParams(relicEffectParams)
        {
            cardState = cardState,
            roomIndex = roomIndex,
            cardStatistics = cardStatistics,
            targets = targets,
            fromDirectPlay = fromDirectPlay
        };

        using (GenericPools.GetList<RelicState>(out List<RelicState> list1))
        {
            GetCurrentRelics(list1);

            foreach (RelicState currentRelic in list1)
            {
                if (currentRelic.DisallowedInPlacementPhase && combatManager != null && combatManager.IsPlacementPhase)
                    continue;

                foreach (IRelicEffect effect in currentRelic.GetEffects())
                {
                    ICardPlayedRelicEffect relicEffect = effect as ICardPlayedRelicEffect;

                    if (relicEffect != null && (relicEffect.CanApplyInPreviewMode || !saveManager.PreviewMode) && (relicEffect.AreConditionsTrue(cardStatistics) && relicEffect.TestEffectOnCardPlayed(effectParams, allGameManagers.GetCoreManagers())))
                    {
                        // Notify about on card played
                        yield return CoreUtil.WaitForSecondsOrBreak(ActiveTiming.RelicEffectPostFire);

                        // Apply apply on card played
                        yield return relicEffect.ApplyEffectOnCardPlayed(effectParams, allGameManagers.GetCoreManagers());
                    }
                }
            }
        }
    }

    private IEnumerator OnCharacterRoomChanged(CharacterState characterState, CharacterTriggerData.Trigger trigger)
    {
        using (GenericPools.GetList<RelicState>(out List<RelicState> list1))
        {
            GetCurrentRelics(list1);

            foreach (RelicState currentRelic in list1)
            {
                if (currentRelic.DisallowedInPlacementPhase && combatManager != null && combatManager.IsPlacementPhase)
                    continue;

                foreach (IRelicEffect effect in currentRelic.GetEffects())
                {
                    ICharacterRoomChangeRelicEffect relicEffect = effect as ICharacterRoomChangeRelicEffect;

                    if (relicEffect != null && (relicEffect.CanApplyInPreviewMode || !saveManager.PreviewMode) && (relicEffect.AreConditionsTrue(cardStatistics) && relicEffect.TestCharacterRoomChangeEffect(relicEffectParams, characterState, trigger, allGameManagers.GetCoreManagers())))
                    {
                        // Notify about character room change
                        yield return CoreUtil.WaitForSecondsOrBreak(ActiveTiming.RelicEffectPreFire);

                        // Applyt character room change
                        yield return relicEffect.ApplyCharacterRoomChangeEffect(relicEffectParams, characterState, trigger, allGameManagers.GetCoreManagers());

                        // Notify after character room change
                        yield return CoreUtil.WaitForSecondsOrBreak(ActiveTiming.RelicEffectPostFire);
                    }
                }
            }
        }
    }

    /// <summary>
    /// The two ints and the string are passed through untouched in the params object, and their
    /// meaning depends on the trigger and on each effect.
    /// </summary>
    private IEnumerator OnCharacterTriggered(CharacterState characterState, CharacterTriggerData.Trigger trigger, int paramInt, int paramInt2, string paramString)
    {
        CharacterTriggerRelicEffectParams effectParams = new CharacterTriggerRelicEffectParams(relicEffectParams)
        {
            trigger = trigger,
            characterState = characterState,
            paramInt = paramInt,
            paramInt2 = paramInt2,
            paramString = paramString
        };

        using (GenericPools.GetList<RelicState>(out List<RelicState> list1))
        {
            GetCurrentRelics(list1);

            foreach (RelicState currentRelic in list1)
            {
                if (currentRelic.DisallowedInPlacementPhase && combatManager != null && combatManager.IsPlacementPhase)
                    continue;

                foreach (IRelicEffect relicEffect1 in currentRelic.GetEffects())
                {
                    ICharacterActionRelicEffect effect = relicEffect1 as ICharacterActionRelicEffect;

                    if (effect != null && (effect.CanApplyInPreviewMode || !saveManager.PreviewMode) && (effect.AreConditionsTrue(cardStatistics) && effect.TestCharacterTriggerEffect(effectParams, allGameManagers.GetCoreManagers())))
                    {
                        // Notify about character trigger
                        yield return CoreUtil.WaitForSecondsOrBreak(ActiveTiming.RelicEffectPreFire);

                        // Apply character trigger
                        yield return effect.ApplyCharacterTriggerEffect(effectParams, allGameManagers.GetCoreManagers());

                        // Unlike the other handlers here, this one reports the firing, and only
                        // after the post-fire wait has finished. It passes the relic together with
                        // the original effect reference.
                        yield return CoreUtil.WaitForSecondsOrBreak(ActiveTiming.RelicEffectPostFire);

                        // Notify after character trigger
                        NotifyRelicTriggered(currentRelic, relicEffect1);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Has no placement-phase skip and no Test step. Every corruption effect whose conditions hold
    /// fires for the given room, with pre- and post-fire waits around it.
    /// </summary>
    private IEnumerator OnCorruptionAdded(int roomIndex)
    {
        CorruptionRelicEffectParams effectParams = new CorruptionRelicEffectParams(relicEffectParams)
        {
            roomIndex = roomIndex
        };

        using (GenericPools.GetList<RelicState>(out List<RelicState> list1))
        {
            GetCurrentRelics(list1);

            foreach (RelicState currentRelic in list1)
            {
                foreach (IRelicEffect effect in currentRelic.GetEffects())
                {
                    ICorruptionRelicEffect relicEffect = effect as ICorruptionRelicEffect;

                    if (relicEffect != null && (relicEffect.CanApplyInPreviewMode || !saveManager.PreviewMode) && relicEffect.AreConditionsTrue(cardStatistics))
                    {
                        // Notify about corruption added 
                        yield return CoreUtil.WaitForSecondsOrBreak(ActiveTiming.RelicEffectPreFire);

                        // Apply corruption added effect
                        yield return relicEffect.ApplyCorruptionAddedEffect(effectParams, allGameManagers.GetCoreManagers());

                        // Notify after corruption added 
                        yield return CoreUtil.WaitForSecondsOrBreak(ActiveTiming.RelicEffectPostFire);
                    }
                }
            }
        }
    }

    private IEnumerator OnEndOfTurnPhaseTriggered()
    {
        // The params are built once per call and shared by every effect, so anything an effect
        // writes into them is visible to the effects after it.
        EndOfTurnRelicEffectParams effectParams1 = new EndOfTurnRelicEffectParams(relicEffectParams);

        using (GenericPools.GetList<RelicState>(out List<RelicState> list1))
        {
            GetCurrentRelics(list1);

            foreach (RelicState currentRelic in list1)
            {
                foreach (IRelicEffect effect in currentRelic.GetEffects())
                {
                    // Handles the end-of-turn event by running effects of the end-of-combat
                    // interface. Like the corruption handler, it has no placement-phase skip.
                    ITurnPhaseEndOfCombatRelicEffect relicEffect = effect as ITurnPhaseEndOfCombatRelicEffect;

                    // Same preview, condition and test gate as the other handlers; the test runs
                    // only after the conditions hold.
                    if (relicEffect != null && (relicEffect.CanApplyInPreviewMode || !saveManager.PreviewMode) && (relicEffect.AreConditionsTrue(cardStatistics) && relicEffect.TestEffectEndOfCombat(effectParams1, allGameManagers.GetCoreManagers())))
                    {
                        // Notify about end of turn
                        yield return CoreUtil.WaitForSecondsOrBreak(ActiveTiming.RelicEffectPreFire);

                        // Apply end of turn effect
                        yield return relicEffect.ApplyEffectEndOfCombat(effectParams1, allGameManagers.GetCoreManagers());

                        // Notify after end of turn
                        yield return CoreUtil.WaitForSecondsOrBreak(ActiveTiming.RelicEffectPostFire);
                    }
                }
            }
        }
    }

}
