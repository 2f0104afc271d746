using System;
using System.Collections;
using System.Collections.Generic;
using LansaLix;
using LansaLix.Logging;
using UnityEngine;

/// <summary>
/// The train's rooms, bottom floor first with the pyre room on top, and the room the player has
/// selected.
/// </summary>
public sealed class RoomManager : MonoBehaviour, IProvider, IClient
{
	[SerializeField]
	private List<RoomState> rooms = new List<RoomState>();
	[SerializeField]
	private RoomUI roomUI;
	[SerializeField]
	private Ediface ediface;
	[SerializeField]
	private RoomStateModifiersData roomStateModifiersData;

	private readonly List<IRoomSelectionNotifications> selectionNotifications = new List<IRoomSelectionNotifications>();
	private readonly HashSet<RoomState> relentlessVfxRooms = new HashSet<RoomState>();
	private int selectedRoom = -1;
	private RoomState.SelectionMode selectionMode = RoomState.SelectionMode.Normal;
	private int roomWithMonsterSpawn = -1;
	private bool corruptionUIPreviewsAllowed = true;
	private CharacterState.CombatPreviewState previewState = CharacterState.CombatPreviewState.Off;

	private AllGameManagers allGameManagers;
	private HeroManager heroManager;
	private MonsterManager monsterManager;
	private CombatManager combatManager;

	/// <summary>
	/// Turned off while many units change at once, so enchantments are worked out once at the end.
	/// </summary>
	public bool AllowEnchantmentUpdates { get; set; } = true;

	public int CurrentSelectedRoom => selectedRoom;

	private void Start()
	{
		DepInjector.AddProvider(this);
	}

	private void OnDestroy()
	{
		DepInjector.Remove<RoomManager>(this);
	}

	public void NewProviderAvailable(IProvider newProvider)
	{
		DepInjector.MapProvider(newProvider, ref allGameManagers);
		DepInjector.MapProvider(newProvider, ref heroManager);
		DepInjector.MapProvider(newProvider, ref monsterManager);
		DepInjector.MapProvider(newProvider, ref combatManager);
		if (newProvider is IRoomSelectionNotifications notifications && !selectionNotifications.Contains(notifications))
		{
			selectionNotifications.Add(notifications);
		}
	}

	public void NewProviderFullyInstalled(IProvider newProvider)
	{
	}

	public void ProviderRemoved(IProvider removeProvider)
	{
		DepInjector.UnmapProvider(removeProvider, ref allGameManagers);
		DepInjector.UnmapProvider(removeProvider, ref heroManager);
		DepInjector.UnmapProvider(removeProvider, ref monsterManager);
		DepInjector.UnmapProvider(removeProvider, ref combatManager);
		if (removeProvider is IRoomSelectionNotifications notifications)
		{
			selectionNotifications.Remove(notifications);
		}
	}

	#region Rooms

	public int GetNumRooms()
	{
		return rooms.Count;
	}

	/// <summary>
	/// Null for an index outside the train, such as -1 for no selection.
	/// </summary>
	public RoomState GetRoom(int roomIndex)
	{
		return roomIndex >= 0 && roomIndex < rooms.Count ? rooms[roomIndex] : null;
	}

	public PyreRoomState GetPyreRoom()
	{
		return rooms.Count > 0 ? rooms[rooms.Count - 1] as PyreRoomState : null;
	}

	/// <summary>
	/// Every room but the pyre room takes upgrades.
	/// </summary>
	public int GetNumUpgradableRooms()
	{
		return Mathf.Max(0, rooms.Count - 1);
	}

	public bool GetRoomEnabled(int roomIndex)
	{
		RoomState room = GetRoom(roomIndex);
		return room != null && room.IsRoomEnabled();
	}

	public RoomUI GetRoomUI()
	{
		return roomUI;
	}

	public Ediface GetEdiface()
	{
		return ediface;
	}

	public List<RoomModifierData> GetRoomStateModifierData()
	{
		return roomStateModifiersData != null ? roomStateModifiersData.GetRoomStateModifierData() : new List<RoomModifierData>();
	}

	/// <summary>
	/// Makes the rooms ready for a new battle: the last battle's units gone (the pyre heart too, the
	/// battle creates its own), the bottom floor selected, nothing spawning, no relentless room.
	/// </summary>
	public void ResetRooms()
	{
		heroManager?.RemoveAllCharacters();
		monsterManager?.RemoveAllCharacters();
		foreach (RoomState room in rooms)
		{
			room.ResetRoom();
		}
		ClearRelentlessVFX();
		roomWithMonsterSpawn = -1;
		SetSelectedRoom(rooms.Count > 0 ? 0 : -1);
	}

	#endregion

	#region Selection

	public int GetSelectedRoom()
	{
		return selectedRoom;
	}

	public void SetSelectedRoom(int roomIndex)
	{
		if (roomIndex == selectedRoom)
		{
			return;
		}

		int prevSelection = selectedRoom;
		selectedRoom = roomIndex;
		Log.Info(LogGroups.Gameplay, $"RoomManager: room {roomIndex} selected");
		foreach (IRoomSelectionNotifications notifications in selectionNotifications.ToArray())
		{
			notifications.RoomSelectionChanged(prevSelection, roomIndex, selectionMode);
		}
	}

