/*
 * Moves characters between train rooms by a signed number of rooms, with an optional teleport
 * goal. Bump first picks each target's destination through FindBumpSpawnPoint and rewrites spawn
 * point data, recording each move in a dictionary from character to old and new spawn point. It
 * then takes one of two paths: in preview mode it only stores bump amounts and fires shift
 * triggers; otherwise it reflows room positions, animates all moves at once, waits for them, and
 * runs merges and triggers. Targets whose bump was tried and failed, including rooted ones, get a
 * separate hero trigger at the end of the regular path. Setup caches the direction that the
 * tooltip key is built from.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using LansaLix;

[SearchWindowPath("Movement")]
public sealed class CardEffectBump : CardEffectBase, ICardEffectChangesUnitPosition, ICardEffect, ICardEffectStatuslessTooltip
{
	/// <summary>
	/// The underlying values -1 and 1 are cast to int in FindBumpSpawnPoint and used as the step
	/// per room, so Up raises the room index and Down lowers it.
	/// </summary>
	public enum BumpDirection
	{
		Down = -1,
		Up = 1
	}
	
	/// <summary>
	/// Reasons a target did not reach its full destination; IsAttempt sorts them into failed
	/// attempts and non-attempts.
	/// </summary>
	public enum BumpError
	{
		None,
		NoRoom,
		SameRoom,
		FurnaceRoom,
		DestroyedRoom,
		FullRoom,
		BossFurnaceRoom,
		ImmobileCharacter
	}

	/// <summary>
	/// Written only by Setup and read only by GetTooltipBaseKey, so the tooltip reflects the card
	/// data seen at setup time.
	/// </summary>
	private BumpDirection cachedBumpDirection;

	/// <summary>
	/// Lookup from each error to its localization key, read by GetErrorMessage.
	/// </summary>
	private static readonly Dictionary<BumpError, string> BumpErrorToMessageKey = new Dictionary<BumpError, string>()
	{
		{ BumpError.None, string.Empty },
		{ BumpError.NoRoom, "BumpError_NoRoom" },
		{ BumpError.SameRoom, "BumpError_SameRoom" },
		{ BumpError.FurnaceRoom, "BumpError_FurnaceRoom" },
		{ BumpError.DestroyedRoom, "BumpError_DestroyedRoom" },
		{ BumpError.FullRoom, "BumpError_FullRoom" },
		{ BumpError.BossFurnaceRoom, "BumpError_BossFurnaceRoom" },
		{ BumpError.ImmobileCharacter, "BumpError_ImmobileCharacter" }
	};
	
	/// <summary>
	/// Localizes the mapped key for the error; the warning branch is reached only for a value with
	/// no entry in the table.
	/// </summary>
	public static string GetErrorMessage(BumpError bumpError)
	{
		string message = string.Empty;

		if (BumpErrorToMessageKey.TryGetValue(bumpError, out message))
		{
			message = message.Localize();
		}
		else if (bumpError != BumpError.None)
		{
			LansaLix.Logging.Log.Warning(LansaLix.Logging.LogGroups.UI, $"Missing localization for bump error: {bumpError}");
		}

		return message;
	}

	public override PropDescriptions CreateEditorInspectorDescriptions()
	{
		var descriptions = new PropDescriptions();
		// Labels the generic integer parameter in the editor, since ApplyEffect reads it as the
		// bump amount.
		descriptions[CardEffectFieldNamesHelper.GetFieldName(CardEffectFieldNames.ParamInt)] = new PropDescription("Bump Amount", "");
		return descriptions;
	}

	public override void Setup(CardEffectState cardEffectState)
	{
		// Cached before base.Setup, using the card data's range or integer parameter.
		cachedBumpDirection = GetBumpDirection(cardEffectState.GetSourceCardEffectData());

		base.Setup(cardEffectState);
	}
	
	public override IEnumerator ApplyEffect(
		CardEffectState cardEffectState,
		CardEffectParams cardEffectParams,
		ICoreGameManagers coreGameManagers,
		ISystemManagers sysManagers)
	{
		// Passes the card's integer parameter as the signed bump amount with no teleport goal.
		yield return Bump(
			cardEffectState,
			cardEffectParams,
			coreGameManagers,
			cardEffectState.GetSourceCardEffectData().GetParamInt());
	}

	// teleportGoalSpawnPoint: if set and you fail to find that spawn point, no bump
	public static IEnumerator Bump(
		CardEffectState cardEffectState,
		CardEffectParams cardEffectParams,
		ICoreGameManagers coreGameManagers,
		int bumpAmount,
		SpawnPoint teleportGoalSpawnPoint = null)
	{
		// Phase one decides every destination before anything animates; a later phase then moves
		// and triggers all bumped characters together.
		RoomManager roomManager = coreGameManagers.GetRoomManager();
		HeroManager heroManager = coreGameManagers.GetHeroManager();
		CombatManager combatManager = coreGameManagers.GetCombatManager();
		SaveManager saveManager = coreGameManagers.GetSaveManager();
		
		// Pooled collections are returned when the using blocks end. bumpedCharacters uses
		// Dictionary.Add, so each target may appear only once in the targets.
		// bumpFriendsAndEnemies starts as the target list and, once the first loop ends, is reused
		// as scratch for room occupants.
		using (LansaLix.GenericPools.GetDictionary<CharacterState, CharacterState.SpawnPointAscensionData>(out var bumpedCharacters))
		using (LansaLix.GenericPools.GetList<CharacterState>(out var unbumpedEndOfTurnStatusCharacters))
		using (LansaLix.GenericPools.GetList<CharacterState>(out var bumpFriendsAndEnemies, cardEffectParams.targets))
		{
			for (int targetIndex = 0; targetIndex < bumpFriendsAndEnemies.Count; targetIndex++)
			{
				var character = bumpFriendsAndEnemies[targetIndex];
				var team = character.GetTeamType();
				BumpError error = BumpError.None;
				var oldSpawnPoint = roomManager.GetSpawnPointWithCharacter(character);
				var newSpawnPoint = default(SpawnPoint);
				
				// A character outside any spawn point is skipped with no notification and is not
				// counted as an attempt.
				if (oldSpawnPoint == null)
				{
					continue;
				}

				// An immobile target gets no destination search, so it shows the notification and
				// is recorded as a failed attempt further down.
				if (character.HasStatusEffect("immobile"))
				{
					error = BumpError.ImmobileCharacter;
				}
				else if (character.HasStatusEffect("rooted"))
				{
					var removeParams = new CharacterState.RemoveStatusEffectParams()
					{
						showNotification = true,
						sourceRelicState = cardEffectParams.sourceRelic,
						sourceCardState = cardEffectParams.playedCard
					};

					// Rooted absorbs this bump by losing one stack. The character is queued as a
					// failed attempt, and continue skips the notification and highlight reset.
					character.RemoveStatusEffect("rooted", 1, removeParams);
					
					unbumpedEndOfTurnStatusCharacters.Add(character);
					continue;
				}
				else if (!character.IsPyreHeart())
				{
					// A pyre heart leaves error as None and newSpawnPoint null, so it stays put
					// silently and is not counted as an attempt.
					newSpawnPoint = CardEffectBump.FindBumpSpawnPoint(
						character,
						bumpAmount,
						teleportGoalSpawnPoint,
						coreGameManagers,
						out error);
				}

				// The notification can show even when the character still moves, for example
				// FullRoom after a partial bump.
				if (error != BumpError.None)
				{
					character.ShowNotification(GetErrorMessage(error));
				}

				// With a teleport goal, landing in any other room cancels the move entirely, and
				// the character is neither recorded nor un-highlighted.
				if (teleportGoalSpawnPoint != null && newSpawnPoint != null && teleportGoalSpawnPoint.GetRoomOwner() != newSpawnPoint.GetRoomOwner())
				{
					continue;
				}
				
				if (newSpawnPoint != null)
				{
					if (character.IsOuterTrainBoss())
					{
						// Outer train bosses are moved through the hero manager instead of through
						// spawn point data.
						yield return heroManager.ForceMoveBoss(
							character,
							oldSpawnPoint.GetRoomOwner(),
							newSpawnPoint.GetRoomOwner(),
							GetBumpDirection(bumpAmount));
					}
					else
					{
						// When the character can merge into a unit already in the destination, the
						// spawn points are left unchanged; the merge itself runs in the later
						// ascension loop.
						bool shouldMergeWithNewRoomCharacters = StatusEffectHordeState.CanMergeCharactersInRoom(character, newSpawnPoint.GetRoomOwner(), coreGameManagers, out CharacterState newRoomCharacter);

						if (!shouldMergeWithNewRoomCharacters)
						{
							// Preview Mode: Set data directly
							if (saveManager.PreviewMode)
							{
								LansaLix.Logging.Log.Assert(oldSpawnPoint.IsPreview, LansaLix.Logging.LogGroups.Gameplay, "Attempting to alter non-preview SpawnPoint data during Preview Mode.");
								LansaLix.Logging.Log.Assert(newSpawnPoint.IsPreview, LansaLix.Logging.LogGroups.Gameplay, "Attempting to alter non-preview SpawnPoint data during Preview Mode.");
							
								// Preview only rewrites data; no room positions are reflowed.
								oldSpawnPoint.SetCharacterState(null);
								newSpawnPoint.SetCharacterState(character);
												
								character.SetSpawnPoint(newSpawnPoint);
							}
							// Regular Mode: Do actual move and update room data
							else
							{
								oldSpawnPoint.SetCharacterState(null);
								newSpawnPoint.SetCharacterState(character);
							
								// Both rooms reflow their positions for this team after the
								// occupant swap.
								oldSpawnPoint.GetRoomOwner().OrNull()?.UpdateSpawnPointPositions(team);
								newSpawnPoint.GetRoomOwner().OrNull()?.UpdateSpawnPointPositions(team);
							
								character.SetSpawnPoint(newSpawnPoint);

								if (teleportGoalSpawnPoint != null)
								{
									// Moves the character from the slot it landed in to the
									// teleport goal's slot index within the same room, then
									// reflows again.
									newSpawnPoint.GetRoomOwner().OrNull()?.RearrangeCharacter(
										team,
										newSpawnPoint.GetIndexInRoom(),
										teleportGoalSpawnPoint.GetIndexInRoom());
									newSpawnPoint.GetRoomOwner().OrNull()?.UpdateSpawnPointPositions(team);
								}
							}
						}
					}

					// With a teleport goal, the goal is recorded as the destination rather than
					// the first free slot that was found.
					bumpedCharacters.Add(character, new CharacterState.SpawnPointAscensionData(
						oldSpawnPoint,
						teleportGoalSpawnPoint ?? newSpawnPoint));
				}
				else
				{
					// Only real attempts are queued, so NoRoom and None do not get the failed-move
					// hero trigger.
					if (IsAttempt(error))
					{
						unbumpedEndOfTurnStatusCharacters.Add(character);
					}
				}

				if (!saveManager.PreviewMode)
				{	
					character.GetCharacterUI().SetHighlightVisible(false, SelectionStyle.DEFAULT);
				}
			}

			// Preview path: nothing animates, and triggers run straight from the recorded data.
			if (saveManager.PreviewMode)
			{
				foreach (var bumpCharacter in bumpedCharacters)
				{
					var character = bumpCharacter.Key;
					var spawnPointData = bumpCharacter.Value;
					var oldSpawnPoint = spawnPointData.oldSpawnPoint;
					var newSpawnPoint = spawnPointData.newSpawnPoint;
					var oldSpawnPointRoomIndex = oldSpawnPoint.GetRoomOwner().OrNull()?.GetRoomIndex() ?? -1;
					var newSpawnPointRoomIndex = newSpawnPoint.GetRoomOwner().OrNull()?.GetRoomIndex() ?? -1;
					// Signed room difference, for example room 1 to room 3 gives 2; a missing room
					// counts as index -1.
					var previewBumpAmount = newSpawnPointRoomIndex - oldSpawnPointRoomIndex;
					character.SetPreviewBumpAmount(previewBumpAmount);

					if (character.IsOuterTrainBoss())
					{
						continue;
					}

					// Same-team occupants of the old room and then of the new room get shift
					// triggers; bosses are skipped.
					bumpFriendsAndEnemies.Clear();
					oldSpawnPoint.GetRoomOwner().OrNull()?.AddCharactersToList(bumpFriendsAndEnemies, character.GetTeamType());
					
					foreach (var otherCharacter in bumpFriendsAndEnemies)
					{
						if (otherCharacter.IsOuterTrainBoss())
						{
							continue;
						}

						yield return heroManager.ShiftCharacterTrigger(otherCharacter);
					}

					bumpFriendsAndEnemies.Clear();
					newSpawnPoint?.GetRoomOwner().OrNull()?.AddCharactersToList(bumpFriendsAndEnemies, character.GetTeamType());
					
					foreach (var otherCharacter in bumpFriendsAndEnemies)
					{
						if (otherCharacter.IsOuterTrainBoss())
						{
							continue;
						}
					
						yield return heroManager.ShiftCharacterTrigger(otherCharacter);
					}
					
					yield return character.UpdateMoonPhaseUnderstanding();
				}
				
				// Called once after all bumps, not once per character.
				yield return roomManager.HandleRoomUnitOrderPossiblyChanged();
			}
			else
			{
				// First pass reflows both rooms for every non-boss that will not merge, before any
				// animation starts.
				foreach (var bumpCharacter in bumpedCharacters)
				{
					var character = bumpCharacter.Key;
					var spawnPointData = bumpCharacter.Value;
					var oldSpawnPoint = spawnPointData.oldSpawnPoint;
					var newSpawnPoint = spawnPointData.newSpawnPoint;

					var team = character.GetTeamType();

					if (!character.IsOuterTrainBoss())
					{
						if (!StatusEffectHordeState.CanMergeCharactersInRoom(character, newSpawnPoint.GetRoomOwner(), coreGameManagers, out CharacterState newRoomCharacter))
						{
							oldSpawnPoint.GetRoomOwner().OrNull()?.UpdateSpawnPointPositions(team, -1, false, true);     // ADD TO AVOID SPAWN POINT OVERLAPs
							newSpawnPoint.GetRoomOwner().OrNull()?.UpdateSpawnPointPositions(team, -1, false, true);
						}
					}
				}
				
				// Enchantment updates stay off while units are in transit and are turned back on
				// only after every move has finished.
				roomManager.AllowEnchantmentUpdates = false;

				// Counts only non-boss movers, so the third non-boss character moved gets index 2.
				int globalHeroTargetIndex = 0;
				foreach (var bumpedCharacter in bumpedCharacters)
				{
					var character = bumpedCharacter.Key;
					var spawnPointData = bumpedCharacter.Value;
					var oldSpawnPoint = spawnPointData.oldSpawnPoint;
					var newSpawnPoint = spawnPointData.newSpawnPoint;
				
					var oldSpawnPointRoomIndex = oldSpawnPoint.GetRoomOwner().OrNull()?.GetRoomIndex() ?? -1;
					var newSpawnPointRoomIndex = newSpawnPoint.GetRoomOwner().OrNull()?.GetRoomIndex() ?? -1;

					character.ChatterClearedSignal.Dispatch(true);
					
					if (character.HasStatusEffect("relentless"))
					{
						// Relentless characters select their destination room before moving.
						yield return roomManager.GetRoomUI().SetSelectedRoom(newSpawnPointRoomIndex, false);
					}
					
					if (!character.IsOuterTrainBoss())
					{
						// Only starts the move; all moves run together, and the next loop waits
						// for them.
						character.MoveUpDownTrain(newSpawnPoint, globalHeroTargetIndex, oldSpawnPointRoomIndex);

						++globalHeroTargetIndex;
					}
				}

				// Wait for all characters to finish their move
				foreach (var bumpedCharacter in bumpedCharacters)
				{
					var character = bumpedCharacter.Key;
					if (character.IsOuterTrainBoss())
					{
						continue;
					}

					// WaitUntil checks the flag once per frame until this character's movement is
					// done.
					yield return new WaitUntil(delegate { return character.IsMovementDone; });
				}
				
				if (!saveManager.PreviewMode)
				{
					// Counts every recorded entry, bosses and merges included.
					saveManager.IncrementRunStat(RunStat.StatType.UnitsBumped, bumpedCharacters.Count, null);
					saveManager.IncrementTrackedValueForUnlocks(MetagameSaveData.TrackedValue.UnitsMoved, bumpedCharacters.Count);
				}

				roomManager.AllowEnchantmentUpdates = true;
				
				// Ascension shifts (Horde merges, move triggers, unit reorganize, etc.)
				foreach (var bumpedCharacter in bumpedCharacters)
				{
					var character = bumpedCharacter.Key;
					var team = character.GetTeamType();
					var spawnPointData = bumpedCharacter.Value;
					var oldSpawnPoint = spawnPointData.oldSpawnPoint;
					var newSpawnPoint = spawnPointData.newSpawnPoint;
					var oldRoom = oldSpawnPoint?.GetRoomOwner();
					var newRoom = newSpawnPoint?.GetRoomOwner();

					if (character.HasStatusEffect("relentless"))
					{
						// Runs for bosses too, before the boss skip below. Rooms from the old
						// index up to but not including the new one are destroyed: old 1 and new 3
						// destroys rooms 1 and 2, and a downward move destroys none.
						yield return character.DoAttackAnimation(coreGameManagers.GetAllGameData().GetBalanceData().GetAnimationTimingData(), true);

						// Destroy rooms AFTER updating characters spawn points (more stable this way)
						int oldRoomIndex = oldRoom.OrNull()?.GetRoomIndex() ?? -1;
						int newRoomIndex = newRoom.OrNull()?.GetRoomIndex() ?? -1;
						for (int i = oldRoomIndex; i < newRoomIndex; i++)
						{
							yield return roomManager.GetRoom(i).DestroyRoom();
						}
					}

					if (character.IsOuterTrainBoss())
					{
						continue;
					}
					
					// This should happen before passive triggers, since monster passive triggers usually check if they have other monsters in their room.
					if (StatusEffectHordeState.CanMergeCharactersInRoom(character, newRoom, coreGameManagers, out CharacterState newRoomCharacter))
					{
						// The merge happens here, after the animation, because phase one left the
						// spawn data untouched for merging characters.
						yield return StatusEffectHordeState.MergeCharactersInRoom(character, newRoomCharacter, cardEffectState?.GetCardEffect(), coreGameManagers);
					}
				   
					if (team == Team.Type.Heroes)
					{
						// The direction comes from the sign of the requested amount, not from any
						// loop or clamp applied later.
						yield return heroManager.PostAscensionDescensionSingularCharacterTrigger(character, GetBumpDirection(bumpAmount));
					}
					
					// All other special triggers
					bumpFriendsAndEnemies.Clear();
					// Same trigger pattern as the preview path, but limited to the mover's own
					// team.
					oldSpawnPoint?.GetRoomOwner().OrNull()?.AddCharactersToList(bumpFriendsAndEnemies, team);
					foreach (var otherCharacter in bumpFriendsAndEnemies)
					{
						if (otherCharacter.IsOuterTrainBoss())
						{
							continue;
						}
					
						yield return heroManager.ShiftCharacterTrigger(otherCharacter);
					}
					
					bumpFriendsAndEnemies.Clear();
					newSpawnPoint?.GetRoomOwner().OrNull()?.AddCharactersToList(bumpFriendsAndEnemies, team);
					foreach (var otherCharacter in bumpFriendsAndEnemies)
					{
						if (otherCharacter.IsOuterTrainBoss())
						{
							continue;
						}
					
						yield return heroManager.ShiftCharacterTrigger(otherCharacter);
					}

					yield return character.UpdateMoonPhaseUnderstanding();
				}

				// Only heroes among the failed attempts get the trigger, with the final flag set
				// to true; rooted characters are included.
				foreach (var failedBumpCharacter in unbumpedEndOfTurnStatusCharacters)
				{
					// Ascension-descension system (Ex. golds spawning on their side)
					if (failedBumpCharacter.GetTeamType() == Team.Type.Heroes)
					{
						yield return heroManager.PostAscensionDescensionSingularCharacterTrigger(failedBumpCharacter, GetBumpDirection(bumpAmount), true);
					}
				}
			   
				yield return roomManager.HandleRoomUnitOrderPossiblyChanged();
			}
		}
	}

	/// <summary>
	/// Walks one room at a time in the bump direction and keeps the last spawn point found, so a
	/// blocked step stops the walk short. For example, +3 with the second room full ends one room
	/// up and reports FullRoom, and Bump still moves the character there.
	/// </summary>
	private static SpawnPoint FindBumpSpawnPoint(
		CharacterState target,
		int bumpAmount,
		SpawnPoint teleportGoalSpawnPoint,
		ICoreGameManagers coreGameManagers,
		out BumpError bumpError)
	{
		RoomManager roomManager = coreGameManagers.GetRoomManager();
		// Bump only calls this for a character that has a spawn point, so this is not null here.
		SpawnPoint targetSpawnPoint = roomManager.GetSpawnPointWithCharacter(target);
		RoomState targetRoom = targetSpawnPoint.GetRoomOwner();

		if (targetRoom == null)
		{
			bumpError = BumpError.NoRoom;
			return null;
		}
		
		int targetRoomIndex = targetRoom.GetRoomIndex();

		bumpError = BumpError.None;

		int maxTrainRoomIndex = roomManager.GetNumRooms() - 1;
		// With 4 rooms the top index is 3, so an amount of 10 becomes 3 and -10 becomes -3.
		bumpAmount = Mathf.Clamp(bumpAmount, -maxTrainRoomIndex, maxTrainRoomIndex);
		BumpDirection bumpDirection = GetBumpDirection(bumpAmount);

		bool isTrainRoomLoop = false;
		// A looping character whose upward move would reach or pass the top room goes down to room
		// 0 instead: from room 1 with +2 in 4 rooms, 1+2 ≥ 3, so it moves down 1 step.
		if (target.GetLoopsBetweenTrainFloors() && bumpDirection == BumpDirection.Up)
		{
			if (targetRoomIndex + bumpAmount >= maxTrainRoomIndex)
			{
				bumpDirection = BumpDirection.Down;
				bumpAmount = targetRoomIndex;
				isTrainRoomLoop = true;
			}
		}
			
		for (int index = 1; index <= Mathf.Abs(bumpAmount); index++)
		{
			// The clamp keeps the index valid when the start room plus the steps passes an end of
			// the train.
			int bumpRoomIndex = Mathf.Clamp(targetRoomIndex + index * (int)bumpDirection, 0, maxTrainRoomIndex);
			RoomState bumpRoom = roomManager.GetRoom(bumpRoomIndex);

			if (!bumpRoom.IsRoomEnabled())
			{
				// When a teleport goal lies in a different room, a disabled room is passed over
				// instead of stopping the walk.
				if (
					teleportGoalSpawnPoint != null &&
					teleportGoalSpawnPoint.GetRoomOwner().OrNull()?.GetRoomIndex() != bumpRoomIndex
				)
				{
					continue;
				}
				
				bumpError = BumpError.DestroyedRoom;
				break;
			}
			
			SpawnPoint bumpSpawnPoint = null;
			// We should avoid bumping into rooms with furnaces that aren't going to the boss
			if (target.IsOuterTrainBoss())
			{
				// A boss can enter a pyre room only during its Relentless attack phase.
				if (bumpRoom.GetIsPyreRoom() && target.GetBossState().GetCurrentAttackPhase() != BossState.AttackPhase.Relentless)
				{
					bumpError = BumpError.BossFurnaceRoom;
					break;
				}
				
				bumpSpawnPoint = bumpRoom.GetOuterTrainSpawnPoint();
			}
			else if (target.GetTeamType() == Team.Type.Heroes)
			{
				bumpSpawnPoint = bumpRoom.GetFirstEmptyHeroPoint();
			}
			else if (target.GetTeamType() == Team.Type.Monsters)
			{
				if (bumpRoom.GetIsPyreRoom())
				{
					bumpError = BumpError.FurnaceRoom;
					break;
				}
				
				if (StatusEffectHordeState.CanMergeCharactersInRoom(target, bumpRoom, coreGameManagers, out CharacterState existingRoomCharacter))
				{
					// The destination is the occupant's own spawn point, so Bump sees a merge and
					// leaves the spawn data alone.
					bumpSpawnPoint = roomManager.GetSpawnPointWithCharacter(existingRoomCharacter);
				}
				else if (
					teleportGoalSpawnPoint != null &&
					teleportGoalSpawnPoint.GetRoomOwner().OrNull()?.GetRoomIndex() != bumpRoomIndex
				) {
					// While heading for a teleport goal in another room, intermediate monster
					// rooms are passed without taking a slot.
					continue;
				}
				else
				{
					bumpSpawnPoint = bumpRoom.GetFirstEmptyMonsterPoint();
				}
			}
			
			// If we are trying to teleport to a Full Room instead of just Bumping to it
			if (bumpSpawnPoint == null)
			{
				bumpError = BumpError.FullRoom;
				break;
			}

			targetSpawnPoint = bumpSpawnPoint;
		}

		// If we are "bumping" to the same train room do nothing (useful for no-reach buffs)
		if ((targetSpawnPoint?.GetRoomOwner().OrNull()?.GetRoomIndex() ?? targetRoomIndex) == targetRoomIndex)
		{
			bumpError = BumpError.SameRoom;
			return null;
		}
				
		// The loop trigger is queued only when the whole walk succeeded and the target is still
		// alive.
		if (isTrainRoomLoop && bumpError == BumpError.None && target != null && target.IsAlive)
		{
			coreGameManagers.GetCombatManager().QueueTrigger(target, trigger: CharacterTriggerData.Trigger.OnTrainRoomLoop);
		}
		
		return targetSpawnPoint;
	}

	private static BumpDirection GetBumpDirection(CardEffectData cardEffectData)
	{
		// A range wholly above zero means Up and one wholly below means Down; a range that spans
		// zero falls back to the integer parameter, where zero means Down.
		if (cardEffectData.GetUseIntRange())
		{
			if (cardEffectData.GetParamMinInt() > 0)
			{
				return BumpDirection.Up;
			}
			else if (cardEffectData.GetParamMaxInt() < 0)
			{
				return BumpDirection.Down;
			}
		}
		
		if (cardEffectData.GetParamInt() > 0)
		{
			return BumpDirection.Up;
		}

		return BumpDirection.Down;
	}
	
	private static BumpDirection GetBumpDirection(int bumpAmount)
	{
		// Zero counts as Down.
		if (bumpAmount > 0)
		{
			return BumpDirection.Up;
		}
		
		return BumpDirection.Down;
	}
	
    static private bool IsAttempt(BumpError bumpError)
    {
        // Every error except None and NoRoom counts as a failed attempt.
        switch (bumpError)
        {
            case BumpError.SameRoom:
            case BumpError.FurnaceRoom:
            case BumpError.DestroyedRoom:
            case BumpError.FullRoom:
            case BumpError.BossFurnaceRoom:
            case BumpError.ImmobileCharacter:
                return true;
            default:
                return false;
        }
    }

	public string GetTooltipBaseKey(CardEffectState cardEffectState)
	{
		// Yields a key such as CardEffectBump_Up, built from the direction cached in Setup.
		var directionName = cachedBumpDirection.ToString();
		return $"CardEffectBump_{directionName}";
	}

	public int GetDynamicStrength(CardEffectState cardEffectState, RelicManager relicManager)
	{
		// This effect always reports a strength of 0.
		return 0;
	}
}
