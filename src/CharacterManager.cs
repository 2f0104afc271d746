/*
 * Keeps one team's characters in a list and runs their life cycle. Manager fields arrive through
 * dependency injection, and notification listeners are registered the same way. CreateCharacter
 * instantiates the prefab and adds it to the list before its setup coroutine runs. During a combat
 * preview, created characters are tracked and deaths are only simulated and recorded;
 * ClearPreviewList undoes both. Outside a preview, removal hands the character the team and
 * removal lists, and ProcessRemovals later destroys what is in removeList. The per-character
 * combat hooks iterate over copies or fresh lists, so the team can change while they yield.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LansaLix;
using LansaLix.Logging;
using UnityEngine;

/// <summary>
/// What the hero and monster managers share: the team's characters in the train, their creation,
/// previews, notifications and removal.
/// </summary>
public abstract class CharacterManager : MonoBehaviour, IProvider, IClient, ICharacterManager
{
	/// <summary>
	/// The template every character of the team is built from; its data then makes it the unit.
	/// </summary>
	[SerializeField]
	private CharacterState characterPrefab;
	/// <summary>
	/// SpawnVfxAtPosition spawns this; with no prefab set, no effect appears.
	/// </summary>
	[SerializeField]
	private GameObject deathVfxPrefab;

	/// <summary>
	/// Every character of the team, in the order added. Characters created in a preview stay here
	/// until ClearPreviewList takes them out.
	/// </summary>
	protected readonly List<CharacterState> characters = new List<CharacterState>();
	/// <summary>
	/// Characters waiting for ProcessRemovals to destroy them. FilterIgnoredCharacters already
	/// leaves them out.
	/// </summary>
	protected readonly List<CharacterState> removeList = new List<CharacterState>();
	/// <summary>
	/// Characters created while a preview runs; ClearPreviewList removes and destroys them.
	/// </summary>
	private readonly List<CharacterState> previewSpawnedCharacters = new List<CharacterState>();
	/// <summary>
	/// Characters whose death a preview simulated. They stay in characters, but
	/// FilterIgnoredCharacters hides them until the list is cleared.
	/// </summary>
	private readonly List<CharacterState> previewRemovedCharacters = new List<CharacterState>();
	/// <summary>
	/// Listeners; AddCharactersNotification never adds the same one twice.
	/// </summary>
	private readonly List<ICharacterNotifications> notifications = new List<ICharacterNotifications>();
	/// <summary>
	/// Static, so the hero and monster managers share one counter, and ids keep rising for the life
	/// of the app. The first character created gets 1.
	/// </summary>
	private static int nextCheatId = 1;

	protected AllGameManagers allGameManagers;
	protected SaveManager saveManager;
	protected CombatManager combatManager;
	protected RoomManager roomManager;
	protected CardManager cardManager;
	protected RelicManager relicManager;
	protected GameVFXManager vfxManager;

	public abstract Team.Type GetTeamType();

	public CharacterState GetCharacterPrefab()
	{
		return characterPrefab;
	}

	private void Start()
	{
		// Registration here is undone in OnDestroy.
		DepInjector.AddProvider(this);
	}

	private void OnDestroy()
	{
		DepInjector.Remove(this);
	}

	public virtual void NewProviderAvailable(IProvider newProvider)
	{
		// These fields stay null until mapped here, which is why later methods check roomManager,
		// combatManager, saveManager and the others before use.
		DepInjector.MapProvider(newProvider, ref allGameManagers);
		DepInjector.MapProvider(newProvider, ref saveManager);
		DepInjector.MapProvider(newProvider, ref combatManager);
		DepInjector.MapProvider(newProvider, ref roomManager);
		DepInjector.MapProvider(newProvider, ref cardManager);
		DepInjector.MapProvider(newProvider, ref relicManager);
		DepInjector.MapProvider(newProvider, ref vfxManager);
		// Any provider that also implements ICharacterNotifications becomes a listener;
		// ProviderRemoved drops it again.
		if (newProvider is ICharacterNotifications characterNotifications)
		{
			AddCharactersNotification(characterNotifications);
		}
	}

	public void NewProviderFullyInstalled(IProvider newProvider)
	{
	}

	public virtual void ProviderRemoved(IProvider removeProvider)
	{
		DepInjector.UnmapProvider(removeProvider, ref allGameManagers);
		DepInjector.UnmapProvider(removeProvider, ref saveManager);
		DepInjector.UnmapProvider(removeProvider, ref combatManager);
		DepInjector.UnmapProvider(removeProvider, ref roomManager);
		DepInjector.UnmapProvider(removeProvider, ref cardManager);
		DepInjector.UnmapProvider(removeProvider, ref relicManager);
		DepInjector.UnmapProvider(removeProvider, ref vfxManager);
		if (removeProvider is ICharacterNotifications characterNotifications)
		{
			RemoveCharactersNotification(characterNotifications);
		}
	}

	public CardManager GetCardManager()
	{
		return cardManager;
	}

	#region Characters

	public int GetNumCharacters()
	{
		return characters.Count;
	}

	public CharacterState GetCharacter(int atIndex)
	{
		// The index must lie in 0 to count minus one, or the list throws.
		return characters[atIndex];
	}

	public IReadOnlyList<CharacterState> GetCharactersReadOnly()
	{
		// The live list, not a copy, so it changes as characters are created or removed.
		return characters;
	}

	public CharacterState Cheat_GetCharacterById(int id)
	{
		// Null when no character has that id.
		return characters.Find(character => character.CheatId == id);
	}

	public void AddCharactersToList(List<CharacterState> outCharacters)
	{
		outCharacters.AddRange(characters);
	}

	/// <summary>
	/// Only the characters standing on a spawn point of the train.
	/// </summary>
	public void AddCharactersInTowerToList(List<CharacterState> outCharacters)
	{
		foreach (CharacterState character in characters)
		{
			// A character with no spawn point is off the train and left out.
			if (character.GetSpawnPoint() != null)
			{
				outCharacters.Add(character);
			}
		}
	}

	public void AddCharactersInRoomToList(List<CharacterState> outCharacters, int roomIndex)
	{
		foreach (CharacterState character in characters)
		{
			if (character.GetSpawnPoint() != null && character.GetCurrentRoomIndex() == roomIndex)
			{
				outCharacters.Add(character);
			}
		}
	}

	/// <summary>
	/// A None subtype passes any unit; with the all-subtypes relic, any monster passes.
	/// </summary>
	public bool DoesCharacterPassSubtypeCheck(CharacterState character, SubtypeData subtype)
	{
		if (subtype == null || subtype.IsNone)
		{
			return true;
		}
		// The relic widens the check only for the monster team, and only for subtypes it accepts.
		// Otherwise the character's own subtypes decide.
		if (character.GetTeamType() == Team.Type.Monsters && relicManager != null && relicManager.TryGetRelicEffect(out RelicEffectMonstersAreAllSubtypes allSubtypes) && allSubtypes.IsValidSubtype(subtype))
		{
			return true;
		}
		return character.GetHasSubtype(subtype);
	}

	public void AddCharactersWithSubtypeToList(List<CharacterState> outCharacters, SubtypeData subtype)
	{
		foreach (CharacterState character in characters)
		{
			if (DoesCharacterPassSubtypeCheck(character, subtype))
			{
				outCharacters.Add(character);
			}
		}
	}

	public void AddCharactersSpawnedByCardToList(List<CharacterState> outCharacters, CardState cardState)
	{
		foreach (CharacterState character in characters)
		{
			// A null card matches nothing, not even characters that have no spawner card.
			if (cardState != null && character.GetSpawnerCard() == cardState)
			{
				outCharacters.Add(character);
			}
		}
	}

	/// <summary>
	/// Drops the characters that are on their way out, or that died in the preview being worked out,
	/// which no effect may pick any more.
	/// </summary>
	public void FilterIgnoredCharacters(List<CharacterState> otherList)
	{
		otherList.RemoveAll(character => character == null || character.IsBeingRemoved() || removeList.Contains(character) || previewRemovedCharacters.Contains(character));
	}

	#endregion

	#region Creation

	/// <summary>
	/// Builds a character of this team on the given spawn point and puts it in the team.
	/// </summary>
	protected IEnumerator CreateCharacter(CharacterData characterData, CardState spawnerCard, SpawnPoint spawnPoint, Action<CharacterState> onCreated, bool isRecruitedUnit = false, bool createInPreviewState = false)
	{
		// Missing data logs a warning and ends the coroutine, creating nothing and never calling
		// onCreated.
		if (characterData == null)
		{
			Log.Warning(LogGroups.Gameplay, $"{GetType().Name}: no character data to create");
			yield break;
		}

		CharacterState character = Instantiate(characterPrefab, transform);
		character.name = characterData.name;

		// Each character takes the next cheat id, and the data goes in as both current and
		// original data.
		CharacterState.CharacterStateSetup setup = new CharacterState.CharacterStateSetup
		{
			cheatId = nextCheatId++,
			characterData = characterData,
			originalCharacterData = characterData,
			spawnerCard = spawnerCard,
			characterTeam = GetTeamType(),
			characterSprite = characterData.GetCharacterSprite(),
			isRecruitedUnit = isRecruitedUnit,
			characterManager = this,
			allGameManagers = allGameManagers
		};

		// Added to the team before Setup runs, so the character is already counted while its setup
		// coroutine yields.
		characters.Add(character);
		if (createInPreviewState)
		{
			previewSpawnedCharacters.Add(character);
		}

		// onCreated runs only once Setup has finished.
		yield return character.Setup(setup, spawnPoint, null, createInPreviewState);
		Log.Info(LogGroups.Gameplay, $"{GetType().Name}: created {character} in room {character.GetCurrentRoomIndex()}");
		onCreated?.Invoke(character);
	}

	public IEnumerator SendAddedNotifications(CharacterState character, CardState fromCard)
	{
		// Iterates over an array copy, so listeners that register or unregister during a yield do
		// not break the loop. Each listener finishes before the next one starts.
		foreach (ICharacterNotifications notification in notifications.ToArray())
		{
			yield return notification.CharacterAdded(character, fromCard);
		}
	}

	public void AddCharactersNotification(ICharacterNotifications notification)
	{
		if (!notifications.Contains(notification))
		{
			notifications.Add(notification);
		}
	}

	public void RemoveCharactersNotification(ICharacterNotifications notification)
	{
		notifications.Remove(notification);
	}

	protected ICharacterNotifications[] GetNotifications()
	{
		return notifications.ToArray();
	}

	/// <summary>
	/// The modifiers of the room left and of the room entered hear of the move, the unit's own among
	/// them even when it left the train.
	/// </summary>
	public void OnSpawnPointChanged(CharacterState characterState, SpawnPoint prevPoint, SpawnPoint newPoint)
	{
		foreach (ICharacterNotifications notification in notifications.ToArray())
		{
			notification.CharacterSpawnPointChanged(characterState, prevPoint, newPoint);
		}

		// The unit's own modifiers come first, then each room's modifiers not already listed, so a
		// modifier found in several places runs once. Example: a move within one room adds that
		// room's modifiers only on the first pass.
		List<IRoomStateSpawnPointsChangedModifier> modifiers = new List<IRoomStateSpawnPointsChangedModifier>(characterState.GetRoomStateModifiers<IRoomStateSpawnPointsChangedModifier>());
		foreach (SpawnPoint point in new[] { prevPoint, newPoint })
		{
			// A null spawn point, on entering or leaving the train, adds nothing for that side.
			RoomState room = point != null ? point.GetRoomOwner() : null;
			if (room != null)
			{
				modifiers.AddRange(room.GetRoomModifiers<IRoomStateSpawnPointsChangedModifier>().Except(modifiers));
			}
		}
		// With no save manager, the move counts as outside a preview. In a preview, only modifiers
		// that allow preview mode run.
		bool previewMode = saveManager != null && saveManager.PreviewMode;
		foreach (IRoomStateSpawnPointsChangedModifier modifier in modifiers)
		{
			if (!previewMode || modifier.CanApplyInPreviewMode)
			{
				modifier.SpawnPointChanged(characterState, prevPoint, newPoint, allGameManagers.GetCoreManagers());
			}
		}
	}

	public void SendStatusEffectAppliedNotifications(CharacterState characterState, StatusEffectState statusEffectState, bool spawnEffect = false)
	{
		foreach (ICharacterNotifications notification in notifications.ToArray())
		{
			notification.CharacterStatusEffectApplied(characterState, statusEffectState, spawnEffect);
		}
	}

	#endregion

	#region Preview

	public void SetCharacterPreviewState(CharacterState.CombatPreviewState previewState)
	{
		// The copy keeps the loop valid if a preview step changes the team.
		foreach (CharacterState character in characters.ToArray())
		{
			switch (previewState)
			{
				case CharacterState.CombatPreviewState.Calculating:
					character.EnableCombatPreviews();
					break;
				case CharacterState.CombatPreviewState.On:
					character.ShowCombatPreviewResults();
					break;
				// Off and any other value disable previews.
				default:
					character.DisableCombatPreviews();
					break;
			}
		}

		// Only Off drops the preview characters; Calculating and On keep them for the results
		// being shown.
		if (previewState == CharacterState.CombatPreviewState.Off)
		{
			ClearPreviewList();
		}
	}

	/// <summary>
	/// Takes away the characters that were made only to preview a card, and forgets the deaths the
	/// preview simulated.
	/// </summary>
	public void ClearPreviewList()
	{
		// Clearing simulated deaths first makes those characters selectable again.
		previewRemovedCharacters.Clear();
		foreach (CharacterState character in previewSpawnedCharacters)
		{
			// Taken out of the team even if the object is already gone. The null check guards only
			// the cleanup calls.
			characters.Remove(character);
			if (character != null)
			{
				character.RemoveFromSpawnPoint();
				Destroy(character.gameObject);
			}
		}
		previewSpawnedCharacters.Clear();
	}

	public void ClearCharacterWasDamagedByLastAction()
	{
		foreach (CharacterState character in characters)
		{
			character.SetWasDamagedByLastAction(false);
		}
	}

	public void UnhoverCharacterStats()
	{
		foreach (CharacterState character in characters)
		{
			// Inactive children are included, so hidden stats are unhovered too.
			foreach (CharacterStatUISelectable stat in character.GetComponentsInChildren<CharacterStatUISelectable>(true))
			{
				stat.SetHovered(false);
			}
		}
	}

	/// <summary>
	/// A disabled stat takes no input.
	/// </summary>
	public void SetCharacterStatsInteractable(bool interactable)
	{
		foreach (CharacterState character in characters)
		{
			foreach (CharacterStatUISelectable stat in character.GetComponentsInChildren<CharacterStatUISelectable>(true))
			{
				// Disabling the component stops its Unity updates. Inactive children are included.
				stat.enabled = interactable;
			}
		}
	}

	#endregion

	#region Combat

	public IEnumerator OnMoonPhaseChanged(PlayerManager.MoonPhase phase)
	{
		// Each character handles the phase in turn. Then the combat manager's trigger queue runs
		// once for all of them.
		foreach (CharacterState character in characters.ToArray())
		{
			yield return character.HandleRoomMoonPhaseSet();
		}
		if (combatManager != null)
		{
			yield return combatManager.RunTriggerQueue();
		}
	}

	public IEnumerator EndTurnPreHandDiscard(BalanceData.TimingData timing)
	{
		foreach (CharacterState character in characters.ToArray())
		{
			// Characters dead at their turn in the loop are skipped.
			if (character.IsAlive)
			{
				yield return character.EndTurn();
			}
		}
	}

	public IEnumerator RoomCombatAlmostComplete(int roomIndex, BalanceData.TimingData timing)
	{
		// CharactersInRoom takes its list before the loop, so characters dying during it are still
		// visited.
		foreach (CharacterState character in CharactersInRoom(roomIndex))
		{
			yield return character.AlmostPostRoomCombat(timing);
		}
	}

	public IEnumerator PostRoomCombat(int roomIndex, BalanceData.TimingData timing)
	{
		foreach (CharacterState character in CharactersInRoom(roomIndex))
		{
			yield return character.PostRoomCombat(timing);
		}
	}

	public IEnumerator RoomCombatComplete(int roomIndex, BalanceData.TimingData timing)
	{
		// Null when no room manager is mapped.
		RoomUI roomUI = roomManager != null ? roomManager.GetRoomUI() : null;
		foreach (CharacterState character in CharactersInRoom(roomIndex))
		{
			yield return character.PostCombat(timing, roomUI);
		}
	}

	protected List<CharacterState> CharactersInRoom(int roomIndex)
	{
		// A fresh list of living characters on a spawn point in that room, taken at call time.
		List<CharacterState> inRoom = new List<CharacterState>();
		AddCharactersInRoomToList(inRoom, roomIndex);
		inRoom.RemoveAll(character => !character.IsAlive);
		return inRoom;
	}

	#endregion

	#region Removal

	public IEnumerator RemoveCharacter(CharacterState removeCharacter, bool death, bool vanishUnit, bool isLastDeathInSet = false, bool ignoreTriggers = false, bool doNotFullyRemove = false, bool fireRemovedSignal = false)
	{
		// A null character, or one not in this team, ends the coroutine at once with no
		// notification.
		if (removeCharacter == null || !characters.Contains(removeCharacter))
		{
			yield break;
		}

		// A preview only simulates the death, once per unit: the unit stays in the team, untouched,
		// and is ignored until the preview ends.
		if (saveManager != null && saveManager.PreviewMode)
		{
			yield return removeCharacter.InnerCharacterDeath(death, previewRemovedCharacters, ignoreTriggers);
			if (!previewRemovedCharacters.Contains(removeCharacter))
			{
				previewRemovedCharacters.Add(removeCharacter);
			}
			yield break;
		}

		// Captured before the character's own removal runs, so listeners are told the point it
		// stood on.
		SpawnPoint usedPoint = removeCharacter.GetSpawnPoint();
		RoomUI roomUI = roomManager != null ? roomManager.GetRoomUI() : null;
		yield return removeCharacter.RemoveCharacter(death, vanishUnit, characters, removeList, roomUI, isLastDeathInSet, ignoreTriggers, doNotFullyRemove, fireRemovedSignal);
		// A character created in a preview but then truly removed is dropped here, so
		// ClearPreviewList no longer touches it.
		previewSpawnedCharacters.Remove(removeCharacter);

		foreach (ICharacterNotifications notification in notifications.ToArray())
		{
			yield return notification.CharacterRemoved(removeCharacter, usedPoint);
		}
	}

	public void SpawnVfxAtPosition(CharacterState characterState, Vector3 deathVFXPos)
	{
		if (deathVfxPrefab != null && vfxManager != null)
		{
			// Skipped when there is no prefab or VFX manager. The character's own preview flag is
			// passed on.
			vfxManager.SpawnVfx(deathVfxPrefab, deathVFXPos, previewMode: characterState.PreviewMode, forStaticSceneOverride: false);
		}
	}

	/// <summary>
	/// Destroys the characters that finished leaving the train.
	/// </summary>
	public void ProcessRemovals()
	{
		foreach (CharacterState character in removeList)
		{
			if (character != null)
			{
				// Unity's Destroy completes later in the frame, so the state is set right away.
				character.SetDestroyedState(CharacterState.DestroyedState.Destroyed);
				Destroy(character.gameObject);
			}
		}
		// Cleared after the loop, so nothing is destroyed twice by a later call.
		removeList.Clear();
	}

	/// <summary>
	/// Takes every character of the team off the train at once, with no death or trigger, and
	/// destroys it with those already on their way out.
	/// </summary>
	public void RemoveAllCharacters()
	{
		foreach (CharacterState character in characters)
		{
			character.RemoveFromSpawnPoint();
			// HideUnit receives removeList; ProcessRemovals below destroys whatever ends up in it.
			character.HideUnit(removeList);
		}
		// Cleared before processing, so the team is empty even for characters that HideUnit did
		// not queue.
		characters.Clear();
		ProcessRemovals();
	}

	public Ediface GetEdiface()
	{
		return roomManager != null ? roomManager.GetEdiface() : null;
	}

	#endregion
}
