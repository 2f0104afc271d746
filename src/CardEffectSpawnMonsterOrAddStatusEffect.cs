/*
 * Card effect that gives a status to an existing monster in the selected room or, when no monster
 * there qualifies, spawns the configured character and gives the status to it instead. Setup
 * stores the source effect data that GetStatusEffectTargets reads to filter candidates by subtype,
 * so without Setup no target is ever found and every path falls through to spawning. TestEffect
 * and ApplyEffect make the same decision in the same order: an eligible target first, then a free
 * slot at the room's first monster point, then the slot of a dying monster in that room. The
 * character that received the status is kept in spawnedMonster for GetSpawnedMonster.
 */
using System;
using System.Collections.Generic;
using LansaLix;
using UnityEngine;

[SearchWindowPath("Units")]
public sealed class CardEffectSpawnMonsterOrAddStatusEffect : CardEffectBase, ICardEffectMonsterSpawner, ICardEffectKeywordParamIntFormatTooltip
{
	/// <summary>
	/// Failure is reported as a full room, the case where no target exists and no slot can be
	/// freed.
	/// </summary>
	public override CommonSelectionBehavior.SelectionError FailedEffectErrorMessageKey => CommonSelectionBehavior.SelectionError.RoomFull;

	/// <summary>
	/// Set in Setup; while null, GetStatusEffectTargets returns false.
	/// </summary>
	private CardEffectData effectData;

	/// <summary>
	/// Read by GetSpawnedMonster; stays null until ApplyEffect picks or spawns a character.
	/// </summary>
	private WeakRef<CharacterState> spawnedMonster;

	public override PropDescriptions CreateEditorInspectorDescriptions()
	{
		return new PropDescriptions
		{
			{
				CardEffectFieldNamesHelper.GetFieldName(CardEffectFieldNames.ParamStatusEffects),
				new PropDescription("Status Effect To Add", "If more than one provided, chooses one at random")
			},
			{
				CardEffectFieldNamesHelper.GetFieldName(CardEffectFieldNames.ParamCharacterData),
				new PropDescription("Character To Spawn", "If no valid targets for the Status Effect are present, this character will be spawned instead (with the Status Effect)")
			},
			{
				CardEffectFieldNamesHelper.GetFieldName(CardEffectFieldNames.DisallowStatusEffectStackModifiers),
				new PropDescription("Disallow Status Effect Stack Modifiers", "Ignore bonus stack count effects from Traits and Relics")
			}
		};
	}

	public override void Setup(CardEffectState cardEffectState)
	{
		effectData = cardEffectState.GetSourceCardEffectData();
	}

	/// <summary>
	/// Reports a spawn only when no existing monster qualifies for the status; room capacity is not
	/// checked here but in TestEffect.
	/// </summary>
	public bool CanSpawnMonster(CardEffectParams cardEffectParams, ICoreGameManagers coreGameManagers)
	{
		using var _ = GenericPools.GetList<CharacterState>(out var targets);
		if (GetStatusEffectTargets(cardEffectParams, coreGameManagers, ref targets))
		{
			return false;
		}
		return true;
	}

	public CharacterState GetSpawnedMonster()
	{
		if (spawnedMonster == null)
		{
			return null;
		}
		return spawnedMonster.Ref;
	}

	/// <summary>
	/// Uses the stack count of the first configured status, e.g. an entry of 3 stacks yields 3;
	/// with no entries it falls back to 1.
	/// </summary>
	public int GetCardRallyTriggerCount(CardEffectState cardEffectState)
	{
		StatusEffectStackData[] paramStatusEffects = cardEffectState.GetSourceCardEffectData().GetParamStatusEffects();
		if (paramStatusEffects != null && paramStatusEffects.Length != 0)
		{
			return paramStatusEffects[0].count;
		}
		return 1;
	}

