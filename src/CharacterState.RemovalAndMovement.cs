/*
 * Removes characters from combat and drives their on-screen movement. Removal runs as nested
 * coroutines: RemoveCharacter sends the true final boss (one instance per room) down its own path,
 * RemoveCharacterInner takes the unit off the active list, and the callback stage fires death
 * triggers, dissolves the unit and hands it to HideUnit, which puts it on the remove list. The
 * movement half is a state machine: each DoMovement method sets a MovementState, starts a UI
 * animation whose completion marks the state done and moves on to a resting state, and returns a
 * token for waiting callers. World-position moves go through one coroutine with a single queued
 * follow-up move.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using LansaLix;
using LansaLix.Audio;
using UnityEngine;

public sealed partial class CharacterState : MonoBehaviour, IHasWeakRef<CharacterState>
{
	/// <summary>
	/// Entry point for taking a unit out of combat. The destroyed-state assert runs before the boss
	/// check, so a unit already in the remove list cannot be removed twice.
	/// </summary>
	public IEnumerator RemoveCharacter(bool death, bool vanishUnit, List<CharacterState> activeList, List<CharacterState> removeList, RoomUI roomUI, bool isLastDeathInSet, bool ignoreTriggers = false, bool doNotFullyRemove = false, bool fireRemovedSignal = false)
	{
		this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
		if (this.IsTrueFinalBoss())
		{
			yield return this.RemoveTrueFinalBoss(death, vanishUnit, activeList, removeList, roomUI, isLastDeathInSet, ignoreTriggers, doNotFullyRemove, fireRemovedSignal);
		}
		else
		{
			yield return this.RemoveCharacterInner(death, vanishUnit, activeList, removeList, roomUI, isLastDeathInSet, ignoreTriggers, doNotFullyRemove, fireRemovedSignal);
		}
		yield break;
	}

	/// <summary>
	/// The true final boss has an outer-train-boss instance in each room. The instance in the
	/// unit's current room is removed in full. The room 0 instance, if it is a different one, is
	/// then removed with death and vanishUnit both false, so it only leaves the active list.
	/// </summary>
	private IEnumerator RemoveTrueFinalBoss(bool death, bool vanishUnit, List<CharacterState> activeList, List<CharacterState> removeList, RoomUI roomUI, bool isLastDeathInSet, bool ignoreTriggers, bool doNotFullyRemove, bool fireRemovedSignal)
	{
		RoomState firstRoom = this.roomManager.GetRoom(0);
		CharacterState tfbInFirstRoom = firstRoom.GetOuterTrainBoss();
		RoomState currentRoom = this.GetCurrentRoom(false);
		CharacterState tfbInCurrentRoom = currentRoom.GetOuterTrainBoss();
		yield return tfbInCurrentRoom.RemoveCharacterInner(death, vanishUnit, activeList, removeList, roomUI, isLastDeathInSet, ignoreTriggers, doNotFullyRemove, fireRemovedSignal);
		// By this point the current-room instance must have reached at least the InRemoveList
		// stage. That stage is set by HideUnit.
		TaskUtils.Assert(tfbInCurrentRoom.destroyedState >= CharacterState.DestroyedState.InRemoveList, "tfbInCurrentRoom.IsDestroyed(CharacterState.DestroyedState.InRemoveList)");
		if (tfbInCurrentRoom != tfbInFirstRoom)
		{
			yield return tfbInFirstRoom.RemoveCharacterInner(death: false, vanishUnit: false, activeList, removeList, roomUI, isLastDeathInSet);
		}
		yield break;
	}

	/// <summary>
	/// Does nothing unless the unit is still in activeList, so repeated calls are harmless. With
	/// vanishUnit false the unit leaves the active list and its chatter is cleared, but no death
	/// triggers run and it never reaches the remove list.
	/// </summary>
	private IEnumerator RemoveCharacterInner(bool death, bool vanishUnit, List<CharacterState> activeList, List<CharacterState> removeList, RoomUI roomUI, bool isLastDeathInSet, bool ignoreTriggers = false, bool doNotFullyRemove = false, bool fireRemovedSignal = false)
	{
		this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
		if (activeList.Contains(this))
		{
			activeList.Remove(this);
			this.SetAdditionalInformationHidden(true);
			this.ChatterClearedSignal.Dispatch(true);
			if (vanishUnit)
			{
				yield return this.RemoveCharacterInnerCallback(removeList, roomUI, death, isLastDeathInSet, ignoreTriggers, doNotFullyRemove, fireRemovedSignal);
			}
		}
		yield break;
	}

	/// <summary>
	/// The steps run in this order: death triggers, BeginDestroy, the optional removed signal, the
	/// dissolve, the pause, then leaving the spawn point. Triggers therefore run while the unit
	/// still holds its spawn point.
	/// </summary>
	private IEnumerator RemoveCharacterInnerCallback(List<CharacterState> removeList, RoomUI roomUI, bool death, bool isLastDeathInSet, bool ignoreTriggers = false, bool doNotFullyRemove = false, bool fireRemovedSignal = false)
	{
		this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
		yield return this.InnerCharacterDeath(death, null, ignoreTriggers);
		this.SetDestroyedState(CharacterState.DestroyedState.BeginDestroy);
		if (fireRemovedSignal)
		{
			yield return this.PrimaryStateInformation?.characterRemovedSignal.Invoke();
		}
		CharacterUI charUI = this.GetCharacterUI();
		// Pyre hearts never dissolve. The true final boss dissolves only when the animation timing
		// data allows it during its death.
		bool ignoreVisuals = this.isPyreHeart || (this.IsTrueFinalBoss() && !this.GetBalanceData().GetAnimationTimingData().allowDissolveDuringTfbDeath);
		if (!ignoreVisuals)
		{
			// HideUnit runs from the dissolve's completion callback, not here. The unit reaches
			// the remove list only when that animation ends.
			charUI.DoDeathDissolve(0f, this.GetBalanceData().GetAnimationTimingData().characterDeathDissolveDuration, 10, delegate()
			{
				this.HideUnit(removeList);
			});
		}
		if (isLastDeathInSet)
		{
			// Only the last death of a set pauses. Several units dying together therefore share
			// one pause and one re-centring.
			yield return CoreUtil.WaitForSecondsOrBreak(this.ActiveTiming.UnitCombatDeathPause);
		}
		if (this.GetSpawnPoint(false) != null && !doNotFullyRemove)
		{
			// The room is read before the spawn point is cleared. This makes the room the unit
			// stood in the one whose characters are re-centred.
			RoomState lastKnownRoom = this.GetCurrentRoom(false);
			this.RemoveFromSpawnPoint();
			if (isLastDeathInSet)
			{
				yield return roomUI.CenterCharacters(lastKnownRoom, true, false, false);
			}
		}
		// Units that skipped the dissolve are hidden at once. A true final boss that skipped it is
		// not hidden here at all.
		if (ignoreVisuals && !this.IsTrueFinalBoss())
		{
			this.HideUnit(removeList);
		}
		yield break;
	}

	/// <summary>
	/// Spawns the character manager's positional VFX and also the character's own death VFX.
	/// PlayPyreDeath shows only the latter.
	/// </summary>
	public void PlayDeathVfx()
	{
		CharacterUI charUI = this.GetCharacterUI();
		Vector3 vfxPos = charUI.transform.position;
		this.GetCharacterManager().SpawnVfxAtPosition(this, vfxPos);
		charUI.ShowEffectVFX(this, this.characterData.GetDeathVfx(), 0, CharacterUI.EffectVfxReason.None);
	}

	public void PlayPyreDeath()
	{
		this.GetCharacterUI().ShowEffectVFX(this, this.characterData.GetDeathVfx(), 0, CharacterUI.EffectVfxReason.None);
	}

	public void RemoveFromSpawnPoint()
	{
		this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
		this.SetSpawnPoint(null, false, false, null, 0f);
	}

	/// <summary>
	/// Leaves the unit visible in two cases: it is a pyre heart, or it has an OnDeath trigger that
	/// has not fired and it has not despawned. Either way the component is disabled, its transform
	/// tweens are killed and it is added to removeList.
	/// </summary>
	public void HideUnit(List<CharacterState> removeList)
	{
		bool destroyUnitVisibility = true;
		if (this.HasEffectTrigger(CharacterTriggerData.Trigger.OnDeath) && !this.PrimaryStateInformation.firedDeathTrigger && !this.PrimaryStateInformation.despawned)
		{
			destroyUnitVisibility = false;
		}
		if (this.isPyreHeart)
		{
			destroyUnitVisibility = false;
		}
		if (destroyUnitVisibility)
		{
			this.SetVisible(false);
		}
		base.enabled = false;
		this.KillTweens();
		removeList.Add(this);
		// From here on, every method that asserts against InRemoveList treats this unit as
		// destroyed.
		this.SetDestroyedState(CharacterState.DestroyedState.InRemoveList);
	}

	/// <summary>
	/// Runs every death consequence in order: room modifiers owned by the unit, its OnDeath
	/// trigger, OnDeath status effects, the card manager, harvest triggers, and finally room focus.
	/// Nothing runs unless death is true and ignoreTriggers is false.
	/// </summary>
	public IEnumerator InnerCharacterDeath(bool death, List<CharacterState> previewIgnoreCharacters = null, bool ignoreTriggers = false)
	{
		this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
		if (!death || ignoreTriggers)
		{
			yield break;
		}
		// In preview, the shared list stops one unit's death from being simulated twice when
		// deaths chain. The first call adds the unit, and a second call for it returns at once.
		if (this.PreviewMode && previewIgnoreCharacters != null)
		{
			if (previewIgnoreCharacters.Contains(this))
			{
				yield break;
			}
			previewIgnoreCharacters.Add(this);
		}
		foreach (IRoomStateModifier stateModifier in this.GetRoomStateModifiers<IRoomStateModifier>())
		{
			yield return stateModifier.OnRoomModifierOwnerKilled(this, this.allGameManagers.GetCoreManagers());
		}
		yield return this.combatManager.QueueAndRunTrigger(this, CharacterTriggerData.Trigger.OnDeath, null, true, true, null, 1, null);
		StatusEffectState.InputTriggerParams inputTriggerParams = new StatusEffectState.InputTriggerParams
		{
			attacked = this,
			associatedCharacter = this
		};
		StatusEffectState.OutputTriggerParams outputTriggerParams = new StatusEffectState.OutputTriggerParams();
		yield return this.statusEffectManager.TriggerStatusEffectOnUnit(StatusEffectData.TriggerStage.OnDeath, this, inputTriggerParams, outputTriggerParams, true);
		// The unit may already have left its spawn point, so the last known one is used instead.
		// If both are null, the card manager and harvest steps are skipped.
		SpawnPoint spawnPoint = this.GetSpawnPoint(false) ?? this.PrimaryStateInformation.lastKnownSpawnPoint;
		if (!this.PreviewMode && spawnPoint != null)
		{
			CardManager cardManager = this.allGameManagers.GetCardManager();
			if (cardManager != null)
			{
				cardManager.OnCharacterKilled(this, spawnPoint, this.allGameManagers.GetCoreManagers());
			}
		}
		if (spawnPoint != null && spawnPoint.GetRoomOwner() != null)
		{
			yield return this.ApplyHarvestTriggers(spawnPoint, true);
		}
		// Switches the room UI to the dying unit's room if it isn't already selected. Units with
		// no room index count as in focus.
		if (!this.IsRoomInFocus())
		{
			yield return this.FocusRoom();
		}
		yield break;
	}

	/// <summary>
	/// Every spawn point from the owning room's GetSpawnPointsByTeamType(false) that shares the
	/// dead unit's tag has its occupant receive an OnAllyDeath trigger. Empty points are skipped.
	/// </summary>
	private IEnumerator ApplyHarvestTriggers(SpawnPoint spawnPoint, bool runTriggerQueue = true)
	{
		foreach (SpawnPoint linkedHarvest in spawnPoint.GetRoomOwner().GetSpawnPointsByTeamType(false))
		{
			if (linkedHarvest.GetSpawnPointTag() == spawnPoint.GetSpawnPointTag())
			{
				CharacterState harvestChar = linkedHarvest.GetCharacter(false);
				if (harvestChar != null)
				{
					yield return this.combatManager.QueueAndRunTrigger(harvestChar, CharacterTriggerData.Trigger.OnAllyDeath, null, runTriggerQueue, true, null, 1, null);
				}
			}
		}
		yield break;
	}

	/// <summary>
	/// Compares against the room manager's selected room. A negative room index, meaning no room,
	/// gives false.
	/// </summary>
	public bool IsInCurrentSelectedRoom()
	{
		int currentRoomIndex = this.GetCurrentRoomIndex();
		return currentRoomIndex >= 0 && this.roomManager.CurrentSelectedRoom == currentRoomIndex;
	}

	/// <summary>
	/// Unlike IsInCurrentSelectedRoom, this compares against the room UI's selection and treats a
	/// negative index as in focus. FocusRoom is then never asked to select room -1.
	/// </summary>
	private bool IsRoomInFocus()
	{
		int currentRoomIndex = this.GetCurrentRoomIndex();
		return currentRoomIndex < 0 || this.roomManager.GetRoomUI().GetSelectedRoom() == currentRoomIndex;
	}

	private IEnumerator FocusRoom()
	{
		int currentRoomIndex = this.GetCurrentRoomIndex();
		if (currentRoomIndex >= 0)
		{
			yield return this.roomManager.GetRoomUI().SetSelectedRoom(currentRoomIndex, false);
		}
		yield break;
	}

	private void KillTweens()
	{
		base.transform.DOKill(false);
	}

	/// <summary>
	/// Does nothing when the value is unchanged, so the signal fires only on real changes. In
	/// preview mode the boss-death checks and the signal are skipped.
	/// </summary>
	private void UpdateHp(int newAmount)
	{
		this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
		if (this.PrimaryStateInformation.Hp != newAmount)
		{
			if (this.IsTrueFinalBoss() && this.IsOuterTrainBoss())
			{
				// Adds the HP lost by the outer true final boss. For example, going from 100 to 80
				// adds 20, and healing from 80 to 90 adds -10.
				this.combatManager.TrueFinalBossBattlePreviewHpChange += this.PrimaryStateInformation.Hp - newAmount;
			}
			this.PrimaryStateInformation.Hp = newAmount;
			if (!this.PreviewMode)
			{
				HeroManager heroManager = this.allGameManagers.GetHeroManager();
				// The scenario counts as won only when this boss or miniboss cannot be revived and
				// the hero manager has no next boss.
				if (this.IsDeadAndUnrevivable && heroManager != null && !heroManager.HasNextBoss() && (this.IsOuterTrainBoss() || this.IsMiniboss()))
				{
					this.combatManager.AllScenarioBossesDead = true;
					if (this.IsTrueFinalBoss())
					{
						this.combatManager.MoveAllTFBBossesIntoFinalAnimation(this);
					}
				}
				this.PrimaryStateInformation.hpChangedSignal.Dispatch(this, this.PrimaryStateInformation.Hp);
			}
		}
	}

	/// <summary>
	/// Idle has no animation to wait for, so the state is marked done as soon as it is entered. If
	/// the unit is already idle, only a token is returned.
	/// </summary>
	public CharacterState.MovementDoneToken DoMovementIdle()
	{
		this.CheckTransitionValidity(CharacterState.MovementState.None | CharacterState.MovementState.Idle | CharacterState.MovementState.BackgroundOut | CharacterState.MovementState.TeleportingOut | CharacterState.MovementState.Attacking | CharacterState.MovementState.HitReact, CharacterState.MovementState.Idle);
		if (this.movementStateCur.State == CharacterState.MovementState.Idle)
		{
			return this.CreateMovementDoneToken(null);
		}
		this.SetMovementState(CharacterState.MovementState.Idle);
		this.charUI.SetSortingLayer(SortingLayers.Default);
		this.charUI.DoIdleAnimation();
		this.movementStateCur.SetDone(false);
		return this.CreateMovementDoneToken(null);
	}

	/// <summary>
	/// Background is the resting state reached after a BackgroundIn fade finishes, or after a hit
	/// react that started from Background.
	/// </summary>
	private CharacterState.MovementDoneToken DoMovementBackground()
	{
		this.CheckTransitionValidity(CharacterState.MovementState.BackgroundIn | CharacterState.MovementState.HitReact, CharacterState.MovementState.Background);
		if (this.movementStateCur.State == CharacterState.MovementState.Background)
		{
			return this.CreateMovementDoneToken(null);
		}
		this.SetMovementState(CharacterState.MovementState.Background);
		this.movementStateCur.SetDone(false);
		return this.CreateMovementDoneToken(null);
	}

	/// <summary>
	/// Fades the unit into the background. When the fade completes, BackgroundIn is marked done and
	/// the unit moves on to Background. Calling again while the fade runs only attaches the
	/// callback to the move already running.
	/// </summary>
	public CharacterState.MovementDoneToken DoMovementBackgroundIn(float timeFade, float fadeAlpha, float fadeDetailsAlpha, float fadeGrayscale, float distFadeZ, CharacterState.MovementDoneCallback callback = null)
	{
		this.CheckTransitionValidity(CharacterState.MovementState.Idle | CharacterState.MovementState.Background | CharacterState.MovementState.BackgroundIn, CharacterState.MovementState.BackgroundIn);
		if (this.movementStateCur.State == CharacterState.MovementState.BackgroundIn)
		{
			return this.CreateMovementDoneToken(callback);
		}
		this.SetMovementState(CharacterState.MovementState.BackgroundIn);
		this.charUI.MoveToBackground(timeFade, fadeAlpha, fadeDetailsAlpha, fadeGrayscale, distFadeZ, delegate()
		{
			this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
			this.movementStateCur.SetDone(false);
			this.DoMovementBackground();
		});
		return this.CreateMovementDoneToken(callback);
	}

	/// <summary>
	/// The reverse of BackgroundIn: the unit fades to the foreground at the given sorting order,
	/// then settles into Idle.
	/// </summary>
	public CharacterState.MovementDoneToken DoMovementBackgroundOut(float timeFade, int sortingOrder = 0, CharacterState.MovementDoneCallback callback = null)
	{
		this.CheckTransitionValidity(CharacterState.MovementState.Idle | CharacterState.MovementState.Background | CharacterState.MovementState.BackgroundOut, CharacterState.MovementState.BackgroundOut);
		if (this.movementStateCur.State == CharacterState.MovementState.BackgroundOut)
		{
			return this.CreateMovementDoneToken(callback);
		}
		this.SetMovementState(CharacterState.MovementState.BackgroundOut);
		this.charUI.MoveToForeground(timeFade, sortingOrder, delegate()
		{
			this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
			this.movementStateCur.SetDone(false);
			this.DoMovementIdle();
		});
		return this.CreateMovementDoneToken(callback);
	}

	private CharacterState.MovementDoneToken DoMovementTeleported()
	{
		this.CheckTransitionValidity(CharacterState.MovementState.TeleportingIn | CharacterState.MovementState.Attacking | CharacterState.MovementState.HitReact, CharacterState.MovementState.Teleported);
		if (this.movementStateCur.State == CharacterState.MovementState.Teleported)
		{
			return this.CreateMovementDoneToken(null);
		}
		this.SetMovementState(CharacterState.MovementState.Teleported);
		this.movementStateCur.SetDone(false);
		return this.CreateMovementDoneToken(null);
	}

	/// <summary>
	/// Slides the unit along x to destWorldX, keeping its y and z. An attacker also gets speed-line
	/// VFX and is sorted in front. When the move ends the lines stop and the state becomes
	/// Teleported. A time of zero or less moves it instantly.
	/// </summary>
	public CharacterState.MovementDoneToken DoMovementTeleportingIn(float teleportTime, float destWorldX, bool attacker, CharacterState.MovementDoneCallback callback = null)
	{
		this.CheckTransitionValidity(CharacterState.MovementState.Idle | CharacterState.MovementState.Teleported | CharacterState.MovementState.TeleportingIn, CharacterState.MovementState.TeleportingIn);
		if (this.movementStateCur.State == CharacterState.MovementState.TeleportingIn)
		{
			return this.CreateMovementDoneToken(callback);
		}
		this.SetMovementState(CharacterState.MovementState.TeleportingIn);
		if (attacker)
		{
			this.charUI.OnAnimEvent(CharacterUI.AnimNote.VfxLinesStart);
			this.charUI.SetSortingLayer(SortingLayers.CharacterForeground);
		}
		CharacterState.WorldMovementData worldMovementData = default(CharacterState.WorldMovementData);
		worldMovementData.Reset(true);
		worldMovementData.position = new Vector3(destWorldX, base.transform.position.y, base.transform.position.z);
		worldMovementData.animationTime = teleportTime;
		worldMovementData.animate = (teleportTime > 0f);
		this.SetWorldPosition(worldMovementData, delegate()
		{
			this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
			this.charUI.OnAnimEvent(CharacterUI.AnimNote.VfxLinesStop);
			this.movementStateCur.SetDone(false);
			this.DoMovementTeleported();
		}, true);
		return this.CreateMovementDoneToken(callback);
	}

	/// <summary>
	/// Moves the unit back along x to destWorldX and returns it to Idle when it arrives. There is
	/// no VFX or sorting change.
	/// </summary>
	public CharacterState.MovementDoneToken DoMovementTeleportingOut(float teleportBackTime, float destWorldX, CharacterState.MovementDoneCallback callback = null)
	{
		this.CheckTransitionValidity(CharacterState.MovementState.Idle | CharacterState.MovementState.Teleported | CharacterState.MovementState.TeleportingOut, CharacterState.MovementState.TeleportingOut);
		if (this.movementStateCur.State == CharacterState.MovementState.TeleportingOut)
		{
			return this.CreateMovementDoneToken(callback);
		}
		this.SetMovementState(CharacterState.MovementState.TeleportingOut);
		CharacterState.WorldMovementData worldMovementData = default(CharacterState.WorldMovementData);
		worldMovementData.Reset(true);
		worldMovementData.position = new Vector3(destWorldX, base.transform.position.y, base.transform.position.z);
		worldMovementData.animationTime = teleportBackTime;
		worldMovementData.animate = (teleportBackTime > 0f);
		this.SetWorldPosition(worldMovementData, delegate()
		{
			this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
			this.movementStateCur.SetDone(false);
			this.DoMovementIdle();
		}, true);
		return this.CreateMovementDoneToken(callback);
	}

	/// <summary>
	/// Units linked to another character state hand their attack animation to that state. Unlike
	/// most other transitions, there is no early return when already attacking, so each call
	/// restarts the animation.
	/// </summary>
	public CharacterState.MovementDoneToken DoMovementAttacking(float beforeStrikeTime, float afterStrikeTime, CharacterState.MovementActionType movementActionType, CharacterState.MovementDoneCallback callback = null, CharacterUI.Anim anim = CharacterUI.Anim.Attack)
	{
		if (this._primaryStateInformation.linkedCharacterState != null)
		{
			return this._primaryStateInformation.linkedCharacterState.DoMovementAttacking(beforeStrikeTime, afterStrikeTime, movementActionType, callback, anim);
		}
		this.CheckTransitionValidity(CharacterState.MovementState.Idle | CharacterState.MovementState.Teleported, CharacterState.MovementState.Attacking);
		this.SetMovementState(CharacterState.MovementState.Attacking);
		this.charUI.DoAttackAnimation(this.GetFacing(), beforeStrikeTime, afterStrikeTime, movementActionType, delegate()
		{
			this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
			this.movementStateCur.SetDone(false);
			// After the strike the unit returns to the state it attacked from. If that state was
			// neither Idle nor Teleported, it stays in Attacking, marked done.
			CharacterState.MovementState statePrev = this.movementStateCur.StatePrev;
			if (statePrev != CharacterState.MovementState.Idle)
			{
				if (statePrev == CharacterState.MovementState.Teleported)
				{
					this.DoMovementTeleported();
				}
			}
			else
			{
				this.DoMovementIdle();
			}
		}, anim);
		return this.CreateMovementDoneToken(callback);
	}

	/// <summary>
	/// Linked units forward the hit react. A unit that is attacking or dying ignores it, and the
	/// token returned in that case is built without the caller's callback.
	/// </summary>
	public CharacterState.MovementDoneToken DoMovementHitReact(float timeHitReact, float pctTimeMoveBack, float distHitReactBack, CharacterState.MovementDoneCallback callback = null)
	{
		if (this._primaryStateInformation.linkedCharacterState != null)
		{
			return this._primaryStateInformation.linkedCharacterState.DoMovementHitReact(timeHitReact, pctTimeMoveBack, distHitReactBack, callback);
		}
		this.CheckTransitionValidity(CharacterState.MovementState.Idle | CharacterState.MovementState.Background | CharacterState.MovementState.Teleported | CharacterState.MovementState.Attacking | CharacterState.MovementState.HitReact, CharacterState.MovementState.HitReact, CharacterState.MovementState.Attacking);
		if (this.movementStateCur.State == CharacterState.MovementState.Attacking || this.movementStateCur.State == CharacterState.MovementState.Dying)
		{
			return this.CreateMovementDoneToken(null);
		}
		this.SetMovementState(CharacterState.MovementState.HitReact);
		// Re-entering HitReact while already in it only bumps this counter. The count is captured
		// so a callback from an older, overlapping hit react can tell it has been superseded.
		int setStateCount = this.movementStateCur.GetSetStateCount();
		this.charUI.DoDamageAnimation(this, this.GetFacing(), timeHitReact, pctTimeMoveBack, distHitReactBack, delegate()
		{
			this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
			// The callback finishes the hit react unless a newer hit react has started since. It
			// then returns to the state recorded as the hit-react return.
			if (this.movementStateCur.State != CharacterState.MovementState.HitReact || setStateCount == this.movementStateCur.GetSetStateCount())
			{
				this.movementStateCur.SetDone(false);
				CharacterState.MovementState stateHitReactReturn = this.movementStateCur.StateHitReactReturn;
				if (stateHitReactReturn == CharacterState.MovementState.Idle)
				{
					this.DoMovementIdle();
					return;
				}
				if (stateHitReactReturn == CharacterState.MovementState.Teleported)
				{
					this.DoMovementTeleported();
					return;
				}
				if (stateHitReactReturn != CharacterState.MovementState.Background)
				{
					return;
				}
				this.DoMovementBackground();
			}
		});
		return this.CreateMovementDoneToken(callback);
	}

	/// <summary>
	/// Linked units forward the death animation. The slide distance is zero unless the character
	/// data slides backwards. Dying has no follow-up state: the callback only marks it done.
	/// </summary>
	public CharacterState.MovementDoneToken DoMovementDying(CharacterState.MovementDoneCallback callback = null)
	{
		if (this._primaryStateInformation.linkedCharacterState != null)
		{
			return this._primaryStateInformation.linkedCharacterState.DoMovementDying(callback);
		}
		this.CheckTransitionValidity(CharacterState.MovementState.Idle | CharacterState.MovementState.Background | CharacterState.MovementState.Teleported | CharacterState.MovementState.Attacking | CharacterState.MovementState.HitReact | CharacterState.MovementState.Dying, CharacterState.MovementState.Dying, CharacterState.MovementState.Attacking | CharacterState.MovementState.HitReact);
		if (this.movementStateCur.State == CharacterState.MovementState.Dying)
		{
			return this.CreateMovementDoneToken(callback);
		}
		this.SetMovementState(CharacterState.MovementState.Dying);
		float deathSlideTiming = this.GetDeathSlideTiming(this.ActiveTiming);
		float deathSlideBackwardsDist = this.characterData.IsDeathSlidesBackwards() ? this.GetBalanceData().GetCharacterAnimationData().deathSlideDist : 0f;
		float dissolveDuration = this.GetBalanceData().GetAnimationTimingData().characterDeathDissolveDuration;
		this.charUI.DoDeathAnimation(this.GetFacing(), deathSlideTiming, deathSlideBackwardsDist, dissolveDuration, this.GetBalanceData(), delegate()
		{
			this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
			this.movementStateCur.SetDone(false);
		});
		return this.CreateMovementDoneToken(callback);
	}

	private bool CheckTransitionValidity(CharacterState.MovementState statesCanTransitionFrom, CharacterState.MovementState stateDest, CharacterState.MovementState statesOkToInterrupt = default)
	{
		return true;
	}

	public CharacterState.MovementState GetMovementState()
	{
		this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
		return this.movementStateCur.State;
	}

	/// <summary>
	/// Setting the same state again does not start a new state. It only increments the set-state
	/// count that DoMovementHitReact compares.
	/// </summary>
	private void SetMovementState(CharacterState.MovementState stateNew)
	{
		this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
		if (stateNew != this.movementStateCur.State)
		{
			this.movementStateCur.IncrState(stateNew, null);
		}
		else
		{
			this.movementStateCur.IncrSetStateCount();
		}
	}

	/// <summary>
	/// If the current movement is already done, the callback runs at once with false. Otherwise it
	/// is stored on the movement state to run when the movement completes. Either way the token
	/// wraps the current movement state.
	/// </summary>
	private CharacterState.MovementDoneToken CreateMovementDoneToken(CharacterState.MovementDoneCallback callback = null)
	{
		this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
		if (this.movementStateCur.IsDone())
		{
			if (callback != null)
			{
				callback(false);
			}
		}
		else
		{
			this.movementStateCur.AddCallback(callback);
		}
		return new CharacterState.MovementDoneToken(this.movementStateCur);
	}

	/// <summary>
	/// This assert uses the Destroyed level instead of InRemoveList, which most methods here use.
	/// Preview mode plays nothing. A cue in the character's own sound data is played from there,
	/// and any other cue through the general SFX path.
	/// </summary>
	public void PlayCharacterSound(string cueName)
	{
		this.AssertNotDestroyed(CharacterState.DestroyedState.Destroyed);
		if (this.PreviewMode)
		{
			return;
		}
		if (this.soundEffectData && this.soundEffectData.HasCue(cueName))
		{
			this.soundManager.PlaySfx(cueName, this.soundEffectData);
			return;
		}
		this.soundManager.PlaySfx(cueName, AudioSfxPriority.Normal, false);
	}

	/// <summary>
	/// For the outer true final boss, returns the room 0 instance. If the room manager, room 0 or
	/// that boss is missing, it returns itself.
	/// </summary>
	public CharacterState GetCharacterStateThatHasMesh()
	{
		if (this.IsTrueFinalBoss() && this.IsOuterTrainBoss())
		{
			return this.roomManager?.GetRoom(0)?.GetOuterTrainBoss() ?? this;
		}
		else
		{
			return this;
		}
	}

	/// <summary>
	/// For the true final boss, any room's instance being in preview counts. Otherwise only this
	/// unit's own flag is checked.
	/// </summary>
	public bool IsAnyPartInPreviewMode()
	{
		if (this.IsTrueFinalBoss())
		{
			int numRooms = this.roomManager.GetNumRooms();
			for (int i = 0; i < numRooms; i++)
			{
				CharacterState characterState = this.roomManager.GetRoom(i).GetOuterTrainBoss();
				if (characterState != null && characterState.PreviewMode)
				{
					return true;
				}
			}
		}
		return this.PreviewMode;
	}

	/// <summary>
	/// True when no movement coroutine has ever started or the last one has finished.
	/// </summary>
	public bool IsMovementDone
	{
		get
		{
			return this.movementCoroutineController == null || !this.movementCoroutineController.IsRunning();
		}
	}

	/// <summary>
	/// Monsters, and moves made by a card, glide straight to the destination. Other units take four
	/// chained moves: walk to the exit door's x, fade out and step to its z, jump to the entry
	/// door, then fade in and walk to the destination. endAction runs only after the last move.
	/// </summary>
	public void MoveUpDownTrain(SpawnPoint destinationSpawnPoint, int delayIndex, int prevRoomIndex, Action endAction = null, bool fromCard = false)
	{
		this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
		Ediface ediface = this.GetCharacterManager().GetEdiface();
		Vector3 destinationPos = destinationSpawnPoint.GetPosition();
		Vector3 exitDoorPos = ediface.GetExitDoorPosition(prevRoomIndex);
		Vector3 enterDoorPos = ediface.GetEnterDoorPosition(destinationSpawnPoint.GetRoomOwner().GetRoomIndex());
		// Staggers units moving together; for example delayIndex 3 waits 0.399 seconds. Moves made
		// by a card use half the duration.
		float delay = (float)delayIndex * 0.133f;
		float speedMultiplier = fromCard ? 0.5f : 1f;
		CharacterState.WorldMovementData worldMovementData = new CharacterState.WorldMovementData
		{
			position = new Vector3(exitDoorPos.x, base.transform.position.y, base.transform.position.z),
			animate = true,
			animationTime = this.AscensionMoveDuration * speedMultiplier,
			delay = delay
		};
		if (this.GetTeamType() == Team.Type.Monsters || fromCard)
		{
			worldMovementData.position = destinationPos;
			RoomState roomOwner = destinationSpawnPoint.GetRoomOwner();
			if (roomOwner != null)
			{
				roomOwner.UpdateSpawnPointPositions(this.GetTeamType(), -1, false, true);
			}
			this.SetWorldPosition(worldMovementData, endAction, true);
			this.allGameManagers.GetAchievementManager().CharacterBumped(this);
			return;
		}
		this.SetWorldPosition(worldMovementData, delegate
		{
			this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
			this.GetCharacterUI().DoSpriteFadeout(CharacterState.AscensionFadeoutDuration * speedMultiplier, true, 0f);
			this.soundManager.PlaySfx("Combat_Ascend", AudioSfxPriority.Normal, false);
			worldMovementData.position.z = exitDoorPos.z;
			worldMovementData.delay = 0f;
			this.SetWorldPosition(worldMovementData, delegate
			{
				this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
				worldMovementData.position = new Vector3(enterDoorPos.x, destinationPos.y, enterDoorPos.z);
				this.SetWorldPosition(worldMovementData, delegate
				{
					this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
					this.GetCharacterUI().DoSpriteFadeout(CharacterState.AscensionFadeoutDuration * speedMultiplier, false, 0f);
					worldMovementData.position = destinationPos;
					this.SetWorldPosition(worldMovementData, endAction, true);
					this.allGameManagers.GetAchievementManager().CharacterBumped(this);
				}, true);
			}, true);
		}, true);
	}

	/// <summary>
	/// Previews never move the transform, and neither do monsters in the monster-spawn room.
	/// Otherwise a forced restart, an idle controller or an instant move stops any running move and
	/// starts fresh. An animated move requested while another runs is queued instead, and replaces
	/// any move already queued.
	/// </summary>
	public void SetWorldPosition(CharacterState.WorldMovementData worldMovementData, Action onReachedPoint = null, bool restartCoroutine = false)
	{
		this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
		if (this.PreviewMode)
		{
			return;
		}
		if (this.GetTeamType() == Team.Type.Monsters && this.GetCurrentRoomIndex() == this.roomManager.GetRoomWithMonsterSpawn())
		{
			return;
		}
		if (restartCoroutine || this.IsMovementDone || !worldMovementData.animate)
		{
			this.queuedWorldMovementData = null;
			if (this.movementCoroutineController != null)
			{
				this.movementCoroutineController.Stop();
			}
			this.movementCoroutineController = this.StartCoroutineController(this.InnerSetWorldPosition(worldMovementData, onReachedPoint));
			return;
		}
		this.queuedWorldMovementData = new CharacterState.QueuedWorldMovementData
		{
			worldMovementData = worldMovementData,
			onReachedPoint = onReachedPoint
		};
	}

	public bool IsPlayingAtInstantSpeed()
	{
		SaveManager saveManager = this.saveManager;
		// With no save manager, the speed counts as Normal, so this returns false.
		return (saveManager?.GetActiveGameSpeed() ?? SaveManager.GameSpeed.Normal) == SaveManager.GameSpeed.Instant;
	}

	/// <summary>
	/// Moves the transform with smoothstep easing after the delay. At instant game speed, or for a
	/// non-animated move, it jumps straight to the target. onReachedPoint runs before the UI
	/// refresh. Any queued move is then run in the same coroutine.
	/// </summary>
	private IEnumerator InnerSetWorldPosition(CharacterState.WorldMovementData data, Action onReachedPoint)
	{
		Vector3 setPos = data.position;
		bool animate = data.animate && !this.IsPlayingAtInstantSpeed();
		// Adding epsilon keeps the division nonzero. A zero-length animated move still runs one
		// frame, at progress 0, before snapping to the target.
		float animTime = data.animationTime + float.Epsilon;
		float delayLeft = data.delay;
		if (animate)
		{
			yield return CoreUtil.WaitForSecondsOrBreak(delayLeft);
			Vector3 startPosition = base.transform.position;
			float timeElapsed = 0f;
			base.transform.position = Vector3.Lerp(startPosition, setPos, 0f);
			while (timeElapsed < animTime)
			{
				float progress = Mathf.Clamp(timeElapsed / animTime, 0f, 1f);
				base.transform.position = Vector3.Lerp(startPosition, setPos, Mathf.SmoothStep(0f, 1f, progress));
				yield return null;
				timeElapsed += Time.deltaTime;
			}
			base.transform.position = Vector3.Lerp(startPosition, setPos, 1f);
			if (onReachedPoint != null)
			{
				onReachedPoint();
			}
		}
		else
		{
			base.transform.position = setPos;
			if (onReachedPoint != null)
			{
				onReachedPoint();
			}
		}
		this.UpdateCharacterStateUI();
		if (this.queuedWorldMovementData != null)
		{
			// The queued move is copied and cleared before it runs, so a move queued while it runs
			// becomes the next follow-up rather than being lost.
			CharacterState.QueuedWorldMovementData copiedQueuedMovementData = this.queuedWorldMovementData.Copy();
			this.queuedWorldMovementData = null;
			yield return this.InnerSetWorldPosition(copiedQueuedMovementData.worldMovementData, copiedQueuedMovementData.onReachedPoint);
		}
		yield break;
	}

	/// <summary>
	/// Has no early-out, unlike EnableCombatPreviews. It always clears the preview flag, the health
	/// preview and the damaged-by-last-action flag.
	/// </summary>
	public void DisableCombatPreviews()
	{
		this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
		this.PreviewMode = false;
		this.charUI.GetHealthBarUI().DisableHealthPreview();
		this.SetWasDamagedByLastAction(false);
		this.SetBarsModifiable();
	}

	/// <summary>
	/// Calling this twice has no further effect. The dirty flags are cleared before the deep copy
	/// so the preview state starts with nothing marked dirty.
	/// </summary>
	public void EnableCombatPreviews()
	{
		this.AssertNotDestroyed(CharacterState.DestroyedState.InRemoveList);
		if (this.PreviewMode)
		{
			return;
		}
		this.PreviewMode = true;
		this._primaryStateInformation.hpDirtied = false;
		this._primaryStateInformation.statusEffectsDirtied.Clear();
		this._previewStateInformation = this._primaryStateInformation.DeepCopyForPreview();
		this.PrepareEnchantmentsForPreview();
		this.charUI.GetHealthBarUI().ShowDefaultHealthPreview();
		this.charUI.ApplyStateToUI(this, this.popupNotificationManager, int.MaxValue, true, true, null);
	}

	/// <summary>
	/// Reads the stack count for statusId from the primary state and from the preview state. A
	/// status missing from either gives 0 for that side.
	/// </summary>
	private void GetCombatPreviewEffectStacks(string statusId, out int primary, out int temporary)
	{
		CharacterState.StatusEffectStack statusEffectStack;
		this._primaryStateInformation.statusEffects.TryGetValue(statusId, out statusEffectStack);
		CharacterState.StatusEffectStack statusEffectStack2;
		this._previewStateInformation.statusEffects.TryGetValue(statusId, out statusEffectStack2);
		primary = ((statusEffectStack != null) ? statusEffectStack.Count : 0);
		temporary = ((statusEffectStack2 != null) ? statusEffectStack2.Count : 0);
	}

	public int PreviewDamageDelta { get; private set; }
}
