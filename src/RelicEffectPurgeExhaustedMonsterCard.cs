/*
 * When a monster card is returned to the exhausted pile, purges it from the deck, unless it is a
 * champion card or is not present in the deck, and then reports the relic as triggered.
 */
using System.Collections;

public sealed class RelicEffectPurgeExhaustedMonsterCard : RelicEffectBase, IOnMonsterCardReturnedRelicEffect
{
    public override PropDescriptions CreateEditorInspectorDescriptions()
    {
        return PropDescriptions.DisplayNone;
    }
    
    public IEnumerator OnMonsterCardReturned(OnMonsterCardReturnedRelicEffectParams relicEffectParams, ICoreGameManagers coreGameManagers)
    {
        if (relicEffectParams.saveManager.IsPresentInDeck(relicEffectParams.card)
            && !relicEffectParams.card.IsChampionCard()
            && relicEffectParams.cardPile == CardPile.ExhaustedPile)
        {
            // The notification is skipped when there is no character or in preview mode, but the
            // purge still runs in preview mode.
            if (relicEffectParams.character != null && !relicEffectParams.saveManager.PreviewMode)
            {
                relicEffectParams.character.ShowNotification("RelicEffectPurgeExhaustedMonsterCard_NotificationText".Localize(), PopupNotificationUI.Source.General, _srcRelicState);
            }
            yield return coreGameManagers.GetCardManager().PurgeCard(relicEffectParams.card);
            NotifyRelicTriggered(relicEffectParams.relicManager);
        }
    }
}