	/// <summary>
	/// Succeeds when a target exists, otherwise when a slot is free at the room's first monster
	/// point, otherwise when a dying monster in this room can give up its slot. Pyre rooms and a
	/// missing room always fail.
	/// </summary>
	public override bool TestEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams, ICoreGameManagers coreGameManagers)
	{
		var selectedRoom = cardEffectParams.GetSelectedRoom(coreGameManagers.GetRoomManager());
		if (selectedRoom == null || selectedRoom.GetIsPyreRoom())
		{
			return false;
		}
		using var _ = GenericPools.GetList<CharacterState>(out var targets);
		if (GetStatusEffectTargets(cardEffectParams, coreGameManagers, ref targets))
		{
			return true;
		}
		var monsterPoint = selectedRoom.GetMonsterPoint(0);
		// Slots needed come from the played card's size, then the configured character's size,
		// then 1.
		var result = coreGameManagers.GetMonsterManager().GetCanSpawnMonster(roomIndex: selectedRoom.GetRoomIndex(), spawnPoint: monsterPoint, slotsNeeded: cardEffectParams.playedCard?.GetSize() ?? cardEffectState.GetParamCharacterData()?.GetSize() ?? 1, echoIfModifierFails: true);
		if (!result)
		{
			CharacterState dyingCharacter;
			// A full room is still acceptable if the dying monster's slot can be taken over, which
			// ApplyEffect does.
			result = IsEffectFromMonsterDeath(cardEffectParams, coreGameManagers, out dyingCharacter);
		}
		return result;
	}

	public override System.Collections.IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams, ICoreGameManagers coreGameManagers, ISystemManagers sysManagers)
	{
		coreGameManagers.GetCardManager();
		var combatManager = coreGameManagers.GetCombatManager();
		var monsterManager = coreGameManagers.GetMonsterManager();
		var relicManager = coreGameManagers.GetRelicManager();
		var selectedRoom = cardEffectParams.GetSelectedRoom(coreGameManagers.GetRoomManager());
		if (!(selectedRoom != null) || !selectedRoom.IsRoomEnabled())
		{
			yield break;
		}
		// Picks the status to apply from the configured entries; nothing happens if none results.
		var statusStack = CardEffectAddStatusEffect.GetStatusEffectStack(cardEffectState.GetSourceCardEffectData(), cardEffectState, cardEffectParams.targets, cardEffectParams.selfTarget, coreGameManagers);
		if (statusStack == null)
		{
			yield break;
		}
		var stackCount = statusStack.count;
		var allowStackModifiers = !cardEffectState.GetDisallowStatusEffectStackModifiers();
		var paramCharacterData = cardEffectState.GetParamCharacterData();
		// Relics that raise the spawn count scale the stacks instead of adding units, e.g. 3
		// stacks with a count of 2 gives 6; counts of 1 or less leave it unchanged.
		int unitSpawnCountModifiedByRelics = relicManager.GetUnitSpawnCountModifiedByRelics(paramCharacterData);
		if (unitSpawnCountModifiedByRelics > 1)
		{
			stackCount = stackCount * unitSpawnCountModifiedByRelics;
		}
		CharacterState spawnedCharacter = null;
		// The pooled params and target list are returned to their pools when this coroutine
		// finishes, so they must not be kept past it.
		using var addStatusEffectParamsReturnWrapper = GenericPools.Get<CharacterState.AddStatusEffectParams>(out var addStatusEffectParams);
		addStatusEffectParams.ApplyEffectParams<CardEffectSpawnMonsterOrAddStatusEffect>(cardEffectState, cardEffectParams);
		using var _ = GenericPools.GetList<CharacterState>(out var targets);
		if (GetStatusEffectTargets(cardEffectParams, coreGameManagers, ref targets))
		{
			// Existing-monster path: the first remaining candidate gets the status and the room's
			// spawn modifiers run for it, then the effect ends without spawning.
			spawnedCharacter = targets[0];
			spawnedCharacter.AddStatusEffect(statusStack.statusId, stackCount, addStatusEffectParams, null, allowStackModifiers);
			spawnedMonster = spawnedCharacter;
			// Triggered once with false and once with true, in that order.
			yield return monsterManager.TriggerTrainRoomAttachmentRoomStateSpawnModifiers(spawnedCharacter, false);
			yield return monsterManager.TriggerTrainRoomAttachmentRoomStateSpawnModifiers(spawnedCharacter, true);
			yield break;
		}
		SpawnPoint monsterPoint = selectedRoom.GetMonsterPoint(0);
		int slotsNeeded = cardEffectParams.playedCard?.GetSize() ?? cardEffectState.GetParamCharacterData()?.GetSize() ?? 1;
		if (!coreGameManagers.GetMonsterManager().GetCanSpawnMonster(selectedRoom.GetRoomIndex(), monsterPoint, slotsNeeded, true))
		{
			if (!IsEffectFromMonsterDeath(cardEffectParams, coreGameManagers, out var dyingCharacter))
			{
				yield break;
			}
			// Frees the dying monster's slot, recording where it stood, so the new character can
			// take that spawn point.
			dyingCharacter.SetLastKnownSpawnPoint();
			dyingCharacter.RemoveFromSpawnPoint();
		}
		// Spawns into the selected slot at the first monster point; the callback records the
		// character and gives it the status with the same stack count.
		yield return monsterManager.CreateMonsterState(paramCharacterData, null, selectedRoom.GetRoomIndex(), null, SpawnMode.SelectedSlot, monsterPoint, null, false, null, null, null, true, delegate(CharacterState character)
		{
			spawnedMonster = character;
			character.AddStatusEffect(statusStack.statusId, stackCount, addStatusEffectParams, null, allowStackModifiers);
		}, true);
		// Waits for the spawn pause, then lets the room react to the changed unit order.
		yield return CoreUtil.WaitForSecondsOrBreak(combatManager.ActiveTiming.CharacterSpawnPause);
		yield return coreGameManagers.GetRoomManager().HandleRoomUnitOrderPossiblyChanged();
	}

	/// <summary>
	/// Lists every configured status id for tooltips, not only the one applied.
	/// </summary>
	public override void GetTooltipsStatusList(CardEffectState cardEffectState, ref List<string> outStatusIdList)
	{
		foreach (var p in cardEffectState.GetSourceCardEffectData().GetParamStatusEffects())
		{
			outStatusIdList.Add(p.statusId);
		}
	}

	public string GetTooltipBaseKey(CardEffectState cardEffectState)
	{
		return "CardEffectSpawnMonsterOrAddStatusEffect";
	}

	/// <summary>
	/// Fills targets with monsters in the selected room that are alive or revivable, are neither
	/// boss nor pyre heart, and pass the subtype filter when one is set. Returns true if any
	/// remain; disabled or pyre rooms and a missing Setup give false.
	/// </summary>
	private bool GetStatusEffectTargets(CardEffectParams cardEffectParams, ICoreGameManagers coreGameManagers, ref List<CharacterState> targets)
	{
		if (effectData == null)
		{
			return false;
		}
		SubtypeData targetCharacterSubtype = effectData.GetTargetCharacterSubtype();
		RoomState selectedRoom = cardEffectParams.GetSelectedRoom(coreGameManagers.GetRoomManager());
		if (selectedRoom == null || !selectedRoom.IsRoomEnabled() || selectedRoom.GetIsPyreRoom())
		{
			return false;
		}
		selectedRoom.AddCharactersToList(targets, Team.Type.Monsters, true, true);
		// Walks backwards so RemoveAt does not shift an unchecked entry past the index.
		for (int num = targets.Count - 1; num >= 0; num--)
		{
			CharacterState characterState = targets[num];
			if (characterState.IsDeadAndUnrevivable || characterState.IsBoss() || characterState.IsPyreHeart())
			{
				targets.RemoveAt(num);
			}
			else if (targetCharacterSubtype != null && !targetCharacterSubtype.IsNone && !characterState.GetCharacterManager().DoesCharacterPassSubtypeCheck(characterState, targetCharacterSubtype))
			{
				targets.RemoveAt(num);
			}
		}
		return targets.Count > 0;
	}

	/// <summary>
	/// True only when the effect comes from a monster that is dead beyond revival, is neither boss
	/// nor pyre heart, and stood in the selected room; that character is returned so its slot can
	/// be reused.
	/// </summary>
	private bool IsEffectFromMonsterDeath(CardEffectParams cardEffectParams, ICoreGameManagers coreGameManagers, out CharacterState dyingCharacter)
	{
		dyingCharacter = null;
		RoomState selectedRoom = cardEffectParams.GetSelectedRoom(coreGameManagers.GetRoomManager());
		if (selectedRoom == null)
		{
			return false;
		}
		CharacterState characterState = cardEffectParams.dyingCharacter;
		if (characterState == null || characterState.IsBoss() || characterState.IsPyreHeart())
		{
			return false;
		}
		if (!characterState.IsDeadAndUnrevivable)
		{
			return false;
		}
		if (!characterState.GetTeamType().HasFlag(Team.Type.Monsters) || characterState.GetCurrentRoomIndex() != selectedRoom.GetRoomIndex())
		{
			return false;
		}
		dyingCharacter = characterState;
		return true;
	}
}
