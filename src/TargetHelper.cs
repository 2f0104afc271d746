/*
 * Works out which characters or cards a card effect acts on. It also records the attack context
 * that combat uses. The effect-level CollectTargets reads the effect and the played card into a
 * CollectTargetsData value. It then hands off to the character or card collector by target mode.
 * The character collector gathers candidates from the hero and monster managers, removes the ones
 * that fail ApplyTargetFilters, and narrows the rest by mode. Static fields carry state from one
 * call to the next: the first effect of a card records its targets for later effects, and the
 * setters record the last equipped and sacrificed characters. These fields keep their values until
 * Clear runs or the next first effect overwrites them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LansaLix;
using LansaLix.Logging;
using UnityEngine;
using Debug = UnityEngine.Debug;

public static class TargetHelper
{
    /// <summary>
    /// Shared empty lists stand in for a null status filter or a null skip list, so later loops
    /// need no null checks. Nothing may ever be added to them, because every caller shares them.
    /// </summary>
    private static readonly List<string>          statusEffectFilterEmpty = new List<string>();
    private static readonly List<CharacterState>  characterListEmpty      = new List<CharacterState>();

    /// <summary>
    /// Initial capacity for the two reusable static lists below; they still grow past eight entries
    /// when needed.
    /// </summary>
    private const int startingTargetCapacity = 8;

    /// <summary>
    /// Scratch list for PruneEffectTargets. It is cleared before each use and only holds indices
    /// between the check pass and the removal pass.
    /// </summary>
    private static readonly List<int>             targetIndicesToPurge     = new List<int>(startingTargetCapacity);
    /// <summary>
    /// Filled when a card's first effect finishes collecting, and also by CheckTargetsOverride. It
    /// is read by the LastTargetedCharacters mode. It keeps its contents across calls until Clear
    /// or the next first effect replaces them.
    /// </summary>
    private static readonly List<CharacterState>  lastTargetedCharacters   = new List<CharacterState>(startingTargetCapacity); // Only used by first card effect

    /// <summary>
    /// Written only through SetLastEquippedCharacter and read by the LastEquippedCharacter mode.
    /// CollectTargets never resets it; only Clear does.
    /// </summary>
    private static           CharacterState       lastEquippedCharacter    = null; // Used for CardEffects that act as Modifiers, and require a target.
    /// <summary>
    /// CollectTargets resets this to null at the start of each card's first effect, so a sacrifice
    /// recorded during an earlier card cannot leak into a new one.
    /// </summary>
    private static           CharacterState       lastSacrificedCharacter  = null; // Used for CardEffects that combine the Transmute mechanic with any other effect (ex. SpawnUnit effect)

    /// <summary>
    /// Matched by exact runtime type through HashSet.Contains, so a subclass of one of these effect
    /// types does not count as multi-room.
    /// </summary>
    private static readonly HashSet<Type>         cardEffectsThatCanImpactMultipleRooms = new HashSet<Type>
    {
        typeof( CardEffectAdjustDragonsHoard ),
        typeof( CardEffectAdvanceMoonPhase ),
        typeof( CardEffectSetMoonPhase ),
        typeof( CardEffectBump ),
        typeof( CardEffectUnitAbilityTeleport ),
        typeof( CardEffectFloorRearrange ),
    };

    /// <summary>
    /// Mirrors the type set by class name, because trigger effect data on a spawned character only
    /// exposes an effect state name string. It is built from the set above when the class is
    /// initialized, so adding a type there covers both checks.
    /// </summary>
    private static readonly HashSet<string>       cardEffectsThatCanImpactMultipleRoomsStateNames = new HashSet<string>( cardEffectsThatCanImpactMultipleRooms.Select( t => t.Name ) );

    /// <summary>
    /// Drops every piece of shared state. Without this call, characters from an earlier collection
    /// stay available to the LastTargetedCharacters, LastEquippedCharacter and
    /// LastSacrificedCharacter modes.
    /// </summary>
    public static void Clear()
    {
        targetIndicesToPurge.Clear();
        lastTargetedCharacters.Clear();
        lastEquippedCharacter      = null;
        lastSacrificedCharacter    = null;
    }

    /// <summary>
    /// Removes from targets, in place, every character that fails the subtype check of any
    /// sacrifice effect in the list. With several such effects, the survivors must pass all of
    /// their subtypes, because each effect prunes what the previous one left.
    /// </summary>
    public static void PruneEffectTargets( List<CardEffectState> effects, List<CharacterState> targets )
    {
        foreach( CardEffectState effect in effects )
        {
            // Only sacrifice effects with a real subtype prune. Null entries are skipped by the
            // null-conditional call. Once targets is empty, later effects skip the work.
            if( effect?.GetCardEffect() is CardEffectSacrifice && targets.Count > 0 )
            {
                SubtypeData sacrificeSubtype = effect.GetParamSubtype();
                if( sacrificeSubtype != null && !sacrificeSubtype.IsNone )
                {
                    // The shared scratch list is cleared before use, so indices from an earlier
                    // effect or call are never applied to this list.
                    targetIndicesToPurge.Clear();
                    for( int x = 0; x < targets.Count; x++ )
                    {
                        if( !targets[x].GetCharacterManager().DoesCharacterPassSubtypeCheck( targets[x], sacrificeSubtype ) )
                        {
                            targetIndicesToPurge.Add( x );
                        }
                    }

                    // sort, reverse, delete
                    targetIndicesToPurge.Sort();
                    // Removal has to go from the highest index down. For targets A, B, C, D where
                    // B and D fail, the indices [1, 3] become [3, 1]: D is removed, then B.
                    // Removing index 1 first would shift D to index 2 and make index 3 out of
                    // range.
                    targetIndicesToPurge.Reverse();
                    foreach( int index in targetIndicesToPurge )
                    {
                        targets.RemoveAt( index );
                    }
                }
            }
        }
    }

    /// <summary>
    /// Stores the character for the LastEquippedCharacter target mode. It stays until replaced or
    /// until Clear runs.
    /// </summary>
    public static void SetLastEquippedCharacter( CharacterState characterState )
    {
        lastEquippedCharacter = characterState;
    }

    /// <summary>
    /// Stores the character for the LastSacrificedCharacter mode. The next first effect of a played
    /// card resets it to null.
    /// </summary>
    public static void SetLastSacrificedCharacter( CharacterState characterState )
    {
        lastSacrificedCharacter = characterState;
    }

    /// <summary>
    /// Entry point for one effect. It rejects a null effect or missing managers with a logged error
    /// and leaves the params untouched. It then builds CollectTargetsData from the effect and
    /// params and routes to the self-target shortcut, the card-pile collector or the character
    /// collector. Results go into cardEffectParams.targets or cardEffectParams.targetCards.
    /// </summary>
    public static void CollectTargets( CardEffectState effectState, CardEffectParams cardEffectParams, ICoreGameManagers coreGameManagers, bool isTesting = false)
    {
        if( effectState == null )
        {
            Log.Error( LogGroups.Engine, $"[TargetHelper.CollectTargets] Invalid effectState param passed" );
            return;
        }

        if( coreGameManagers.IsNullOrDestroyed() )
        {
            Log.Error( LogGroups.Engine, $"[TargetHelper.CollectTargets] Invalid ICoreGameManagers param passed" );
            return;
        }

        // Stays null when no card was played or the card has no effects. The character collector
        // treats null as "not the first effect" but warns when LastTargetedCharacters is used
        // without it.
        bool? firstEffectInPlayedCard = null;
        bool isLimitedRangeCard = false;
        if (cardEffectParams.playedCard != null)
        {
            var cardEffects = cardEffectParams.playedCard.GetEffectStates();
            if (cardEffects?.Count > 0)
            {
                // IndexOf returns -1 when the effect is not in the card's list, which yields false
                // rather than an error.
                firstEffectInPlayedCard = cardEffects.IndexOf(effectState) == 0;
                //skip first effect if empty effect AND set to ignore last effect
                if((cardEffects[0].GetCardEffect() is CardEffectNULL nullEffect && nullEffect.ShouldIgnoreLastTarget()))
                {
                    // When the card starts with a null effect that ignores the last target, the
                    // second effect counts as first instead. With effects [null effect, Damage,
                    // Heal], Damage is the one that records lastTargetedCharacters.
                    firstEffectInPlayedCard = cardEffects.IndexOf(effectState) == 1;
                }
            }

            // A limited-range trait later empties the result when the chosen room is more than one
            // below the pyre room.
            isLimitedRangeCard = cardEffectParams.playedCard.HasTrait(typeof(CardTraitLimitedRange));
        }

        // inCombat is always false here. mustHaveEquipment and skipCharacters keep their struct
        // defaults of null, which the collector reads as "no equipment requirement" and "skip
        // nobody". ignorePyre is true for any effect that belongs to a card.
        var data = new CollectTargetsData()
        {
            targetMode                  = effectState.GetTargetMode(),      
            targetModeStatusEffectsFilter= effectState.GetTargetModeStatusEffectsFilter(),
            targetModeHealthFilter      = effectState.GetTargetModeHealthFilter(),
            targetIgnoreBosses          = effectState.GetTargetIgnoreBosses(),
            ignorePyre                  = effectState.GetParentCardState() != null,
            targetTeamType              = effectState.GetTargetTeamType(),        
            targetSubtype               = effectState.GetTargetCharacterSubtype(),
            roomIndex                   = cardEffectParams.selectedRoom,
            statusId                    = effectState.GetParamStr(),
            selfTarget                  = cardEffectParams.selfTarget,
            inCombat                    = false,
            ignoreDead                  = cardEffectParams.ignoreDeadInTargeting,
            firstEffectInPlayedCard     = firstEffectInPlayedCard,
            isLimitedRangeCard          = isLimitedRangeCard,
            overrideTargetCharacter     = cardEffectParams.overrideTargetCharacter,
            isTesting                   = isTesting,
            isCardEffectDamage          = effectState != null && effectState.GetCardEffect() is CardEffectDamage
        };

        // A targetless unit ability in drop-target mode acts on its own unit. The list is replaced
        // with just the self target, and the character collector is bypassed along with its
        // filters and first-effect bookkeeping.
        if (data.targetMode == TargetMode.DropTargetCharacter && effectState != null && effectState.GetParentCardState() != null && effectState.GetParentCardState().IsUnitAbility() &&
            effectState.GetParentCardState().GetTargetless() && cardEffectParams != null && cardEffectParams.selfTarget != null) 
        {
            //unit ability that should target itself
            cardEffectParams.targets.Clear();
            cardEffectParams.targets.Add(cardEffectParams.selfTarget);
        }
        else if (data.targetMode == TargetMode.DrawPile ||
            data.targetMode == TargetMode.Discard ||
            data.targetMode == TargetMode.Exhaust ||
            data.targetMode == TargetMode.LastDrawnCard ||
            data.targetMode == TargetMode.Eaten)
        {
            // Pile-based modes collect cards, not characters. The results are appended to
            // targetCards without clearing it first.
            CollectCardTargets(data, coreGameManagers, ref cardEffectParams.targetCards);
        }
        else
        {
            // Every other mode goes to the character collector. The card's first effect also
            // records its result there.
            CollectTargets(data, coreGameManagers, ref cardEffectParams.targets);
        }
    }

    #region COLLECT TARGETS

    /// <summary>
    /// Fills targetsOut according to data.targetMode, appending to whatever the list already holds.
    /// It logs and returns on missing managers or a null list. When the call is a card's first
    /// effect, the final list is copied into lastTargetedCharacters for later effects of the same
    /// card.
    /// </summary>
    public static void CollectTargets( CollectTargetsData data, ICoreGameManagers coreGameManagers, ref List<CharacterState> targetsOut )
    {
        if( coreGameManagers.IsNullOrDestroyed() )
        {
            Log.Error( LogGroups.Engine, $"[TargetHelper.CollectTargets] Invalid ICoreGameManagers param passed" );
            return;
        }

        if( targetsOut == null )
        {
            Log.Error( LogGroups.Gameplay, $"[TargetHelper.CollectTargets] Cannot collect targets into a null list." );
            return;
        }

        // The four managers are fetched once up front. Each mode branch below uses only the ones
        // it needs.
        HeroManager     heroManager     = coreGameManagers.GetHeroManager();
        MonsterManager  monsterManager  = coreGameManagers.GetMonsterManager();
        RoomManager     roomManager     = coreGameManagers.GetRoomManager();
        CombatManager   combatManager   = coreGameManagers.GetCombatManager();

        TargetMode                      targetMode                      = data.targetMode;
        // A null status filter becomes the shared empty list, so the filter loop in
        // CheckTargetFiltered simply finds nothing to require.
        List<string>                    targetModeStatusEffectsFilter   = data.targetModeStatusEffectsFilter ?? statusEffectFilterEmpty;
        CardEffectData.HealthFilter     targetModeHealthFilter          = data.targetModeHealthFilter;
        bool                            targetIgnoreBosses              = data.targetIgnoreBosses;
        bool                            targetIgnorePyre                = data.ignorePyre;
        Team.Type                       targetTeamType                  = data.targetTeamType;
        SubtypeData                     targetSubtype                   = data.targetSubtype;
        int                             roomIndex                       = data.roomIndex;
        string                          statusId                        = data.statusId;
        CharacterState                  selfTarget                      = data.selfTarget;
        bool                            inCombat                        = data.inCombat;
        bool                            ignoreDead                      = data.ignoreDead;
        // A null firstEffectInPlayedCard counts as false. The separate flag below remembers
        // whether it was set at all, which only affects the warning in the LastTargetedCharacters
        // branch.
        bool                            firstEffectInPlayedCard         = data.firstEffectInPlayedCard.HasValue && data.firstEffectInPlayedCard.Value;
        bool                            firstEffectInPlayedCardDefined  = data.firstEffectInPlayedCard.HasValue;
        bool                            isLimitedRangeCard              = data.isLimitedRangeCard;
        CharacterState                  overrideTargetCharacter         = data.overrideTargetCharacter;
        // A null skip list becomes the shared empty list. Only the default room branch consults
        // it.
        List<CharacterState>            skipCharacters                  = data.skipCharacters ?? characterListEmpty;
        bool                            isTesting                       = data.isTesting;

        using UsingGenericPoolObject<List<CharacterState>> pooledList = GenericPools.GetList( out List<CharacterState> charactersInRoom );

        // charactersInRoom comes from a pool and goes back when the method exits, so references to
        // it must not be kept. The sacrificed-character reset happens before any mode runs, so a
        // first effect in LastSacrificedCharacter mode always finds null.
        if( firstEffectInPlayedCard )
        {
            lastSacrificedCharacter = null;
        }

        // Reuses the characters saved by an earlier first effect. Destroyed or dead ones are
        // dropped, and no other filters run. A first effect cannot use this mode, because the list
        // would still hold the previous card's targets.
        if( targetMode == TargetMode.LastTargetedCharacters )
        {
            if( firstEffectInPlayedCard )
            {
                Log.Warning( LogGroups.Gameplay, $"Cannot use {TargetMode.LastTargetedCharacters} as target mode for first effect of card." );
            }
            else
            {
                if(!firstEffectInPlayedCardDefined)
                {
                    Log.Warning( LogGroups.Gameplay, $"We are setting targets from lastTargetedCharacters even though it wasn't set by the first effect of the card." );
                }

                foreach( CharacterState lastCharacter in lastTargetedCharacters )
                {
                    if( !lastCharacter.IsDestroyed && lastCharacter.IsAlive )
                    {
                        targetsOut.Add( lastCharacter );
                    }
                }
            }
        }
        else if( targetMode == TargetMode.Self )
        {
            if( selfTarget != null )
            {
                // Self targeting only honours the ignore-bosses flag. Status, health, subtype and
                // untouchable checks do not apply to the caster itself.
                if( CheckSelfTargetFiltered( selfTarget, targetIgnoreBosses ) )
                {
                    // Adding nothing
                }
                else
                {
                    targetsOut.Add( selfTarget );
                }
            }
        }
        else if( targetMode == TargetMode.FrontInAllRooms )
        {
            // Scans upgradable rooms from index 0 upward, heroes before monsters in each room.
            // ApplyTargetFilters is not used here; only front position and the "untouchable"
            // status decide.
            for( int roomNdx = 0; roomNdx < roomManager.GetNumUpgradableRooms(); roomNdx++ )
            {
                if( targetTeamType.HasFlag( Team.Type.Heroes ) )
                {
                    heroManager.AddCharactersInRoomToList( charactersInRoom, roomNdx );
                }
                if( targetTeamType.HasFlag( Team.Type.Monsters ) )
                {
                    monsterManager.AddCharactersInRoomToList( charactersInRoom, roomNdx );
                }
            }

            foreach( CharacterState target in charactersInRoom )
            {
                if( target.IsInFrontOfRoom() && target.HasStatusEffect("untouchable")==false) //exclude characters that are untouchable
                {
                    targetsOut.Add(target);
                }
            }
        }
        else if( targetMode == TargetMode.FrontInRoomAndRoomAbove)
        {
            using UsingGenericPoolObject<List<CharacterState>> cp2 = GenericPools.GetList( out List<CharacterState> checkedCharacters );

            // Uses the room manager's selected room rather than data.roomIndex. For each wanted
            // team it takes the first filtered character in that room and in the next room, if the
            // next index is below the upgradable room count. With selected room 1 of 3 upgradable
            // rooms, rooms 1 and 2 are searched; with room 2, only room 2. Both teams together
            // give up to four targets.
            int numRooms = roomManager.GetSelectedRoom();
            int numRoomsToHit = roomManager.GetNumUpgradableRooms();

            if( targetTeamType.HasFlag( Team.Type.Heroes ) )
            {
                heroManager.AddCharactersInRoomToList( checkedCharacters, numRooms );
                ApplyTargetFilters( checkedCharacters, targetModeStatusEffectsFilter, targetModeHealthFilter, targetIgnoreBosses, targetIgnorePyre, inCombat, ignoreDead, targetSubtype, data.mustHaveEquipment);
                
                if(checkedCharacters.Count>0)
                    charactersInRoom.Add(checkedCharacters[0]);

                // Add first creature in room above

                if ( (numRooms+1) < numRoomsToHit)
                {
                    // checkedCharacters is shared by both team blocks, so it is emptied before
                    // every refill. Otherwise the hero candidates would leak into the monster
                    // pick.
                    checkedCharacters.Clear();
                    heroManager.AddCharactersInRoomToList(checkedCharacters, numRooms+1); // Room above
                    ApplyTargetFilters(checkedCharacters, targetModeStatusEffectsFilter, targetModeHealthFilter, targetIgnoreBosses, targetIgnorePyre, inCombat, ignoreDead, targetSubtype, data.mustHaveEquipment);
                    if (checkedCharacters.Count > 0)
                        charactersInRoom.Add(checkedCharacters[0]);
                }
                checkedCharacters.Clear();

            }
            if( targetTeamType.HasFlag( Team.Type.Monsters ) )
            {
                monsterManager.AddCharactersInRoomToList( checkedCharacters, numRooms );
                ApplyTargetFilters( checkedCharacters, targetModeStatusEffectsFilter, targetModeHealthFilter, targetIgnoreBosses, targetIgnorePyre, inCombat, ignoreDead, targetSubtype, data.mustHaveEquipment );

                if(checkedCharacters.Count>0)
                    charactersInRoom.Add(checkedCharacters[0]);


                // Add first creature in room above

                if ( (numRooms+1) < numRoomsToHit)
                {
                    checkedCharacters.Clear();
                    monsterManager.AddCharactersInRoomToList(checkedCharacters, numRooms+1); // Room above
                    ApplyTargetFilters(checkedCharacters, targetModeStatusEffectsFilter, targetModeHealthFilter, targetIgnoreBosses, targetIgnorePyre, inCombat, ignoreDead, targetSubtype, data.mustHaveEquipment);
                    if (checkedCharacters.Count > 0)
                        charactersInRoom.Add(checkedCharacters[0]);
                }
                checkedCharacters.Clear();
            }
 

            // The collected front characters are added unchanged; the untouchable and skip checks
            // of the default branch do not run for this mode.
            targetsOut.AddRange(charactersInRoom);
        }

        else if( targetMode == TargetMode.WeakestAllRooms )
        {
            // Get characters in all lanes
            for( int roomNdx = roomManager.GetNumRooms()-1; roomNdx >= 0; roomNdx-- )
            {
                if( targetTeamType.HasFlag( Team.Type.Heroes ) )
                {
                    heroManager.AddCharactersInRoomToList( charactersInRoom, roomNdx );
                }
                if( targetTeamType.HasFlag( Team.Type.Monsters ) )
                {
                    monsterManager.AddCharactersInRoomToList( charactersInRoom, roomNdx );
                }
            }

            // Rooms are gathered from the highest index down, heroes before monsters in each, and
            // then filtered before the comparison.
            ApplyTargetFilters( charactersInRoom, targetModeStatusEffectsFilter, targetModeHealthFilter, targetIgnoreBosses, targetIgnorePyre, inCombat, ignoreDead, targetSubtype, data.mustHaveEquipment );

            // Narrow down to the characters with the least HP
            CharacterState target = null;
            for( int i = 0; i < charactersInRoom.Count; i++ )
            {
                CharacterState candidate = charactersInRoom[i];
                // The strict comparison keeps the earliest candidate on ties. Two characters with
                // 3 HP in rooms 4 and 1 resolve to the one in room 4, because it was gathered
                // first.
                if( target == null || candidate.GetHP() < target.GetHP() )
                {
                    target = candidate;
                }
            }

            if( target != null )
            {
                targetsOut.Add( target );
            }
        }
        else if( targetMode == TargetMode.StrongestAllRooms )
        {
            // Get characters in all lanes
            for( int roomNdx = roomManager.GetNumRooms()-1; roomNdx >= 0; roomNdx-- )
            {
                if( targetTeamType.HasFlag( Team.Type.Heroes ) )
                {
                    heroManager.AddCharactersInRoomToList( charactersInRoom, roomNdx );
                }
                if( targetTeamType.HasFlag( Team.Type.Monsters ) )
                {
                    monsterManager.AddCharactersInRoomToList( charactersInRoom, roomNdx );
                }
            }

            ApplyTargetFilters( charactersInRoom, targetModeStatusEffectsFilter, targetModeHealthFilter, targetIgnoreBosses, targetIgnorePyre, inCombat, ignoreDead, targetSubtype, data.mustHaveEquipment );

            // Narrow down to the characters with the most HP
            CharacterState target = null;
            for( int i = 0; i < charactersInRoom.Count; i++ )
            {
                CharacterState candidate = charactersInRoom[i];
                // Same shape as the weakest search with the comparison reversed. Ties again go to
                // the candidate found first, which means the higher room.
                if( target == null || candidate.GetHP() > target.GetHP() )
                {
                    target = candidate;
                }
            }

            if( target != null )
            {
                targetsOut.Add( target );
            }
        }
        else if( targetMode == TargetMode.LastAttackedCharacter )
        {
            // This currently needs to be explicitly set (by a card like confront or just sting) for any effect after the linked spell to properly target.

            if(  selfTarget != null )
            {
                // With a self target, an explicit override character wins. Without one, the result
                // is every character in data.roomIndex whose last attacker is the self target,
                // with no other filtering. Without a self target, the combat manager's last
                // attacked character is used instead.
                if( overrideTargetCharacter != null )
                {
                    targetsOut.Add( overrideTargetCharacter );
                }
                else
                {
                    // This clear has nothing to undo in the current flow, since the pooled list is
                    // empty on entry and this branch fills it only here.
                    charactersInRoom.Clear();
                    if( targetTeamType.HasFlag( Team.Type.Heroes ) )
                    {
                        heroManager.AddCharactersInRoomToList( charactersInRoom, roomIndex );
                    }
                    if( targetTeamType.HasFlag( Team.Type.Monsters ) )
                    {
                        monsterManager.AddCharactersInRoomToList( charactersInRoom, roomIndex );
                    }

                    foreach( CharacterState target in charactersInRoom )
                    {
                        if( target.GetLastAttackerCharacter() == selfTarget )
                        {
                            targetsOut.Add( target );
                        }
                    }
                }
            }
            else
            {
                if( combatManager.GetLastAttackedCharacter() is var target && target != null)
                {
                    targetsOut.Add(target);
                }
            }
        }
        else if( targetMode == TargetMode.LastEquippedCharacter )
        {
            // Comes straight from the static field. No liveness or filter check applies here,
            // unlike the LastTargetedCharacters branch.
            if(lastEquippedCharacter != null)
            {
                targetsOut.Add( lastEquippedCharacter );
            }
        }
        else if (targetMode == TargetMode.LastSacrificedCharacter)
        {
            // Set through SetLastSacrificedCharacter during the card, and null after a first
            // effect's reset until something sets it again.
            if (lastSacrificedCharacter != null)
            {
                targetsOut.Add(lastSacrificedCharacter);
            }
        }
        else if( targetMode == TargetMode.LastAttackerCharacter )
        {
            if( selfTarget != null )
            {
                // Takes the character that last attacked the self target. Nothing is added when
                // there is no self target or no recorded attacker.
                if( selfTarget.GetLastAttackerCharacter() is var target && target != null )
                {
                    targetsOut.Add( target );
                }
            }
        }
        else if( targetMode == TargetMode.LastFeederCharacter )
        {
            if( selfTarget != null )
            {
                // Same as the attacker case, but reads the self target's last feeder.
                if( selfTarget.GetLastFeederCharacter() is var target && target != null )
                {
                    targetsOut.Add( target );
                }
            }
        }
        else if( targetMode == TargetMode.Tower )
        {
            // Get characters in a tower
            if( targetTeamType.HasFlag( Team.Type.Heroes ) )
            {
                // Gathers characters of the chosen teams across the whole tower, then applies the
                // standard filters without any per-room narrowing.
                heroManager.AddCharactersInTowerToList( charactersInRoom );
            }
            if( targetTeamType.HasFlag( Team.Type.Monsters ) )
            {
                monsterManager.AddCharactersInTowerToList( charactersInRoom );
            }
            ApplyTargetFilters( charactersInRoom, targetModeStatusEffectsFilter, targetModeHealthFilter, targetIgnoreBosses, targetIgnorePyre, inCombat, ignoreDead, targetSubtype, data.mustHaveEquipment );
            targetsOut.AddRange( charactersInRoom );
        }
        else if( targetMode == TargetMode.Pyre )
        {
            bool isFound = false;

            // add possible pyre targets
            for( int i = 0; i < monsterManager.GetNumCharacters(); i++ )
            {
                CharacterState character = monsterManager.GetCharacter(i);
                if( character.IsPyreHeart() )
                {
                    targetsOut.Add( character );
                    isFound = true;
                    break;
                }
            }

            // There's an extremely large number of cards that require a valid "Pyre" character in it's play order.
            // We choose an error over a warning for now to help guide the case coordinator.
            if( !isFound )
            {
                // A missing pyre leaves targetsOut unchanged apart from whatever the caller put in
                // it.
                Log.Error( LogGroups.Gameplay, $"[TargetHelper.CollectTargets] Failed to find Pyre CharacterState." );
            }
        }
        else
        {
            // Get characters in a room
            if( targetTeamType.HasFlag( Team.Type.Heroes ) )
            {
                // Every remaining mode starts from the characters in data.roomIndex, heroes listed
                // before monsters, filtered by ApplyTargetFilters before any mode-specific choice.
                heroManager.AddCharactersInRoomToList( charactersInRoom, roomIndex );
            }
            if( targetTeamType.HasFlag( Team.Type.Monsters ) )
            {
                monsterManager.AddCharactersInRoomToList( charactersInRoom, roomIndex );
            }
            ApplyTargetFilters( charactersInRoom, targetModeStatusEffectsFilter, targetModeHealthFilter, targetIgnoreBosses, targetIgnorePyre, inCombat, ignoreDead, targetSubtype, data.mustHaveEquipment );

            if (isLimitedRangeCard)
            {
                // A limited-range card only reaches the pyre room and the room just below it. With
                // the pyre in room 2, room 0 fails 0 < 1 and is emptied, while room 1 is kept.
                var pyreRoom = roomManager.GetPyreRoom().GetRoomIndex();
                if (roomIndex < pyreRoom - 1)
                {
                    //only Targets Monsters in the same room as pyre
                    charactersInRoom.Clear();
                    // Clearing targetsOut also drops anything the caller passed in, so a
                    // limited-range card out of range always returns an empty list.
                    targetsOut.Clear(); // remove any targets found
                }
            }

            // extract targets
            if( charactersInRoom.Count > 0 )
            {
                // remove targets that are dead or locked out
                for( int i = charactersInRoom.Count-1; i >= 0; i-- )
                {
                    CharacterState target = charactersInRoom[i];
                    // Dead characters when ignoreDead is set, characters in the skip list, and
                    // characters with the "untouchable" status are removed before any selection.
                    if( (ignoreDead && target.IsDead) || skipCharacters.Contains(target) )
                    {
                        charactersInRoom.RemoveAt(i);
                    }
                    else if( target.HasStatusEffect("untouchable") )
                    {
                        //if target is untouchable - remove them
                        charactersInRoom.RemoveAt(i);
                    }
                }

                // Selection happens only while targetsOut is still empty. A caller that passes a
                // list already holding characters gets none of these modes' picks added.
                if( targetsOut.Count == 0 )
                {
                    // Room and DropTargetCharacter both take every surviving character. A concrete
                    // drop target is applied later by CheckTargetsOverride.
                    if(targetMode == TargetMode.Room)
                    {
                        targetsOut.AddRange( charactersInRoom );
                    }
                    else if(targetMode == TargetMode.DropTargetCharacter)
                    {
                        targetsOut.AddRange( charactersInRoom );
                    }
                    else if( targetMode == TargetMode.RandomInRoom )
                    {
                        // Testing runs draw from a separate RNG id, so previews or tests do not
                        // advance the card-effect random stream.
                        RngId playerId = isTesting ? RngId.SkipDraw : RngId.CardEffects;
                        if( charactersInRoom.Count > 0 )
                        {
                            targetsOut.Add( charactersInRoom[RandomManager.Range( 0, charactersInRoom.Count, playerId )] );
                        }
                    }
                    else if( targetMode == TargetMode.FrontInRoom )
                    {
                        if( charactersInRoom.Count > 0 )
                        {
                            // "Front" is simply index 0 of the combined list. When both teams are
                            // targeted, that is the first hero, since heroes were added before
                            // monsters.
                            targetsOut.Add( charactersInRoom[0] );
                        }
                    }
                    else if( targetMode == TargetMode.BackInRoom )
                    {
                        if( charactersInRoom.Count > 0 )
                        {
                            // The last entry of the combined list, which is the last monster when
                            // both teams are targeted.
                            targetsOut.Add( charactersInRoom[charactersInRoom.Count-1] );
                        }
                    }
                    else if( targetMode == TargetMode.FrontWithStatus )
                    {
                        // grab first target with given status
                        for( int i = 0; i < charactersInRoom.Count; i++ )
                        {
                            CharacterState target = charactersInRoom[i];
                            // Picks only the first character in list order that carries statusId,
                            // even if several do.
                            if( target.HasStatusEffect( statusId ) )
                            {
                                targetsOut.Add( target );
                                break;
                            }
                        }
                    }
                    else if( targetMode == TargetMode.RoomHealTargets )
                    {
                        for( int i = 0; i < charactersInRoom.Count; i++ )
                        {
                            CharacterState target = charactersInRoom[i];
                            // Adds every survivor that reports it can be healed, so the result may
                            // be empty even when the room is not.
                            if( target.GetCanBeHealed() )
                            {
                                targetsOut.Add( target );
                            }
                        }
                    }
                    else if( targetMode == TargetMode.Weakest )
                    {
                        CharacterState target = null;
                        for( int i = 0; i < charactersInRoom.Count; i++ )
                        {
                            CharacterState candidate = charactersInRoom[i];
                            // Picks the lowest-HP survivor in this one room; ties keep the earlier
                            // entry in the list.
                            if( target == null || candidate.GetHP() < target.GetHP() )
                            {
                                target = candidate;
                            }
                        }
                        if( target != null )
                        {
                            targetsOut.Add( target );
                        }
                    }
                    else if( targetMode == TargetMode.LastDamagedCharacters )
                    {
                        for( int i = 0; i < charactersInRoom.Count; i++ )
                        {
                            CharacterState target = charactersInRoom[i];
                            // Adds each survivor flagged as damaged by the last action.
                            if( target.GetWasDamagedByLastAction() )
                            {
                                targetsOut.Add( target );
                            }
                        }
                    }
                    else if (targetMode == TargetMode.LastSpawnedMorsel )
                    {
                        // Only reached when the room still has survivors after filtering. The
                        // morsel added comes from the monster manager and is not checked against
                        // this room.
                        if(monsterManager.GetLastSpawnedMorsel() != null)
                        {
                            targetsOut.Add(monsterManager.GetLastSpawnedMorsel());
                        }
                    }
                }
            }
        }

        if( data.isCardEffectDamage )
        {
            // Runs for damage effects in every mode, so a multi-room damage effect only hits this
            // kind of boss in a single room.
            FilterTowerBossesForMultiRoomAttack( targetsOut, roomManager );
        }

        if( firstEffectInPlayedCard )
        {
            // The list is copied, not shared, so later edits to targetsOut by the caller do not
            // change what later effects of the card read.
            lastTargetedCharacters.Clear();
            lastTargetedCharacters.AddRange( targetsOut );
        }
    }

    /// <summary>
    /// Among targets, keeps only the true-final outer-train bosses standing in one chosen room and
    /// removes the other copies. The list is left unchanged when no such boss is present.
    /// </summary>
    private static void FilterTowerBossesForMultiRoomAttack( List<CharacterState> targets, RoomManager roomManager )
    {
        using UsingGenericPoolObject<HashSet<CharacterState>> bossesHandle = GenericPools.GetHashSet( out HashSet<CharacterState> bosses );

        foreach( CharacterState target in targets )
        {
            // Both flags must hold. Ordinary bosses are never removed here.
            if( target.IsTrueFinalBoss() && target.IsOuterTrainBoss() )
            {
                bosses.Add( target );
            }
        }

        if( bosses.Count > 0 )
        {
            int numRoom  = roomManager.GetSelectedRoom();

            // The selected room, or room 0 when the pyre room or no room (-1) is selected. If room
            // 2 is selected and the bosses stand in rooms 1 and 2, only the room-2 boss stays.
            if( numRoom == roomManager.GetPyreRoom().GetRoomIndex() || numRoom == -1)
            {
                numRoom = 0;
            }

            // Walks backward so that removals do not skip entries.
            for(int i = targets.Count - 1; i >= 0; i-- )
            {
                CharacterState target = targets[i];

                if (target.IsTrueFinalBoss() && target.IsOuterTrainBoss() && target.GetCurrentRoomIndex() != numRoom)
                {
                    targets.RemoveAt(i);
                }
            }
        }
    }

    /// <summary>
    /// Reports whether a card can affect more than one room and which mode the preview should use.
    /// The checks run in a fixed order: the card's effect target modes, then effect types in the
    /// multi-room set (Tower), then on-spawn trigger effects of the spawned character (Tower), then
    /// on-cast upgrade effects, and finally, for monster cards, spell-played triggers on ready
    /// characters in the room. The first match wins.
    /// </summary>
    private static bool CardImpactsMultipleRooms( CardState card, RoomManager roomManager, RoomState room, out TargetMode modeForCollection )
    {
        modeForCollection = TargetMode.Room;
        // Despite the later list name, both teams are gathered for the spell-played trigger check.
        Team.Type teamType = Team.Type.Heroes | Team.Type.Monsters;

        if( card != null )
        {
            // Compares trigger ids as ints and trigger effects by state name, because these
            // entries are data rather than effect state objects.
            bool FoundEffectOnTrigger(int playType)
            {
                foreach(CharacterTriggerData trigger in card.GetSpawnCharacterData().GetTriggers())
                {
                    if((int)trigger.GetTrigger() == playType)
                    { 
                        foreach( CardEffectData cardEffect in trigger.GetEffects() )
                        {
                            if( cardEffectsThatCanImpactMultipleRoomsStateNames.Contains( cardEffect.GetEffectStateName() ) )
                            {
                                return true;
                            }
                        }
                    }
                }

                return false;
            }
            

            foreach( CardEffectState effect in card.GetEffectStates() )
            {
                // A target mode that is itself multi-room is passed through, so the preview switch
                // can treat FrontInRoomAndRoomAbove differently from tower-wide modes.
                if( effect.GetTargetMode().GetIsMultiRoomTargeting() )
                {
                    modeForCollection = effect.GetTargetMode();
                    return true;
                }
            }

            foreach( CardEffectState effect in card.GetEffectStates() )
            {
                // Effects that move or rearrange things across rooms have no multi-room target
                // mode, so they map to Tower for previews.
                if( cardEffectsThatCanImpactMultipleRooms.Contains( effect.GetCardEffect().GetType() ) )
                {
                    modeForCollection = TargetMode.Tower;
                    return true;
                }
            }

            CharacterData spawnCharId = card.GetSpawnCharacterData();

            if(spawnCharId != null)
            {
                // FoundEffectOnTrigger reads the spawn character data again, so it is only called
                // after this null check.
                if( FoundEffectOnTrigger( (int)CharacterTriggerData.Trigger.OnSpawn ) )
                {
                    modeForCollection = TargetMode.Tower;
                    return true;
                }
            }

            using UsingGenericPoolObject<List<CardUpgradeState>> pooledList = GenericPools.GetList( out List<CardUpgradeState> upgradesList );
            // Temporary and permanent upgrades are checked together. Only on-cast trigger entries
            // that resolve to effect data are inspected.
            upgradesList.AddRange( card.GetTemporaryCardStateModifiers().GetCardUpgrades() );
            upgradesList.AddRange( card.GetCardStateModifiers().GetCardUpgrades() );

            foreach( CardUpgradeState upgrade in upgradesList )
            {
                foreach( CardTriggerEffectData triggerEffectData in upgrade.GetCardTriggerUpgrades() )
                {
                    if( triggerEffectData.GetTrigger() == CardTriggerType.OnCast )
                    {
                        for( int ndx = 0; ndx < triggerEffectData.GetNumEffects(); ndx++ )
                        {
                            if( triggerEffectData.GetEffectDataOrState( ndx ) is CardEffectData cardEffect )
                            {
                                if( cardEffect.GetTargetMode().GetIsMultiRoomTargeting() )
                                {
                                    modeForCollection = cardEffect.GetTargetMode();
                                    return true;
                                }
                            }
                        }
                    }
                }
            }

            // Only monster cards consider reactions from characters already in the room, because a
            // spell-played trigger on one of them could retarget across rooms.
            if( card.GetCardType() == CardType.Monster )
            {
                using UsingGenericPoolObject<List<CharacterState>> handle2 = GenericPools.GetList( out List<CharacterState> heroesInRoom );
                room.AddCharactersToList( heroesInRoom, teamType, inCombatOnly: false, readyOnly: true );

                foreach( CharacterState hero in heroesInRoom )
                {
                    if( hero.TryGetEffectTriggerStates( CharacterTriggerData.Trigger.CardSpellPlayed, out IReadOnlyList<CardEffectState> effects ) )
                    {
                        foreach( CardEffectState effect in effects )
                        {
                            if( effect.GetTargetMode().GetIsMultiRoomTargeting() )
                            {
                                modeForCollection = effect.GetTargetMode();
                                return true;
                            }
                        }
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Fills previewTargets with the characters a preview should highlight. The list is always
    /// cleared first and stays empty when room is null. The characters shown are whole rooms, not
    /// narrowed by the effect's selection.
    /// </summary>
    public static void CollectPreviewTargets(CardState card, RoomManager roomManager, RoomState room, ref List<CharacterState> previewTargets)
    {
        previewTargets.Clear();
        Team.Type teamType = Team.Type.Heroes | Team.Type.Monsters;

        if( room == null )
        {
            return;
        }

        TargetMode modeForCollection = TargetMode.Room;

        // The mode stays Room unless CardImpactsMultipleRooms reports otherwise.
        if( CardImpactsMultipleRooms( card, roomManager, room, out TargetMode foundMode ) )
        {
            modeForCollection = foundMode;
        }

        switch( modeForCollection )
        {
            case TargetMode.Tower:
            case TargetMode.Pyre:
            case TargetMode.FrontInAllRooms:
            case TargetMode.WeakestAllRooms:
            case TargetMode.StrongestAllRooms:

            {
                // Tower-wide modes show every ready character in every room, including rooms
                // without an upgrade slot, unlike FrontInAllRooms collection.
                for( int roomNdx = 0; roomNdx < roomManager.GetNumRooms(); roomNdx++ )
                {
                    RoomState roomState = roomManager.GetRoom(roomNdx);
                    if(roomState != null)
                    {
                        roomState.AddCharactersToList( previewTargets, teamType, inCombatOnly: false, readyOnly: true );
                    }
                }

                break;
            }
            case TargetMode.FrontInRoomAndRoomAbove:
            {
                room.AddCharactersToList( previewTargets, teamType, inCombatOnly: false, readyOnly: true );

                // Mirrors the collection mode, but starts from the passed room instead of the
                // selected room, and adds the room above when it exists.
                int roomAboveIndex = room.GetRoomIndex() + 1;
                if( roomAboveIndex < roomManager.GetNumRooms() )
                {
                    RoomState roomState = roomManager.GetRoom(roomAboveIndex);
                    if(roomState != null)
                    {
                        roomState.AddCharactersToList( previewTargets, teamType, inCombatOnly: false, readyOnly: true );
                    }
                }

                break;
            }
            default:
            {
                // Single-room cards preview only the characters of the given room.
                room.AddCharactersToList( previewTargets, teamType, inCombatOnly: false, readyOnly: true );
                break;
            }
        }
    }

    /// <summary>
    /// Appends the cards of the pile named by the mode to targetCards without clearing it first.
    /// Modes not listed here add nothing.
    /// </summary>
    public static void CollectCardTargets( CollectTargetsData data, ICoreGameManagers coreGameManagers, ref List<CardState> targetCards )
    {
        if( coreGameManagers.IsNullOrDestroyed() )
        {
            Log.Error( LogGroups.Engine, $"[TargetHelper.CollectCardTargets] Invalid ICoreGameManagers param passed" );
            return;
        }

        CardManager cardMgr = coreGameManagers.GetCardManager();

        TargetMode targetMode = data.targetMode;

        switch( targetMode )
        {
            case TargetMode.DrawPile:
            {
                targetCards.AddRange( cardMgr.GetDrawPile() );
                break;
            }
            case TargetMode.Discard:
            {
                targetCards.AddRange( cardMgr.GetDiscardPile() );
                break;
            }
            case TargetMode.Exhaust:
            {
                targetCards.AddRange( cardMgr.GetExhaustedPile() );
                break;
            }
            case TargetMode.LastDrawnCard:
            {
                // Adds whatever GetLastDrawnCard returns, as a single entry.
                targetCards.Add(cardMgr.GetLastDrawnCard());
                break;
            }
            case TargetMode.Eaten:
            {
                targetCards.AddRange( cardMgr.GetEatenPile() );
                break;
            }
        }
    }

    #endregion // COLLECT TARGETS

    #region FILTERING

    /// <summary>
    /// Removes, in place, every target that CheckTargetFiltered rejects. It walks backward so that
    /// RemoveAt does not shift unvisited entries. Survivors keep their original order, which the
    /// front, back and first-of modes depend on.
    /// </summary>
    private static void ApplyTargetFilters( List<CharacterState> targets, List<string> targetModeStatusEffectsFilter, CardEffectData.HealthFilter targetModeHealthFilter, bool targetIgnoreBosses, bool targetIgnorePyre, bool inCombat, bool ignoreDead, SubtypeData targetSubtype, bool? requireEquipment = null )
    {
        // remove bad targets
        for( int i = targets.Count-1; i >= 0; i-- )
        {
            if( CheckTargetFiltered( targets[i], targetModeStatusEffectsFilter, targetModeHealthFilter, targetIgnoreBosses, targetIgnorePyre, inCombat, ignoreDead, targetSubtype, requireEquipment ) )
            {
                targets.RemoveAt( i );
            }
        }
    }

    /// <summary>
    /// Returns true when the target must be excluded. The first failing check decides, in this
    /// order: null, equipment, dead, required statuses, untargetable status, health, boss, pyre,
    /// subtype.
    /// </summary>
    private static bool CheckTargetFiltered( CharacterState target, List<string> targetModeStatusEffectsFilter, CardEffectData.HealthFilter targetModeHealthFilter, bool targetIgnoreBosses, bool targetIgnorePyre, bool inCombat, bool ignoreDead, SubtypeData targetSubtype, bool? requireEquipment = null )
    {
        if( target == null )
        {
            return true;
        }

        // EQUIPMENT
        if( requireEquipment.HasValue && requireEquipment.Value && !target.GetHasEquipment() )
        {
            return true;
        }

        // DEAD
        if( ignoreDead && target.IsDead )
        {
            return true;
        }

        // STATUS EFFECTS
        foreach( string id in targetModeStatusEffectsFilter )
        {
            // Every id in the filter must be present; missing any single one excludes the target.
            // An empty filter requires nothing.
            if (!target.HasStatusEffect(id))
            {
                return true;
            }
        }

        using UsingGenericPoolObject<List<CharacterState.StatusEffectStack>> poolHandle = GenericPools.GetList( out List<CharacterState.StatusEffectStack> statusEffectStacksList );
        // Statuses are copied into a pooled list so they can be checked without allocating a new
        // one each time.
        target.GetStatusEffects(ref statusEffectStacksList);

        // NOT A TARGETABLE STATUS EFFECT
        foreach( CharacterState.StatusEffectStack stack in statusEffectStacksList )
        {
            // Any single status whose state reports the unit untargetable for the current combat
            // flag excludes the target.
            if( !stack.State.GetUnitIsTargetable( inCombat ) )
            {
                return true;
            }
        }

        // HEALTH FILTER
        if( !TargetPassesHealthFilter( target, targetModeHealthFilter ) )
        {
            // See TargetPassesHealthFilter for how each filter value is judged.
            return true;
        }

        // TARGET BOSSES
        if( targetIgnoreBosses && target.IsBoss() )
        {
            return true;
        }

        // TARGET PYRE
        if( targetIgnorePyre && target.IsPyreHeart() )
        {
            return true;
        }

        // TARGET SUBTYPE
        if( targetSubtype != null && !targetSubtype.IsNone && !target.GetCharacterManager().DoesCharacterPassSubtypeCheck( target, targetSubtype ) )
        {
            return true;
        }

        // OK
        return false;
    }

    /// <summary>
    /// Reduced filter for self targets: only null and the ignore-bosses flag reject.
    /// </summary>
    private static bool CheckSelfTargetFiltered(CharacterState target, bool targetIgnoreBosses)
    {
        if (target == null)
        {
            return true;
        }

        // TARGET BOSSES
        if (targetIgnoreBosses && target.IsBoss())
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Damaged rejects a target at full HP, and Undamaged rejects one below max. A 5/10 target
    /// passes Damaged and fails Undamaged. Any other filter value, such as Both, passes everyone.
    /// </summary>
    public static bool TargetPassesHealthFilter( CharacterState target, CardEffectData.HealthFilter healthFilter )
    {
        if( healthFilter == CardEffectData.HealthFilter.Damaged && target.GetHP() == target.GetMaxHP() )
        {
            return false;
        }

        if( healthFilter == CardEffectData.HealthFilter.Undamaged && target.GetHP() < target.GetMaxHP() )
        {
            return false;
        }

        return true;
    }

    #endregion // FILTERING

    /// <summary>
    /// Builds a localization key from a base key plus a team suffix and a plural suffix, then
    /// returns its localized text. For example, Room mode with Monsters only and no source team
    /// gives TargetHelper_Unit_Monster_Plural.
    /// </summary>
    private static string GetTargetUnitsString(TargetMode targetMode, Team.Type targetTeamType, Team.Type sourceTeamType = Team.Type.None)
    {
        string str = "TargetHelper_Unit";
        // A team suffix is only added when the target is not both teams.
        if( !targetTeamType.HasFlag(Team.Type.Heroes) || !targetTeamType.HasFlag(Team.Type.Monsters) )
        {
            if( sourceTeamType == Team.Type.None )
            {
                // Without a source team, only exactly Heroes reads as Hero; any other value,
                // including None, reads as Monster.
                str += targetTeamType == Team.Type.Heroes ? "_Hero" : "_Monster";
            }
            else
            {
                // With a source team, the suffix is relative to it: Friendly when the teams match,
                // Enemy otherwise.
                str += targetTeamType == sourceTeamType ? "_Friendly" : "_Enemy";
            }
        }

        switch( targetMode )
        {
            case TargetMode.Room:
            case TargetMode.RoomHealTargets:
            case TargetMode.Tower:
            {
                str += "_Plural";
                break;
            }

            case TargetMode.FrontInRoom:
            case TargetMode.BackInRoom:
            {
                // Front and back only become plural when both teams are targeted, because then one
                // unit per team may be picked.
                if( Team.HasFlags( targetTeamType, Team.Type.Heroes, Team.Type.Monsters ) )
                {
                    str += "_Plural";
                }
                break;
            }
            case TargetMode.DropTargetCharacter:
            {
                break;
            }
        }

        return str.Localize();
    }

    public static bool IsTargetStringRequired( TargetMode targetMode, Team.Type targetTeamType )
    {
        // DropTargetCharacter && Heroes and Monsters.

        switch( targetMode )
        {
            case TargetMode.DropTargetCharacter:
            {
                // Only a drop-target effect on both teams needs no target string; every other
                // combination does.
                return !Team.HasFlags(targetTeamType, Team.Type.Heroes, Team.Type.Monsters);
            }
        }

        return true;
    }

    /// <summary>
    /// For a drop-target effect with a drop location, replaces targets with the single character at
    /// that spot. The list stays empty if there is no character, or if it fails the subtype or team
    /// check. A kept character also becomes the only entry of lastTargetedCharacters, overwriting
    /// what the first effect recorded.
    /// </summary>
    public static void CheckTargetsOverride( CardEffectState effectState, List<CharacterState> targets, SpawnPoint dropLocation, SubtypeData targetSubtype )
    {
        if( effectState.GetTargetMode() == TargetMode.DropTargetCharacter && dropLocation != null )
        {
            targets.Clear();
            CharacterState characterState = dropLocation.GetCharacterState();

            if( characterState != null )
            {
                // The subtype check runs before the team check; either failure leaves targets
                // empty after the clear above.
                if( !characterState.GetCharacterManager().DoesCharacterPassSubtypeCheck( characterState, targetSubtype ) )
                {
                    return;
                }

                if( !effectState.GetTargetTeamType().HasFlag( characterState.GetTeamType() ) )
                {
                    return;
                }

                targets.Add( characterState );
                lastTargetedCharacters.Clear();
                lastTargetedCharacters.Add( characterState );
            }
        }
    }

    /// <summary>
    /// A card counts as targeting a room when it exists and none of its effects target a drop
    /// character or itself. The flag is passed through to decide whether effect data or effect
    /// states are inspected.
    /// </summary>
    public static bool IsCardDropTargetRoom( CardState card, bool fromEffectData = false )
    {
        return card != null && !card.DoesAnyEffectTarget( TargetMode.DropTargetCharacter, fromEffectData ) && !card.DoesAnyEffectTarget( TargetMode.Self, fromEffectData );
    }

    /// <summary>
    /// Used by CombatManager to create and track last attack data.
    /// It's currently used by statuses that add additional damage when a character attacks.  
    /// </summary>

    public static AttackInfo SetAttackInfo( AttackInfo attackInfo, CollectTargetsData data, List<CharacterState> targets, ICoreGameManagers coreGameManagers )
    {
        // Clears the reused AttackInfo first, so no data from an earlier attack survives. On a
        // missing attacker it returns the cleared object.
        attackInfo.Clear();

        attackInfo.attacker = data.selfTarget;

        if( attackInfo.attacker == null )
        {
            Log.Error( LogGroups.Engine, $"[TargetHelper.SetAttackInfo] Invalid attacker param passed" );
            return attackInfo;
        }

        // Defenders are the collected targets. othersInRoom then becomes every character in
        // data.roomIndex except the attacker and these defenders.
        attackInfo.defenders.AddRange(targets);

        HeroManager     heroManager     = coreGameManagers.GetHeroManager();
        MonsterManager  monsterManager  = coreGameManagers.GetMonsterManager();

        heroManager.AddCharactersInRoomToList( attackInfo.othersInRoom, data.roomIndex );
        monsterManager.AddCharactersInRoomToList( attackInfo.othersInRoom, data.roomIndex );
        // List.Remove drops only the first match, which is enough because the managers add each
        // character once.
        attackInfo.othersInRoom.Remove( attackInfo.attacker );

        foreach(CharacterState defender in attackInfo.defenders)
        {
            attackInfo.othersInRoom.Remove( defender );
        }

        // The nearest defender is chosen by horizontal distance only. With the attacker at x 0 and
        // defenders at x 3 and x -1, the distances are 3 and 1, so the second defender is nearest.
        // On ties the earlier defender stays.
        float defenderNearestXDist = 0.0f;
        foreach(CharacterState defender in attackInfo.defenders)
        {
            float xDist = Mathf.Abs(attackInfo.attacker.transform.position.x - defender.transform.position.x);

            if( attackInfo.defenderNearest == null || xDist < defenderNearestXDist)
            {
                attackInfo.defenderNearest          = defender;
                defenderNearestXDist                = xDist;
            }
        }

        return attackInfo;
    }

    public static AttackInfo SetAttackInfo( AttackInfo attackInfo, HeroManager heroManager, MonsterManager monsterManager, int roomIndex)
    {
        // Fills only othersInRoom, with every character of both teams in the room. attacker and
        // defenders stay cleared.
        attackInfo.Clear();

        heroManager.AddCharactersInRoomToList(attackInfo.othersInRoom, roomIndex);
        monsterManager.AddCharactersInRoomToList(attackInfo.othersInRoom, roomIndex);

        return attackInfo;
    }

    public static AttackInfo SetAttackInfo(AttackInfo attackInfo, CharacterState attacker, HeroManager heroManager, int roomIndex)
    {
        // Setup for an attack on the tower. There are no defender characters; the tower flag marks
        // the target, and othersInRoom holds the room's heroes minus the attacker.
        attackInfo.Clear();

        attackInfo.attacker = attacker;

        attackInfo.defenderIsTower = true;

        heroManager.AddCharactersInRoomToList(attackInfo.othersInRoom, roomIndex);

        attackInfo.othersInRoom.Remove(attackInfo.attacker);

        return attackInfo;
    }

    /// <summary>
    /// Reusable attack record. Each SetAttackInfo overload clears it and then fills it, so one
    /// instance can be used for every attack.
    /// </summary>
    public class AttackInfo
    {
        public CharacterState           attacker                        = null;
        
        /// <summary>
        /// Both lists are created once with room for 16 entries and reused through Clear instead of
        /// being reallocated.
        /// </summary>
        public List<CharacterState>     defenders                       = new ( capacity: 16 );
        public CharacterState           defenderNearest                 = null;
        public bool                     defenderIsTower                 = false;

        public List<CharacterState>     othersInRoom                    = new ( capacity: 16 );

        /// <summary>
        /// Resets every field to its empty state while keeping the list instances.
        /// </summary>
        public void Clear()
        {
            attacker                        = null;
            defenders.Clear();
            defenderNearest                 = null;
            defenderIsTower                 = false;
            othersInRoom.Clear();
        }
    }

    // COLLECT TARGET DATA

    public struct CollectTargetsData
    {
        /// <summary>
        /// Fields read by the character collector. A value that was neither built by CollectTargets
        /// nor passed through Reset holds zero, false and null defaults, so ignoreDead is off in
        /// that case.
        /// </summary>
        public TargetMode                               targetMode;
        public List<string>                             targetModeStatusEffectsFilter;  
        public CardEffectData.HealthFilter              targetModeHealthFilter;
        public bool                                     targetIgnoreBosses;
        public Team.Type                                targetTeamType;
        public SubtypeData                              targetSubtype;
        public int                                      roomIndex;
        public string                                   statusId;
        public CharacterState                           selfTarget;
        public bool                                     ignoreDead;
        public bool                                     ignorePyre;
        /// <summary>
        /// Null or false skip the equipment check; only true requires equipment.
        /// </summary>
        public bool?                                    mustHaveEquipment;
        /// <summary>
        /// this value should never be null when execution of collectTargets is run by effect.  This will often be false.
        /// Null value should only be used for "hack" use cases where this might run outside of the run sequence.
        /// </summary>
        public bool?                                    firstEffectInPlayedCard; 
        /// <summary>
        /// Passed to each status's targetability check. The effect-level CollectTargets always sets
        /// it to false.
        /// </summary>
        public bool                                     inCombat;
        public bool                                     isLimitedRangeCard;
        public CharacterState                           overrideTargetCharacter;
        /// <summary>
        /// Only honoured by the default room branch. Null is treated as an empty list.
        /// </summary>
        public List<CharacterState>                     skipCharacters;
        public bool                                     isTesting;
        public bool                                     isCardEffectDamage;
        /// <summary>
        /// Restores the defaults for a fresh collection with the given mode. Dead characters are
        /// ignored, all health states pass, no team is targeted and room 0 is used. A caller must
        /// still set targetTeamType, or the team-based modes find nobody.
        /// </summary>
        public void Reset( TargetMode setTargetMode )
        {
            targetMode                      = setTargetMode;
            targetModeStatusEffectsFilter   = null;
            targetModeHealthFilter          = CardEffectData.HealthFilter.Both;
            targetIgnoreBosses              = false;
            ignorePyre                      = false;
            targetTeamType                  = Team.Type.None;
            targetSubtype                   = SubtypeData.None;
            roomIndex                       = 0;
            statusId                        = string.Empty;
            selfTarget                      = null;
            inCombat                        = false;
            ignoreDead                      = true;
            mustHaveEquipment               = null;
            firstEffectInPlayedCard         = null;
            isLimitedRangeCard              = false;
            overrideTargetCharacter         = null;
            skipCharacters                  = null;
            isTesting                       = false;
            isCardEffectDamage              = false;
        }
    }
    /// <summary>
    /// Asks the effect's current target mode whether it spans more than one room.
    /// </summary>
    public static bool GetIsMultiRoomTargeting(CardEffectState effectState)
    {
        return effectState.GetTargetMode().GetIsMultiRoomTargeting();
    }
}
