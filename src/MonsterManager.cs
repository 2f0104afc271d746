using System;
using System.Collections;
using System.Collections.Generic;
using LansaLix;
using LansaLix.Logging;
using UnityEngine;

/// <summary>
/// The player's units in the train: their spawning from cards and effects and their turn.
/// </summary>
public sealed class MonsterManager : CharacterManager
{
	private CardStatistics cardStatistics;
	private CharacterState lastSpawnedMorsel;

	public override Team.Type GetTeamType()
	{
		return Team.Type.Monsters;
	}

	public override void NewProviderAvailable(IProvider newProvider)
	{
		base.NewProviderAvailable(newProvider);
		DepInjector.MapProvider(newProvider, ref cardStatistics);
	}

	public override void ProviderRemoved(IProvider removeProvider)
	{
		base.ProviderRemoved(removeProvider);
		DepInjector.UnmapProvider(removeProvider, ref cardStatistics);
	}

	/// <summary>
	/// True when the room is open to units and has both a free point and the capacity for the size.
	/// With echoIfModifierFails the player is told why the spawn is refused.
	/// </summary>
	public bool GetCanSpawnMonster(int roomIndex, SpawnPoint spawnPoint, int slotsNeeded, bool echoIfModifierFails = false)
	{
		RoomState room = roomManager != null ? roomManager.GetRoom(roomIndex) : null;
		if (room == null || !room.IsRoomEnabled() || room.GetIsPyreRoom())
		{
			return false;
		}

		if (spawnPoint != null && spawnPoint.GetCharacterState() != null && room.GetFirstEmptyMonsterPoint() == null)
		{
			return false;
		}

		if (room.IsAtMaxSpawnPointsInUse(Team.Type.Monsters) || room.WillBeAtCapacity(Team.Type.Monsters, slotsNeeded))
		{
			if (echoIfModifierFails)
			{
				Log.Info(LogGroups.Gameplay, $"MonsterManager: room {roomIndex} has no room for a unit of size {slotsNeeded}");
			}
			return false;
		}
		return true;
	}

	/// <summary>
	/// Creates a unit in the room and puts it in the team. The spawn mode picks its point when none
	/// is given. onBeforeSpawnTriggers runs once the unit stands in the room, before any spawn
	/// trigger. With fireSpawnTriggers the unit runs its spawn (OnSpawnNotFromCard too when it does
	/// not come from playing its card); without, the team is only told that it arrived.
	/// </summary>
	public IEnumerator CreateMonsterState(CharacterData characterData, CardState spawnerCard, int roomIndex, Action<CharacterState> onCreated, SpawnMode spawnMode, SpawnPoint spawnPoint = null, CharacterState.SetupVfxData setupVfxData = null, bool createInPreviewState = false, RelicState sourceRelic = null, CharacterState sourceCharacter = null, CardEffectState sourceEffect = null, bool spawnedNotFromCard = false, Action<CharacterState> onBeforeSpawnTriggers = null, bool fireSpawnTriggers = false)
	{
		RoomState room = roomManager != null ? roomManager.GetRoom(roomIndex) : null;
		if (room == null)
		{
			Log.Warning(LogGroups.Gameplay, $"MonsterManager: no room {roomIndex} to spawn {characterData}");
			yield break;
		}

		if (spawnPoint == null || spawnPoint.GetCharacterState() != null)
		{
			spawnPoint = spawnMode == SpawnMode.BackSlot ? roomManager.GetFirstEmptyMonsterPointFromBack(room) : room.GetFirstEmptyMonsterPoint();
		}
		if (spawnPoint == null)
		{
			Log.Info(LogGroups.Gameplay, $"MonsterManager: room {roomIndex} is full, {characterData} is not spawned");
			yield break;
		}

		roomManager.MarkRoomWillSpawnMonster(roomIndex);
		CharacterState created = null;
		yield return CreateCharacter(characterData, spawnerCard, spawnPoint, character => created = character, false, createInPreviewState || (saveManager != null && saveManager.PreviewMode));
		if (created == null)
		{
			yield break;
		}

		if (sourceRelic != null || sourceCharacter != null || sourceEffect != null)
		{
			Log.Info(LogGroups.Gameplay, $"MonsterManager: {created} spawned by {(object)sourceRelic ?? (object)sourceCharacter ?? sourceEffect}");
		}

		if (SubtypeManager.MorselSubtype != null && created.GetHasSubtype(SubtypeManager.MorselSubtype))
		{
			lastSpawnedMorsel = created;
		}

		onCreated?.Invoke(created);
		onBeforeSpawnTriggers?.Invoke(created);

		yield return TriggerTrainRoomAttachmentRoomStateSpawnModifiers(created, false);
		CardState fromCard = spawnedNotFromCard ? null : spawnerCard;
		if (fireSpawnTriggers)
		{
			yield return created.OnSpawn(fromCard);
		}
		else
		{
			yield return SendAddedNotifications(created, fromCard);
		}
		yield return TriggerTrainRoomAttachmentRoomStateSpawnModifiers(created, true);
	}

