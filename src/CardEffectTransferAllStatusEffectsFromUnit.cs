/*
 * Moves a unit's status effects onto other units in a battle. ApplyEffect picks a source unit and
 * gathers (status id, stack count) pairs with GatherStatusEffectsToTransfer. It strips those pairs
 * from the source unless the skip-remove flag is set, then chooses receivers from the transfer
 * target and passes the pairs to the single-target, copy, even or random helper. Each helper adds
 * stacks through TransferStatusEffect, which reads the allowStackModificationOnTransfer field that
 * ApplyEffect sets first, so that field must be assigned before any helper runs.
 */
using System.Collections;
using System.Collections.Generic;
using LansaLix;
using LansaLix.Logging;
using UnityEngine;

[SearchWindowPath("Status Effects")]
public sealed class CardEffectTransferAllStatusEffectsFromUnit : CardEffectBase
{
	/// <summary>
	/// Filters gathered effects by display category, but only when the card effect supplies no
	/// explicit status list.
	/// </summary>
	public enum AllowedStatusEffectType
	{
		BuffsAndDebuffs,
		DebuffsOnly,
		BuffsOnly
	}

	/// <summary>
	/// Read from the ParamInt slot. Copy variants give every receiver the full stack count, Evenly
	/// variants give each receiver the rounded-up share, Randomly variants split the total, and the
	/// single-unit and front-unit variants give everything to one receiver.
	/// </summary>
	public enum TransferTarget
	{
		RandomSingleUnitOnOpposingTeam,
		RandomlyDistributedAcrossOpposingTeam,
		FrontFriendlyUnit,
		CopyToEachUnitOnOpposingTeam,
		RandomlyDistributedAcrossFriendlyTeam,
		RandomlyDistributedAcrossHeroTeam,
		RandomSingleUnitOnHeroTeam,
		CopyToEachUnitOnFriendlyTeam,
		CopyToEachUnitOnHeroTeam,
		EvenlyDistributedAcrossOpposingTeam,
		EvenlyDistributedAcrossFriendlyTeam,
		EvenlyDistributedAcrossHeroTeam
	}

	/// <summary>
	/// Assigned from ParamBool at the start of every ApplyEffect and forwarded to each
	/// AddStatusEffect call; it lives on the effect instance, so it holds whatever the latest apply
	/// set.
	/// </summary>
	private bool allowStackModificationOnTransfer;

	/// <summary>
	/// Returns true for the five targets that draw from the battle RNG; the copy, even and
	/// front-unit targets return false.
	/// </summary>
	private bool IsRandomTransferTargeting(TransferTarget transferTarget)
	{
		switch (transferTarget)
		{
			case TransferTarget.RandomSingleUnitOnOpposingTeam:
			case TransferTarget.RandomSingleUnitOnHeroTeam:
			case TransferTarget.RandomlyDistributedAcrossOpposingTeam:
			case TransferTarget.RandomlyDistributedAcrossFriendlyTeam:
			case TransferTarget.RandomlyDistributedAcrossHeroTeam:
				return true;
			default:
				return false;
		}
	}

	public override PropDescriptions CreateEditorInspectorDescriptions()
	{
		return new PropDescriptions
		{
			{ CardEffectFieldNamesHelper.GetFieldName(CardEffectFieldNames.ParamStatusEffects), new PropDescription("Status Effects To Transfer", "Only consider Status Effects in this list (if none provided, consider all)") },
			{ CardEffectFieldNamesHelper.GetFieldName(CardEffectFieldNames.UseStatusEffectStackMultiplier), new PropDescription("Use Status Effect Stack Multiplier", "Multiply the number of stacks added by the number of this type of status effect the target already has.") },
			{ CardEffectFieldNamesHelper.GetFieldName(CardEffectFieldNames.ParamInt), new PropDescription("Transfer Target", "", typeof(TransferTarget)) },
			{ CardEffectFieldNamesHelper.GetFieldName(CardEffectFieldNames.AdditionalParamInt), new PropDescription("Allowed Status Types", "", typeof(AllowedStatusEffectType)) },
			{ CardEffectFieldNamesHelper.GetFieldName(CardEffectFieldNames.ParamBool), new PropDescription("Allow Stack Modification on Transfer", "") },
			{ CardEffectFieldNamesHelper.GetFieldName(CardEffectFieldNames.ParamBool2), new PropDescription("Skip Remove", "By default this effect removes statuses from the source. This flag suppresses that.") }
		};
	}

