using System.Collections;
using System.Collections.Generic;
using LansaLix;
using LansaLix.Logging;
using UnityEngine;

/// <summary>
/// Card effect that moves, or with Skip Remove copies, a unit's status effects onto other units,
/// picked by the TransferTarget set in ParamInt.
/// </summary>
[SearchWindowPath("Status Effects")]
public sealed class CardEffectTransferAllStatusEffectsFromUnit : CardEffectBase
{
	public enum AllowedStatusEffectType
	{
		BuffsAndDebuffs,
		DebuffsOnly,
		BuffsOnly
	}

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
	/// Set at the start of each ApplyEffect and read by TransferStatusEffect, so it holds only the
	/// current application's setting.
	/// </summary>
	private bool allowStackModificationOnTransfer;

	/// <summary>
	/// Only these targets roll the battle RNG, so these are the ones the effect skips in preview
	/// mode.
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
		allowStackModificationOnTransfer = cardEffectState.GetParamBool();
		bool skipRemove = cardEffectState.GetParamBool2();
		// A preview skips random targets so that preview does not roll the battle RNG.
		if (coreGameManagers.GetSaveManager().PreviewMode && HasRandomTarget(cardEffectState, coreGameManagers.GetCombatManager()))
		{
			yield break;
		}
		// With no selfTarget the first target is the source; with neither, nothing can be
		// transferred.
		CharacterState characterState = cardEffectParams.selfTarget;
		if (characterState == null)
		{
			if (cardEffectParams.targets.Count == 0)
			{
				Log.Warning(LogGroups.Gameplay, "[CardEffectTransferAllStatusEffectsFromUnit] Cannot transfer status effects, no source unit was provided");
				yield break;
			}
			characterState = cardEffectParams.targets[0];
		}
		RoomState room = characterState.GetCurrentRoom();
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
			GatherStatusEffectsToTransfer(characterState, cardEffectState.GetSourceCardEffectData().GetParamStatusEffects(), allowedTypes, coreGameManagers, statusEffectsToTransfer);
			if (statusEffectsToTransfer.Count == 0)
			{
				yield break;
			}
			// Removal uses the stack counts gathered before, so it runs ahead of any additions.
			// This way a source that is also among the receivers keeps what it is given.
			if (!skipRemove)
			{
				using (GenericPools.Get<CharacterState.RemoveStatusEffectParams>(out var getResult2))
				{
					getResult2.ApplyEffectParams<CardEffectTransferAllStatusEffects>(cardEffectParams);
					getResult2.showNotification = true;
					foreach (var item2 in statusEffectsToTransfer)
					{
						characterState.RemoveStatusEffect(item2.Item1, item2.Item2, getResult2);
					}
				}
			}
			using (GenericPools.Get<CharacterState.AddStatusEffectParams>(out var getResult3))
			{
				getResult3.ApplyEffectParams<CardEffectTransferAllStatusEffects>(cardEffectState, cardEffectParams);
				using (GenericPools.GetList<CharacterState>(out var result))
				{
					RngId rngId = RngId.Battle;
					Team.Type teamType = characterState.GetTeamType();
					// An enum value outside the switch matches no case and transfers nothing,
					// though the source has already lost its effects unless Skip Remove is set.
					switch ((TransferTarget)cardEffectState.GetParamInt())
					{
						case TransferTarget.RandomSingleUnitOnOpposingTeam:
							room.AddCharactersToList(result, Team.GetOppositeTeam(teamType));
							if (result.Count > 0)
							{
								int index2 = RandomManager.Range(0, result.Count, rngId);
								CharacterState characterState3 = result[index2];
								foreach (var (statusEffectId2, stacks2) in statusEffectsToTransfer)
								{
									TransferStatusEffect(characterState3, statusEffectId2, stacks2, getResult3, coreGameManagers, characterState);
								}
							}
							break;
						case TransferTarget.RandomSingleUnitOnHeroTeam:
							room.AddCharactersToList(result, Team.Type.Heroes);
							if (result.Count > 0)
							{
								int index3 = RandomManager.Range(0, result.Count, rngId);
								CharacterState characterState4 = result[index3];
								foreach (var (statusEffectId3, stacks3) in statusEffectsToTransfer)
								{
									TransferStatusEffect(characterState4, statusEffectId3, stacks3, getResult3, coreGameManagers, characterState);
								}
							}
							break;
						case TransferTarget.RandomlyDistributedAcrossOpposingTeam:
							room.AddCharactersToList(result, Team.GetOppositeTeam(teamType));
							DistributeStatusEffectsRandomly(result, statusEffectsToTransfer, rngId, getResult3, coreGameManagers, characterState);
							break;
						case TransferTarget.FrontFriendlyUnit:
							room.AddCharactersToList(result, teamType);
							if (result.Count > 0)
							{
								// Index 0 of the team list is the front unit. This can be the
								// source itself, which then gets its own effects back.
								CharacterState characterState2 = result[0];
								foreach (var (statusEffectId, stacks) in statusEffectsToTransfer)
								{
									TransferStatusEffect(characterState2, statusEffectId, stacks, getResult3, coreGameManagers, characterState);
								}
							}
							break;
						case TransferTarget.CopyToEachUnitOnOpposingTeam:
							room.AddCharactersToList(result, Team.GetOppositeTeam(teamType));
							CopyStatusEffects(result, statusEffectsToTransfer, getResult3, coreGameManagers, characterState);
							break;
						case TransferTarget.CopyToEachUnitOnFriendlyTeam:
							room.AddCharactersToList(result, teamType);
							CopyStatusEffects(result, statusEffectsToTransfer, getResult3, coreGameManagers, characterState);
							break;
						case TransferTarget.RandomlyDistributedAcrossFriendlyTeam:
							room.AddCharactersToList(result, teamType);
							DistributeStatusEffectsRandomly(result, statusEffectsToTransfer, rngId, getResult3, coreGameManagers, characterState);
							break;
						case TransferTarget.RandomlyDistributedAcrossHeroTeam:
							room.AddCharactersToList(result, Team.Type.Heroes);
							DistributeStatusEffectsRandomly(result, statusEffectsToTransfer, rngId, getResult3, coreGameManagers, characterState);
							break;
						case TransferTarget.CopyToEachUnitOnHeroTeam:
							room.AddCharactersToList(result, Team.Type.Heroes);
							CopyStatusEffects(result, statusEffectsToTransfer, getResult3, coreGameManagers, characterState);
							break;
						case TransferTarget.EvenlyDistributedAcrossOpposingTeam:
							room.AddCharactersToList(result, Team.GetOppositeTeam(teamType));
							DistributeStatusEffectsEvenly(result, statusEffectsToTransfer, getResult3, coreGameManagers, characterState);
							break;
						case TransferTarget.EvenlyDistributedAcrossFriendlyTeam:
							room.AddCharactersToList(result, teamType);
							DistributeStatusEffectsEvenly(result, statusEffectsToTransfer, getResult3, coreGameManagers, characterState);
							break;
						case TransferTarget.EvenlyDistributedAcrossHeroTeam:
							room.AddCharactersToList(result, Team.Type.Heroes);
							DistributeStatusEffectsEvenly(result, statusEffectsToTransfer, getResult3, coreGameManagers, characterState);
							break;
					}
				}
			}
		}
	}

	private void GatherStatusEffectsToTransfer(CharacterState character, StatusEffectStackData[] stacks, AllowedStatusEffectType allowedTypes, ICoreGameManagers coreGameManagers, List<(string, int)> results)
	{
		// A non-empty list of effects is used as given, with no buff or debuff filter and no
		// hidden check. Each entry records the source's current stacks, which can be zero.
		if (stacks.Length != 0)
		{
			StatusEffectStackData[] array = stacks;
			foreach (StatusEffectStackData statusEffectStackData in array)
			{
				int statusEffectStacks = character.GetStatusEffectStacks(statusEffectStackData.statusId);
				string item = statusEffectStackData.statusId;
				results.Add((item, statusEffectStacks));
			}
			return;
		}
		using (GenericPools.GetList<CharacterState.StatusEffectStack>(out var result))
		{
			character.GetStatusEffects(ref result, false);
			foreach (CharacterState.StatusEffectStack item2 in result)
			{
				// "horde", effects with no data and hidden effects are never gathered. Only the
				// Positive and Negative display categories are; every other category is skipped.
				if (!(item2.State.GetStatusId() == "horde") && item2.State.GetSourceStatusEffectData() != null && !item2.State.GetSourceStatusEffectData().IsHidden())
				{
					switch (item2.State.GetDisplayCategory())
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
					int count = item2.Count;
					string item3 = item2.State.GetStatusId();
					results.Add((item3, count));
				}
			}
		}
	}

	private void TransferStatusEffect(CharacterState target, string statusId, int stacks, CharacterState.AddStatusEffectParams addParams, ICoreGameManagers coreGameManagers, CharacterState triggeringCharacter)
	{
		StatusEffectData statusEffectDataById = coreGameManagers.GetStatusEffectManager().GetStatusEffectDataById(statusId);
		// A non-stackable effect is added only to a unit that does not have it yet. An id with no
		// data is ignored.
		if (statusEffectDataById != null && (statusEffectDataById.IsStackable() || !target.HasStatusEffect(statusId)))
		{
			target.AddStatusEffect(statusId, stacks, addParams, triggeringCharacter, allowStackModificationOnTransfer);
		}
	}

	/// <summary>
	/// Every target gets the full stack count, so the total number of stacks grows with the team
	/// size.
	/// </summary>
	private void CopyStatusEffects(List<CharacterState> allTargets, List<(string, int)> statusEffectsToDistribute, CharacterState.AddStatusEffectParams addParams, ICoreGameManagers coreGameManagers, CharacterState triggeringCharacter)
	{
		if (allTargets.Count == 0)
		{
			return;
		}
		foreach (var (statusEffectId, stacks) in statusEffectsToDistribute)
		{
			for (int num = allTargets.Count - 1; num >= 0; num--)
			{
				CharacterState target = allTargets[num];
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
		foreach (var (statusEffectId, num2) in statusEffectsToDistribute)
		{
			// Rounding up means the total handed out can exceed the source's stacks. For example,
			// 5 stacks over 3 units gives each unit 2, which is 6 in all.
			int stacks = Mathf.CeilToInt((float)num2 / (float)allTargets.Count);
			// Like the other spreads, this walks the list from the back, so index 0, the front
			// unit, is served last.
			for (int num = allTargets.Count - 1; num >= 0; num--)
			{
				CharacterState target = allTargets[num];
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
		foreach (var (statusEffectId, num2) in statusEffectsToDistribute)
		{
			int num3 = num2;
			for (int num = allTargets.Count - 1; num >= 0; num--)
			{
				CharacterState target = allTargets[num];
				// Each unit takes a random share from 0 to the remainder, and the front unit takes
				// whatever is left, so the total equals the original count. A share of 0 is still
				// sent to TransferStatusEffect.
				int val = ((num == 0) ? num3 : RandomManager.Range(0, num3 + 1, rngId));
				TransferStatusEffect(target, statusEffectId, val, addParams, coreGameManagers, triggeringCharacter);
				num3 -= val;
				// Stop once the stacks run out, so the units further forward get nothing.
				if (num3 == 0)
				{
					break;
				}
			}
		}
	}
}
