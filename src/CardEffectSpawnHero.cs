/*
 * Spawns one hero into the selected room. TestEffect passes only when a pool or a single hero is
 * configured and the selected room has a free hero point. ApplyEffect prefers a random hero from
 * the pool over the single character data and spawns it. It then asks the room manager to handle a
 * possible change in unit order.
 */
using System.Collections;
using System.Collections.Generic;

[SearchWindowPath("Units")]
public sealed class CardEffectSpawnHero : CardEffectBase
{
    public override PropDescriptions CreateEditorInspectorDescriptions()
    {
        PropDescriptions descriptions = new PropDescriptions();

        descriptions[CardEffectFieldNamesHelper.GetFieldName(CardEffectFieldNames.ParamCharacterData)] = new PropDescription("Hero To Spawn");
        descriptions[CardEffectFieldNamesHelper.GetFieldName(CardEffectFieldNames.ParamCharacterDataPool)] = new PropDescription("Hero To Spawn Pool");
        
        return descriptions;
    }

    public override bool TestEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams, ICoreGameManagers coreGameManagers)
    {
        List<CharacterData> characterDataPool = cardEffectState.GetParamCharacterDataPool();
        // A null pool counts as empty, because a null Count becomes 0 through the null-conditional
        // and ?? 0.
        if((characterDataPool?.Count ?? 0) == 0 &&
            cardEffectState.GetParamCharacterData() == null)
        {
            return false;
        }

        RoomState selectedRoom = cardEffectParams.GetSelectedRoom(coreGameManagers.GetRoomManager());
        // Fails when no room is selected or when every hero point is taken.
        return selectedRoom != null && selectedRoom.GetFirstEmptyHeroPoint() != null;
    }

    public override IEnumerator ApplyEffect(CardEffectState cardEffectState, CardEffectParams cardEffectParams, ICoreGameManagers coreGameManagers, ISystemManagers sysManagers)
    {
        List<CharacterData> characterDataPool = cardEffectState.GetParamCharacterDataPool();
        // A non-empty pool wins. Its pick uses the Battle RNG, so the single character data serves
        // only as a fallback.
        CharacterData characterDataToSpawn = characterDataPool?.Count > 0 ? characterDataPool.RandomElement(RngId.Battle) : cardEffectState.GetParamCharacterData();

        if (characterDataToSpawn == null)
        {
            yield break;
        }

        // No executing character is supplied, so null is passed to SpawnHeroInRoom.
        CharacterState exeCharacter = null;
        yield return coreGameManagers.GetHeroManager().SpawnHeroInRoom(characterDataToSpawn, cardEffectParams.selectedRoom, exeCharacter);
        // Runs after the spawn completes, so the new hero is included in the room's unit order.
        yield return coreGameManagers.GetRoomManager().HandleRoomUnitOrderPossiblyChanged();
    }
}
