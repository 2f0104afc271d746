/*
 * Spawns one or more monsters into the selected room. The self-target path applies when the
 * effect's self target is a monster-team unit with a spawn point. Then TestEffect checks only that
 * the room is enabled, and ApplyEffect spawns at that unit's slot after shifting monsters and
 * removing its body if it is dead. Otherwise MonsterManager judges the drop location for the
 * unit's size. The spawn count comes from ParamInt, adjusted by relics and capped by free slots.
 * Later spawns use copies of the spawner card and may get an upgrade. The first monster spawned is
 * kept as a weak reference for GetSpawnedMonster.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[SearchWindowPath("Units")]
public sealed class CardEffectSpawnMonster : CardEffectBase, ICardEffectMonsterSpawner
{
    /// <summary>
    /// Set to the first monster spawned by the latest ApplyEffect. It keeps an earlier value when a
    /// run spawns nothing.
    /// </summary>
    private WeakRef<CharacterState> spawnedMonster = null;

    public override PropDescriptions CreateEditorInspectorDescriptions()
    {
        PropDescriptions descriptions = new PropDescriptions();

        descriptions[CardEffectFieldNamesHelper.GetFieldName(CardEffectFieldNames.ParamCharacterData)] = new PropDescription("Monster To Spawn");
        descriptions[CardEffectFieldNamesHelper.GetFieldName(CardEffectFieldNames.ParamAdditionalCharacterData)] = new PropDescription("Additional Monster To Spawn");
        descriptions[CardEffectFieldNamesHelper.GetFieldName(CardEffectFieldNames.ParamCharacterDataPool)] = new PropDescription("Monster To Spawn Pool");
        descriptions[CardEffectFieldNamesHelper.GetFieldName(CardEffectFieldNames.ParamInt)] = new PropDescription("Num Additional Monsters To Spawn");
        descriptions[CardEffectFieldNamesHelper.GetFieldName(CardEffectFieldNames.ParamBool)] = new PropDescription(
            "Don't Copy Upgrades From Played Card",
            "In some cases, we don't want to copy upgrades from the played card (sometimes the unit that is creating this unit).");
        descriptions[CardEffectFieldNamesHelper.GetFieldName(CardEffectFieldNames.ParamCardUpgradeData)] = new PropDescription("Card Upgrade");

        return descriptions;
    }

    public bool CanSpawnMonster(CardEffectParams cardEffectParams, ICoreGameManagers coreGameManagers)
    {
        return true;
    }

    public CharacterState GetSpawnedMonster()
    {
        return spawnedMonster != null ? spawnedMonster.Ref : null;
    }

    public int GetCardRallyTriggerCount(CardEffectState cardEffectState)
    {
        return 1;
    }

    /// <summary>
    /// Returns true, with spawnPoint set, when a selected room exists, the self target belongs to
    /// the monster team and that unit reports a spawn point. Otherwise spawnPoint is null.
    /// </summary>
    private bool IsEffectFromMonsterDeath(CardEffectParams cardEffectParams, ICoreGameManagers coreGameManagers, out SpawnPoint spawnPoint)
    {
        spawnPoint = null;
        RoomState selectedRoom = cardEffectParams.GetSelectedRoom(coreGameManagers.GetRoomManager());
        if (cardEffectParams.selfTarget != null 
            && cardEffectParams.selfTarget.GetTeamType().HasFlag(Team.Type.Monsters)
            && selectedRoom != null)
        {
            spawnPoint = cardEffectParams.selfTarget.GetSpawnPoint(true);
        }
        return spawnPoint != null;
    }

    public override bool TestEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams, ICoreGameManagers coreGameManagers)
    {
        if(IsEffectFromMonsterDeath(cardEffectParams, coreGameManagers, out _))
        {
            // NOTE: We cannot check the spawn point is empty, because the death trigger is triggered before
            // we vacate the SpawnPoint. This means that currently a dead unit's spawn point can still be considered occupied
            // at this point. We have to rely on the Formidable trigger to not be made non-interactable if there is no room.
            // This must be kept in sync with Formidable's CardEffectSpawnMonster% condition.
            RoomState selectedRoom = cardEffectParams.GetSelectedRoom(coreGameManagers.GetRoomManager());
            return selectedRoom == null || selectedRoom.IsRoomEnabled();
        }

        // Size falls back from the played card, to the ParamCharacterData character, to 1. With no
        // played card and no character data, the check uses size 1.
        int size = cardEffectParams.playedCard?.GetSize() ?? cardEffectState.GetParamCharacterData()?.GetSize() ?? 1;
        return coreGameManagers.GetMonsterManager().GetCanSpawnMonster(cardEffectParams.selectedRoom, cardEffectParams.dropLocation, size, false);
    }

    public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams, ICoreGameManagers coreGameManagers, ISystemManagers sysManagers)
    {
        SaveManager saveManager = coreGameManagers.GetSaveManager();
        CardManager cardManager = coreGameManagers.GetCardManager();
        RelicManager relicManager = coreGameManagers.GetRelicManager();
        MonsterManager monsterManager = coreGameManagers.GetMonsterManager();
        RoomManager roomManager = coreGameManagers.GetRoomManager();
        CardStatistics cardStatistics = coreGameManagers.GetCardStatistics();
        AllGameData allGameData = coreGameManagers.GetAllGameData();

        // SelectedSlot needs a drop location. With None, spawnPoint stays null and MonsterManager
        // chooses the placement.
        SpawnMode spawnMode = (cardEffectParams.dropLocation != null) ? SpawnMode.SelectedSlot : SpawnMode.None;

        RoomState room = cardEffectParams.GetSelectedRoom(roomManager);
        if (room == null)
        {
            yield break;
        }

        // Only monster-type parent cards wait for the animation delay.
        if (cardEffectState.GetParentCardState() != null
            && cardEffectState.GetParentCardState().GetCardType() == CardType.Monster)
        {
            // Slight delay for the first monster being more elegant.
            float spawnDelay = coreGameManagers.GetAllGameData().GetBalanceData().GetAnimationTimingData().cardSpawnAnimationDelay;
            yield return CoreUtil.WaitForSecondsOrBreak(spawnDelay);
        }

        int spawnIndex = 0;
        if (spawnMode == SpawnMode.SelectedSlot && cardEffectParams.dropLocation != null)
        {
            spawnIndex = cardEffectParams.dropLocation.GetIndexInRoom();
        }

        bool addCardlessStatus = false;

        int numMonstersShifted = 0;
        SpawnPoint fromMonsterSpawnPoint;
        // The self-target slot replaces the drop slot. For example, slot 3 with 2 monsters shifted
        // gives index 1, clamped at 0. The mode is forced to SelectedSlot.
        if (IsEffectFromMonsterDeath(cardEffectParams, coreGameManagers, out fromMonsterSpawnPoint))
        {
            addCardlessStatus = true;
            spawnIndex = fromMonsterSpawnPoint.GetIndexInRoom();
            numMonstersShifted = room.ShiftSpawnPoints(Team.Type.Monsters, spawnIndex);
            spawnIndex = Mathf.Max(spawnIndex - numMonstersShifted, 0);
            spawnMode = SpawnMode.SelectedSlot;

            // Make sure to remove the body of the monster that died
            CharacterState dyingUnit = fromMonsterSpawnPoint.GetCharacterState();
            // The ?. with <= yields false for a null unit, so only an existing unit with 0 or less
            // HP is taken off its point to free the slot.
            if (dyingUnit?.GetHP() <= 0)
            {
                dyingUnit.SetLastKnownSpawnPoint();
                dyingUnit.RemoveFromSpawnPoint();
            }
        }

        // Monsters spawned without a parent card are marked cardless, as are those from the
        // self-target path.
        if (cardEffectState.GetParentCardState() == null)
        {
            addCardlessStatus = true;
        }

        // NOTE: Shift units around to attempt to get the full set of spawnPoints we need.
        // If our current formation isn't compatible with this, this could seem janky. Should be fine.

        if (saveManager.PreviewMode == false && numMonstersShifted > 0)
        {
            // The UI is recentered only outside preview and only when the shift actually moved
            // monsters.
            yield return roomManager.GetRoomUI().CenterCharacters(room, fromMonsterSpawnPoint != null, false);
        }

        CharacterData characterData = cardEffectState.GetParamCharacterData();
        CharacterData additionalCharacterData = cardEffectState.GetParamAdditionalCharacterData();
        List<CharacterData> characterDataPool = cardEffectState.GetParamCharacterDataPool();
        bool hasAdditionalCharacter = additionalCharacterData != null;
        bool hasCharacterDataPool = characterDataPool?.Count > 0;
        // A ParamInt below 1 counts as 1. With no relic changes and an additional character,
        // ParamInt 0 gives 1 + 1 = 2 spawns.
        int numSpawns = relicManager.GetUnitSpawnCountModifiedByRelics(characterData, Mathf.Max(cardEffectState.GetParamInt(), 1), Team.Type.Monsters);
        numSpawns += additionalCharacterData != null ? relicManager.GetUnitSpawnCountModifiedByRelics(additionalCharacterData, Mathf.Max(cardEffectState.GetParamInt(), 1), Team.Type.Monsters) : 0;
        // When clicked near the grid border between playing an enemy and recalculating the spawn I got an error here.
        // Using min of remaining count based on the total spawn count already taking into account the Morkot Velcoity Relic
        int MaxEnemySpawns = room.GetRemainingSpawnPointCount(Team.Type.Monsters);
        // The count never exceeds the monster spawn points still free in the room.
        numSpawns = Mathf.Min(numSpawns, MaxEnemySpawns);

        int numSpawned = 0;
        // The loop counts slots, not successes, and stops at the per-floor limit. With index 2, 3
        // spawns and 4 points per floor, only slots 2 and 3 are tried. A missing point skips its
        // slot.
        for (int i = spawnIndex; i < spawnIndex + numSpawns && i < saveManager.GetNumSpawnPointsPerFloor(Team.Type.Monsters); ++i)
        {
            SpawnPoint spawnPoint = null;
            if (spawnMode != SpawnMode.None)
            {
                spawnPoint = room.GetMonsterPoint(i);
                if (spawnPoint == null)
                {
                    continue;
                }
            }

            CharacterState newMonster = null;
            bool bIgnoreSpawnOwner = cardEffectState.GetParamBool();
            // ParamBool drops the played card, so the monster gets no spawner card from it.
            CardState spawnerCard = bIgnoreSpawnOwner ? null : cardEffectParams.playedCard;

            // Spawns after the first, and any spawn on the self-target path, receive a fresh copy
            // of the played card.
            bool copyingCard = numSpawned > 0 || fromMonsterSpawnPoint != null;
            if (spawnerCard != null && copyingCard)
            {
                // Use copy when substituting spawn card to not not destroy the original played card when deleting temporary modifiers that use this later
                spawnerCard = CardManager.CopyCardState(spawnerCard, saveManager, allGameData, cardStatistics);
            }

            CharacterData characterToSpawn = hasCharacterDataPool ? characterDataPool.RandomElement(RngId.Battle) : characterData;
            // Integer division splits the spawns between the two characters. With 2 spawns the
            // second is the additional character. With 3 spawns, 3 / 2 = 1, so the second and
            // third are the additional character.
            if (hasAdditionalCharacter && numSpawned >= numSpawns / 2)
            {
                characterToSpawn = additionalCharacterData;
            }

            // Without a spawner card, the first card data whose spawn character has the same ID is
            // set up as a new CardState and used as the spawner.
            if (spawnerCard == null && characterToSpawn != null)
            {
                // This is a courtesy step for Formidable so that it can spawn a 'ShoeBox' in its place...
                // The presence of a cardData with the same spawn character is treated as 'the spawnCard'
                foreach (CardData cardData in allGameData.GetAllCardData())
                {
                    CharacterData spawnCharacter = cardData.GetSpawnCharacterData();

                    if (cardData != null
                        && cardData.IsSpawnerCard()
                        && cardData.GetSpawnCharacterData() != null
                        && spawnCharacter != null
                        && spawnCharacter.GetID() == characterToSpawn.GetID())
                    {
                        spawnerCard = new CardState();
                        spawnerCard.Setup(cardData, saveManager, true);
                        break;
                    }
                }
            }

            // The monster is marked cardless when addCardlessStatus is set, when it is not the
            // first spawn or when it has no spawner card. newMonster is filled through the
            // callback.
            yield return monsterManager.CreateMonsterState(
                characterToSpawn,
                spawnerCard,
                cardEffectParams.selectedRoom,
                (CharacterState newCharacter) =>
                {
                    newMonster = newCharacter;
                },
                spawnMode,
                spawnPoint,
                null,
                false,
                null,
                null,
                null,
                addCardlessStatus || numSpawned > 0 || spawnerCard == null,
                null,
                true);

            CardUpgradeData cardUpgradeData = cardEffectState.GetParamCardUpgradeData();
            // The upgrade goes onto the monster. Outside preview it is also added to the spawner
            // card's temporary modifiers, and the card text is refreshed.
            if (newMonster != null && cardUpgradeData != null)
            {
                CardUpgradeState upgradeState = new CardUpgradeState();
                upgradeState.Setup(cardUpgradeData, false, cardEffectParams.isFromHiddenTrigger);

                yield return newMonster.ApplyCardUpgrade(upgradeState, false, "");

                if (spawnerCard != null && !saveManager.PreviewMode)
                {
                    spawnerCard.GetTemporaryCardStateModifiers().AddUpgrade(upgradeState);
                    spawnerCard.UpdateCardBodyText();
                }
            }

            if (newMonster != null)
            {
                // Only the first successful spawn is stored. numSpawned counts only monsters
                // actually created.
                if (numSpawned == 0)
                {
                    spawnedMonster = newMonster;
                }

                ++numSpawned;
            }
        }

        if (saveManager.PreviewMode == false)
        {
            yield return roomManager.GetRoomUI().CenterCharacters(room, fromMonsterSpawnPoint != null, false);
        }
        else
        {
            // Preview skips the UI recentering and shifts the room's monster spawn points directly
            // instead.
            room.ShiftSpawnPoints(Team.Type.Monsters, -1);
        }

        // Runs last, after every spawn and layout change.
        yield return roomManager.HandleRoomUnitOrderPossiblyChanged();
    }

    public override string GetCardText(CardEffectState cardEffectState, RelicManager relicManager = null)
    {
        // Card text comes from the ParamCharacterData character and is built with the parent card
        // and relic manager.
        cardEffectState.GetParamCharacterData().GetCharacterCardText(out string description, cardEffectState.GetParentCardState(), relicManager, cardEffectState.SaveManager);

        return description;
    }
}
