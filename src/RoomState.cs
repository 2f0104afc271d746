/*
 * Models one room of the train as a MonoBehaviour: two ordered lists of spawn points, one for
 * heroes and one for monsters, plus one outer-train point that counts as a hero point, all built
 * lazily on first use. Units are found through the points, and from those units the room derives
 * how much capacity is used and sums the room state modifiers they carry. Corruption and train
 * room attachments each have a real copy and a preview copy. IsInPreview picks which copy reads
 * and writes go to, and it needs both a preview state other than Off and SaveManager's preview
 * mode. ResetRoom restores the per-battle values, and SetPreviewState snapshots the real values
 * into the preview.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LansaLix;
using LansaLix.Logging;
using UnityEngine;

/// <summary>
/// One floor of the train. It holds its spawn points per team, front (index 0) to back, counts the
/// capacity its units use and its corruption, and gathers the room modifiers of the units standing
/// in it.
/// </summary>
public class RoomState : MonoBehaviour
{
	public enum SelectionMode
	{
		None,
		Normal
	}

	/// <summary>
	/// Width in local units that one size step of a unit takes; a size-2 unit spans 3.
	/// </summary>
	private const float SpawnPointSpacing = 1.5f;

	[SerializeField]
	private int roomIndex;

	[SerializeField]
	private int numHeroPoints = 7;

	[SerializeField]
	private int numMonsterPoints = 7;

	[SerializeField]
	private int monsterCapacity = 5;

	[SerializeField]
	private int heroCapacity = 100;

	/// <summary>
	/// Authored maximum; battleMaxCorruption is the copy a battle changes, and ResetRoom copies
	/// this value back into it.
	/// </summary>
	[SerializeField]
	private int maxCorruption;

	private readonly List<SpawnPoint> heroPoints = new List<SpawnPoint>();
	private readonly List<SpawnPoint> monsterPoints = new List<SpawnPoint>();
	private OuterTrainSpawnPoint outerTrainSpawnPoint;
	private readonly Dictionary<SpawnPoint, SpawnPointUI> spawnPointUIs = new Dictionary<SpawnPoint, SpawnPointUI>();

	private readonly List<TrainRoomAttachmentState> trainRoomAttachments = new List<TrainRoomAttachmentState>();
	private readonly List<TrainRoomAttachmentState> previewTrainRoomAttachments = new List<TrainRoomAttachmentState>();

	/// <summary>
	/// Capacity changes made through AdjustCapacity during a battle; they are added to the base
	/// capacity and zeroed by ResetRoom.
	/// </summary>
	private int monsterCapacityDelta;
	private int heroCapacityDelta;
	private int battleMaxCorruption;
	private bool destroyed;
	private int currentCorruption;
	/// <summary>
	/// -1 means no preview value is stored, so readers fall back to the real value.
	/// </summary>
	private int previewCorruption = -1;
	private int previewMaxCorruption = -1;
	private SelectionMode selectionMode = SelectionMode.Normal;
	private CharacterState.CombatPreviewState previewState = CharacterState.CombatPreviewState.Off;

	/// <summary>
	/// Builds the room's spawn points; the scene calls it once for each room.
	/// </summary>
	public void Setup(int setRoomIndex, int setNumHeroPoints, int setNumMonsterPoints, int setMonsterCapacity, int setMaxCorruption)
	{
		roomIndex = setRoomIndex;
		numHeroPoints = setNumHeroPoints;
		numMonsterPoints = setNumMonsterPoints;
		monsterCapacity = setMonsterCapacity;
		maxCorruption = setMaxCorruption;
		battleMaxCorruption = setMaxCorruption;
		// Clearing the lists and nulling the outer point makes EnsureSpawnPoints rebuild them with
		// the new counts; otherwise a second Setup would keep the old points.
		heroPoints.Clear();
		monsterPoints.Clear();
		outerTrainSpawnPoint = null;
		EnsureSpawnPoints();
	}

	private void EnsureSpawnPoints()
	{
		// Each list is built only while it is empty, so this can run before every access. A count
		// of zero leaves the list empty, and it is tried again on the next call.
		if (heroPoints.Count == 0)
		{
			CreatePoints(heroPoints, Team.Type.Heroes, numHeroPoints);
		}
		if (monsterPoints.Count == 0)
		{
			CreatePoints(monsterPoints, Team.Type.Monsters, numMonsterPoints);
		}
		if (outerTrainSpawnPoint == null)
		{
			outerTrainSpawnPoint = new OuterTrainSpawnPoint();
			// The outer-train point is set up as a hero point with a fixed index but is kept out
			// of heroPoints, so shifting, rearranging and layout of the hero list leave it out.
			outerTrainSpawnPoint.Setup(this, Team.Type.Heroes, OuterTrainSpawnPoint.IndexInRoom);
		}
	}

	private void CreatePoints(List<SpawnPoint> points, Team.Type team, int count)
	{
		for (int i = 0; i < count; i++)
		{
			SpawnPoint point = new SpawnPoint();
			point.Setup(this, team, i);
			points.Add(point);
		}
		// Layout runs once every point of the team exists; no unit stands on them yet, so each
		// point takes one slot of spacing.
		UpdateSpawnPointPositions(team);
	}

	private List<SpawnPoint> GetPoints(Team.Type team)
	{
		EnsureSpawnPoints();
		// Any team value other than Heroes maps to the monster list.
		return team == Team.Type.Heroes ? heroPoints : monsterPoints;
	}

	#region Room

	public int GetRoomIndex()
	{
		return roomIndex;
	}

	public virtual bool GetIsPyreRoom()
	{
		return false;
	}

	public bool IsRoomEnabled()
	{
		return !destroyed;
	}

	public bool GetCombatAllowed()
	{
		return IsRoomEnabled();
	}

	public bool GetSelected()
	{
		// With no game managers or room manager, no room counts as selected.
		RoomManager roomManager = AllGameManagers.Instance != null ? AllGameManagers.Instance.GetRoomManager() : null;
		return roomManager != null && roomManager.GetSelectedRoom() == roomIndex;
	}

	public SelectionMode GetSelectionMode()
	{
		return selectionMode;
	}

	public void SetSelectionMode(SelectionMode mode)
	{
		selectionMode = mode;
	}

	public IEnumerator DestroyRoom()
	{
		// As an iterator this runs only when the caller iterates it; a repeat call on a destroyed
		// room ends without logging again.
		if (destroyed)
		{
			yield break;
		}
		destroyed = true;
		Log.Info(LogGroups.Gameplay, $"RoomState: room {roomIndex} destroyed");
	}

	/// <summary>
	/// Ready for a new battle: selectable, not previewing, no corruption, the capacity of a floor
	/// (BalanceData) with no changes from the last battle.
	/// </summary>
	public void ResetRoom()
	{
		EnsureSpawnPoints();
		destroyed = false;
		selectionMode = SelectionMode.Normal;
		SaveManager saveManager = AllGameManagers.Instance != null ? AllGameManagers.Instance.GetSaveManager() : null;
		// Capacity per floor comes from the save's balance data; when it is missing or not above
		// 0, the previous monsterCapacity stays.
		int capacityPerFloor = saveManager != null && saveManager.GetBalanceData() != null ? saveManager.GetCharacterCapacityPerFloor() : 0;
		if (capacityPerFloor > 0)
		{
			monsterCapacity = capacityPerFloor;
		}
		monsterCapacityDelta = 0;
		heroCapacityDelta = 0;
		battleMaxCorruption = maxCorruption;
		currentCorruption = 0;
		// The stored preview values are cleared before the state is set to Off, so no snapshot
		// from the last battle is read later.
		ResetCorruptionPreview();
		SetPreviewState(CharacterState.CombatPreviewState.Off);
	}

	/// <summary>
	/// A preview that starts calculating works on a copy of the board (units and corruption); the
	/// result stays readable while it is shown.
	/// </summary>
	public void SetPreviewState(CharacterState.CombatPreviewState state)
	{
		previewState = state;
		// Only the in-between states take a snapshot; Off and On just record the state, so a
		// preview that is On keeps the values calculated before.
		if (state != CharacterState.CombatPreviewState.Off && state != CharacterState.CombatPreviewState.On)
		{
			foreach (SpawnPoint point in AllPoints())
			{
				point.CopyToPreview();
			}
			previewCorruption = currentCorruption;
			previewMaxCorruption = battleMaxCorruption;
		}
	}

	/// <summary>
	/// Whether reads and writes go to the preview copy: while the game simulates (SaveManager's
	/// preview mode) inside a preview of this room.
	/// </summary>
	public bool IsInPreview()
	{
		SaveManager saveManager = AllGameManagers.Instance != null ? AllGameManagers.Instance.GetSaveManager() : null;
		return previewState != CharacterState.CombatPreviewState.Off && saveManager != null && saveManager.PreviewMode;
	}

	/// <summary>
	/// Plays a room-wide effect (such as a boss spell) at the room.
	/// </summary>
	public void ShowEffectVFX(GameVFXManager vfxManager, VfxAtLoc vfx)
	{
		if (vfxManager == null || vfx == null || vfx.IsEmpty())
		{
			return;
		}
		// Spawns at the room's own position with default rotation and tells the VFX manager
		// whether the effect comes from a preview.
		vfxManager.SpawnVfx(vfx.GetVfxPrefab(), transform.position, default, IsInPreview());
	}

	public void DisplayHitbox(bool display)
	{
	}

	/// <summary>
	/// Shows the corruption the preview would leave when showPreview is set, else the real one.
	/// </summary>
	public void UpdateRoomDisplay(bool showPreview)
	{
		// A stored value of -1 falls back to the real value even when showPreview is set.
		int shownCorruption = showPreview && previewCorruption >= 0 ? previewCorruption : currentCorruption;
		int shownMaxCorruption = showPreview && previewMaxCorruption >= 0 ? previewMaxCorruption : battleMaxCorruption;
		Log.Info(LogGroups.Gameplay, $"RoomState: room {roomIndex} shows corruption {shownCorruption}/{shownMaxCorruption}");
	}

	#endregion

	#region Spawn points

	private IEnumerable<SpawnPoint> AllPoints()
	{
		// Yields heroes front to back, then monsters, then the outer-train point last; because it
		// is lazy, a caller that returns early stops the walk there.
		foreach (SpawnPoint point in GetPoints(Team.Type.Heroes))
		{
			yield return point;
		}
		foreach (SpawnPoint point in GetPoints(Team.Type.Monsters))
		{
			yield return point;
		}
		yield return outerTrainSpawnPoint;
	}

	/// <summary>
	/// Every point of both teams in the room; the point outside the train too when includeOuterTrain is set.
	/// </summary>
	public List<SpawnPoint> GetSpawnPointsByTeamType(bool includeOuterTrain)
	{
		// A new list each call, so callers can change it without touching the room's own lists.
		List<SpawnPoint> points = new List<SpawnPoint>(GetPoints(Team.Type.Heroes));
		points.AddRange(GetPoints(Team.Type.Monsters));
		if (includeOuterTrain)
		{
			points.Add(outerTrainSpawnPoint);
		}
		return points;
	}

	public SpawnPoint GetSpawnPointWithCharacter(CharacterState character)
	{
		if (character == null)
		{
			return null;
		}
		// Compares by reference over every point, outer-train included, and returns the first
		// match.
		foreach (SpawnPoint point in AllPoints())
		{
			if (point.GetCharacterState() == character)
			{
				return point;
			}
		}
		return null;
	}

	public int GetNumMonsterPoints()
	{
		return GetPoints(Team.Type.Monsters).Count;
	}

	public SpawnPoint GetMonsterPoint(int index)
	{
		List<SpawnPoint> points = GetPoints(Team.Type.Monsters);
		// An index outside the list gives null instead of throwing.
		return index >= 0 && index < points.Count ? points[index] : null;
	}

	public SpawnPoint GetFirstEmptyHeroPoint()
	{
		return GetFirstEmptyPoint(Team.Type.Heroes);
	}

	public SpawnPoint GetFirstEmptyMonsterPoint()
	{
		return GetFirstEmptyPoint(Team.Type.Monsters);
	}

	private SpawnPoint GetFirstEmptyPoint(Team.Type team)
	{
		foreach (SpawnPoint point in GetPoints(team))
		{
			if (point.GetCharacterState() == null)
			{
				return point;
			}
		}
		return null;
	}

	public OuterTrainSpawnPoint GetOuterTrainSpawnPoint()
	{
		EnsureSpawnPoints();
		return outerTrainSpawnPoint;
	}

	public bool IsHeroPoint(SpawnPoint spawnPoint)
	{
		// The outer-train point counts as a hero point though it is not in heroPoints.
		return spawnPoint != null && (GetPoints(Team.Type.Heroes).Contains(spawnPoint) || spawnPoint == outerTrainSpawnPoint);
	}

	public bool IsMonsterPoint(SpawnPoint spawnPoint)
	{
		return spawnPoint != null && GetPoints(Team.Type.Monsters).Contains(spawnPoint);
	}

	public bool HasSpawningCharacterPoint()
	{
		foreach (SpawnPoint point in AllPoints())
		{
			CharacterState character = point.GetCharacterState();
			if (character != null && character.IsSpawning)
			{
				return true;
			}
		}
		return false;
	}

	public int GetRemainingSpawnPointCount(Team.Type team)
	{
		int count = 0;
		// Only the team's own list is counted; the outer-train point is never included.
		foreach (SpawnPoint point in GetPoints(team))
		{
			if (point.GetCharacterState() == null)
			{
				count++;
			}
		}
		return count;
	}

	public bool IsAtMaxSpawnPointsInUse(Team.Type team)
	{
		return GetRemainingSpawnPointCount(team) == 0;
	}

	/// <summary>
	/// Whether the team's units fill every point the room can show.
	/// </summary>
	public bool AtCharacterUICapacity(Team.Type team)
	{
		return IsAtMaxSpawnPointsInUse(team);
	}

	/// <summary>
	/// Moves the team's units to the front, closing the gaps between them. Returns how many places
	/// the point at index moved forward (-1: none asked for).
	/// </summary>
	public int ShiftSpawnPoints(Team.Type team, int index)
	{
		List<SpawnPoint> points = GetPoints(team);
		int shifted = 0;
		// Counts the empty points in front of index. With [empty, A, empty, B] and index 3,
		// shifted is 2, and A and B are then placed at 0 and 1. An index of 0 or less returns 0.
		for (int i = 0; i < index && i < points.Count; i++)
		{
			if (points[i].GetCharacterState() == null)
			{
				shifted++;
			}
		}
		List<CharacterState> order = new List<CharacterState>();
		foreach (SpawnPoint point in points)
		{
			CharacterState character = point.GetCharacterState();
			if (character != null)
			{
				order.Add(character);
			}
		}
		// order keeps the units' front-to-back sequence, so only the gaps close.
		PlaceInOrder(points, order);
		return shifted;
	}

	/// <summary>
	/// Moves the unit at fromIndex to toIndex; the units between close up behind it.
	/// </summary>
	public void RearrangeCharacter(Team.Type team, int fromIndex, int toIndex)
	{
		List<SpawnPoint> points = GetPoints(team);
		if (fromIndex < 0 || fromIndex >= points.Count || toIndex < 0 || toIndex >= points.Count || fromIndex == toIndex)
		{
			return;
		}
		// Unlike ShiftSpawnPoints, empty points move too, as null entries. With [A, empty, B],
		// moving 0 to 2 removes A to give [empty, B] and inserts it at 2, giving [empty, B, A].
		List<CharacterState> order = new List<CharacterState>();
		foreach (SpawnPoint point in points)
		{
			order.Add(point.GetCharacterState());
		}
		CharacterState moved = order[fromIndex];
		order.RemoveAt(fromIndex);
		order.Insert(toIndex, moved);
		// Every point is emptied before any unit is placed, so no point still holds its old unit
		// while the new order is written.
		for (int i = 0; i < points.Count; i++)
		{
			points[i].SetCharacterState(null);
		}
		for (int i = 0; i < points.Count; i++)
		{
			if (order[i] != null)
			{
				order[i].SetSpawnPoint(points[i]);
			}
		}
	}

	private static void PlaceInOrder(List<SpawnPoint> points, List<CharacterState> order)
	{
		// Fills points from the front; points past the end of order stay empty.
		foreach (SpawnPoint point in points)
		{
			point.SetCharacterState(null);
		}
		for (int i = 0; i < order.Count && i < points.Count; i++)
		{
			order[i].SetSpawnPoint(points[i]);
		}
	}

	/// <summary>
	/// Lays the team's points out from the front of the room, each unit taking room for its size.
	/// Heroes stand to the left of the middle, monsters to the right.
	/// </summary>
	public void UpdateSpawnPointPositions(Team.Type team, int ignoreIndex = -1, bool animate = false, bool avoidOverlap = false)
	{
		// Reads the lists directly rather than through GetPoints, so calling it never builds
		// missing points.
		List<SpawnPoint> points = team == Team.Type.Heroes ? heroPoints : monsterPoints;
		float side = team == Team.Type.Heroes ? -1f : 1f;
		float offset = SpawnPointSpacing * 0.5f;
		for (int i = 0; i < points.Count; i++)
		{
			if (i == ignoreIndex)
			{
				// A skipped index keeps its old position and takes no space, so the later points
				// close over it.
				continue;
			}
			CharacterState character = points[i].GetCharacterState();
			int size = character != null ? Mathf.Max(1, character.GetSize()) : 1;
			// Each point sits at the centre of its slot. With sizes 1 then 2, the first sits at
			// 0.75 and offset becomes 2.25; the second sits at 2.25 + 0.75 = 3.0. Both are
			// mirrored to negative x for heroes.
			points[i].SetLocalPosition(new Vector3(side * (offset + SpawnPointSpacing * (size - 1) * 0.5f), 0f, 0f));
			offset += SpawnPointSpacing * size;
		}
	}

	public SpawnPointUI GetSpawnPointUIAtIndex(int index, Team.Type team)
	{
		List<SpawnPoint> points = GetPoints(team);
		return index >= 0 && index < points.Count ? GetSpawnPointUIFromSpawnPoint(points[index]) : null;
	}

	/// <summary>
	/// The clickable UI of a point in this room, made the first time it is asked for.
	/// </summary>
	public SpawnPointUI GetSpawnPointUIFromSpawnPoint(SpawnPoint spawnPoint)
	{
		// Points that belong to another room get no UI.
		if (spawnPoint == null || spawnPoint.GetRoomOwner() != this)
		{
			return null;
		}
		// A stored UI that compares equal to null is also rebuilt, which covers a UI object that
		// Unity has destroyed.
		if (!spawnPointUIs.TryGetValue(spawnPoint, out SpawnPointUI spawnPointUI) || spawnPointUI == null)
		{
			GameObject uiObject = new GameObject($"SpawnPointUI_{spawnPoint.GetSpawnPointTag()}_{spawnPoint.GetIndexInRoom()}");
			// Parented to the room so it moves with the room's transform.
			uiObject.transform.SetParent(transform);
			spawnPointUI = uiObject.AddComponent<SpawnPointUI>();
			spawnPointUI.SetParentSpawnPoint(spawnPoint);
			spawnPointUIs[spawnPoint] = spawnPointUI;
		}
		return spawnPointUI;
	}

	#endregion

	#region Characters

	/// <summary>
	/// Adds the room's units of the given teams, front to back, heroes first, the boss outside the
	/// train behind the heroes. inCombatOnly leaves out the dead; readyOnly the units still spawning.
	/// </summary>
	public void AddCharactersToList(List<CharacterState> characters, Team.Type team, bool inCombatOnly = true, bool readyOnly = false)
	{
		EnsureSpawnPoints();
		// Team.Type is tested as flags, so Heroes | Monsters gathers both teams.
		if ((team & Team.Type.Heroes) != 0)
		{
			// Append puts the outer-train point after the hero points, so the boss comes last
			// among heroes.
			AddTeamCharacters(characters, heroPoints.Append(outerTrainSpawnPoint), inCombatOnly, readyOnly);
		}
		if ((team & Team.Type.Monsters) != 0)
		{
			AddTeamCharacters(characters, monsterPoints, inCombatOnly, readyOnly);
		}
	}

	private static void AddTeamCharacters(List<CharacterState> characters, IEnumerable<SpawnPoint> points, bool inCombatOnly, bool readyOnly)
	{
		foreach (SpawnPoint point in points)
		{
			CharacterState character = point.GetCharacterState();
			// Destroyed units are skipped whatever the flags. Contains drops duplicates, including
			// units already in the caller's list.
			if (character == null || character.IsDestroyed || (inCombatOnly && character.IsDead) || (readyOnly && character.IsSpawning) || characters.Contains(character))
			{
				continue;
			}
			characters.Add(character);
		}
	}

	private List<CharacterState> GetCharacters(Team.Type team)
	{
		List<CharacterState> characters = new List<CharacterState>();
		AddCharactersToList(characters, team);
		return characters;
	}

	public bool HasCharacters(Team.Type team, bool inCombatOnly = true)
	{
		return GetNumCharacters(team, inCombatOnly) > 0;
	}

	public int GetNumCharacters(Team.Type team, bool inCombatOnly = true)
	{
		List<CharacterState> characters = new List<CharacterState>();
		AddCharactersToList(characters, team, inCombatOnly);
		return characters.Count;
	}

	public void GetCharactersWithStatus(Team.Type team, string statusId, out List<CharacterState> result)
	{
		result = GetCharacters(team);
		// Removes from the fresh list in place; dead units are already left out by GetCharacters'
		// defaults.
		result.RemoveAll(character => !character.HasStatusEffect(statusId));
	}

	/// <summary>
	/// A living unit of the team with a status that draws the team's damage onto itself.
	/// </summary>
	public bool HasAttractDamageUnit(Team.Type team, out CharacterState attractCharacter)
	{
		List<CharacterState> characters = new List<CharacterState>();
		AddCharactersToList(characters, team);
		List<CharacterState.StatusEffectStack> stacks = new List<CharacterState.StatusEffectStack>();
		foreach (CharacterState character in characters)
		{
			stacks.Clear();
			character.GetStatusEffects(ref stacks);
			foreach (CharacterState.StatusEffectStack stack in stacks)
			{
				StatusEffectData data = stack.State.GetSourceStatusEffectData();
				if (data != null && data.GetTriggerStage() == StatusEffectData.TriggerStage.OnAttractDamage)
				{
					attractCharacter = character;
					return true;
				}
			}
		}
		attractCharacter = null;
		return false;
	}

	public CharacterState GetOuterTrainBoss()
	{
		return GetOuterTrainSpawnPoint().GetCharacterState();
	}

	public bool HasOuterTrainBoss()
	{
		CharacterState boss = GetOuterTrainBoss();
		// A dead boss still standing on the point counts as no boss.
		return boss != null && !boss.IsDead;
	}

	public bool HasBoss()
	{
		// Checks the living units of both teams, including the outer-train point.
		return GetCharacters(Team.Type.Heroes | Team.Type.Monsters).Exists(character => character.IsBoss());
	}

	#endregion

	#region Capacity

	/// <summary>
	/// The team's used capacity (summed unit size) and its maximum with the room modifiers.
	/// </summary>
	public CapacityInfo GetCapacityInfo(Team.Type team)
	{
		CapacityInfo info = new CapacityInfo();
		List<CharacterState> characters = new List<CharacterState>();
		AddCharactersToList(characters, team);
		foreach (CharacterState character in characters)
		{
			// count sums unit sizes; two size-2 units and one size-1 unit give 5.
			info.count += character.GetSize();
		}
		info.max = team == Team.Type.Heroes ? heroCapacity + heroCapacityDelta : monsterCapacity + monsterCapacityDelta;
		// Capacity modifiers from the living units of both teams add to the maximum, whichever
		// team is asked about.
		foreach (IRoomStateCapacityModifier modifier in GetRoomModifiers<IRoomStateCapacityModifier>())
		{
			info.max += modifier.GetModifiedCapacity();
		}
		return info;
	}

	/// <summary>
	/// Whether units of this size no longer fit in the team's capacity.
	/// </summary>
	public bool WillBeAtCapacity(Team.Type team, int size)
	{
		CapacityInfo info = GetCapacityInfo(team);
		// The comparison is strict: with count 3 and max 5, size 2 still fits, because 5 > 5 is
		// false.
		return info.count + size > info.max;
	}

	public IEnumerator AdjustCapacity(Team.Type team, int delta)
	{
		// Any team value other than Heroes changes the monster capacity.
		if (team == Team.Type.Heroes)
		{
			heroCapacityDelta += delta;
		}
		else
		{
			monsterCapacityDelta += delta;
		}
		Log.Info(LogGroups.Gameplay, $"RoomState: room {roomIndex} {team} capacity now {GetCapacityInfo(team).max}");
		// The delta is applied only when the caller iterates this coroutine.
		yield break;
	}

	#endregion

	#region Corruption

	public int GetCurrentCorruption()
	{
		// Preview values are read only while IsInPreview holds and a value has been stored.
		return IsInPreview() && previewCorruption >= 0 ? previewCorruption : currentCorruption;
	}

	public int GetMaxCorruption()
	{
		return IsInPreview() && previewMaxCorruption >= 0 ? previewMaxCorruption : battleMaxCorruption;
	}

	/// <summary>
	/// Sets the room's corruption and its maximum. Corruption may go over the maximum until the end
	/// of turn takes the overcharge off.
	/// </summary>
	public IEnumerator AdjustCorruption(CombatManager combatManager, RelicManager relicManager, int setCorruption, int setMaxCorruption)
	{
		// Negative values clamp to 0, for corruption here and for the maximum below.
		int corruption = Mathf.Max(0, setCorruption);
		if (IsInPreview())
		{
			// In a preview only the preview copy changes, and relic effects do not run.
			previewCorruption = corruption;
			previewMaxCorruption = Mathf.Max(0, setMaxCorruption);
			yield break;
		}
		battleMaxCorruption = Mathf.Max(0, setMaxCorruption);
		int previousCorruption = currentCorruption;
		currentCorruption = corruption;
		// Relic effects run only when corruption rose, after the new value is stored: 2 to 4 runs
		// them, 4 to 2 does not.
		if (relicManager != null && corruption > previousCorruption)
		{
			yield return relicManager.ApplyCorruptionAddedRelicEffects(roomIndex);
		}
	}

	public void ResetCorruptionPreview()
	{
		previewCorruption = -1;
		previewMaxCorruption = -1;
	}

	#endregion

	#region Room modifiers

	/// <summary>
	/// The room modifiers that the living units in the room bring.
	/// </summary>
	public List<T> GetRoomModifiers<T>()
	{
		List<T> modifiers = new List<T>();
		// Gathers from the living units of both teams in point order, heroes first; each unit's
		// modifiers are added, so two units with the same modifier contribute twice.
		foreach (CharacterState character in GetCharacters(Team.Type.Heroes | Team.Type.Monsters))
		{
			foreach (T modifier in character.GetRoomStateModifiers<T>())
			{
				modifiers.Add(modifier);
			}
		}
		return modifiers;
	}

	private static bool InPreviewMode(ICoreGameManagers coreGameManagers)
	{
		// Checks only SaveManager's preview mode, unlike IsInPreview, which also needs this room's
		// preview state.
		SaveManager saveManager = coreGameManagers != null ? coreGameManagers.GetSaveManager() : null;
		return saveManager != null && saveManager.PreviewMode;
	}

	public int GetRoomStateModifiedBuff(CharacterState character)
	{
		int buff = 0;
		foreach (IRoomStateBuffModifier modifier in GetRoomModifiers<IRoomStateBuffModifier>())
		{
			buff += modifier.GetModifiedBuff();
		}
		return buff;
	}

	/// <summary>
	/// The extra damage the room gives the character's valor: the per-stack bonus times its stacks.
	/// </summary>
	public int GetRoomStateModifiedValorBonusPerStack(CharacterState character)
	{
		int bonusPerStack = 0;
		foreach (IRoomStateStatusEffectModifier modifier in GetRoomModifiers<IRoomStateStatusEffectModifier>())
		{
			bonusPerStack += modifier.GetStatusEffectModifier("valor");
		}
		// Two modifiers adding 1 each, with 3 valor stacks, give 6.
		return bonusPerStack * character.GetStatusEffectStacks("valor");
	}

	public int GetRoomStateModifiedDamage(CharacterState attacker, Damage.Type damageType, bool requestingForCharacterStats, ICoreGameManagers coreGameManagers)
	{
		if (attacker == null)
		{
			return 0;
		}
		int damage = 0;
		foreach (IRoomStateDamageModifier modifier in GetRoomModifiers<IRoomStateDamageModifier>())
		{
			damage += modifier.GetModifiedAttackDamage(damageType, attacker, requestingForCharacterStats, coreGameManagers);
		}
		return damage;
	}

	/// <summary>
	/// Magic power the room gives the team's spells: the damage modifiers of the team's own units.
	/// </summary>
	public int GetRoomStateModifiedMagicPower(Team.Type team, ICoreGameManagers coreGameManagers)
	{
		int magicPower = 0;
		// Unlike the other sums here, only the given team's units contribute.
		foreach (CharacterState character in GetCharacters(team))
		{
			foreach (IRoomStateDamageModifier modifier in character.GetRoomStateModifiers<IRoomStateDamageModifier>())
			{
				magicPower += modifier.GetModifiedMagicPowerDamage(coreGameManagers);
			}
		}
		return magicPower;
	}

	public int GetRoomStateModifiedCost(CardState cardState, CardStatistics cardStatistics, RelicManager relicManager)
	{
		int cost = 0;
		foreach (IRoomStateCostModifier modifier in GetRoomModifiers<IRoomStateCostModifier>())
		{
			cost += modifier.GetModifiedCost(cardState, cardStatistics, relicManager);
		}
		return cost;
	}

	public int GetRoomStateModifiedEnergy(HeroManager heroManager, MonsterManager monsterManager, RoomManager roomManager)
	{
		int energy = 0;
		foreach (IRoomStateEnergyModifier modifier in GetRoomModifiers<IRoomStateEnergyModifier>())
		{
			energy += modifier.GetModifiedEnergy();
		}
		return energy;
	}

	public int GetRoomStateModifiedHandSize(HeroManager heroManager, MonsterManager monsterManager, RoomManager roomManager)
	{
		int handSize = 0;
		foreach (IRoomStateHandSizeModifier modifier in GetRoomModifiers<IRoomStateHandSizeModifier>())
		{
			handSize += modifier.GetModifiedHandSize();
		}
		return handSize;
	}

	/// <summary>
	/// The moon phases the room's modifiers count as active (PlayerManager.MoonPhase flags); 0 for none.
	/// </summary>
	public void GetRoomStateModifiedMoonPhase(out int moonPhaseMask)
	{
		moonPhaseMask = 0;
		foreach (IRoomStateMoonPhaseOverrideModifier modifier in GetRoomModifiers<IRoomStateMoonPhaseOverrideModifier>())
		{
			// Masks are ORed, so phases from several modifiers combine and a phase given twice
			// counts once.
			moonPhaseMask |= modifier.AdditionalPhaseMask;
		}
	}

	public int GetRoomStateModifiedRegen(CharacterState character, HeroManager heroManager, MonsterManager monsterManager, RoomManager roomManager, RelicManager relicManager)
	{
		int regen = 0;
		foreach (IRoomStateRegenModifier modifier in GetRoomModifiers<IRoomStateRegenModifier>())
		{
			regen += modifier.GetModifiedRegen();
		}
		return regen;
	}

	public int GetRoomStateModifiedStatusEffectCount(CharacterState character, string statusId, ICoreGameManagers coreGameManagers)
	{
		int count = 0;
		foreach (IRoomStateStatusEffectModifier modifier in GetRoomModifiers<IRoomStateStatusEffectModifier>())
		{
			count += modifier.GetStatusEffectModifier(statusId);
		}
		return count;
	}

	public int GetRoomStateTriggerCountModification(CharacterTriggerData.Trigger trigger, CharacterState character)
	{
		int count = 0;
		foreach (IRoomStateTriggerCountModifier modifier in GetRoomModifiers<IRoomStateTriggerCountModifier>())
		{
			count += modifier.GetTriggerCountModification(trigger);
		}
		return count;
	}

	public void OnStatusEffectAppliedModification(CharacterState affectedCharacter, string statusId, CharacterState.AddStatusEffectParams addStatusEffectParams, ICoreGameManagers coreGameManagers)
	{
		foreach (IRoomStateOnStatusEffectAppliedModifier modifier in GetRoomModifiers<IRoomStateOnStatusEffectAppliedModifier>())
		{
			modifier.OnStatusEffectAppliedModification(affectedCharacter, statusId, addStatusEffectParams, coreGameManagers);
		}
	}

	public IEnumerator OnCharacterTriggerModification(CharacterTriggerData.Trigger trigger, CharacterState affectedCharacter, CharacterState.FireTriggersData fireTriggersData, ICoreGameManagers coreGameManagers)
	{
		foreach (IRoomStateOnCharacterTriggerModifier modifier in GetRoomModifiers<IRoomStateOnCharacterTriggerModifier>())
		{
			// Each modifier's coroutine runs to its end before the next one starts.
			yield return modifier.ApplyCharacterTriggerModification(trigger, affectedCharacter, fireTriggersData, coreGameManagers);
		}
	}

	public IEnumerator ApplyPreCombatRoomStateModifiers(ICoreGameManagers coreGameManagers)
	{
		bool previewMode = InPreviewMode(coreGameManagers);
		foreach (IRoomStatePreCombatModifier modifier in GetRoomModifiers<IRoomStatePreCombatModifier>())
		{
			// In preview mode only modifiers that set CanApplyInPreviewMode run.
			if (!previewMode || modifier.CanApplyInPreviewMode)
			{
				yield return modifier.PreCombat(this, coreGameManagers);
			}
		}
	}

	public IEnumerator ApplyPostCombatRoomStateModifiers(ICoreGameManagers coreGameManagers)
	{
		foreach (IRoomStatePostCombatModifier modifier in GetRoomModifiers<IRoomStatePostCombatModifier>())
		{
			yield return modifier.PostCombat(this, coreGameManagers);
		}
	}

	public void UpdateRoomSelectedRoomStateModifiers(bool roomSelected, ICoreGameManagers coreGameManagers)
	{
		bool previewMode = InPreviewMode(coreGameManagers);
		foreach (IRoomStateRoomSelectedModifier modifier in GetRoomModifiers<IRoomStateRoomSelectedModifier>())
		{
			if (!previewMode || modifier.CanApplyInPreviewMode)
			{
				modifier.RoomSelectionChanged(roomSelected, coreGameManagers);
			}
		}
	}

	public void UpdateCardManagerRoomStateModifiers(CardState cardState, CardManager cardManager, RelicManager relicManager, IRoomStateCardManagerModifier.CardAction cardAction)
	{
		foreach (IRoomStateCardManagerModifier modifier in GetRoomModifiers<IRoomStateCardManagerModifier>())
		{
			// A card action not listed in the switch does nothing.
			switch (cardAction)
			{
				case IRoomStateCardManagerModifier.CardAction.Drawn:
					modifier.CardDrawn(cardState, cardManager, relicManager);
					break;
				case IRoomStateCardManagerModifier.CardAction.Discarded:
					modifier.CardDiscarded(cardState, cardManager);
					break;
				case IRoomStateCardManagerModifier.CardAction.Updated:
					modifier.CardUpdated(cardState, cardManager, relicManager);
					break;
			}
		}
	}

	#endregion

	#region Train room attachments

	public List<TrainRoomAttachmentState> GetTrainRoomAttachments()
	{
		// Adds and removes go to whichever list this returns, so changes made during a preview
		// stay in the preview list.
		return IsInPreview() ? previewTrainRoomAttachments : trainRoomAttachments;
	}

	public void AddTrainRoomAttachment(TrainRoomAttachmentState attachment)
	{
		GetTrainRoomAttachments().Add(attachment);
	}

	public void RemoveTrainRoomAttachment(TrainRoomAttachmentState attachment)
	{
		GetTrainRoomAttachments().Remove(attachment);
	}

	/// <summary>
	/// Each attachment takes hold of the units now in the room and lets go of those that left.
	/// </summary>
	public IEnumerator UpdateTrainRoomAttachments(ICoreGameManagers coreGameManagers)
	{
		// The attachments remember whom they gave their upgrade to; a preview must not change that.
		if (IsInPreview())
		{
			yield break;
		}
		List<CharacterState> characters = new List<CharacterState>();
		// Only monster units are handed to the attachments.
		AddCharactersToList(characters, Team.Type.Monsters);
		// Loops over a copy, so the list can change while the coroutines yield without breaking
		// the loop.
		foreach (TrainRoomAttachmentState attachment in new List<TrainRoomAttachmentState>(GetTrainRoomAttachments()))
		{
			yield return attachment.UpdateAffectedCharacters(characters);
		}
	}

	public IEnumerator ApplyTrainRoomAttachmentSpawnModifiers(CharacterState character, bool afterSpawn)
	{
		if (IsInPreview())
		{
			yield break;
		}
		foreach (TrainRoomAttachmentState attachment in new List<TrainRoomAttachmentState>(GetTrainRoomAttachments()))
		{
			yield return attachment.OnCharacterSpawned(character, afterSpawn);
		}
	}

	public void ClearPreviewTrainRoomAttachments()
	{
		previewTrainRoomAttachments.Clear();
	}

	public void SyncPreviewTrainRoomAttachmentsToRealAttachments()
	{
		previewTrainRoomAttachments.Clear();
		// Copies references: the preview list holds the same attachment objects, and only which
		// attachments it contains is kept apart.
		previewTrainRoomAttachments.AddRange(trainRoomAttachments);
	}

	#endregion
}
