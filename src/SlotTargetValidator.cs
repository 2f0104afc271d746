using System.Collections.Generic;

/// <summary>
/// Skills/spells/attacks target Monsters/Heroes. It doesn't target Slots.
/// </summary>
public sealed class SlotTargetValidator : TargetValidator
{
    /// <summary>
    /// A reused buffer, cleared before each fill so a query does not allocate a new list.
    /// </summary>
    List<CharacterState> characters = new List<CharacterState>();

    public SlotTargetValidator(CardSelectionBehaviour selectionBehaviour) : base(selectionBehaviour)
    {
    }

    public override void GetTargetsFromRoom(List<TargetWrapper> targets, RoomState room, CombatManager combatManager, HeroManager heroManager, MonsterManager monsterManager, RoomTargetingUI targetingUI)
    {
        // The output is cleared first, so with no active card or no room the caller gets an empty
        // list.
        targets.Clear();

        if (activeCard == null)
        {
            return;
        }

        // Note: reinforce these functions return null when during the initial state when attempting things like glider and reinforce before this code has actually
        // been run and the references are set up, in which case we shouldn't attempt anything.
        if (room != null)
        {
            characters.Clear();
            combatManager.GetTargetCharacters(characters, activeCard, room, null);
            // Sorts left to right by world x so targets come out in on-screen order. A null entry
            // compares equal to anything.
            characters.Sort((spawnPointA, spawnPointB) =>
            {
                if ((spawnPointA == null) || (spawnPointB == null))
                {
                    return 0;
                }

                return (spawnPointA.transform.position.x <= spawnPointB.transform.position.x) ? -1 : 1;
            });

            foreach (var character in characters)
            {
                // Characters whose spawn point has no UI in this room are skipped, so targets can
                // hold fewer entries than characters.
                var spawnPointUI = room.GetSpawnPointUIFromSpawnPoint(character.GetSpawnPoint());
                if (spawnPointUI != null)
                {
                    var targetWrapper = new TargetWrapper();
                    targetWrapper.SetParamSpawnPointUI(spawnPointUI);
                    targets.Add(targetWrapper);
                }
            }
        }
    }

    public override void HighlightDropTarget(RoomTargetingUI targetingUI, SelectionStyle highlightColor, SpawnPointUI spawnPointUITarget, RoomState selectedRoom)
    {
        if (spawnPointUITarget != null)
        {
            spawnPointUITarget.SetHighlightEnabled(true, highlightColor.OutlineColor);
        }
    }

    public override void HighlightPossibleTargets(RoomTargetingUI targetingUI, SelectionStyle highlightColor, List<TargetWrapper> spawnPointTargets, RoomState selectedRoom)
    {
        if ((spawnPointTargets == null) || (selectedRoom == null))
        {
            return;
        }

        foreach (var target in spawnPointTargets)
        {
            // A target without a spawn point UI is skipped and not highlighted.
            target.GetParamSpawnPointUI()?.SetHighlightEnabled(true, highlightColor.OutlineColor);
        }
    }

    public override bool IsValidTarget(CombatManager combatManager, MonsterManager monsterManager, RoomState selectedRoom, SpawnPointUI selectedSpawnPointUI,
        bool roomInFocus, System.Func<CharacterState, bool> characterValidator = null)
    {
        if ((activeCard == null) || (selectedSpawnPointUI == null) || (selectedRoom == null) || (!selectedRoom.IsRoomEnabled())) // if its a spawner card, and we are hovering it over a monster, that means we want the HeroBuffPad target validator, not this.
        {
            return false;
        }

        var spawnPoint = selectedSpawnPointUI.GetParentSpawnPoint();
        var requiredTeam = activeCard.GetTargetedTeamType(Team.Type.None);
        // Team.Type is a flag set, so a point matches if it belongs to any team the card targets.
        var isOnTeamSpawnPoint = (requiredTeam.HasFlag(Team.Type.Heroes) && selectedRoom.IsHeroPoint(spawnPoint)) || (requiredTeam.HasFlag(Team.Type.Monsters) && selectedRoom.IsMonsterPoint(spawnPoint));
        var validPoint = spawnPoint != null;
        var isSpawnerCard = IsSpawnerCard();
        // A character for which IsPyreHeart is true does not count as present.
        var isCharacterPresent = (spawnPoint.GetCharacterState() != null) && (!spawnPoint.GetCharacterState().IsPyreHeart());

        return isOnTeamSpawnPoint && validPoint && !isSpawnerCard && isCharacterPresent; // spawners can never hit a point occupied by someone else.
    }
}
