using System;
using System.Collections;
using System.Collections.Generic;
using LansaLix;
using LansaLix.Logging;
using UnityEngine;

/// <summary>
/// The enemies that board the train: their waves from the scenario's spawn pattern, their climb
/// toward the pyre, the boss outside the train, and the end of the battle once all are beaten.
/// </summary>
public sealed class HeroManager : CharacterManager
{
	private const float MaxClimbSeconds = 5f;

	private bool combatActive;
	private int nextWaveIndex;
	private int trueFinalBossIndex;
	private CharacterState outerTrainBoss;

	public bool IsTrueFinalBoss => GetSpawnPattern()?.GetBossType() == SpawnPatternData.BossType.TrueFinalBoss;

	public override Team.Type GetTeamType()
	{
		return Team.Type.Heroes;
	}

	private SpawnPatternData GetSpawnPattern()
	{
		return saveManager?.GetCurrentScenarioData()?.GetSpawnPattern();
	}

	public void StartCombat()
	{
		combatActive = true;
		nextWaveIndex = 0;
		trueFinalBossIndex = 0;
		outerTrainBoss = null;
		combatManager.AllScenarioBossesDead = false;
	}

	public void StopCombat()
	{
		combatActive = false;
	}

	public IReadOnlyList<CharacterState> GetAllEnemies()
	{
		return characters;
	}

	#region Boss

	public bool HasBossEnemy => GetOuterTrainBossCharacter() != null;

	public CharacterState GetOuterTrainBossCharacter()
	{
		return outerTrainBoss != null && characters.Contains(outerTrainBoss) ? outerTrainBoss : null;
	}

	public bool HasNextBoss()
	{
		SpawnPatternData spawnPattern = GetSpawnPattern();
		return spawnPattern != null && spawnPattern.GetBossType() == SpawnPatternData.BossType.TrueFinalBoss && trueFinalBossIndex + 1 < spawnPattern.GetTrueFinalBosses().Count;
	}

	public void GetBossHP(out int hp, out int maxHP)
	{
		CharacterState boss = GetOuterTrainBossCharacter();
		hp = boss != null ? boss.GetHP() : 0;
		maxHP = boss != null ? boss.GetMaxHP() : 0;
	}

	/// <summary>
	/// Names the sins the scenario's enemies carry into this battle.
	/// </summary>
	public IEnumerator ShowOffEnemyRelics(ScreenManager screenManager)
	{
		ScenarioData scenario = saveManager?.GetCurrentScenarioData();
		if (scenario == null)
		{
			yield break;
		}

		foreach (RelicData relicData in scenario.GetEnemyRelicData())
		{
			Log.Info(LogGroups.Gameplay, $"HeroManager: enemy relic {relicData.GetID()} is in play");
			GetOuterTrainBossCharacter()?.ShowNotification(relicData.GetName(), PopupNotificationUI.Source.Relic);
		}
	}

	public IEnumerator PerformBossAction(BalanceData.TimingData timing, RoomUI roomUI, CombatManager.Phase combatPhase)
	{
		CharacterState boss = GetOuterTrainBossCharacter();
		if (boss == null || !boss.IsAlive)
		{
			yield break;
		}

		Log.Info(LogGroups.Gameplay, $"HeroManager: boss {boss} acts in phase {combatPhase}");
		yield return boss.PerformBossAction();
		if (boss.IsAlive)
		{
			boss.DecideNextAction(roomManager);
		}
		yield return combatManager.RunTriggerQueue();
	}

	/// <summary>
	/// Moves the boss outside the train to the room a card pushed it to.
	/// </summary>
	public IEnumerator ForceMoveBoss(CharacterState boss, RoomState fromRoom, RoomState toRoom, CardEffectBump.BumpDirection direction)
	{
		if (boss == null || toRoom == null || fromRoom == toRoom)
		{
			yield break;
		}

		SpawnPoint oldSpawnPoint = boss.GetSpawnPoint();
		SpawnPoint newSpawnPoint = toRoom.GetOuterTrainSpawnPoint();
		boss.SetSpawnPoint(newSpawnPoint, true);
		Log.Info(LogGroups.Gameplay, $"HeroManager: boss moved {direction} from room {fromRoom.GetRoomIndex()} to {toRoom.GetRoomIndex()}");
		yield return boss.OnCharacterAscend(boss.GetBalanceData().GetAnimationTimingData(), oldSpawnPoint, newSpawnPoint, roomManager.GetRoomUI());
		yield return PostAscensionDescensionSingularCharacterTrigger(boss, direction);
	}

