/*
 * Targets individual characters in a room for the active card. GetTargetsFromRoom asks the combat
 * manager for candidates, keeps those standing in the room that are not the pyre heart, and sorts
 * them by world x. GetKeyboardDefaultTargetIndex then picks a starting index in that sorted list.
 * IsValidTarget checks one hovered spawn point against the card's team, room and character rules,
 * and the highlight methods light up character UIs.
 */
using System;
using System.Collections.Generic;
using LansaLix;
using UnityEngine;

public sealed class CharacterTargetValidator : TargetValidator
{
  /// <summary>
  /// Scratch list reused by GetTargetsFromRoom and IsValidTarget; each clears it before filling it.
  /// </summary>
  private List<CharacterState> characters = new List<CharacterState>();

  public CharacterTargetValidator(CommonSelectionBehavior selectionBehaviour)
    : base(selectionBehaviour)
  {
  }

  public override void GetTargetsFromRoom(List<TargetWrapper> targets, RoomState room, CombatManager combatManager, HeroManager heroManager, MonsterManager monsterManager, RoomTargetingUI targetingUI)
  {
    // Cleared up front, so the caller gets an empty list whenever any check fails.
    targets.Clear();
    if (activeCard != null && room != null && IsValidTargetRoom(room.GetRoomIndex()))
    {
      characters.Clear();
      combatManager.GetTargetCharacters(characters, activeCard, room, characterCastingAbility);
      // Iterates backwards so RemoveAt does not shift entries that have not been visited yet.
      for (int index = characters.Count - 1; index >= 0; index--)
      {
        if (characters[index].GetCurrentRoom() != room || characters[index].IsPyreHeart())
        {
          characters.RemoveAt(index);
        }
      }
      foreach (CharacterState character in characters)
      {
        TargetWrapper target = new TargetWrapper();
        target.SetParamCharacterState(character);
        targets.Add(target);
      }
      // GetKeyboardDefaultTargetIndex counts non-heroes from the start of this order, so it
      // expects them to sort to the left of heroes.
      targets.Sort((TargetWrapper targetA, TargetWrapper targetB) => targetA.GetTargetWorldPosition().x.CompareTo(targetB.GetTargetWorldPosition().x));
    }
  }

  /// <summary>
  /// Treats non-heroes as the friendly side and heroes as the enemy side, and returns -1 only for
  /// an empty list.
  /// </summary>
  public override int GetKeyboardDefaultTargetIndex(List<TargetWrapper> targets)
  {
    // firstHeroIndex counts the leading non-hero targets, which also makes it the index of the
    // first hero. For [M,M,H,H,H], firstHeroIndex is 2.
    int firstHeroIndex = 0;
    foreach (TargetWrapper target in targets)
    {
      if (target.GetParamCharacterState().GetTeamType() == Team.Type.Heroes)
      {
        break;
      }
      firstHeroIndex++;
    }
    bool hasFriendlyTargets = firstHeroIndex > 0;
    bool hasEnemyTargets = firstHeroIndex < targets.Count;
    if (!hasFriendlyTargets && !hasEnemyTargets)
    {
      return -1;
    }
    // For [M,M,H,H,H], FrontEnemy gives 2, BackEnemy gives 4, FrontFriendly gives 1 and
    // BackFriendly gives 0. For [M,M], FrontEnemy falls back to 1, the front friendly. For [H,H],
    // FrontFriendly falls back to 0, the front enemy.
    switch (activeCard.GetInitialKeyboardTarget())
    {
      case CardInitialKeyboardTarget.FrontEnemy:
        if (hasEnemyTargets)
        {
          return firstHeroIndex;
        }
        return firstHeroIndex - 1;
      case CardInitialKeyboardTarget.BackFriendly:
        if (hasFriendlyTargets)
        {
          return 0;
        }
        return firstHeroIndex;
      case CardInitialKeyboardTarget.BackEnemy:
        if (hasEnemyTargets)
        {
          return targets.Count - 1;
        }
        return firstHeroIndex - 1;
      case CardInitialKeyboardTarget.FrontFriendly:
      // Also catches any value not listed above.
      default:
        if (hasFriendlyTargets)
        {
          return firstHeroIndex - 1;
        }
        return firstHeroIndex;
    }
  }

