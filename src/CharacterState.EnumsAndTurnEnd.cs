/*
 * Declares the nested types CharacterState uses for damage, combat preview, movement, abilities
 * and upgrades, plus two coroutines run on a character. ResolveTurnEndStatusEffectUpdates collects
 * stack removals into a pooled dictionary first and only then removes them, because removing
 * entries from a Dictionary while enumerating it throws. Before the first removal that is not
 * "cooldown", it selects the character's room. HandleRoomMoonPhaseSet compares the stored moon
 * phase mask with the room's current phase, updates the mask and queues gain or loss triggers,
 * then lets the spawner card's moon-phase traits react.
 */
using LansaLix;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public sealed partial class CharacterState : MonoBehaviour, IHasWeakRef<CharacterState>
{
  public delegate void MovementDoneCallback(bool wasInterrupted);

  public struct ApplyDamageParams
  {
    public CharacterState attacker;
    public CardState damageSourceCard;
    public RelicState damageSourceRelic;
    public Damage.Type damageType;
    public bool fromAttractDamageTrigger;
    public VfxAtLoc affectedVfx;
    public VfxAtLoc appliedVfx;
    public int appliedVfxId;
    public bool damageSourceCardFinishingResolution;
  }

  public enum CombatPreviewState
  {
    Off,
    Calculating,
    On,
    Temporary,
  }

  public enum DamageShake
  {
    Small,
    Medium,
    Large,
    Boss,
    NONE,
  }

  public enum DestroyedState
  {
    None,
    BeginDestroy,
    InRemoveList,
    Destroyed,
  }

  public enum MovementActionType
  {
    None,
    Attack,
    ResolvePostCombat,
    ResolveTurnBegin,
    Enchant,
    BossSpellAttack,
    DestroyRoom,
  }

  /// <summary>
  /// Each value is a distinct bit, so states can be combined; None is its own bit (1) rather than
  /// zero, so HasFlag(None) is true only when that bit is actually set.
  /// </summary>
  [Flags]
  public enum MovementState
  {
    None = 1,
    Idle = 2,
    Background = 4,
    BackgroundIn = 8,
    BackgroundOut = 16,
    Teleported = 32,
    TeleportingIn = 64,
    TeleportingOut = 128,
    Attacking = 256,
    HitReact = 512,
    Dying = 1024,
  }

  public enum UnitAbilityAvailability
  {
    NoAbility,
    Cooldown,
    Disabled,
    CanActivate,
    DeploymentPhase,
    HandFull,
  }

  public enum UpgradeApplicationResult
  {
    Success,
    Failed_RoomFull,
    Failed_Dead,
  }

  public IEnumerator ResolveTurnEndStatusEffectUpdates(bool runningAfterPostCombat)
  {
    AssertNotDestroyed(DestroyedState.InRemoveList);
    // No status effects tick down during placement.
    if (combatManager.IsPlacementPhase)
    {
      yield break;
    }
    using (UsingGenericPoolObject<Dictionary<string, int>> dictionaryObj = GenericPools.GetDictionary<string, int>(out Dictionary<string, int> dict))
    {
      foreach (KeyValuePair<string, StatusEffectStack> statusEffect in PrimaryStateInformation.statusEffects)
      {
        // Only effects whose after-post-combat setting equals runningAfterPostCombat are handled
        // here, so a caller running this with false and then true handles each effect in exactly
        // one of the two passes.
        if (statusEffect.Value.State.GetRemoveAtEndOfTurnAfterPostCombat() == runningAfterPostCombat)
        {
          // Decaying effects lose some stacks each turn; the else branch removes every stack of
          // effects that simply expire.
          if (statusEffect.Value.State.GetRemoveStackAtEndOfTurn())
          {
            bool inRelentlessPhase = GetCurrentRoom() != null && roomManager.RoomIsInRelentlessPhase(GetCurrentRoom(), combatManager);
            RelicState state;
            // Removal needs the relic manager's agreement, and during a relentless phase effects
            // flagged PreventRemovalDuringRelentlessPhase are kept.
            if (relicManager.GetShouldRemove(true, statusEffect.Value.State.GetStatusId(), this, out state) && (!inRelentlessPhase || !statusEffect.Value.State.PreventRemovalDuringRelentlessPhase))
            {
              int stacksToRemove = 1;
              // For example, if GetAdditionalStacksToBeRemoved returns 2, three stacks are
              // removed.
              stacksToRemove += statusEffect.Value.State.GetAdditionalStacksToBeRemoved(statusEffect.Value.Count, stacksToRemove);
              dict.Add(statusEffect.Key, stacksToRemove);
            }
          }
          else if (statusEffect.Value.State.GetRemoveAtEndOfTurn())
          {
            dict.Add(statusEffect.Key, statusEffect.Value.Count);
          }
        }
      }
      bool roomSelected = false;
      foreach (KeyValuePair<string, int> statusNameInstance in dict)
      {
        // The room is selected at most once per call, and never when the only removal is
        // "cooldown".
        if (!roomSelected && statusNameInstance.Key != "cooldown")
        {
          roomSelected = true;
          RoomUI roomUI = roomManager.GetRoomUI();
          SpawnPoint spawnPoint = GetSpawnPoint();
          // Prefers the room that owns the spawn point and falls back to the current room index.
          int roomIndex = ((spawnPoint != null) ? spawnPoint.GetRoomOwner().GetRoomIndex() : GetCurrentRoomIndex());
          yield return roomUI.SetSelectedRoom(roomIndex, false);
        }
        RemoveStatusEffect(statusNameInstance.Key, statusNameInstance.Value, true);
        // Effects left with zero stacks are dropped from the collection.
        if (PrimaryStateInformation.statusEffects[statusNameInstance.Key].Count == 0)
        {
          PrimaryStateInformation.statusEffects.Remove(statusNameInstance.Key);
        }
      }
    }
  }

  public IEnumerator HandleRoomMoonPhaseSet()
  {
    // Does nothing if the managers are not set or the character is destroyed.
    if (allGameManagers == null)
    {
      yield break;
    }
    if (IsDestroyed)
    {
      yield break;
    }
    ICoreGameManagers coreManagers = allGameManagers.GetCoreManagers();
    PlayerManager playerManager = coreManagers.GetPlayerManager();
    // Both flags are read before any change, so each phase's transition is judged against the mask
    // as it stood on entry.
    bool wasMoonlit = GetMoonPhaseMask().HasFlag(PlayerManager.MoonPhase.Full);
    bool wasMoonshaded = GetMoonPhaseMask().HasFlag(PlayerManager.MoonPhase.New);
    // Full and New are handled independently, and a trigger fires only on a transition: if the
    // character was not moonlit and the room now matches Full, the bit is set and OnMoonLit is
    // queued, and a second call with the same phase queues nothing.
    if (!wasMoonlit && playerManager.CurrentMoonPhaseMatches(PlayerManager.MoonPhase.Full, PlayerManager.MoonPhaseModifierMode.Additive, GetCurrentRoomIndex(), coreManagers))
    {
      PrimaryStateInformation.moonPhaseMask |= PlayerManager.MoonPhase.Full;
      combatManager.QueueTrigger(this, CharacterTriggerData.Trigger.OnMoonLit, null);
    }
    else if (wasMoonlit && !playerManager.CurrentMoonPhaseMatches(PlayerManager.MoonPhase.Full, PlayerManager.MoonPhaseModifierMode.Additive, GetCurrentRoomIndex(), coreManagers))
    {
      PrimaryStateInformation.moonPhaseMask &= ~PlayerManager.MoonPhase.Full;
      combatManager.QueueTrigger(this, CharacterTriggerData.Trigger.OnMoonlitLost, null);
    }
    if (!wasMoonshaded && playerManager.CurrentMoonPhaseMatches(PlayerManager.MoonPhase.New, PlayerManager.MoonPhaseModifierMode.Additive, GetCurrentRoomIndex(), coreManagers))
    {
      PrimaryStateInformation.moonPhaseMask |= PlayerManager.MoonPhase.New;
      combatManager.QueueTrigger(this, CharacterTriggerData.Trigger.OnMoonShade, null);
    }
    else if (wasMoonshaded && !playerManager.CurrentMoonPhaseMatches(PlayerManager.MoonPhase.New, PlayerManager.MoonPhaseModifierMode.Additive, GetCurrentRoomIndex(), coreManagers))
    {
      PrimaryStateInformation.moonPhaseMask &= ~PlayerManager.MoonPhase.New;
      combatManager.QueueTrigger(this, CharacterTriggerData.Trigger.OnMoonshadeLost, null);
    }
    // Each spawner card trait that implements IMoonPhaseCardTrait is run to completion, in order.
    if (GetSpawnerCard() != null)
    {
      IEnumerable<CardTraitState> traitStates = GetSpawnerCard().GetTraitStates();
      foreach (CardTraitState traitState in traitStates)
      {
        if (traitState is IMoonPhaseCardTrait)
        {
          yield return traitState.OnTraitUpdatedForPlayerResource(GetSpawnerCard(), this, coreManagers);
        }
      }
    }
  }
}