	/// <summary>
	/// The next form of the true final boss takes the place of the one beaten at the pyre.
	/// </summary>
	public IEnumerator SpawnNextTrueFinalBossDuringPyreCombat(BalanceData.TimingData timing)
	{
		if (!HasNextBoss())
		{
			yield break;
		}

		trueFinalBossIndex++;
		SpawnPatternData.TrueFinalBoss nextBoss = GetSpawnPattern().GetTrueFinalBosses()[trueFinalBossIndex];
		if (nextBoss.characters.Count == 0)
		{
			yield break;
		}

		RoomState pyreRoom = roomManager.GetPyreRoom();
		yield return SpawnBoss(nextBoss.characters[0], pyreRoom, true);
	}

	private IEnumerator SpawnBoss(CharacterData bossData, RoomState room, bool trueFinalBoss)
	{
		if (bossData == null || room == null)
		{
			yield break;
		}

		CharacterState boss = null;
		yield return CreateCharacter(bossData, null, room.GetOuterTrainSpawnPoint(), character => boss = character);
		if (boss == null)
		{
			yield break;
		}

		if (trueFinalBoss)
		{
			boss.MarkTrueFinalBoss();
			// The true final boss stands outside each floor below the pyre: a part of it in every room
			// above this one, sharing this part's state.
			for (int roomIndex = room.GetRoomIndex() + 1; roomIndex < roomManager.GetNumRooms() - 1; roomIndex++)
			{
				yield return CreateCharacter(bossData, null, roomManager.GetRoom(roomIndex).GetOuterTrainSpawnPoint(), part =>
				{
					part.MarkTrueFinalBoss();
					part.SetLinkedCharacterState(boss);
				});
			}
		}
		outerTrainBoss = boss;
		boss.DecideInitialAction(roomManager);
		yield return boss.OnSpawn();
	}

	#endregion

	#region Spawning

	/// <summary>
	/// Brings in the boss outside the train, if the scenario has one, and the first wave.
	/// </summary>
	public IEnumerator BeginInitialSpawn(BalanceData.TimingData timing, CombatFtue combatFtue)
	{
		ScenarioData scenario = saveManager?.GetCurrentScenarioData();
		if (scenario == null)
		{
			Log.Error(LogGroups.Gameplay, "HeroManager: no scenario to spawn from");
			yield break;
		}

		if (scenario.HasOuterTrainBoss() || IsTrueFinalBoss)
		{
			yield return SpawnBoss(saveManager.GetCurrentScenarioBossCharacter(), roomManager.GetRoom(0), IsTrueFinalBoss);
		}

		yield return SpawnNextWave(timing);
	}

	/// <summary>
	/// A relic's substitution replaces the hero before it spawns.
	/// </summary>
	public IEnumerator SpawnHeroInRoom(CharacterData characterData, int roomIndex, CharacterState spawnedBy)
	{
		RoomState room = roomManager.GetRoom(roomIndex);
		SpawnPoint spawnPoint = room?.GetFirstEmptyHeroPoint();
		if (spawnPoint == null)
		{
			Log.Info(LogGroups.Gameplay, $"HeroManager: room {roomIndex} has no free point for {characterData}");
			yield break;
		}

		if (relicManager != null)
		{
			foreach (RelicEffectOnSpawnHeroSubstitution substitution in relicManager.GetRelicEffects(new List<RelicEffectOnSpawnHeroSubstitution>()))
			{
				if (substitution.TryGetSubstitution(characterData, out CharacterData substitute))
				{
					characterData = substitute;
					break;
				}
			}
		}

		CharacterState hero = null;
		yield return CreateCharacter(characterData, null, spawnPoint, character => hero = character, false, saveManager.PreviewMode);
		if (hero == null)
		{
			yield break;
		}

		if (spawnedBy != null)
		{
			Log.Info(LogGroups.Gameplay, $"HeroManager: {hero} spawned by {spawnedBy}");
		}
		yield return hero.OnSpawn();
	}