  public override void HighlightDropTarget(RoomTargetingUI targetingUI, SelectionStyle highlightColor, SpawnPointUI spawnPointUITarget, RoomState selectedRoom)
  {
    if (!(spawnPointUITarget == null) && spawnPointUITarget.GetParentSpawnPoint() != null)
    {
      CharacterState characterState = spawnPointUITarget.GetParentSpawnPoint().GetCharacterState();
      if (!(characterState == null))
      {
        CharacterUI characterUI = characterState.GetCharacterUI();
        if (!(characterUI == null))
        {
          characterUI.SetHighlightVisible(true, highlightColor);
        }
      }
    }
  }

  public override void HighlightPossibleTargets(RoomTargetingUI targetingUI, SelectionStyle highlightColor, List<TargetWrapper> spawnPointTargets, RoomState selectedRoom)
  {
    // Nothing is highlighted without a selected room.
    if (spawnPointTargets != null && !(selectedRoom == null))
    {
      foreach (TargetWrapper spawnPointTarget in spawnPointTargets)
      {
        CharacterState paramCharacterState = spawnPointTarget.GetParamCharacterState();
        if (!(paramCharacterState == null) && !(paramCharacterState.GetCharacterUI() == null))
        {
          paramCharacterState.GetCharacterUI().SetHighlightVisible(true, highlightColor);
        }
      }
    }
  }

  public override bool IsValidTarget(CombatManager combatManager, MonsterManager monsterManager, RoomState selectedRoom, SpawnPointUI selectedSpawnPointUI, bool roomInFocus, Func<CharacterState, bool> characterValidator = null)
  {
    if (activeCard == null)
    {
      return false;
    }
    if (selectedSpawnPointUI == null || selectedRoom == null || !selectedRoom.IsRoomEnabled())
    {
      return false;
    }
    SpawnPoint spawnPoint = selectedSpawnPointUI.GetParentSpawnPoint();
    if (spawnPoint == null)
    {
      return false;
    }
    // Team.Type is tested as bit flags, so a card aimed at both teams accepts either a hero point
    // or a monster point.
    Team.Type targetedTeamType = activeCard.GetTargetedTeamType(Team.Type.None);
    bool isTargetedTeamPoint;
    isTargetedTeamPoint = ((targetedTeamType & Team.Type.Heroes) != 0 && selectedRoom.IsHeroPoint(spawnPoint)) || ((targetedTeamType & Team.Type.Monsters) != 0 && selectedRoom.IsMonsterPoint(spawnPoint));
    // Spawner cards never validate through this path.
    bool isSpawnerCard = IsSpawnerCard();
    characters.Clear();
    // Rebuilds the candidate list for this room; the character on the point must be one of those
    // candidates.
    combatManager.GetTargetCharacters(characters, activeCard, selectedRoom, characterCastingAbility);
    CharacterState characterState = spawnPoint.GetCharacterState();
    bool isTargetableCharacter = characterState != null && characters.Contains(characterState) && !characterState.IsPyreHeart();
    bool isValidRoom = IsValidTargetRoom(selectedRoom.GetRoomIndex());
    // The validator still runs on an empty point and receives null, though isTargetableCharacter
    // already rejects that case.
    bool validatorAccepts = characterValidator == null || characterValidator(characterState);
    // All checks are computed before they are combined, so the validator runs even when an earlier
    // check already fails.
    return !isSpawnerCard && isTargetedTeamPoint && isTargetableCharacter && isValidRoom && validatorAccepts;
  }
}