	public CharacterState GetLastSpawnedMorsel()
	{
		return lastSpawnedMorsel != null && characters.Contains(lastSpawnedMorsel) ? lastSpawnedMorsel : null;
	}

	/// <summary>
	/// The attachments of the unit's room act on it as it spawns: first before the spawn settles,
	/// then after.
	/// </summary>
	public IEnumerator TriggerTrainRoomAttachmentRoomStateSpawnModifiers(CharacterState character, bool afterSpawn)
	{
		RoomState room = character != null ? character.GetCurrentRoom() : null;
		if (room != null)
		{
			yield return room.ApplyTrainRoomAttachmentSpawnModifiers(character, afterSpawn);
		}
	}

	/// <summary>
	/// Units bring their enchantments and deathwish up to date before the fight.
	/// </summary>
	public IEnumerator PreCombat(BalanceData.TimingData timing)
	{
		foreach (CharacterState character in characters.ToArray())
		{
			character.TryUpdateEnchantments();
			character.TryUpdateDeathwish();
		}
		yield break;
	}

	/// <summary>
	/// A unit's own OnTurnBegin fires in its combat turn (CombatManager.RunUnitTurn), not here.
	/// </summary>
	public IEnumerator DoOnTeamTurnBeginEffects()
	{
		yield return combatManager.RunTriggerQueue();
	}

	/// <summary>
	/// The ability buttons show the units' cooldowns (the "cooldown" status) as the turn ends.
	/// </summary>
	public void EndTurn()
	{
		RefreshCharacterAbilityUI();
	}

	public IEnumerator DoEncounterCompleteEffects()
	{
		lastSpawnedMorsel = null;
		yield break;
	}

	public IEnumerator UpdateMoonPhasePlayerResource()
	{
		foreach (CharacterState character in characters.ToArray())
		{
			CardState spawnerCard = character.GetSpawnerCard();
			if (spawnerCard != null && cardStatistics != null)
			{
				yield return cardStatistics.OnPlayerResourceChanged(spawnerCard, character, CardStatistics.TrackedValueType.MoonPhase);
			}
		}
	}

	public void ClearPreviewCharacterStates()
	{
		foreach (CharacterState character in characters)
		{
			character.DisableCombatPreviews();
		}
	}

	public void RefreshCharacterAbilityUI()
	{
		foreach (CharacterState character in characters)
		{
			character.GetCharacterUI()?.RefreshUnitAbilityUI(character);
		}
	}

	public void RefreshEquipmentUI()
	{
		foreach (CharacterState character in characters)
		{
			foreach (CardState equipment in character.GetEquipment())
			{
				character.GetCharacterUI()?.ShowEquipment(character, equipment);
			}
		}
	}
}