	/// <summary>
	/// The next group of the spawn pattern boards the bottom room. A looping scenario starts over
	/// when its groups run out.
	/// </summary>
	private IEnumerator SpawnNextWave(BalanceData.TimingData timing)
	{
		SpawnPatternData spawnPattern = GetSpawnPattern();
		if (spawnPattern == null)
		{
			yield break;
		}

		int numGroups = spawnPattern.GetNumGroups(false);
		if (nextWaveIndex >= numGroups)
		{
			if (!spawnPattern.GetIsLoopingScenario() || numGroups == 0)
			{
				yield break;
			}
			nextWaveIndex = 0;
		}

		SpawnGroupData group = spawnPattern.GetSpawnGroup(nextWaveIndex);
		nextWaveIndex++;
		if (group == null)
		{
			yield break;
		}

		List<CovenantState> covenants = new List<CovenantState>(saveManager.ActiveSaveData.GetCovenants());
		relicManager?.GetAdditionalSpawnPatternCovenants(covenants);

		Log.Info(LogGroups.Gameplay, $"HeroManager: wave {nextWaveIndex} of {numGroups} boards the train");
		foreach (CharacterData characterData in group.GetCharacters(covenants, saveManager.GetCurrentScenarioBossCharacter()))
		{
			yield return SpawnHeroInRoom(characterData, 0, null);
		}
		yield return roomManager.HandleRoomUnitOrderPossiblyChanged();
	}

	private bool HasMoreWaves()
	{
		SpawnPatternData spawnPattern = GetSpawnPattern();
		return spawnPattern != null && (spawnPattern.GetIsLoopingScenario() || nextWaveIndex < spawnPattern.GetNumGroups(false));
	}

	#endregion

	#region Turn

	public IEnumerator PreCombat(BalanceData.TimingData timing, RoomUI roomUI)
	{
		foreach (CharacterState character in characters.ToArray())
		{
			character.TryUpdateEnchantments();
			character.TryUpdateDeathwish();
		}
		yield break;
	}

	/// <summary>
	/// The heroes that survived their room's combat climb one floor, up to the pyre room. The top
	/// floors move first so that every hero finds the room above as it was left; the climbs run
	/// together, and the heroes react to their new floor once all have arrived.
	/// </summary>
	public IEnumerator DoTurn(BalanceData.TimingData timing, BalanceData.AnimationTimingData animationTiming)
	{
		int pyreRoomIndex = roomManager.GetNumRooms() - 1;
		List<(CharacterState hero, SpawnPoint from, SpawnPoint to)> moves = new List<(CharacterState, SpawnPoint, SpawnPoint)>();
		int arrivals = 0;
		for (int roomIndex = pyreRoomIndex - 1; roomIndex >= 0; --roomIndex)
		{
			RoomState nextRoom = roomManager.GetRoom(roomIndex + 1);
			foreach (CharacterState hero in CharactersInRoom(roomIndex))
			{
				if (hero == GetOuterTrainBossCharacter() || hero.IsTrueFinalBoss() || !hero.GetAscendsTrainAutomatically() || nextRoom == null || !nextRoom.IsRoomEnabled())
				{
					continue;
				}

				SpawnPoint destination = nextRoom.GetFirstEmptyHeroPoint();
				if (destination == null)
				{
					continue;
				}

				moves.Add((hero, hero.GetSpawnPoint(), destination));
				hero.SetSpawnPoint(destination, false, false);
				hero.MoveUpDownTrain(destination, moves.Count - 1, roomIndex, () => arrivals++);
			}
		}

		float deadline = Time.time + MaxClimbSeconds;
		while (arrivals < moves.Count && Time.time < deadline && !saveManager.PreviewMode)
		{
			yield return null;
		}

		foreach ((CharacterState hero, SpawnPoint from, SpawnPoint to) in moves)
		{
			if (hero != null && hero.IsAlive)
			{
				yield return hero.OnCharacterAscend(animationTiming, from, to, roomManager.GetRoomUI());
			}
		}

		yield return combatManager.RunTriggerQueue();
		yield return roomManager.HandleRoomUnitOrderPossiblyChanged();
	}