	/// <summary>
	/// The transfer target lives in ParamInt, so the answer depends only on that stored value, not
	/// on the current combat.
	/// </summary>
	public override bool HasRandomTarget(CardEffectState cardEffectState, CombatManager combatManager)
	{
		TransferTarget transferTarget = (TransferTarget)cardEffectState.GetParamInt();
		return IsRandomTransferTargeting(transferTarget);
	}

	public override bool TestEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams, ICoreGameManagers coreGameManagers)
	{
		return base.TestEffect(cardEffectState, cardEffectParams, coreGameManagers);
	}

	public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams, ICoreGameManagers coreGameManagers, ISystemManagers sysManagers)
	{
		// Set before any early exit or helper call so TransferStatusEffect never sees a value left
		// over from a previous apply.
		allowStackModificationOnTransfer = cardEffectState.GetParamBool();
		bool skipRemove = cardEffectState.GetParamBool2();
		// In preview mode, random-target variants stop here, before anything is removed or any
		// random roll is made.
		if (coreGameManagers.GetSaveManager().PreviewMode && HasRandomTarget(cardEffectState, coreGameManagers.GetCombatManager()))
		{
			yield break;
		}
		// Falls back to the first chosen target when there is no self target; with neither, it
		// logs a warning and does nothing.
		CharacterState source = cardEffectParams.selfTarget;
		if (source == null)
		{
			if (cardEffectParams.targets.Count == 0)
			{
				Log.Warning(LogGroups.Gameplay, "[CardEffectTransferAllStatusEffectsFromUnit] Cannot transfer status effects, no source unit was provided");
				yield break;
			}
			source = cardEffectParams.targets[0];
		}
		// The source's own room is preferred; the selected room is only a fallback, and with no
		// room at all nothing happens.
		RoomState room = source.GetCurrentRoom();
		if (room == null)
		{
			room = cardEffectParams.GetSelectedRoom(coreGameManagers.GetRoomManager());
		}
		if (room == null)
		{
			yield break;
		}
		using (GenericPools.GetList<(string, int)>(out var statusEffectsToTransfer))
		{
			AllowedStatusEffectType allowedTypes = (AllowedStatusEffectType)cardEffectState.GetAdditionalParamInt();
			GatherStatusEffectsToTransfer(source, cardEffectState.GetSourceCardEffectData().GetParamStatusEffects(), allowedTypes, coreGameManagers, statusEffectsToTransfer);
			// Nothing gathered means nothing is removed from the source or added to any receiver.
			if (statusEffectsToTransfer.Count == 0)
			{
				yield break;
			}
			// Removal runs before any adding, so a source that also appears among the receivers,
			// as with friendly-team targets, gets stacks back after losing them.
			if (!skipRemove)
			{
				using (GenericPools.Get<CharacterState.RemoveStatusEffectParams>(out var removeParams))
				{
					removeParams.ApplyEffectParams<CardEffectTransferAllStatusEffects>(cardEffectParams);
					removeParams.showNotification = true;
					foreach (var statusEffect in statusEffectsToTransfer)
					{
						// Removes exactly the gathered counts; with an explicit status list, a
						// count can be zero for an effect the source lacks.
						source.RemoveStatusEffect(statusEffect.Item1, statusEffect.Item2, removeParams);
					}
				}
			}
			using (GenericPools.Get<CharacterState.AddStatusEffectParams>(out var addParams))
			{
				addParams.ApplyEffectParams<CardEffectTransferAllStatusEffects>(cardEffectState, cardEffectParams);
				using (GenericPools.GetList<CharacterState>(out var receivers))
				{
					RngId rngId = RngId.Battle;
					Team.Type teamType = source.GetTeamType();
					// A value outside the listed cases adds nothing, even though removal above has
					// already run.
					switch ((TransferTarget)cardEffectState.GetParamInt())
					{
						case TransferTarget.RandomSingleUnitOnOpposingTeam:
							room.AddCharactersToList(receivers, Team.GetOppositeTeam(teamType));
							if (receivers.Count > 0)
							{
								int randomIndex = RandomManager.Range(0, receivers.Count, rngId);
								CharacterState receiver = receivers[randomIndex];
								foreach (var (statusEffectId, stacks) in statusEffectsToTransfer)
								{
									TransferStatusEffect(receiver, statusEffectId, stacks, addParams, coreGameManagers, source);
								}
							}
							break;
						case TransferTarget.RandomSingleUnitOnHeroTeam:
							room.AddCharactersToList(receivers, Team.Type.Heroes);
							if (receivers.Count > 0)
							{
								int randomIndex = RandomManager.Range(0, receivers.Count, rngId);
								CharacterState receiver = receivers[randomIndex];
								foreach (var (statusEffectId, stacks) in statusEffectsToTransfer)
								{
									TransferStatusEffect(receiver, statusEffectId, stacks, addParams, coreGameManagers, source);
								}
							}
							break;
						case TransferTarget.RandomlyDistributedAcrossOpposingTeam:
							room.AddCharactersToList(receivers, Team.GetOppositeTeam(teamType));
							DistributeStatusEffectsRandomly(receivers, statusEffectsToTransfer, rngId, addParams, coreGameManagers, source);
							break;
						case TransferTarget.FrontFriendlyUnit:
							room.AddCharactersToList(receivers, teamType);
							if (receivers.Count > 0)
							{
								// Uses the first character the room lists for the source's own
								// team, which may be the source itself.
								CharacterState receiver = receivers[0];
								foreach (var (statusEffectId, stacks) in statusEffectsToTransfer)
								{
									TransferStatusEffect(receiver, statusEffectId, stacks, addParams, coreGameManagers, source);
								}
							}
							break;
						case TransferTarget.CopyToEachUnitOnOpposingTeam:
							room.AddCharactersToList(receivers, Team.GetOppositeTeam(teamType));
							CopyStatusEffects(receivers, statusEffectsToTransfer, addParams, coreGameManagers, source);
							break;
						case TransferTarget.CopyToEachUnitOnFriendlyTeam:
							room.AddCharactersToList(receivers, teamType);
							CopyStatusEffects(receivers, statusEffectsToTransfer, addParams, coreGameManagers, source);
							break;
						case TransferTarget.RandomlyDistributedAcrossFriendlyTeam:
							room.AddCharactersToList(receivers, teamType);
							DistributeStatusEffectsRandomly(receivers, statusEffectsToTransfer, rngId, addParams, coreGameManagers, source);
							break;
						case TransferTarget.RandomlyDistributedAcrossHeroTeam:
							room.AddCharactersToList(receivers, Team.Type.Heroes);
							DistributeStatusEffectsRandomly(receivers, statusEffectsToTransfer, rngId, addParams, coreGameManagers, source);
							break;
						case TransferTarget.CopyToEachUnitOnHeroTeam:
							room.AddCharactersToList(receivers, Team.Type.Heroes);
							CopyStatusEffects(receivers, statusEffectsToTransfer, addParams, coreGameManagers, source);
							break;
						case TransferTarget.EvenlyDistributedAcrossOpposingTeam:
							room.AddCharactersToList(receivers, Team.GetOppositeTeam(teamType));
							DistributeStatusEffectsEvenly(receivers, statusEffectsToTransfer, addParams, coreGameManagers, source);
							break;
						case TransferTarget.EvenlyDistributedAcrossFriendlyTeam:
							room.AddCharactersToList(receivers, teamType);
							DistributeStatusEffectsEvenly(receivers, statusEffectsToTransfer, addParams, coreGameManagers, source);
							break;
						case TransferTarget.EvenlyDistributedAcrossHeroTeam:
							room.AddCharactersToList(receivers, Team.Type.Heroes);
							DistributeStatusEffectsEvenly(receivers, statusEffectsToTransfer, addParams, coreGameManagers, source);
							break;
					}
				}
			}
		}
	}

	/// <summary>
	/// Fills results in one of two modes: an explicit status list taken as given, or the source's
	/// visible effects filtered by category.
	/// </summary>
	private void GatherStatusEffectsToTransfer(CharacterState character, StatusEffectStackData[] stacks, AllowedStatusEffectType allowedTypes, ICoreGameManagers coreGameManagers, List<(string, int)> results)
	{
		// With an explicit list, each listed id is paired with the source's current stack count
		// and allowedTypes is ignored.
		if (stacks.Length != 0)
		{
			foreach (StatusEffectStackData statusEffectStackData in stacks)
			{
				int statusEffectStacks = character.GetStatusEffectStacks(statusEffectStackData.statusId);
				results.Add((statusEffectStackData.statusId, statusEffectStacks));
			}
			return;
		}
		using (GenericPools.GetList<CharacterState.StatusEffectStack>(out var statusEffects))
		{
			character.GetStatusEffects(ref statusEffects, false);
			foreach (CharacterState.StatusEffectStack stack in statusEffects)
			{
				// Skips the "horde" status, effects without source data and hidden effects before
				// the category check.
				if (!(stack.State.GetStatusId() == "horde") && stack.State.GetSourceStatusEffectData() != null && !stack.State.GetSourceStatusEffectData().IsHidden())
				{
					// Positive effects are kept unless only debuffs are allowed, and negative ones
					// are kept unless only buffs are allowed; any other category is always
					// skipped.
					switch (stack.State.GetDisplayCategory())
					{
						case StatusEffectData.DisplayCategory.Positive:
							if (allowedTypes == AllowedStatusEffectType.DebuffsOnly)
							{
								continue;
							}
							break;
						case StatusEffectData.DisplayCategory.Negative:
							if (allowedTypes == AllowedStatusEffectType.BuffsOnly)
							{
								continue;
							}
							break;
						default:
							continue;
					}
					results.Add((stack.State.GetStatusId(), stack.Count));
				}
			}
		}
	}

	/// <summary>
	/// An id unknown to the status effect manager adds nothing. A non-stackable effect is added
	/// only when the target lacks it, so an existing one is never stacked again.
	/// </summary>
	private void TransferStatusEffect(CharacterState target, string statusId, int stacks, CharacterState.AddStatusEffectParams addParams, ICoreGameManagers coreGameManagers, CharacterState triggeringCharacter)
	{
		StatusEffectData statusEffectDataById = coreGameManagers.GetStatusEffectManager().GetStatusEffectDataById(statusId);
		if (statusEffectDataById != null && (statusEffectDataById.IsStackable() || !target.HasStatusEffect(statusId)))
		{
			target.AddStatusEffect(statusId, stacks, addParams, triggeringCharacter, allowStackModificationOnTransfer);
		}
	}

	/// <summary>
	/// Every receiver gets the full count, so the total added grows with team size: 3 stacks over 4
	/// receivers adds 12 stacks in all.
	/// </summary>
	private void CopyStatusEffects(List<CharacterState> allTargets, List<(string, int)> statusEffectsToDistribute, CharacterState.AddStatusEffectParams addParams, ICoreGameManagers coreGameManagers, CharacterState triggeringCharacter)
	{
		if (allTargets.Count == 0)
		{
			return;
		}
		foreach (var (statusEffectId, stacks) in statusEffectsToDistribute)
		{
			for (int targetIndex = allTargets.Count - 1; targetIndex >= 0; targetIndex--)
			{
				CharacterState target = allTargets[targetIndex];
				TransferStatusEffect(target, statusEffectId, stacks, addParams, coreGameManagers, triggeringCharacter);
			}
		}
	}

	private void DistributeStatusEffectsEvenly(List<CharacterState> allTargets, List<(string, int)> statusEffectsToDistribute, CharacterState.AddStatusEffectParams addParams, ICoreGameManagers coreGameManagers, CharacterState triggeringCharacter)
	{
		if (allTargets.Count == 0)
		{
			return;
		}
		foreach (var (statusEffectId, totalStacks) in statusEffectsToDistribute)
		{
			// Rounds up per receiver. For example, 5 stacks over 2 receivers gives ceil(2.5) = 3
			// each, 6 in total, while 4 stacks over 2 receivers gives 2 each.
			int stacks = Mathf.CeilToInt((float)totalStacks / (float)allTargets.Count);
			for (int targetIndex = allTargets.Count - 1; targetIndex >= 0; targetIndex--)
			{
				CharacterState target = allTargets[targetIndex];
				TransferStatusEffect(target, statusEffectId, stacks, addParams, coreGameManagers, triggeringCharacter);
			}
		}
	}

	private void DistributeStatusEffectsRandomly(List<CharacterState> allTargets, List<(string, int)> statusEffectsToDistribute, RngId rngId, CharacterState.AddStatusEffectParams addParams, ICoreGameManagers coreGameManagers, CharacterState triggeringCharacter)
	{
		if (allTargets.Count == 0)
		{
			return;
		}
		foreach (var (statusEffectId, totalStacks) in statusEffectsToDistribute)
		{
			int stacksLeft = totalStacks;
			for (int targetIndex = allTargets.Count - 1; targetIndex >= 0; targetIndex--)
			{
				CharacterState target = allTargets[targetIndex];
				// Walks from the last receiver to the first, giving each a random share between 0
				// and stacksLeft. Index 0 takes whatever remains, so the shares sum to the total.
				// For example, with 5 stacks over 3 receivers, index 2 may roll 2, and index 1 may
				// then roll 3.
				int share = ((targetIndex == 0) ? stacksLeft : RandomManager.Range(0, stacksLeft + 1, rngId));
				TransferStatusEffect(target, statusEffectId, share, addParams, coreGameManagers, triggeringCharacter);
				stacksLeft -= share;
				// Once the stacks run out, the remaining receivers are skipped. In the example
				// above, index 0 gets nothing.
				if (stacksLeft == 0)
				{
					break;
				}
			}
		}
	}
}