	public void EnableRoomSelection(bool enable, RoomState.SelectionMode mode)
	{
		selectionMode = mode;
		foreach (RoomState room in rooms)
		{
			room.SetSelectionMode(enable ? mode : RoomState.SelectionMode.None);
		}
	}

	#endregion

	#region Spawn points

	public SpawnPoint GetSpawnPointWithCharacter(CharacterState character)
	{
		foreach (RoomState room in rooms)
		{
			SpawnPoint spawnPoint = room.GetSpawnPointWithCharacter(character);
			if (spawnPoint != null)
			{
				return spawnPoint;
			}
		}
		return null;
	}

	/// <summary>
	/// The free monster point nearest the back of the room.
	/// </summary>
	public SpawnPoint GetFirstEmptyMonsterPointFromBack(RoomState room)
	{
		if (room == null)
		{
			return null;
		}

		for (int i = room.GetNumMonsterPoints() - 1; i >= 0; --i)
		{
			SpawnPoint spawnPoint = room.GetMonsterPoint(i);
			if (spawnPoint != null && spawnPoint.GetCharacterState() == null)
			{
				return spawnPoint;
			}
		}
		return null;
	}

	public SpawnPoint GetFirstEmptyHeroPoint(RoomState room)
	{
		return room?.GetFirstEmptyHeroPoint();
	}

	public void MarkRoomWillSpawnMonster(int roomIndex)
	{
		roomWithMonsterSpawn = roomIndex;
	}

	public void MarkRoomSpawnComplete()
	{
		roomWithMonsterSpawn = -1;
	}

	public int GetRoomWithMonsterSpawn()
	{
		return roomWithMonsterSpawn;
	}

	/// <summary>
	/// After units moved, came or went, each room lines its units up again and every unit looks
	/// again at its neighbours.
	/// </summary>
	public IEnumerator HandleRoomUnitOrderPossiblyChanged()
	{
		foreach (RoomState room in rooms)
		{
			room.UpdateSpawnPointPositions(Team.Type.Heroes);
			room.UpdateSpawnPointPositions(Team.Type.Monsters);
		}
		UpdateEnchantments();
		UpdateDeathwish();
		if (combatManager != null)
		{
			yield return combatManager.RunTriggerQueue();
		}
	}

	#endregion

	#region Unit effects

	public void UpdateEnchantments()
	{
		if (!AllowEnchantmentUpdates)
		{
			return;
		}

		foreach (CharacterState character in AllCharacters())
		{
			character.TryUpdateEnchantments();
		}
	}

	public void UpdateDeathwish()
	{
		foreach (CharacterState character in AllCharacters())
		{
			character.TryUpdateDeathwish();
		}
	}

	private List<CharacterState> AllCharacters()
	{
		List<CharacterState> allCharacters = new List<CharacterState>();
		heroManager?.AddCharactersInTowerToList(allCharacters);
		monsterManager?.AddCharactersInTowerToList(allCharacters);
		allCharacters.RemoveAll(character => character == null || character.IsDead);
		return allCharacters;
	}

	public IEnumerator UpdateTrainRoomAttachments()
	{
		ICoreGameManagers coreGameManagers = allGameManagers != null ? allGameManagers.GetCoreManagers() : null;
		foreach (RoomState room in rooms)
		{
			yield return room.UpdateTrainRoomAttachments(coreGameManagers);
		}
	}

	public void ClearCurrentlyPreviewedTrainRoomAttachments()
	{
		foreach (RoomState room in rooms)
		{
			room.ClearPreviewTrainRoomAttachments();
		}
	}

	#endregion

	#region Preview and display

	public void SetPreviewState(CharacterState.CombatPreviewState state)
	{
		previewState = state;
		foreach (RoomState room in rooms)
		{
			room.SetPreviewState(state);
		}
	}

	public void SetCorruptionUIPreviewsAllowed(bool allowed)
	{
		corruptionUIPreviewsAllowed = allowed;
	}

	public void ResetRoomCorruptionPreviews()
	{
		foreach (RoomState room in rooms)
		{
			room.ResetCorruptionPreview();
		}
	}

	/// <summary>
	/// Brings each room's display up to date with what the preview or the board now shows.
	/// </summary>
	public void ShowRoomUIDisplay()
	{
		foreach (RoomState room in rooms)
		{
			room.UpdateRoomDisplay(corruptionUIPreviewsAllowed && previewState != CharacterState.CombatPreviewState.Off);
		}
	}

	/// <summary>
	/// A room is relentless while the boss from outside the train fights inside it.
	/// </summary>
	public bool RoomIsInRelentlessPhase(RoomState room, CombatManager combatManager)
	{
		return room != null && room.HasOuterTrainBoss() && combatManager != null && !combatManager.IsPlacementPhase;
	}

	public void ShowRoomRelentlessVfx(RoomState room)
	{
		ClearRelentlessVFX();
		if (room != null)
		{
			relentlessVfxRooms.Add(room);
			Log.Info(LogGroups.Gameplay, $"RoomManager: room {room.GetRoomIndex()} shows the relentless effect");
		}
	}

	public void ClearRelentlessVFX()
	{
		relentlessVfxRooms.Clear();
	}

	#endregion
}