	/// <summary>
	/// The next wave boards, after the deployment turn; with none left and every hero and boss
	/// beaten, or once the true final boss is beaten, the battle is won.
	/// </summary>
	public IEnumerator DoEndOfTurn(BalanceData.TimingData timing)
	{
		if (!combatActive || combatManager.IsPlacementPhase)
		{
			yield break;
		}

		yield return SpawnNextWave(timing);
		yield return CheckForVictory();
	}

	private IEnumerator CheckForVictory()
	{
		if (!combatActive || HasNextBoss())
		{
			yield break;
		}

		bool trueFinalBossBeaten = IsTrueFinalBoss && combatManager.AllScenarioBossesDead;
		if (HasMoreWaves() && !trueFinalBossBeaten)
		{
			yield break;
		}

		foreach (CharacterState hero in characters)
		{
			if (hero.IsAlive && !hero.IsBeingRemoved() && !trueFinalBossBeaten)
			{
				yield break;
			}
		}

		combatActive = false;
		Log.Info(LogGroups.Gameplay, "HeroManager: no more heroes");
		foreach (ICharacterNotifications notification in GetNotifications())
		{
			yield return notification.NoMoreHeroes();
		}
		combatManager.StartCoroutine(combatManager.StopCombat(true));
	}

	/// <summary>
	/// A hero whose room lost or gained a unit looks again at what its room now holds.
	/// </summary>
	public IEnumerator ShiftCharacterTrigger(CharacterState character)
	{
		if (character == null || !character.IsAlive)
		{
			yield break;
		}

		character.TryUpdateEnchantments();
		character.TryUpdateDeathwish();
		yield return combatManager.RunTriggerQueue();
	}

	/// <summary>
	/// A hero moved up or down by a card, or held back, reacts to its new floor.
	/// </summary>
	public IEnumerator PostAscensionDescensionSingularCharacterTrigger(CharacterState character, CardEffectBump.BumpDirection direction, bool moveFailed = false)
	{
		if (character == null || !character.IsAlive)
		{
			yield break;
		}

		if (!moveFailed)
		{
			yield return character.HandleRoomMoonPhaseSet();
			yield return ApplyMoveDamageRelics(character, direction);
		}
		yield return ShiftCharacterTrigger(character);
	}

	/// <summary>
	/// The relics that punish an enemy moved up (or down) a floor hurt it; their damage ignores
	/// armor (DamageHelper).
	/// </summary>
	private IEnumerator ApplyMoveDamageRelics(CharacterState character, CardEffectBump.BumpDirection direction)
	{
		ICoreGameManagers coreGameManagers = allGameManagers.GetCoreManagers();
		foreach (RelicState relic in saveManager.GetAllRelics())
		{
			int damage = 0;
			IRelicEffect fired = null;
			if (direction == CardEffectBump.BumpDirection.Up)
			{
				foreach (RelicEffectDamageEnemyOnAscend effect in relic.GetEffectsOfType<RelicEffectDamageEnemyOnAscend>())
				{
					damage += effect.DamageAmount;
					fired = effect;
				}
			}
			else
			{
				foreach (RelicEffectDamageEnemyOnDescend effect in relic.GetEffectsOfType<RelicEffectDamageEnemyOnDescend>())
				{
					damage += effect.DamageAmount;
					fired = effect;
				}
			}
			if (damage > 0 && character.IsAlive)
			{
				relicManager.NotifyRelicTriggered(relic, fired);
				yield return character.ApplyDamage(damage, new CharacterState.ApplyDamageParams { damageSourceRelic = relic }, coreGameManagers.GetPlayerManager(), coreGameManagers.GetCardStatistics());
			}
		}
	}

	#endregion
}
