/*
 * When a monster card is returned, purges each card in the returned character's equipment list
 * through the card manager. It waits on each purge and reports the relic as triggered after every
 * one.
 */
using System.Collections;

public sealed class RelicEffectPurgeEquipmentExhaustedMonsterCard : RelicEffectBase, IOnMonsterCardReturnedRelicEffect
{
    public override PropDescriptions CreateEditorInspectorDescriptions()
    {
        return PropDescriptions.DisplayNone;
    }

    public IEnumerator OnMonsterCardReturned(OnMonsterCardReturnedRelicEffectParams relicEffectParams, ICoreGameManagers coreGameManagers)
    {
        for (int i = 0; i < relicEffectParams.character.GetEquipment().Count; i++)
        {
            CardState card = relicEffectParams.character.GetEquipment()[i];
            yield return coreGameManagers.GetCardManager().PurgeCard(card);
            NotifyRelicTriggered(relicEffectParams.relicManager);
        }
    }
}
