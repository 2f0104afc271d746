/*
 * Builds the monster-side spawn-point targets a card can be dropped on in a room and checks
 * whether a chosen spawn point can take it. GetTargetsFromRoom refills the caller's list, adding
 * only the first spot when the room has no counted monsters, or one spot per counted monster plus
 * one otherwise. IsValidTarget accepts a point only for a spawner card that the monster manager
 * lets spawn there, in an enabled room that is not the pyre room.
 */
using System.Collections.Generic;
using UnityEngine;

public sealed class MonsterAreaTargetValidator : TargetValidator
{
    public MonsterAreaTargetValidator(CommonSelectionBehavior selectionBehaviour) : base(selectionBehaviour)
    {
    }

    /// <summary>
    /// Inserts at the front, so the list ends in reverse index order: indices 0, 1, 2 give the list
    /// [2, 1, 0].
    /// </summary>
    private void SetTargetWrapper(List<TargetWrapper> targets, RoomState room, int index)
    {
        SpawnPointUI rPSpawnPointUI = room.GetSpawnPointUIAtIndex(index, Team.Type.Monsters);
        TargetWrapper targetWrapper = new TargetWrapper();
        targetWrapper.SetParamSpawnPointUI(rPSpawnPointUI);
        targets.Insert(0, targetWrapper);
    }

    private void AddNoneMonstersTarget(List<TargetWrapper> targets, RoomState room)
    {
        if(room != null)
        {
            SetTargetWrapper(targets, room, 0);
        }
    }

    private void AddForMultipleMonsterTargets(List<TargetWrapper> targets, RoomState room)
    {
        if(room != null)
        {
            // One spot past the counted monsters, so two monsters give indices 0 to 2 and three
            // wrappers.
            int maxCount = room.GetNumCharacters(Team.Type.Monsters, true) + 1;

            for(int i = 0; i < maxCount; ++i)
            {
                SetTargetWrapper(targets, room, i);
            }
        }
    }

    public override void GetTargetsFromRoom(List<TargetWrapper> targets, RoomState room, CombatManager combatManager, HeroManager heroManager, MonsterManager monsterManager, RoomTargetingUI targetingUI)
    {
        // The caller's list is emptied first, so every early return leaves it empty.
        targets.Clear();

        if(activeCard == null)
        {
            return;
        }

        if(!IsValidTargetRoom(room.GetRoomIndex()))
        {
        	return;
        }

        /// 1. Determines which targeting type to use.
        /// 2. Asks for the chosen valid SpawnPointUIs
        /// 3. Translates SpawnPointUIs to TargetWrappers and sets various data.

        if (!room.HasCharacters(Team.Type.Monsters, true))
        {
            AddNoneMonstersTarget(targets, room);
        }
        else
        {
            AddForMultipleMonsterTargets(targets, room);
        }
    }

    public override void HighlightDropTarget(RoomTargetingUI targetingUI, SelectionStyle highlightColor, SpawnPointUI spawnPointUITarget, RoomState selectedRoom)
    {
    }

    public override void HighlightPossibleTargets(RoomTargetingUI targetingUI, SelectionStyle highlightColor, List<TargetWrapper> spawnPointTargets, RoomState selectedRoom)
    {
        // Passes no drop target to a method with an empty body, so no highlighting happens.
        HighlightDropTarget(targetingUI, highlightColor, null, selectedRoom);
    }

    public override bool IsValidTarget(CombatManager combatManager, MonsterManager monsterManager, RoomState selectedRoom, SpawnPointUI selectedSpawnPointUI, bool roomInFocus, System.Func<CharacterState, bool> characterValidator = null)
    {
        if (selectedRoom == null || selectedSpawnPointUI == null || activeCard == null || !selectedRoom.IsRoomEnabled() || selectedRoom.GetIsPyreRoom())
        {
            return false;
        }

        var parentSpawnPoint = selectedSpawnPointUI.GetParentSpawnPoint();
        if (parentSpawnPoint == null) {
            return false;
        }

        bool isSpawnerCard          = IsSpawnerCard();
        // A non-spawner card passes size 0, but the result is then rejected through isSpawnerCard
        // anyway.
        bool canSpawnMonster        = monsterManager.GetCanSpawnMonster(selectedRoom.GetRoomIndex(), parentSpawnPoint,isSpawnerCard ? GetActiveCard().GetSize() : 0);
        bool isMonsterPoint         = selectedRoom.IsMonsterPoint(parentSpawnPoint);
        bool isValidTargetRoom      = IsValidTargetRoom(selectedRoom.GetRoomIndex());

        // All four checks must hold for the point to be a valid target.
        return isSpawnerCard && canSpawnMonster && isMonsterPoint && isValidTargetRoom;
    }
}
